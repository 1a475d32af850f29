#region LicenseCustomer.cs

using System.Xml;
using com.garravan.Client.Utils;

namespace com.garravan.Client.Licensing
{
    /// <summary>
    /// Class defining the customer (licensee) of the license.
    /// </summary>
    public class LicenseCustomer : LicenseDataObject
    {
        private int _customerID = 0;
        private string _firstName = "";
        private string _lastName = "";
        private string _companyName = "";
        private string _address1 = "";
        private string _address2 = "";
        private string _city = "";
        private string _stateProvince = "";
        private string _postalCode = "";
        private string _country = "";
        private string _email = "";
        private string _phone = "";
        private string _fax = "";
        private bool _unregistered = true;
        private bool _notifyPartners;
        private bool _notifyProducts;
        private bool _excludeFromAll;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public LicenseCustomer()
            : base()
        {
        }

        /// <summary>
        /// Constructs a LicenseCustomer object from an XML node.
        /// </summary>
        /// <param name="nodeCustomer"></param>
        internal LicenseCustomer(XmlNode nodeCustomer)
        {
            // Fields that the helper does not set keep their initializers. Unregistered starts as
            // true; the other flags start as false.
            XmlHelper.GetNodeValue(nodeCustomer, "CustomerID", ref _customerID);
            XmlHelper.GetNodeValue(nodeCustomer, "FirstName", ref _firstName, true);
            XmlHelper.GetNodeValue(nodeCustomer, "LastName", ref _lastName, true);
            XmlHelper.GetNodeValue(nodeCustomer, "CompanyName", ref _companyName, true);
            XmlHelper.GetNodeValue(nodeCustomer, "Address1", ref _address1, true);
            XmlHelper.GetNodeValue(nodeCustomer, "Address2", ref _address2, true);
            XmlHelper.GetNodeValue(nodeCustomer, "City", ref _city, true);
            XmlHelper.GetNodeValue(nodeCustomer, "StateProvince", ref _stateProvince, true);
            XmlHelper.GetNodeValue(nodeCustomer, "PostalCode", ref _postalCode, true);
            XmlHelper.GetNodeValue(nodeCustomer, "Country", ref _country, true);
            XmlHelper.GetNodeValue(nodeCustomer, "Email", ref _email, true);
            XmlHelper.GetNodeValue(nodeCustomer, "Phone", ref _phone, true);
            XmlHelper.GetNodeValue(nodeCustomer, "Fax", ref _fax, true);
            XmlHelper.GetNodeValue(nodeCustomer, "Unregistered", ref _unregistered);
            XmlHelper.GetNodeValue(nodeCustomer, "NotifyPartners", ref _notifyPartners);
            XmlHelper.GetNodeValue(nodeCustomer, "NotifyProducts", ref _notifyProducts);
            XmlHelper.GetNodeValue(nodeCustomer, "ExcludeFromAll", ref _excludeFromAll);
        }

        /// <summary>
        /// The identifier for this customer (optional).  If specified, should be a unique value that will map
        /// to your maintained customer database.  GarraVan does not require this to be unique, so you may choose
        /// to use the same identifier for multiple customers.  An example usage may be a branch office location with
        /// your organization's customer database, and you would like to assign all of that location's customers with
        /// the same CustomerID value.
        /// 
		/// XML Tag: <c>CustomerID</c>
		/// <para>Required: No</para>
		/// <para>Maximum Length: 5</para>
        /// </summary>
        public int CustomerID
        {
            get
            {
                return _customerID;
            }
            set
            {
                // CustomerID is sent on every call, and zero is sent as a value rather than left
                // out.
                throwIfImmutable();
                _customerID = value;
            }
        }

