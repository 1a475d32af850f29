using System;
using System.Xml;

using com.garravan.Client.License;
using com.garravan.Client.WebService;

namespace com.garravan.Client.Compatibility.ProtectionPLUS4 {
    /// <summary>
    ///  Represents the class for communicating with the GetTcData.aspx web 
    ///  form in ProtectionPLUS 4.x/5.x.
    /// </summary>
    public class GetTcData : AutomationClientWebFormCall {
        private int m_LicenseID;
        private string m_Password = "";
        private int m_ProductID;
        private int m_ProductOptionID;
        private int m_UserCode1;
        private int m_UserCode2;
        private int m_ActivationCode1;
        private int m_ActivationCode2;
        private string m_LicenseUpdate = "";

        /// <summary>
        ///  Creates a new instance of the object.
        /// </summary>
        /// <param name="url">Specifies the PP4/PP5 web site location.</param>
        public GetTcData(string url) : base(url, WebFormCallHttpMethod.Get) { }

        /// <summary>
        ///  Executes the web form call.
        /// </summary>
        /// <returns>True on success.</returns>
        public override bool CallWebForm() {
            // Sanity check the required fields.
            if (this.LicenseID < 1) {
                // Zero and negative values are rejected for the license ID and both user codes,
                // and nothing is sent.
                this.LastException = new ArgumentException("The license ID cannot be zero.");
                return false;
            }

            if (string.IsNullOrEmpty(this.Password)) {
                this.LastException = new ArgumentException("You must set the Password property.");
                return false;
            }

            if (this.UserCode1 < 1) {
                this.LastException = new ArgumentException("The first user code cannot be zero.");
                return false;
            }

            if (this.UserCode2 < 1) {
                this.LastException = new ArgumentException("The second user code cannot be zero.");
                return false;
            }

            this.FormData.Add("LICENSE_ID", XmlConvert.ToString(this.LicenseID));
            this.FormData.Add("PASSWORD", this.Password);
            this.FormData.Add("USER_CODE_1", XmlConvert.ToString(this.UserCode1));
            this.FormData.Add("USER_CODE_2", XmlConvert.ToString(this.UserCode2));
            // Product and option IDs are sent only when they are positive.
            if (this.ProductID > 0) {
                this.FormData.Add("PRODUCT_ID", XmlConvert.ToString(this.ProductID));
            }

            if (this.ProductOptionID > 0) {
                this.FormData.Add("PRODUCT_OPTION_ID", XmlConvert.ToString(this.ProductOptionID));
            }

            #pragma warning disable 618
            // RequestPage is changed in place. If it already contains the activation data path,
            // the appendage is added instead of the path.
            if (this.RequestPage.Contains(LicenseController.ProtectionPLUS5TcDataAppUrl)) {
                this.RequestPage = this.RequestPage + LicenseController.ProtectionPLUS5TcDataAppUrlAppendage + this.RequestWebService;
            } else {
                this.RequestPage = this.RequestPage + LicenseController.ProtectionPLUS5TcDataAppUrl + this.RequestWebService;
            }
            #pragma warning restore 618

            this.FormData.Clear();

            bool callIsOk = base.CallWebForm();

            // Checked before the call result, so an invalid-license response reports code 7 even
            // when the call also failed. This replaces any ERROR_ID code set by the base call.
            if (this.Response.Contains("<INVALID_LICENSE_TAG>")) {
                this.AutomationClientErrorCode = 7;
                return false;
            }

            if (!callIsOk) return false;

            // The first activation code is required, and its absence is reported as code 8. The
            // second code and the license update are optional and default to 0 and "".
            if (!this.TryParseValueFromResponse("<ACTIVATION_CODE_1>", out this.m_ActivationCode1)) {
                // This shouldn't happen if the response was generated from a well-behaved web server.
                this.AutomationClientErrorCode = 8;
                return false;
            }

            this.TryParseValueFromResponse("<ACTIVATION_CODE_2>", out this.m_ActivationCode2);
            this.TryParseValueFromResponse("<LICENSE_UPDATE>", out this.m_LicenseUpdate);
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
        ///  Gets or sets the product option id.
        /// </summary>
        public int ProductOptionID {
            get { return this.m_ProductOptionID; }
            set { this.m_ProductOptionID = value; }
        }

        /// <summary>
        ///  Gets or sets the first user code.
        /// </summary>
        public int UserCode1 {
            get { return this.m_UserCode1; }
            set { this.m_UserCode1 = value; }
        }

        /// <summary>
        ///  Gets or sets the second user code.
        /// </summary>
        public int UserCode2 {
            get { return this.m_UserCode2; }
            set { this.m_UserCode2 = value; }
        }

        /// <summary>
        ///  Gets the first activation code.
        /// </summary>
        public int ActivationCode1 {
            get { return this.m_ActivationCode1; }
        }

        /// <summary>
        ///  Gets the second activation code.
        /// </summary>
        public int ActivationCode2 {
            get { return this.m_ActivationCode2; }
        }

        /// <summary>
        ///  Gets the license update.
        /// </summary>
        public string LicenseUpdate {
            get { return this.m_LicenseUpdate; }
        }
    } //GetTcData
} //namespace
