namespace com.garravan.Client.WebService.XmlActivationService
{
    using System;
    using System.Xml;
    
    /// <summary>
    /// Encapsulates an ActivateInstallationLicenseFile Web Service call
    /// </summary>
    public class ActivateInstallationLicenseFile : WebServiceCall
    {
        private int licenseId;
        
        private int productId;
        
        private int prodOptionId;
        
        private int registrationKey1;
        
        private int registrationKey2;
        
        private bool requireRegistration;
        
        private string password = "";
        
        private string serialNumber = "";
        
        private int userCode1 = 1000;
        
        private int userCode2 = 1000;
        
        private string installationName = "";
        
        private string installationId = "";

        private string productVersion = "";
        
        /// <summary>
        /// Optional; when null, no activation data is added to the request.
        /// </summary>
        private System.Xml.XmlDocument activationData;

        private string licenseFileContents = "";
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ActivateInstallationLicenseFile"/> class.
        /// </summary>
        public ActivateInstallationLicenseFile(com.garravan.Client.Utils.AuthorEncryptionKey encryptionKey) : 
                base(pg.kqn(82606), pg.kqn(82619), new XmlActivationService(), encryptionKey)
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ActivateInstallationLicenseFile"/> class.
        /// </summary>
        public ActivateInstallationLicenseFile(XmlActivationService client, com.garravan.Client.Utils.AuthorEncryptionKey encryptionKey) : 
                base(pg.kqn(82587), pg.kqn(82656), client, encryptionKey)
        {
        }
        
        /// <summary>
        /// Gets or sets query/update buffer parameter ClientInfo.LicenseID
        /// </summary>
        public int LicenseID
        {
            get
            {
                return this.licenseId;
            }
            set
            {
                this.licenseId = value;
            }
        }
        
        /// <summary>
        /// Gets or sets query/update buffer parameter ClientInfo.Password
        /// </summary>
        public string Password
        {
            get
            {
                return this.password;
            }
            set
            {
                this.password = value;
            }
        }
        
