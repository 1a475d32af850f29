#region LicenseAuthor.cs

using System.Xml;
using com.garravan.Client.Loc;
using com.garravan.Client.Utils;

namespace com.garravan.Client.Licensing
{
    /// <summary>
    /// Class defining the author (licensor) of the license.
    /// </summary>
    public class LicenseAuthor : LicenseDataObject
    {
        private int _authorID = 0;
        private string _companyName = "";
        private string _supportEmail = "";
        private string _supportSite = "";
        private string _supportPhone = "";
        private string _customData;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public LicenseAuthor()
            : base()
        {
        }

        /// <summary>
        /// Constructs a LicenseAuthor object from an XML node.
        /// </summary>
        /// <param name="node"></param>
        internal LicenseAuthor(XmlNode node)
        {

            // The fields are filled from child elements of the node. Any field the helper does not
            // set keeps its initializer: zero for the ID, an empty string for the support fields,
            // and null for CustomData.
            XmlHelper.GetNodeValue(node, "AuthorID", ref _authorID);
            XmlHelper.GetNodeValue(node, "CompanyName", ref _companyName, true);
            XmlHelper.GetNodeValue(node, "SupportEmail", ref _supportEmail, true);
            XmlHelper.GetNodeValue(node, "SupportSite", ref _supportSite, true);
            XmlHelper.GetNodeValue(node, "SupportPhone", ref _supportPhone, true);
            // CustomData is read with the last flag set to false, while the other string fields
            // pass true.
            XmlHelper.GetNodeValue(node, "CustomData", ref _customData, false);
        }

        /// <summary>
        /// The unique ID which identifies the software author within the GarraVan database.
        /// May not be changed after the object has been initialized.
		/// 
		/// XML Tag: <c>AuthorID</c>
		/// <para>Required: Yes</para>
		/// <para>Maximum Length: 5</para>
        /// </summary>
        public int AuthorID
        {
            get
            {
                return _authorID;
            }
            set
            {
                // Every setter checks the lock before assigning, so a locked object keeps its
                // values. A rejected set throws and leaves the field unchanged.
                throwIfImmutable();
                _authorID = value;
            }
        }

        /// <summary>
        /// Company name of the author (optional).
		/// 
		/// XML Tag: <c>CompanyName</c>
		/// <para>Required: Yes</para>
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
        /// Support e-mail for this author, or blank to use one provided by
        /// the server (optional).
		/// 
		/// XML Tag: <c>SupportEmail</c>
		/// <para>Required: No</para>
		/// <para>Maximum Length: 50</para>
        /// </summary>
        public string SupportEmail
        {
            get
            {
                return _supportEmail;
            }
            set
            {
                throwIfImmutable();
                _supportEmail = value;
            }
        }

        /// <summary>
        /// Support website for this author, or blank to use one provided by
        /// the server (optional).
		/// 
		/// XML Tag: <c>SupportSite</c>
		/// <para>Required: No</para>
		/// <para>Maximum Length: 200</para>
        /// </summary>
        public string SupportSite
        {
            get
            {
                return _supportSite;
            }
            set
            {
                throwIfImmutable();
                _supportSite = value;
            }
        }

        /// <summary>
        /// Support telephone number for this author, or blank to use one provided by
        /// the server (optional).
		/// 
		/// XML Tag: <c>SupportPhone</c>
		/// <para>Required: No</para>
		/// <para>Maximum Length: 50</para>
        /// </summary>        
        public string SupportPhone
        {
            get
            {
                return _supportPhone;
            }
            set
            {
                throwIfImmutable();
                _supportPhone = value;
            }
        }

        /// <summary>
        /// Custom data which can be stored for this author (optional).
		/// 
		/// XML Tag: <c>CustomData</c>
		/// <para>Required: No</para>
        /// </summary>
        public string CustomData
        {
            get
            {
                return _customData;
            }
            set
            {
                throwIfImmutable();
                _customData = value;
            }
        }

        /// <summary>
        /// Builds the Author element sent to the licensing server. AuthorID is always written, even
        /// when it is zero. Each string field is written only when it is neither null nor empty, so
        /// a blank value leaves its element out entirely.
        /// </summary>
        internal virtual XmlDocument getXMLDocument()
        {
            XmlDocument xmlDoc = XmlHelper.CreateDocument("Author");

            // add the required elements
            XmlHelper.AddNewElement(ref xmlDoc, "AuthorID", this.AuthorID);

            if (!string.IsNullOrEmpty(this.CompanyName))
                XmlHelper.AddNewElement(ref xmlDoc, "CompanyName", this.CompanyName);

            if (!string.IsNullOrEmpty(this.SupportEmail))
                XmlHelper.AddNewElement(ref xmlDoc, "SupportEmail", this.SupportEmail);

            if (!string.IsNullOrEmpty(this.SupportSite))
                XmlHelper.AddNewElement(ref xmlDoc, "SupportSite", this.SupportSite);

            if (!string.IsNullOrEmpty(this.SupportPhone))
                XmlHelper.AddNewElement(ref xmlDoc, "SupportPhone", this.SupportPhone);

            // CustomData is written in one of two forms. If it parses as an XML document, it is
            // nested as markup under a CustomData element. Otherwise it is written as the
            // element's plain value.
            if (!string.IsNullOrEmpty(this.CustomData))
            {
                bool isXml = true;

                XmlDocument doc = new XmlDocument();
                // With a null resolver, LoadXml does not fetch external entities or DTDs named in
                // the custom data.
                doc.XmlResolver = null; // prevent XXE vulnerability

                // A parse failure is caught and only selects the plain-text form. Any exception
                // type leads to the same fallback.
                try
                {
                    doc.LoadXml(this.CustomData);
                }
                catch
                {
                    isXml = false;
                }

                if (isXml == true)
                {
                    // The parsed document is first wrapped in its own CustomData root and then
                    // imported. The nested markup therefore sits inside a single CustomData
                    // element, not directly under Author.
                    XmlDocument newDoc = XmlHelper.CreateDocument("CustomData");
                    XmlHelper.ImportDocument(ref newDoc, doc);

                    XmlHelper.ImportDocument(ref xmlDoc, newDoc);
                }
                else
                    XmlHelper.AddNewElement(ref xmlDoc, "CustomData", this.CustomData);
            }

            return xmlDoc;
        }
    }
}
#endregion
