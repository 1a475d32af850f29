using System;
using System.Xml;

using com.garravan.Client.WebService;

namespace com.garravan.Client.Compatibility.ProtectionPLUS4 {
    /// <summary>
    ///  Represents the class for communicating with the PostEvalData.aspx web 
    ///  form in ProtectionPLUS 4.x/5.x.
    /// </summary>
    public class PostEvalData : AutomationClientWebFormCall {
        /// <summary>
        /// Unset fields stay "" or 0, and those values are treated as absent when the request is
        /// built.
        /// </summary>
        private int m_ProductID;
        private string m_CompanyName = "";
        private int m_DistributorID;
        private string m_Email = "";
        private string m_FirstName = "";
        private string m_LastName = "";
        private string m_Address1 = "";
        private string m_Address2 = "";
        private string m_City = "";
        private string m_StateProvince = "";
        private string m_PostalCode = "";
        private string m_Country = "";
        private string m_Phone = "";
        private string m_Source = "";
        private string m_UserDefinedString1 = "";
        private string m_UserDefinedString2 = "";
        private string m_UserDefinedString3 = "";
        private string m_UserDefinedString4 = "";
        private string m_UserDefinedString5 = "";
        private string m_UserDefinedString6 = "";
        private string m_UserDefinedString7 = "";
        private int m_RegistrationID;

        /// <summary>
        ///  Creates a new instance of the object.
        /// </summary>
        /// <param name="url">Specifies the PP4/PP5 web site location.</param>
        public PostEvalData(string url) : base(url, WebFormCallHttpMethod.Post) { }

        /// <summary>
        ///  Executes the web form call.
        /// </summary>
        /// <returns>True on success.</returns>
        public override bool CallWebForm() {
            // Form entries are added before validation, so a rejected call returns with the
            // entries added so far still in FormData.
            this.FormData.Add("Content-Type", "application/x-www-form-urlencoded");

            // Sanity check the required fields.
            if (this.ProductID < 1) {
                this.LastException = new ArgumentException("The product ID cannot be zero.");
                return false;
            }
            this.FormData.Add("PRODUCT_ID", XmlConvert.ToString(this.ProductID));

            // An email that is null or empty stops the call before anything is sent.
            if (string.IsNullOrEmpty(this.Email)) {
                this.LastException = new ArgumentException("You must set the Email property.");
                return false;
            }

            // Add the optional properties that are not nullable.
            this.FormData.Add("EMAIL", this.Email);
            // Optional text fields are sent only when they are non-empty. Fields left at "" are
            // omitted from the post, not sent as blanks.
            if (!string.IsNullOrEmpty(this.CompanyName)) this.FormData.Add("COMPANY_NAME", this.CompanyName);
            // The distributor ID is sent only when it is positive. Zero means none.
            if (this.DistributorID > 0) this.FormData.Add("DISTRIBUTOR_ID", XmlConvert.ToString(this.DistributorID));
            if (!string.IsNullOrEmpty(this.FirstName)) this.FormData.Add("FIRST_NAME", this.FirstName);
            if (!string.IsNullOrEmpty(this.LastName)) this.FormData.Add("LAST_NAME", this.LastName);
            if (!string.IsNullOrEmpty(this.Address1)) this.FormData.Add("ADDRESS_1", this.Address1);
            if (!string.IsNullOrEmpty(this.Address2)) this.FormData.Add("ADDRESS_2", this.Address2);
            if (!string.IsNullOrEmpty(this.City)) this.FormData.Add("CITY", this.City);
            if (!string.IsNullOrEmpty(this.StateProvince)) this.FormData.Add("STATE_PROV", this.StateProvince);
            if (!string.IsNullOrEmpty(this.PostalCode)) this.FormData.Add("POSTAL_CODE", this.PostalCode);
            if (!string.IsNullOrEmpty(this.Country)) this.FormData.Add("COUNTRY", this.Country);
            if (!string.IsNullOrEmpty(this.Phone)) this.FormData.Add("PHONE", this.Phone);
            if (!string.IsNullOrEmpty(this.Source)) this.FormData.Add("SOURCE", this.Source);
            if (!string.IsNullOrEmpty(this.UserDefinedString1)) this.FormData.Add("USER_DEFINED_STRING_1", this.UserDefinedString1);
            if (!string.IsNullOrEmpty(this.UserDefinedString2)) this.FormData.Add("USER_DEFINED_STRING_2", this.UserDefinedString2);
            if (!string.IsNullOrEmpty(this.UserDefinedString3)) this.FormData.Add("USER_DEFINED_STRING_3", this.UserDefinedString3);
            if (!string.IsNullOrEmpty(this.UserDefinedString4)) this.FormData.Add("USER_DEFINED_STRING_4", this.UserDefinedString4);
            if (!string.IsNullOrEmpty(this.UserDefinedString5)) this.FormData.Add("USER_DEFINED_STRING_5", this.UserDefinedString5);
            if (!string.IsNullOrEmpty(this.UserDefinedString6)) this.FormData.Add("USER_DEFINED_STRING_6", this.UserDefinedString6);
            if (!string.IsNullOrEmpty(this.UserDefinedString7)) this.FormData.Add("USER_DEFINED_STRING_7", this.UserDefinedString7);

            // Sent as a POST, as chosen in the constructor. A failed call, or a response with an
            // ERROR_ID, returns false before any parsing.
            if (!base.CallWebForm()) {
                return false;
            }

            // A registration ID must be present and numeric. Otherwise the call fails with code 8
            // and RegistrationID is left at 0.
            if (!this.TryParseValueFromResponse("<REGISTRATION_ID>", out this.m_RegistrationID)) {
                // This shouldn't happen if the response was generated from a well-behaved web server.
                this.AutomationClientErrorCode = 8;
                return false;
            }

            return true;
        }

