using System;
using System.Xml;

using com.garravan.Client.License;
using com.garravan.Client.WebService;

namespace com.garravan.Client.Compatibility.ProtectionPLUS4 {
    /// <summary>
    ///  Represents the class for communicating with the GetRegData.aspx web 
    ///  form in ProtectionPLUS 4.x/5.x.
    /// </summary>
    public class GetRegData : AutomationClientWebFormCall {
        private int m_LicenseID;
        private string m_Password = "";
        private string m_CompanyName = "";
        private string m_ContactName = "";
        private string m_Email = "";
        private string m_Phone = "";
        private string m_UserDefinedString1 = "";
        private string m_UserDefinedString2 = "";
        private string m_UserDefinedString3 = "";
        private string m_UserDefinedString4 = "";
        private string m_UserDefinedString5 = "";

        /// <summary>
        ///  Creates a new instance of the object.
        /// </summary>
        /// <param name="url">Specifies the PP4/PP5 web site location.</param>
        public GetRegData(string url) : base(url, WebFormCallHttpMethod.Get) { }

        /// <summary>
        ///  Executes the web form call.
        /// </summary>
        /// <returns>True on success.</returns>
        public override bool CallWebForm() {
            // Sanity check the required fields.
            if (this.LicenseID < 1) {
                // Zero and negative IDs are both rejected, and nothing is sent.
                this.LastException = new ArgumentException("The license ID cannot be zero.");
                return false;
            }

            // Unlike the status call, a password is required here.
            if (string.IsNullOrEmpty(this.Password)) {
                this.LastException = new ArgumentException("You must set the Password property.");
                return false;
            }

            this.FormData.Add("LICENSE_ID", XmlConvert.ToString(this.LicenseID));
            this.FormData.Add("PASSWORD", this.Password);

        #pragma warning disable 618
            // RequestPage is changed in place. If it already contains the registration data path,
            // the appendage is added instead of the path.
            if (this.RequestPage.Contains(LicenseController.ProtectionPLUS5RegDataAppUrl)) {
                this.RequestPage = this.RequestPage + LicenseController.ProtectionPLUS5RegDataAppUrlAppendage + this.RequestWebService;
            } else {
                this.RequestPage = this.RequestPage + LicenseController.ProtectionPLUS5RegDataAppUrl + this.RequestWebService;
            }
        #pragma warning restore 618

            this.FormData.Clear();
            if (!base.CallWebForm()) {
                return false;
            }

            // The call succeeds if at least one of the tags below is found. Every field is
            // overwritten, and missing ones become "".
            bool receivedAllInfoSuccessfully = false;
            if (this.TryParseValueFromResponse("<COMPANY_NAME>", out this.m_CompanyName)) receivedAllInfoSuccessfully = true;
            if (this.TryParseValueFromResponse("<CONTACT_NAME>", out this.m_ContactName)) receivedAllInfoSuccessfully = true;
            if (this.TryParseValueFromResponse("<EMAIL>", out this.m_Email)) receivedAllInfoSuccessfully = true;
            if (this.TryParseValueFromResponse("<PHONE>", out this.m_Phone)) receivedAllInfoSuccessfully = true;
            if (this.TryParseValueFromResponse("<USER_DEFINED_STRING_1>", out this.m_UserDefinedString1)) receivedAllInfoSuccessfully = true;
            if (this.TryParseValueFromResponse("<USER_DEFINED_STRING_2>", out this.m_UserDefinedString2)) receivedAllInfoSuccessfully = true;
            if (this.TryParseValueFromResponse("<USER_DEFINED_STRING_3>", out this.m_UserDefinedString3)) receivedAllInfoSuccessfully = true;
            if (this.TryParseValueFromResponse("<USER_DEFINED_STRING_4>", out this.m_UserDefinedString4)) receivedAllInfoSuccessfully = true;
            if (this.TryParseValueFromResponse("<USER_DEFINED_STRING_5>", out this.m_UserDefinedString5)) receivedAllInfoSuccessfully = true;

            // Code 8 is set only when none of the registration tags could be read.
            if (!receivedAllInfoSuccessfully) {
                // This shouldn't happen if the response was generated from a well-behaved web server.
                this.AutomationClientErrorCode = 8;
                return false;
            }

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
        ///  Gets the company name.
        /// </summary>
        public string CompanyName {
            get { return this.m_CompanyName; }
        }

        /// <summary>
        ///  Gets the contact name.
        /// </summary>
        public string ContactName {
            get { return this.m_ContactName; }
        }

        /// <summary>
        ///  Gets the email address.
        /// </summary>
        public string Email {
            get { return this.m_Email; }
        }

        /// <summary>
        ///  Gets the phone number.
        /// </summary>
        public string Phone {
            get { return this.m_Phone; }
        }

        /// <summary>
        ///  Gets the user defined string 1.
        /// </summary>
        public string UserDefinedString1 {
            get { return this.m_UserDefinedString1; }
        }

        /// <summary>
        ///  Gets the user defined string 2.
        /// </summary>
        public string UserDefinedString2 {
            get { return this.m_UserDefinedString2; }
        }

        /// <summary>
        ///  Gets the user defined string 3.
        /// </summary>
        public string UserDefinedString3 {
            get { return this.m_UserDefinedString3; }
        }

        /// <summary>
        ///  Gets the user defined string 4.
        /// </summary>
        public string UserDefinedString4 {
            get { return this.m_UserDefinedString4; }
        }

        /// <summary>
        ///  Gets the user defined string 5.
        /// </summary>
        public string UserDefinedString5 {
            get { return this.m_UserDefinedString5; }
        }
    } //GetRegData
} //namespace
