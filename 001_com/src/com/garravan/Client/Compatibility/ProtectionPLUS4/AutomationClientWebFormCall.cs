using System;

using com.garravan.Client.WebService;
#pragma warning disable CS1591

namespace com.garravan.Client.Compatibility.ProtectionPLUS4 {
    /// <summary>
    ///  Represents a base class for communicating with the GetLicenseStatus.aspx web 
    ///  form in ProtectionPLUS 4.x/5.x.
    /// </summary>
    public abstract class AutomationClientWebFormCall : WebFormCall {
        /// <summary>
        /// Set from an ERROR_ID tag in the response, or by subclasses, which use 7 and 8. It is not
        /// reset at the start of a call.
        /// </summary>
        private int m_AutomationClientErrorCode;

        /// <summary>
        ///  Creates a new instance of the object.
        /// </summary>
        /// <param name="url">Specifies the PP4/PP5 web site location.</param>
        /// <param name="method">Specifies what HTTP method to use when communicating with the website.</param>
        public AutomationClientWebFormCall(string url, WebFormCallHttpMethod method) : base(url, method) { }

        /// <summary>
        ///  Gets or sets the automation client error code.
        /// </summary>
        public int AutomationClientErrorCode {
            get { return m_AutomationClientErrorCode; }
            set { m_AutomationClientErrorCode = value; }
        }

        /// <summary>
        ///  Executes the web form call.
        /// </summary>
        /// <returns>True on success.</returns>
        public override bool CallWebForm() {
            // The base result can be overridden below. A response that carries an ERROR_ID counts
            // as a failure even when the HTTP call itself succeeded.
            bool callWasSuccessful = base.CallWebForm();

            // Look for an error code in the response.
            int resultCode = 0;
            // Only an ERROR_ID that parses as an integer is counted. A non-numeric value leaves
            // the result unchanged.
            if (this.TryParseValueFromResponse("<ERROR_ID>", out resultCode)) {
                this.AutomationClientErrorCode = resultCode;
                callWasSuccessful = false;
            }

            return callWasSuccessful;
        }

        /// <summary>
        ///  Parses the value of a custom field using the search string as a reference.
        /// </summary>
        /// <param name="searchString">Specifies the search string in the response.</param>
        /// <param name="value">Receives the parsed value.</param>
        /// <returns>True if successful.</returns>
        public bool TryParseValueFromResponse(string searchString, out string value) {
            bool retVal = false;
            value = "";

            try {
                // The tag is matched case-insensitively, and only its first occurrence counts.
                int resultStartIndex = this.Response.IndexOf(searchString, StringComparison.OrdinalIgnoreCase);
                if (-1 != resultStartIndex) {
                    // The value is read from just after the tag, trimmed, up to the first '<' or
                    // '"'. Example: "<STATUS_TAG> Active </STATUS_TAG>" gives "Active".
                    string resultEnd = this.Response.Substring(resultStartIndex + searchString.Length);
                    if (!string.IsNullOrEmpty(resultEnd)) {
                        resultEnd = resultEnd.Trim();
                        int resultLength = 0;
                        foreach (char letter in resultEnd.ToCharArray()) {
                            if ('<' == letter || '\"' == letter) {
                                break;
                            }

                            resultLength++;
                        }

                        // A tag followed directly by '<' or '"' yields no value and returns false
                        // with value left as "".
                        if (resultLength > 0) {
                            value = resultEnd.Substring(0, resultLength).Trim();
                            retVal = true;
                        }
                    }
                }
            } catch (Exception ex) {
                // Any failure, for example with no response text, is stored in LastException and
                // returned as false instead of being thrown.
                this.LastException = ex;
            }

            return retVal;
        }

        /// <summary>
        ///  Parses the value of a custom field using the search string as a reference.
        /// </summary>
        /// <param name="searchString">Specifies the search string in the response.</param>
        /// <param name="value">Receives the parsed value.</param>
        /// <returns>True if successful.</returns>
        public bool TryParseValueFromResponse(string searchString, out int value) {
            bool retVal = false;
            value = 0;
            string stringValue;
            if (this.TryParseValueFromResponse(searchString, out stringValue)) {
                // The integer follows int.TryParse rules. Example: "1234" gives 1234, while "12.5"
                // fails and leaves value at 0.
                retVal = int.TryParse(stringValue, out value);
            }

            return retVal;
        }
    } //AutomationClientWebFormCall
} //namespace
