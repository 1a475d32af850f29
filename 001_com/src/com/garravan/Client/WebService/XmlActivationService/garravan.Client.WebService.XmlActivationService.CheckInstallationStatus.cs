namespace com.garravan.Client.WebService.XmlActivationService
{
    using System;
    using System.Xml;
    
    /// <summary>
    /// Encapsulates a CheckInstallationStatus Web Service call
    /// </summary>
    public class CheckInstallationStatus : WebServiceCall
    {
        private string installationId = "";
        
        private string productVersion = "";
        
        private System.Xml.XmlDocument activationData;
        
        private System.Xml.XmlDocument log;

        private System.DateTime expirationDate = System.DateTime.MinValue;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CheckInstallationStatus"/> class.
        /// </summary>
        public CheckInstallationStatus(com.garravan.Client.Utils.AuthorEncryptionKey encryptionKey) : 
                base(pg.kqn(83959), pg.kqn(83932), new XmlActivationService(), encryptionKey)
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CheckInstallationStatus"/> class.
        /// </summary>
        public CheckInstallationStatus(XmlActivationService client, com.garravan.Client.Utils.AuthorEncryptionKey encryptionKey) : 
                base(pg.kqn(83492), pg.kqn(83507), client, encryptionKey)
        {
        }
        
        /// <summary>
        /// Gets or sets query/update buffer parameter InstallationID
        /// </summary>
        public string InstallationID
        {
            get
            {
                return this.installationId;
            }
            set
            {
                this.installationId = value;
            }
        }
        
        /// <summary>
        /// Gets or sets query/update buffer parameter ProductVersion
        /// </summary>
        public string ProductVersion
        {
            get
            {
                return this.productVersion;
            }
            set
            {
                this.productVersion = value;
            }
        }
        
        /// <summary>
        /// Gets or sets query/update buffer parameter ProductVersion. This property returns a Version object
        /// </summary>
        public System.Version ProductVersionNumber
        {
            get
            {
                // Throws for an empty or malformed version string, including the default "".
                return new System.Version(this.productVersion);
            }
            set
            {
                this.productVersion = value.ToString();
            }
        }
        
        /// <summary>
        /// Gets or sets query buffer parameter ActivationData
        /// </summary>
        public System.Xml.XmlDocument ActivationData
        {
            get
            {
                return this.activationData;
            }
            set
            {
                this.activationData = value;
            }
        }
        
        /// <summary>
        /// Gets or sets query buffer parameter Log
        /// </summary>
        public System.Xml.XmlDocument Log
        {
            get
            {
                return this.log;
            }
            set
            {
                this.log = value;
            }
        }
        
        /// <summary>
        /// Gets the ExpirationDate
        /// </summary>
        public System.DateTime ExpirationDate
        {
            get
            {
                return this.expirationDate;
            }
        }
        
        /// <summary>
        /// Generates the plain-text XML request to pass to the web service. This function may also set this.LastError if it fails.
        /// </summary>
        /// <returns>The generated XML</returns>
        public override string GeneratePlainTextRequest()
        {
            // An empty InstallationID sets error 9009 and returns "" instead of building a
            // request.
            if (string.IsNullOrEmpty(this.InstallationID))
            {
                this.LastError = new com.garravan.Client.Licensing.LicenseError(9009);
                return "";
            }
            System.Xml.XmlDocument doc = com.garravan.Client.Utils.XmlHelper.CreateDocument(pg.kqn(83483));
            com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, pg.kqn(83581), this.EncryptionKey.EncryptionKeyID);
            // The log is added as its own element ahead of the request element, and only when one
            // was supplied.
            if ((this.Log != null))
            {
                System.Xml.XmlElement logRoot = com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, pg.kqn(83533), "");
                com.garravan.Client.Utils.XmlHelper.ImportDocument(ref doc, ref logRoot, this.Log);
            }
            System.Xml.XmlElement root = com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, pg.kqn(83526), "");
            com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, ref root, pg.kqn(83546), this.InstallationID);
            // The timestamp is taken in UTC at generation time, so regenerating the request
            // changes it.
            com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, ref root, pg.kqn(83625), System.DateTime.Now.ToUniversalTime().ToString(pg.kqn(83635)) + pg.kqn(83597));
            if (!string.IsNullOrEmpty(this.ProductVersion))
                com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, ref root, pg.kqn(83599), this.ProductVersion);
            if ((this.ActivationData != null))
                com.garravan.Client.Utils.XmlHelper.ImportDocument(ref doc, ref root, this.ActivationData);
            return doc.OuterXml;
        }

        /// <summary>
        /// Processes the plain-text XML response received from the web service
        /// </summary>
        /// <param name="response">Response</param>
        /// <returns>Value that declares whether the response was processed successfully</returns>
        public override bool ProcessResponse(ref System.Xml.XmlNode response)
        {
            if (base.ProcessResponse(ref response) == false)
                return false;
            // ExpirationDate stays DateTime.MinValue if the response does not supply one.
            com.garravan.Client.Utils.XmlHelper.GetIso8601DateTimeNodeValue(response, pg.kqn(83608), ref this.expirationDate, false);
            return true;
        }
    }
}
