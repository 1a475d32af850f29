#region LicenseDistributor.cs

using System;
using System.Xml;
using com.garravan.Client.Loc;
using com.garravan.Client.Utils;

namespace com.garravan.Client.Licensing
{
    /// <summary>
    /// Class defining the distributor of the license.
    /// </summary>
    public class LicenseDistributor : LicenseDataObject
    {
        private int _distributorID = 0;
        private string _type = "";
        private string _companyName = "";
        private string _phone = "";
        private string _email = "";
        private string _webSite = "";
        private string _address1 = "";
        private string _address2 = "";
        private string _address3 = "";
        private string _country = "";

        /// <summary>
        /// Default constructor.
        /// </summary>
        public LicenseDistributor()
            : base()
        {
        }

        /// <summary>
        /// Constructs a LicenseDistributor object from an XML node.
        /// </summary>
        /// <param name="nodeDistributor"></param>
        internal LicenseDistributor(XmlNode nodeDistributor)
        {
            // Fields not set by the helper keep their initializers: zero for the ID and an empty
            // string for each text field.
            XmlHelper.GetNodeValue(nodeDistributor, "DistributorID", ref _distributorID);
            // Type is read without the extra flag that the other text fields pass.
            XmlHelper.GetNodeValue(nodeDistributor, "Type", ref _type);
            XmlHelper.GetNodeValue(nodeDistributor, "CompanyName", ref _companyName, true);
            XmlHelper.GetNodeValue(nodeDistributor, "Phone", ref _phone, true);
            XmlHelper.GetNodeValue(nodeDistributor, "Email", ref _email, true);
            XmlHelper.GetNodeValue(nodeDistributor, "WebSite", ref _webSite, true);
            XmlHelper.GetNodeValue(nodeDistributor, "Address1", ref _address1, true);
            XmlHelper.GetNodeValue(nodeDistributor, "Address2", ref _address2, true);
            XmlHelper.GetNodeValue(nodeDistributor, "Address3", ref _address3, true);
            XmlHelper.GetNodeValue(nodeDistributor, "Country", ref _country, true);
        }

        /// <summary>
        /// The unique identifier which identifies this distributor in the GarraVan database.
        /// May not be changed after the object has been initialized.
		/// 
		/// XML Tag: <c>DistributorID</c>
		/// <para>Required: Yes</para>
		/// <para>Maximum Length: 5</para>
        /// </summary>
        public int DistributorID
        {
            get
            {
                return _distributorID;
            }
            set
            {
                // Every setter checks the lock first, so changes stop once isImmutable is true.
                throwIfImmutable();
                _distributorID = value;
            }
        }

