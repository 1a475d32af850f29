namespace com.garravan.Client.WebService.XmlActivationService
{
    using System;
    using System.Xml;
    
    /// <summary>
    /// Encapsulates a DeactivateInstallation Web Service call
    /// </summary>
    public class DeactivateInstallation : WebServiceCall
    {
        private string installationId = "";
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DeactivateInstallation"/> class.
        /// </summary>
        public DeactivateInstallation(com.garravan.Client.Utils.AuthorEncryptionKey encryptionKey) : 
                base(pg.kqn(83086), pg.kqn(83088), new XmlActivationService(), encryptionKey)
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DeactivateInstallation"/> class.
        /// </summary>
        public DeactivateInstallation(XmlActivationService client, com.garravan.Client.Utils.AuthorEncryptionKey encryptionKey) : 
                base(pg.kqn(83199), pg.kqn(83140), client, encryptionKey)
        {
        }
        
        /// <summary>
        /// Gets or sets query buffer parameter InstallationID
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
        /// Generates the plain-text XML request to pass to the web service. This function may also set this.LastError if it fails.
        /// </summary>
        /// <returns>The generated XML</returns>
        public override string GeneratePlainTextRequest()
        {
            // InstallationID is the only required input. If it is empty, error 9009 is set and ""
            // is returned.
            if (string.IsNullOrEmpty(this.InstallationID))
            {
                this.LastError = new com.garravan.Client.Licensing.LicenseError(9009);
                return "";
            }
            System.Xml.XmlDocument doc = com.garravan.Client.Utils.XmlHelper.CreateDocument(pg.kqn(83155));
            com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, pg.kqn(84746), this.EncryptionKey.EncryptionKeyID);
            System.Xml.XmlElement root = com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, pg.kqn(84429), "");
            com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, ref root, pg.kqn(84417), this.InstallationID);
            // The UTC timestamp is the only other element sent with the installation ID.
            com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, ref root, pg.kqn(84432), System.DateTime.Now.ToUniversalTime().ToString(pg.kqn(84007)) + pg.kqn(84001));
            return doc.OuterXml;
        }

        /// <summary>
        /// Processes the plain-text XML response received from the web service
        /// </summary>
        /// <param name="response">Response</param>
        /// <returns>Value that declares whether the response was processed successfully</returns>
        public override bool ProcessResponse(ref System.Xml.XmlNode response)
        {
            // No response fields are read; success depends only on the base class check.
            if (base.ProcessResponse(ref response) == false)
                return false;
            return true;
        }
    }
}
