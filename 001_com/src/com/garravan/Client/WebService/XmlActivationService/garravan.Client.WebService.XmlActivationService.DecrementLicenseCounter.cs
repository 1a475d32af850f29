namespace com.garravan.Client.WebService.XmlActivationService
{
    using System;
    using System.Xml;
    
    /// <summary>
    /// Encapsulates a DecrementLicenseCounter Web Service call
    /// </summary>
    public class DecrementLicenseCounter : WebServiceCall
    {
        private string installationId = string.Empty;
        
        private int decrementAmount = 1;
        
        private int licenseCounter;
        
        private System.DateTime deactivationDate = System.DateTime.MinValue;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DecrementLicenseCounter"/> class.
        /// </summary>
        public DecrementLicenseCounter(com.garravan.Client.Utils.AuthorEncryptionKey encryptionKey) : 
                base(pg.kqn(83976), pg.kqn(84061), new XmlActivationService(), encryptionKey)
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DecrementLicenseCounter"/> class.
        /// </summary>
        public DecrementLicenseCounter(XmlActivationService client, com.garravan.Client.Utils.AuthorEncryptionKey encryptionKey) : 
                base(pg.kqn(84133), pg.kqn(84146), client, encryptionKey)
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
        /// Sets query buffer parameter DecrementAmount
        /// </summary>
        public int DecrementAmount
        {
            // This property is write-only and defaults to 1. The value is sent unchecked, so zero
            // or negative amounts reach the service.
            set
            {
                this.decrementAmount = value;
            }
        }
        
        /// <summary>
        /// Gets the LicenseCounter
        /// </summary>
        public int LicenseCounter
        {
            get
            {
                return this.licenseCounter;
            }
        }
        
        /// <summary>
        /// Gets the DeactivationDate
        /// </summary>
        public System.DateTime DeactivationDate
        {
            get
            {
                return this.deactivationDate;
            }
        }
        
        /// <summary>
        /// Generates the plain-text XML request to pass to the web service. This function may also set this.LastError if it fails.
        /// </summary>
        /// <returns>The generated XML</returns>
        public override string GeneratePlainTextRequest()
        {
            // An empty InstallationID sets error 9009 and returns string.Empty.
            if (string.IsNullOrEmpty(this.InstallationID))
            {
                this.LastError = new com.garravan.Client.Licensing.LicenseError(9009);
                return string.Empty;
            }
            System.Xml.XmlDocument doc = com.garravan.Client.Utils.XmlHelper.CreateDocument(pg.kqn(84211));
            com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, pg.kqn(85820), this.EncryptionKey.EncryptionKeyID);
            System.Xml.XmlElement root = com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, pg.kqn(85772), string.Empty);
            com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, ref root, pg.kqn(85760), this.installationId);
            // Unlike the other calls, this request carries no timestamp element.
            com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, ref root, pg.kqn(85783), this.decrementAmount);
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
            // LicenseCounter stays 0 and DeactivationDate stays MinValue when the response lacks
            // them.
            com.garravan.Client.Utils.XmlHelper.GetNodeValue(response, pg.kqn(85929), ref this.licenseCounter);
            com.garravan.Client.Utils.XmlHelper.GetIso8601DateTimeNodeValue(response, pg.kqn(85640), ref this.deactivationDate, false);
            return true;
        }
    }
}