        /// <summary>
        /// First name of the customer (optional). This field will be limited to 50 characters.
		/// 
		/// XML Tag: <c>FirstName</c>
		/// <para>Required: No</para>
		/// <para>Maximum Length: 50</para>
        /// </summary>
        public string FirstName
        {
            get
            {
                return _firstName;
            }
            set
            {
                throwIfImmutable();
                _firstName = value;
            }
        }
        /// <summary>
        /// Last name of the customer (optional). This field will be limited to 50 characters.
		/// 
		/// XML Tag: <c>LastName</c>
		/// <para>Required: No</para>
		/// <para>Maximum Length: 50</para>
        /// </summary>
        public string LastName
        {
            get
            {
                return _lastName;
            }
            set
            {
                throwIfImmutable();
                _lastName = value;
            }
        }

        /// <summary>
        /// Company name of the customer (optional). This field will be limited to 50 characters.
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
        /// First line of the address of the customer (optional). This field will be limited to 50 characters.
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
        /// Second line of the address of the customer (optional). This field will be limited to 50 characters.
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
        /// City name of the customer (optional). This field will be limited to 50 characters.
		/// 
		/// XML Tag: <c>City</c>
		/// <para>Required: No</para>
		/// <para>Maximum Length: 50</para>
        /// </summary>
        public string City
        {
            get
            {
                return _city;
            }
            set
            {
                throwIfImmutable();
                _city = value;
            }
        }

        /// <summary>
        /// State or province of the customer (optional). This field will be limited to 50 characters.
		/// 
		/// XML Tag: <c>StateProvince</c>
		/// <para>Required: No</para>
		/// <para>Maximum Length: 50</para>
        /// </summary>
        public string StateProvince
        {
            get
            {
                return _stateProvince;
            }
            set
            {
                throwIfImmutable();
                _stateProvince = value;
            }
        }

        /// <summary>
        /// Postal code of the customer (optional). This field will be limited to 50 characters.
		/// 
		/// XML Tag: <c>PostalCode</c>
		/// <para>Required: No</para>
		/// <para>Maximum Length: 50</para>
        /// </summary>
        public string PostalCode
        {
            get
            {
                return _postalCode;
            }
            set
            {
                throwIfImmutable();
                _postalCode = value;
            }
        }

        /// <summary>
        /// Country of the customer (optional). This field will be limited to 50 characters.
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
        /// Email address of the customer (optional). This field will be limited to 50 characters.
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
        /// Phone number of the customer (optional). This field will be limited to 50 characters.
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
        /// Fax number of the customer (optional). This field will be limited to 50 characters.
		/// 
		/// XML Tag: <c>Fax</c>
		/// <para>Required: No</para>
		/// <para>Maximum Length: 50</para>
        /// </summary>
        public string Fax
        {
            get
            {
                return _fax;
            }
            set
            {
                throwIfImmutable();
                _fax = value;
            }
        }

        /// <summary>
        /// Indicates whether the customer is unregistered in the database.  Optional, default is true.
		/// 
		/// XML Tag: <c>Unregistered</c>
		/// <para>Required: No</para>
		/// <para>Maximum Length: 5</para>
        /// </summary>
        public bool Unregistered
        {
            get
            {
                return _unregistered;
            }
            set
            {
                throwIfImmutable();
                _unregistered = value;
            }
        }

        /// <summary>
        /// Indicates whether this customer is allowed to be notified of new products from
        /// partners of the software developer.  If ExcludeFromAll is true, this value has no effect.
		/// 
		/// XML Tag: <c>NotifyPartners</c>
		/// <para>Required: No</para>
		/// <para>Maximum Length: 5</para>
        /// </summary>
        public bool NotifyPartners
        {
            get
            {
                return _notifyPartners;
            }
            set
            {
                throwIfImmutable();
                _notifyPartners = value;
            }
        }

        /// <summary>
        /// Indicates whether this customer is allowed to be notified of new products
        /// from the software developer.  If ExcludeFromAll is true, this value has no effect.
		/// 
		/// XML Tag: <c>NotifyProducts</c>
		/// <para>Required: No</para>
		/// <para>Maximum Length: 5</para>
        /// </summary>        
        public bool NotifyProducts
        {
            get
            {
                return _notifyProducts;
            }
            set
            {
                throwIfImmutable();
                _notifyProducts = value;
            }
        }