        /// <summary>
        /// Gets or sets query/update buffer parameter ClientInfo.SerialNumber
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return this.serialNumber;
            }
            set
            {
                this.serialNumber = value;
            }
        }
        
        /// <summary>
        /// Gets or sets query/update buffer parameter ClientInfo.ProductID
        /// </summary>
        public int ProductID
        {
            get
            {
                return this.productId;
            }
            set
            {
                this.productId = value;
            }
        }
        
        /// <summary>
        /// Gets or sets query/update buffer parameter ClientInfo.ProdOptionID
        /// </summary>
        public int ProdOptionID
        {
            get
            {
                return this.prodOptionId;
            }
            set
            {
                this.prodOptionId = value;
            }
        }
        
        /// <summary>
        /// Gets or sets query/update buffer parameter ClientInfo.UserCode1
        /// </summary>
        public int UserCode1
        {
            get
            {
                return this.userCode1;
            }
            set
            {
                this.userCode1 = value;
            }
        }
        
        /// <summary>
        /// Gets or sets query/update buffer parameter ClientInfo.UserCode2
        /// </summary>
        public int UserCode2
        {
            get
            {
                return this.userCode2;
            }
            set
            {
                this.userCode2 = value;
            }
        }
        
        /// <summary>
        /// Gets or sets query/update buffer parameter ClientInfo.RegistrationKey1
        /// </summary>
        public int RegistrationKey1
        {
            get
            {
                return this.registrationKey1;
            }
            set
            {
                this.registrationKey1 = value;
            }
        }
        
        /// <summary>
        /// Gets or sets query/update buffer parameter ClientInfo.RegistrationKey2
        /// </summary>
        public int RegistrationKey2
        {
            get
            {
                return this.registrationKey2;
            }
            set
            {
                this.registrationKey2 = value;
            }
        }
        
        /// <summary>
        /// Gets or sets query/update buffer parameter ClientInfo.RequireRegistration
        /// </summary>
        public bool RequireRegistration
        {
            get
            {
                return this.requireRegistration;
            }
            set
            {
                this.requireRegistration = value;
            }
        }
        
        /// <summary>
        /// Gets or sets query/update buffer parameter InstallationName
        /// </summary>
        public string InstallationName
        {
            get
            {
                return this.installationName;
            }
            set
            {
                this.installationName = value;
            }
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
                // Throws if ProductVersion is empty or not a valid version string, for example the
                // default "".
                return new System.Version(this.productVersion);
            }
            set
            {
                this.productVersion = value.ToString();
            }
        }
        
        /// <summary>
        /// Gets or sets query/update buffer parameter ActivationData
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
        /// Gets or sets the license file contents returned by the web service
        /// </summary>
        public string LicenseFileContents
        {
            get
            {
                return licenseFileContents;
            }
            set
            {
                licenseFileContents = value;
            }
        }

        /// <summary>
        /// Generates the plain-text XML request to pass to the web service. This function may also set this.LastError if it fails.
        /// </summary>
        /// <returns>The generated XML</returns>
        public override string GeneratePlainTextRequest()
        {
            // Without a serial number the request needs both a LicenseID of at least 1 and a
            // non-empty Password. With a serial number it needs a ProductID of at least 1 instead.
            // Any other combination sets error 9001 and returns an empty string, so callers must
            // treat "" as failure.
            if ((string.IsNullOrEmpty(this.SerialNumber) && ((this.LicenseID < 1) || string.IsNullOrEmpty(this.Password)))
                        || (!string.IsNullOrEmpty(this.SerialNumber) && (this.ProductID < 1)))
            {
                this.LastError = new com.garravan.Client.Licensing.LicenseError(9001);
                return "";
            }
            // Element order follows the steps below: the key ID first, then the request element
            // that all parameters are appended to.
            System.Xml.XmlDocument doc = com.garravan.Client.Utils.XmlHelper.CreateDocument(pg.kqn(82624));
            com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, pg.kqn(82208), this.EncryptionKey.EncryptionKeyID);
            System.Xml.XmlElement root = com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, pg.kqn(82224), "");
            // LicenseID and Password are always written, even when a serial number is used and
            // they hold 0 or "".
            com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, ref root, pg.kqn(82180), this.LicenseID);
            com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, ref root, pg.kqn(82206), this.Password);
            // Optional parameters are added only when set. An empty string or zero leaves the
            // element out rather than sending a blank value.
            if (!string.IsNullOrEmpty(this.SerialNumber))
                com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, ref root, pg.kqn(82199), this.SerialNumber);
            if ((this.ProductID != 0))
                com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, ref root, pg.kqn(82276), this.ProductID);
            if ((this.ProdOptionID != 0))
                com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, ref root, pg.kqn(82302), this.ProdOptionID);
            // UserCode1 and UserCode2 are always sent, and both default to 1000 when the caller
            // never sets them.
            com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, ref root, pg.kqn(82291), this.UserCode1);
            com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, ref root, pg.kqn(82245), this.UserCode2);
            if ((this.RequireRegistration == true))
                com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, ref root, pg.kqn(82271), pg.kqn(82347));
            if (!string.IsNullOrEmpty(this.InstallationName))
                com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, ref root, pg.kqn(82336), this.InstallationName);
            if (!string.IsNullOrEmpty(this.InstallationID))
                com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, ref root, pg.kqn(82318), this.InstallationID);
            // The timestamp is converted to UTC before formatting, so the sent value does not
            // depend on the local time zone.
            com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, ref root, pg.kqn(82326), System.DateTime.Now.ToUniversalTime().ToString(pg.kqn(82402)) + pg.kqn(82428));
            if (!string.IsNullOrEmpty(this.ProductVersion))
                com.garravan.Client.Utils.XmlHelper.AddNewElement(ref doc, ref root, pg.kqn(82420), this.ProductVersion);
            // Caller-supplied activation data is imported under the request element, after all
            // scalar parameters.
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
            // If the base class rejects the response, no fields are read, so InstallationID,
            // registration keys and license contents keep their prior values.
            if (base.ProcessResponse(ref response) == false)
                return false;
            // These reads overwrite the request-side InstallationID and registration keys with the
            // values the service returned.
            com.garravan.Client.Utils.XmlHelper.GetNodeValue(response, pg.kqn(82084), ref this.installationId);
            com.garravan.Client.Utils.XmlHelper.GetNodeValue(response, pg.kqn(82163), ref this.registrationKey1);
            com.garravan.Client.Utils.XmlHelper.GetNodeValue(response, pg.kqn(83761), ref this.registrationKey2);
            com.garravan.Client.Utils.XmlHelper.GetNodeValue(response, pg.kqn(83796), ref this.licenseFileContents);
            return true;
        }
    }
}
