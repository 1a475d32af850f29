using com.garravan.Client.Compatibility.ProtectionPLUS4;
using com.garravan.Client.WebService;
using System;
using System.Text;
using System.Xml;


namespace com.garravan.Client.Compatibility.ProtectionPLUS4
{
    /// <summary>
    /// Provides functionality for making registration data call.
    /// </summary>
    public class PostRegData : AutomationClientWebFormCall
    {
        private int mlLicenseID;
        private string msPassword;

        private string msCompanyName = "";
        private string msFirstName = "";
        private string msLastName = "";
        private string msAddress1 = "";
        private string msAddress2 = "";
        private string msCity = "";
        private string msStateProvince = "";
        private string msPostalCode = "";
        private string msCountry = "";
        private string msPhone = "";
        private string msFax = "";
        private string msEmail = "";

        private bool mbOverwrite;
        private bool mbNotifyProduct;
        private bool mbNotifyPartners;

        /// <summary>
        /// The license ID whose registration data is being updated.
        /// </summary>
        public int LicenseID
        {
            get { return mlLicenseID; }
            set { mlLicenseID = value; }
        }

        /// <summary>
        /// The password provided by GarraVan for updating registration data.
        /// </summary>
        public string Password
        {
            get { return msPassword; }
            set { msPassword = value; }
        }

        /// <summary>
        /// The company name on the license.
        /// </summary>
        public string CompanyName
        {
            get { return msCompanyName; }
            set { msCompanyName = value; }
        }

        /// <summary>
        /// The first name on the license.
        /// </summary>
        public string FirstName
        {
            get { return msFirstName; }
            set { msFirstName = value; }
        }

        /// <summary>
        /// The last name on the license.
        /// </summary>
        public string LastName
        {
            get { return msLastName; }
            set { msLastName = value; }
        }

        /// <summary>
        /// The first address field on the license.
        /// </summary>
        public string Address1
        {
            get { return msAddress1; }
            set { msAddress1 = value; }
        }

        /// <summary>
        /// The second address field on the license.
        /// </summary>
        public string Address2
        {
            get { return msAddress2; }
            set { msAddress2 = value; }
        }

        /// <summary>
        /// The city on the license.
        /// </summary>
        public string City
        {
            get { return msCity; }
            set { msCity = value; }
        }

        /// <summary>
        /// The state/province on the license.
        /// </summary>
        public string StateProvince
        {
            get { return msStateProvince; }
            set { msStateProvince = value; }
        }

        /// <summary>
        /// The postal code on the license.
        /// </summary>
        public string PostalCode
        {
            get { return msPostalCode; }
            set { msPostalCode = value; }
        }

        /// <summary>
        /// The country on the license.
        /// </summary>
        public string Country
        {
            get { return msCountry; }
            set { msCountry = value; }
        }

        /// <summary>
        /// The phone number on the license.
        /// </summary>
        public string Phone
        {
            get { return msPhone; }
            set { msPhone = value; }
        }

        /// <summary>
        /// The fax number on the license.
        /// </summary>
        public string Fax
        {
            get { return msFax; }
            set { msFax = value; }
        }

        /// <summary>
        /// The e-mail address on the license.
        /// </summary>
        public string Email
        {
            get { return msEmail; }
            set { msEmail = value; }
        }

        /// <summary>
        /// Indicates whether or not data should be overwritten
        /// </summary>
        public bool Overwrite
        {
            get { return mbOverwrite; }
            set { mbOverwrite = value; }
        }

        /// <summary>
        /// Indicates whether or not the registrant wants to receive product notifications.
        /// </summary>
        public bool NotifyProduct
        {
            get { return mbNotifyProduct; }
            set { mbNotifyProduct = value; }
        }

        /// <summary>
        /// Indicates whether or not the registrant wants to receive notifications from partners.
        /// </summary>
        public bool NotifyPartners
        {
            get { return mbNotifyPartners; }
            set { mbNotifyPartners = value; }
        }

        /// <summary>
        /// Constructs a new call.
        /// </summary>
        /// <param name="url">The URL of the call.</param>
        public PostRegData(string url)
            : base(url, WebFormCallHttpMethod.Post)
        {
        }