        /// <summary>
        ///  Gets or sets the product ID.
        /// </summary>
        public int ProductID {
            // Must be positive, or CallWebForm fails without sending.
            get { return this.m_ProductID; }
            set { this.m_ProductID = value; }
        }

        /// <summary>
        ///  Gets or sets the company name.
        /// </summary>
        public string CompanyName {
            get { return this.m_CompanyName; }
            set { this.m_CompanyName = value; }
        }

        /// <summary>
        ///  Gets or sets the distributor ID.
        /// </summary>
        public int DistributorID {
            get { return this.m_DistributorID; }
            set { this.m_DistributorID = value; }
        }

        /// <summary>
        ///  Gets or sets the email address.
        /// </summary>
        public string Email {
            // Required by CallWebForm, which fails without sending when this is null or empty.
            get { return this.m_Email; }
            set { this.m_Email = value; }
        }

        /// <summary>
        ///  Gets or sets the first name.
        /// </summary>
        public string FirstName {
            get { return this.m_FirstName; }
            set { this.m_FirstName = value; }
        }

        /// <summary>
        ///  Gets or sets the last name.
        /// </summary>
        public string LastName {
            get { return this.m_LastName; }
            set { this.m_LastName = value; }
        }

        /// <summary>
        ///  Gets or sets the first part of street address.
        /// </summary>
        public string Address1 {
            get { return this.m_Address1; }
            set { this.m_Address1 = value; }
        }

        /// <summary>
        ///  Gets or sets the second part of street address.
        /// </summary>
        public string Address2 {
            get { return this.m_Address2; }
            set { this.m_Address2 = value; }
        }

        /// <summary>
        ///  Gets or sets the city.
        /// </summary>
        public string City {
            get { return this.m_City; }
            set { this.m_City = value; }
        }

        /// <summary>
        ///  Gets or sets the state / province.
        /// </summary>
        public string StateProvince {
            get { return this.m_StateProvince; }
            set { this.m_StateProvince = value; }
        }

        /// <summary>
        ///  Gets or sets the postal code.
        /// </summary>
        public string PostalCode {
            get { return this.m_PostalCode; }
            set { this.m_PostalCode = value; }
        }

        /// <summary>
        ///  Gets or sets the country.
        /// </summary>
        public string Country {
            get { return this.m_Country; }
            set { this.m_Country = value; }
        }

        /// <summary>
        ///  Gets or sets the phone number.
        /// </summary>
        public string Phone {
            get { return this.m_Phone; }
            set { this.m_Phone = value; }
        }

        /// <summary>
        ///  Gets or sets the source where the product was acquired.
        /// </summary>
        public string Source {
            // Sent as SOURCE only when it is non-empty.
            get { return this.m_Source; }
            set { this.m_Source = value; }
        }

        /// <summary>
        ///  Gets or sets user defined string 1.
        /// </summary>
        public string UserDefinedString1 {
            get { return this.m_UserDefinedString1; }
            set { this.m_UserDefinedString1 = value; }
        }

        /// <summary>
        ///  Gets or sets user defined string 2.
        /// </summary>
        public string UserDefinedString2 {
            get { return this.m_UserDefinedString2; }
            set { this.m_UserDefinedString2 = value; }
        }

        /// <summary>
        ///  Gets or sets user defined string 3.
        /// </summary>
        public string UserDefinedString3 {
            get { return this.m_UserDefinedString3; }
            set { this.m_UserDefinedString3 = value; }
        }

        /// <summary>
        ///  Gets or sets user defined string 4.
        /// </summary>
        public string UserDefinedString4 {
            get { return this.m_UserDefinedString4; }
            set { this.m_UserDefinedString4 = value; }
        }

        /// <summary>
        ///  Gets or sets user defined string 5.
        /// </summary>
        public string UserDefinedString5 {
            get { return this.m_UserDefinedString5; }
            set { this.m_UserDefinedString5 = value; }
        }

        /// <summary>
        ///  Gets or sets user defined string 6.
        /// </summary>
        public string UserDefinedString6 {
            get { return this.m_UserDefinedString6; }
            set { this.m_UserDefinedString6 = value; }
        }

        /// <summary>
        ///  Gets or sets user defined string 7.
        /// </summary>
        public string UserDefinedString7 {
            get { return this.m_UserDefinedString7; }
            set { this.m_UserDefinedString7 = value; }
        }

        /// <summary>
        ///  Gets the registration id.
        /// </summary>
        public int RegistrationID {
            // Set only by CallWebForm from the response. It stays 0 until a call succeeds and is
            // reset to 0 when parsing fails.
            get { return this.m_RegistrationID; }
        }
    } //PostEvalData
} //namespace
