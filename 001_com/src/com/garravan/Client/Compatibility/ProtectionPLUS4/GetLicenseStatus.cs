using System;
using System.Xml;

using com.garravan.Client.License;
using com.garravan.Client.WebService;

namespace com.garravan.Client.Compatibility.ProtectionPLUS4 {
    /// <summary>
    ///  Represents the class for communicating with the GetLicenseStatus.aspx web 
    ///  form in ProtectionPLUS 4.x/5.x.
    /// </summary>
    public class GetLicenseStatus : AutomationClientWebFormCall {
        private int m_LicenseID;
        private string m_Password = "";
        private int m_ProductID;
        private string m_Status = "";
        private int m_ReplacedBy;
        private string m_LicenseUpdate = "";

        /// <summary>
        ///  Creates a new instance of the object.
        /// </summary>
        /// <param name="url">Specifies the PP4/PP5 web site location.</param>
        public GetLicenseStatus(string url) : base(url, WebFormCallHttpMethod.Get) { }

        /// <summary>
        ///  Executes the web form call.
        /// </summary>
        /// <returns>True on success.</returns>
        public override bool CallWebForm() {
            // Zero and negative IDs are both rejected before any request is made.
            if (this.LicenseID < 1) {
                this.LastException = new ArgumentException("The license ID cannot be zero.");
                return false;
            }

            this.FormData.Add("LICENSE_ID", XmlConvert.ToString(this.LicenseID));
            if (!string.IsNullOrEmpty(this.Password)) {
                this.FormData.Add("PASSWORD", this.Password);
            }

            if (this.ProductID > 0) {
                this.FormData.Add("PRODUCT_ID", XmlConvert.ToString(this.ProductID));
            }

        #pragma warning disable 618
            // RequestPage is changed in place. If it already contains the status path, the
            // appendage is added instead of the path.
            if (this.RequestPage.Contains(LicenseController.ProtectionPLUS5XmlStatusRequestAppUrl)) {
                this.RequestPage = this.RequestPage + LicenseController.ProtectionPLUS5XmlStatusRequestAppUrlAppendage + this.RequestWebService;
            } else {
                this.RequestPage = this.RequestPage + LicenseController.ProtectionPLUS5XmlStatusRequestAppUrl + this.RequestWebService;
            }
        #pragma warning restore 618

            this.FormData.Clear();
            if (!base.CallWebForm()) {
                return false;
            }

            // Passing the field as an out argument overwrites it on every call, so a failed parse
            // leaves Status as "". Code 8 means the response had no usable status.
            if (!this.TryParseValueFromResponse("<STATUS_TAG>", out this.m_Status)) {
                // This shouldn't happen if the response was generated from a well-behaved web server.
                this.AutomationClientErrorCode = 8;
                return false;
            }

            // The replacement license and the update text are optional. A missing tag leaves 0 or
            // "".
            this.TryParseValueFromResponse("<REPLACED_BY_TAG>", out this.m_ReplacedBy);
            this.TryParseValueFromResponse("<LICENSE_UPDATE", out this.m_LicenseUpdate);
            return true;
        }

        /// <summary>
        ///  Gets or sets the license id.
        /// </summary>
        public int LicenseID {
            get { return this.m_LicenseID; }
            set { this.m_LicenseID = value; }
        }

        /// <summary>
        ///  Gets or sets the password.
        /// </summary>
        public string Password {
            get { return this.m_Password; }
            set { this.m_Password = value; }
        }

        /// <summary>
        ///  Gets or sets the product id.
        /// </summary>
        public int ProductID {
            get { return this.m_ProductID; }
            set { this.m_ProductID = value; }
        }

        /// <summary>
        ///  Gets the status.
        /// </summary>
        public string Status {
            get { return this.m_Status; }
        }

        /// <summary>
        ///  Gets the 'license replaced by' info.
        /// </summary>
        public int ReplacedBy {
            get { return this.m_ReplacedBy; }
        }

        /// <summary>
        ///  Gets the license update.
        /// </summary>
        public string LicenseUpdate {
            get { return this.m_LicenseUpdate; }
        }
    } //GetLicenseStatus
} //namespace