        /// <summary>
        /// Makes a call to the web service at the designated URL.
        /// </summary>
        /// <returns>true if the call succeeded; otherwise false. If the method returns false, LastException will be populated with the reason for the failure.</returns>
        public override bool CallWebForm()
        {
            // Checked before anything is added to Parameters, so a call rejected here sends
            // nothing and leaves LastException set with no AutomationClientErrorCode.
            if (mlLicenseID < 1)
            {
                this.LastException = new ArgumentException("LicenseID must be greater than zero.");
                return false;
            }

            // XmlConvert gives culture-invariant digits, so the server sees the same text whatever
            // the client's locale.
            Parameters.Add("LicenseID", XmlConvert.ToString(mlLicenseID));

            // A null or empty password stops the call. LicenseID has already been added to
            // Parameters by this point.
            if (string.IsNullOrEmpty(msPassword))
            {
                this.LastException = new ArgumentException("Password must be passed in.");
                return false;
            }

            Parameters.Add("Password", msPassword);

            // Optional fields that are null or empty are left out of the request entirely rather
            // than sent as empty values.
            if (!string.IsNullOrEmpty(msCompanyName))
                Parameters.Add("CompanyName", msCompanyName);

            if (!string.IsNullOrEmpty(msFirstName))
                Parameters.Add("FirstName", msFirstName);

            if (!string.IsNullOrEmpty(msLastName))
                Parameters.Add("LastName", msLastName);

            if (!string.IsNullOrEmpty(msAddress1))
                Parameters.Add("Address1", msAddress1);

            if (!string.IsNullOrEmpty(msAddress2))
                Parameters.Add("Address2", msAddress2);

            if (!string.IsNullOrEmpty(msCity))
                Parameters.Add("City", msCity);

            // The server's parameter name is "State", not "StateProvince".
            if (!string.IsNullOrEmpty(msStateProvince))
                Parameters.Add("State", msStateProvince);

            if (!string.IsNullOrEmpty(msPostalCode))
                Parameters.Add("PostalCode", msPostalCode);

            if (!string.IsNullOrEmpty(msCountry))
                Parameters.Add("Country", msCountry);

            if (!string.IsNullOrEmpty(msPhone))
                Parameters.Add("Phone", msPhone);

            if (!string.IsNullOrEmpty(msFax))
                Parameters.Add("Fax", msFax);

            if (!string.IsNullOrEmpty(msEmail))
                Parameters.Add("Email", msEmail);

            // Builds a 32-character string of '0' and '1'. Only Overwrite, NotifyProduct and
            // NotifyPartners set flags; every other position is always '0'.
            StringBuilder sb = new StringBuilder();

            // Flag 32 is written first and flag 1 last, so flag 1 is the rightmost character. For
            // example, Overwrite alone gives 31 zeros followed by "1", and NotifyProduct alone
            // gives "...010".
            for (int i = 32; i > 0; i--)
            {
                if ((1 == i && mbOverwrite) ||
                    (2 == i && mbNotifyProduct) ||
                    (3 == i && mbNotifyPartners))
                {
                    sb.Append('1');
                }
                else
                {
                    sb.Append('0');
                }
            }

            Parameters.Add("StandardFlags", sb.ToString());

            // A transport or base-level failure is returned as is, without setting an error code
            // here.
            if (!base.CallWebForm())
                return false;

            int lnErrorCode = 0;

            // A response with no parseable ReturnCode counts as a failure, even if the HTTP call
            // itself succeeded.
            if (!TryParseValueFromResponse("ReturnCode", out lnErrorCode))
            {
                this.AutomationClientErrorCode = (int)AutomationClientError.SWKERR_INVALID_SERVER_RESPONSE;
                return false;
            }

            // The server's nonzero ReturnCode is stored unchanged, so it is read as an
            // AutomationClientError value.
            if (lnErrorCode != 0)
            {
                this.AutomationClientErrorCode = lnErrorCode;
                return false;
            }

            return true;
        }
    }
}