        /// <summary>
        /// Indicates whether this customer is excluded from all future notifications.
		/// 
		/// XML Tag: <c>ExcludeFromAll</c>
		/// <para>Required: No</para>
		/// <para>Maximum Length: 5</para>
        /// </summary>
        public bool ExcludeFromAll
        {
            get
            {
                return _excludeFromAll;
            }
            set
            {
                throwIfImmutable();
                _excludeFromAll = value;
            }
        }

        /// <summary>
        /// Builds the Customer element. CustomerID and all four flags are always written. Each
        /// string field is written only when it is non-empty.
        /// </summary>
        internal virtual XmlDocument getXMLDocument()
        {
            XmlDocument xmlDoc = XmlHelper.CreateDocument("Customer");

            // add the required elements
            XmlHelper.AddNewElement(ref xmlDoc, "CustomerID", this.CustomerID);

            // Each optional element's order here is the order it appears in the document. Keep it
            // if the server or a schema expects a fixed sequence.
            if (!string.IsNullOrEmpty(this.FirstName))
                XmlHelper.AddNewElement(ref xmlDoc, "FirstName", this.FirstName);

            if (!string.IsNullOrEmpty(this.LastName))
                XmlHelper.AddNewElement(ref xmlDoc, "LastName", this.LastName);

            if (!string.IsNullOrEmpty(this.CompanyName))
                XmlHelper.AddNewElement(ref xmlDoc, "CompanyName", this.CompanyName);

            if (!string.IsNullOrEmpty(this.Address1))
                XmlHelper.AddNewElement(ref xmlDoc, "Address1", this.Address1);

            if (!string.IsNullOrEmpty(this.Address2))
                XmlHelper.AddNewElement(ref xmlDoc, "Address2", this.Address2);

            if (!string.IsNullOrEmpty(this.City))
                XmlHelper.AddNewElement(ref xmlDoc, "City", this.City);

            if (!string.IsNullOrEmpty(this.StateProvince))
                XmlHelper.AddNewElement(ref xmlDoc, "StateProvince", this.StateProvince);

            if (!string.IsNullOrEmpty(this.PostalCode))
                XmlHelper.AddNewElement(ref xmlDoc, "PostalCode", this.PostalCode);

            if (!string.IsNullOrEmpty(this.Country))
                XmlHelper.AddNewElement(ref xmlDoc, "Country", this.Country);

            if (!string.IsNullOrEmpty(this.Email))
                XmlHelper.AddNewElement(ref xmlDoc, "Email", this.Email);

            if (!string.IsNullOrEmpty(this.Phone))
                XmlHelper.AddNewElement(ref xmlDoc, "Phone", this.Phone);

            if (!string.IsNullOrEmpty(this.Fax))
                XmlHelper.AddNewElement(ref xmlDoc, "Fax", this.Fax);

            // The flags are written through bool.ToString(), which gives "True" or "False" with a
            // capital first letter. Whatever reads this XML must accept that casing.
            XmlHelper.AddNewElement(ref xmlDoc, "Unregistered", this.Unregistered.ToString());

            // NotifyPartners and NotifyProducts are written as they are, even when ExcludeFromAll
            // is true. Combining them with ExcludeFromAll is left to the reader of the XML.
            XmlHelper.AddNewElement(ref xmlDoc, "NotifyPartners", this.NotifyPartners.ToString());
            XmlHelper.AddNewElement(ref xmlDoc, "NotifyProducts", this.NotifyProducts.ToString());
            XmlHelper.AddNewElement(ref xmlDoc, "ExcludeFromAll", this.ExcludeFromAll.ToString());

            return xmlDoc;
        }
    }
}
#endregion