        /// <summary>
        /// A description of the type of distributor (reseller, OEM, etc.) (recommended).
		/// 
		/// XML Tag: <c>Type</c>
		/// <para>Required: No</para>
		/// <para>Maximum Length: 50</para>
        /// </summary>
        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                throwIfImmutable();
                _type = value;
            }
        }

        /// <summary>
        /// Company name of the distributor (optional).
		/// 
		/// XML Tag: <c>CompanyName</c>
		/// <para>Required: No</para>
		/// <para>Maximum Length: 50</para>
        /// </summary>
        public string CompanyName
        {
            get
            {
                return _companyName;
            }
            set
            {
                throwIfImmutable();
                _companyName = value;
            }
        }

        /// <summary>
        /// Phone number for this distributor, or blank to use one provided by the server (optional).
		/// 
		/// XML Tag: <c>Phone</c>
		/// <para>Required: No</para>
		/// <para>Maximum Length: 50</para>
        /// </summary>
        public string Phone
        {
            get
            {
                return _phone;
            }
            set
            {
                throwIfImmutable();
                _phone = value;
            }
        }

        /// <summary>
        /// E-mail for this distributor, or blank to use one provided by the server (optional).
		/// 
		/// XML Tag: <c>Email</c>
		/// <para>Required: No</para>
		/// <para>Maximum Length: 50</para>
        /// </summary>
        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                throwIfImmutable();
                _email = value;
            }
        }

        /// <summary>
        /// Web site for this distributor, or blank to use one provided by the server (optional).
		/// 
		/// XML Tag: <c>WebSite</c>
		/// <para>Required: No</para>
		/// <para>Maximum Length: 50</para>
        /// </summary>
        public string WebSite
        {
            get
            {
                return _webSite;
            }
            set
            {
                throwIfImmutable();
                _webSite = value;
            }
        }

        /// <summary>
        /// First line of the address for this distributor, or blank to use one provided by the server (optional).
		/// 
		/// XML Tag: <c>Address1</c>
		/// <para>Required: No</para>
		/// <para>Maximum Length: 50</para>
        /// </summary>
        public string Address1
        {
            get
            {
                return _address1;
            }
            set
            {
                throwIfImmutable();
                _address1 = value;
            }
        }

        /// <summary>
        /// Second line of the address for this distributor, or blank to use one provided by the server (optional).
		/// 
		/// XML Tag: <c>Address2</c>
		/// <para>Required: No</para>
		/// <para>Maximum Length: 50</para>
        /// </summary>
        public string Address2
        {
            get
            {
                return _address2;
            }
            set
            {
                throwIfImmutable();
                _address2 = value;
            }
        }

        /// <summary>
        /// Third line of the address for this distributor, or blank to use one provided by the server (optional).
		/// 
		/// XML Tag: <c>Address3</c>
		/// <para>Required: No</para>
		/// <para>Maximum Length: 50</para>
        /// </summary>
        public string Address3
        {
            get
            {
                return _address3;
            }
            set
            {
                throwIfImmutable();
                _address3 = value;
            }
        }

        /// <summary>
        /// Home country for this distributor, or blank to use one provided by the server (optional).
		/// 
		/// XML Tag: <c>Country</c>
		/// <para>Required: No</para>
		/// <para>Maximum Length: 50</para>
        /// </summary>
        public string Country
        {
            get
            {
                return _country;
            }
            set
            {
                throwIfImmutable();
                _country = value;
            }
        }

        /// <summary>
        /// Builds the Distributor element. DistributorID is always written, including zero. Type,
        /// contact and address fields are written only when non-empty.
        /// </summary>
        internal virtual XmlDocument getXMLDocument()
        {
            XmlDocument xmlDoc = XmlHelper.CreateDocument("Distributor");

            // add the required elements
            XmlHelper.AddNewElement(ref xmlDoc, "DistributorID", this.DistributorID);

            // The element order follows the order of these calls.
            if (!string.IsNullOrEmpty(this.Type))
                XmlHelper.AddNewElement(ref xmlDoc, "Type", this.Type);

            if (!string.IsNullOrEmpty(this.CompanyName))
                XmlHelper.AddNewElement(ref xmlDoc, "CompanyName", this.CompanyName);

            if (!string.IsNullOrEmpty(this.Phone))
                XmlHelper.AddNewElement(ref xmlDoc, "Phone", this.Phone);

            if (!string.IsNullOrEmpty(this.Email))
                XmlHelper.AddNewElement(ref xmlDoc, "Email", this.Email);

            if (!string.IsNullOrEmpty(this.WebSite))
                XmlHelper.AddNewElement(ref xmlDoc, "WebSite", this.WebSite);

            if (!string.IsNullOrEmpty(this.Address1))
                XmlHelper.AddNewElement(ref xmlDoc, "Address1", this.Address1);

            if (!string.IsNullOrEmpty(this.Address2))
                XmlHelper.AddNewElement(ref xmlDoc, "Address2", this.Address2);

            if (!string.IsNullOrEmpty(this.Address3))
                XmlHelper.AddNewElement(ref xmlDoc, "Address3", this.Address3);

            // A blank Country, like any blank text field, sends no element at all. Whatever fills
            // in a blank value works from the missing element.
            if (!string.IsNullOrEmpty(this.Country))
                XmlHelper.AddNewElement(ref xmlDoc, "Country", this.Country);

            return xmlDoc;
        }
    }
}
#endregion
