using com.garravan.Client.Licensing;
using com.garravan.Client.Utils;
using System;
using System.Xml;

namespace com.garravan.Client.WebService.XmlLicenseService
{
    /// <summary>
    /// Provides a client side implementation of the Update Check Web Service
    /// </summary>
    public class UpdateCheck : WebServiceCall
    {
        /// <summary>
        /// An enumeration that specifies the actions to take after attempting to check for updates
        /// </summary>
        public enum UpdateAction
        {
            /// <summary>
            /// No response received from server
            /// </summary>
            None,
            /// <summary>
            /// Download the update using FTP
            /// </summary>
            DownloadFtp,
            /// <summary>
            /// Download the update using HTTP
            /// </summary>
            DownloadHttp,
            /// <summary>
            /// Display the update screen so the user can check for updates
            /// </summary>
            Secure,
            /// <summary>
            /// Direct the user to a URL
            /// </summary>
            GoToUrl,
            /// <summary>
            /// Display the license update string in a message box
            /// </summary>
            DisplayMessage
        }

        private int m_nLicenseID;
        private string m_sPassword = String.Empty;
        private int m_nProductID;

        private string m_sProductName = String.Empty;
        /// <summary>
        /// Starts at the service's default output language, so a request passes the language check
        /// unless a caller sets this to null or empty.
        /// </summary>
        private string m_sLanguageCode = XmlWebService.c_sDefaultOutputLanguageCode;
        private bool m_bVerifyLicenseExpirationDate;

        private string m_sCurrentVersion = String.Empty;

        /// <summary>
        /// Stays Unknown until a response with a zero result code has been processed.
        /// </summary>
        private SOLOServerLicenseStatus m_eLicenseStatus = SOLOServerLicenseStatus.Unknown;
        private int m_nReplacedBy;
        private string m_sLicenseUpdate = String.Empty;
        private UpdateAction m_eActionToTake;

        private string m_sInformationUrl = String.Empty;
        private UpdateCheckDownloadUrl m_downloadUrl;
        private string m_sLatestVersion = String.Empty;
        private DateTime m_dtReleaseDate = DateTime.MinValue;
        private string m_sShortMessage = String.Empty;

        /// <summary>
        /// Initializes a new instance of the UpdateCheck class
        /// </summary>
        public UpdateCheck()
            : base(Resources.sIntWebSvcAction_UpdateCheck, Resources.sIntWebSvcDefault_UpdateCheck, new XmlLicenseService(), null)
        {
            // Both setters are overridden to force false, so these calls only clear the base
            // state; passing true would have no effect.
            UseEncryption = false;
            UseDigitalSignature = false;
        }

        /// <summary>
        /// The GarraVan generated unique identifier for the license
        /// </summary>
        public int LicenseID
        {
            get { return m_nLicenseID; }
            set { m_nLicenseID = value; }
        }

        /// <summary>
        /// The password for the license
        /// </summary>
        public string Password
        {
            get { return m_sPassword; }
            set { m_sPassword = value; }
        }

        /// <summary>
        /// The GarraVan generated unique identifier for the product
        /// </summary>
        public int ProductID
        {
            get { return m_nProductID; }
            set { m_nProductID = value; }
        }

        /// <summary>
        /// The name of the product as defined in the web portal
        /// </summary>
        public string ProductUpdateName
        {
            get { return m_sProductName; }
            set { m_sProductName = value; }
        }

        /// <summary>
        /// An ISO 3166 standard language code used to indicate what language text responses should be returned in
        /// </summary>
        public string LanguageCode
        {
            get { return m_sLanguageCode; }
            set { m_sLanguageCode = value; }
        }

        /// <summary>
        /// An indicator that controls whether to verify whether the license has reached its expiration date
        /// </summary>
        public bool VerifyLicenseExpirationDate
        {
            get { return m_bVerifyLicenseExpirationDate; }
            set { m_bVerifyLicenseExpirationDate = value; }
        }

        /// <summary>
        /// The license's current application version number
        /// </summary>
        public string CurrentVersion
        {
            get { return m_sCurrentVersion; }
            set { m_sCurrentVersion = value; }
        }

        /// <summary>
        /// An integer indicating what action should be taken on the license based on the server's analysis
        /// </summary>
        /// <remarks>This property is obsolete</remarks>
        public SOLOServerLicenseStatus LicenseStatus
        {
            get { return m_eLicenseStatus; }
        }

        /// <summary>
        /// An indicator specifying that the license is no longer supported by the phone home service and that there is a replacement license available
        /// </summary>
        public int ReplacedBy
        {
            get { return m_nReplacedBy; }
        }

        /// <summary>
        /// A string containing a new application release version number and notes about what is included in the release
        /// </summary>
        public string LicenseUpdate
        {
            get { return m_sLicenseUpdate; }
        }

        /// <summary>
        /// An indicator specifying what action to take based on the server's response to the update check
        /// </summary>
        public UpdateAction ActionToTake
        {
            get { return m_eActionToTake; }
        }

        /// <summary>
        /// A URL that directs the user to the company's web site
        /// </summary>
        /// <remarks>This property is obsolete</remarks>
        public string InformationUrl
        {
            get { return m_sInformationUrl; }
        }

        /// <summary>
        /// A UpdateCheckDownloadUrl object containing information about the host, port, path, username and password to be used to download an update
        /// </summary>
        public UpdateCheckDownloadUrl DownloadUrl
        {
            get { return m_downloadUrl; }
        }

        /// <summary>
        /// A string containing the application version number of the latest release available on the server
        /// </summary>
        public string LatestVersion
        {
            get { return m_sLatestVersion; }
        }

        /// <summary>
        /// A datetime value indicating the date that the latest release on the server was made available
        /// </summary>
        public DateTime ReleaseDate
        {
            get { return m_dtReleaseDate; }
        }

        /// <summary>
        /// An abbreviated message that can be displayed when there are multiple license of this product
        /// </summary>
        public string ShortMessage
        {
            get { return m_sShortMessage; }
        }

        #region WebServiceCall Members
        /// <summary>
        /// Gets or sets an indicator specifying whether encryption is supported and enabled
        /// </summary>
        public override bool UseEncryption
        {
            get
            {
                // Always false whatever was assigned, so this call is never encrypted.
                return false;
            }
            // ReSharper disable once ValueParameterNotUsed
            set
            {
                // The value passed in is ignored on purpose; the base flag is pinned to false so
                // base logic sees the same answer as this getter.
                base.UseEncryption = false;
            }
        }

        /// <summary>
        /// Gets or sets an indicator specifying whether digital signatures are supported and enabled
        /// </summary>
        public override bool UseDigitalSignature
        {
            get
            {
                // Always false whatever was assigned, so this call is never signed.
                return false;
            }
            // ReSharper disable once ValueParameterNotUsed
            set
            {
                // The value passed in is ignored, keeping the base flag in step with the getter.
                base.UseDigitalSignature = false;
            }
        }

        /// <summary>
        /// Produces the plain text XML request used to invoke the web service
        /// </summary>
        /// <returns>Returns the plain text XML request</returns>
        public override string GeneratePlainTextRequest()
        {
            // Valid parameters?
            if ((m_nLicenseID < 1 && m_nProductID < 1) || String.IsNullOrEmpty(m_sProductName) || String.IsNullOrEmpty(m_sLanguageCode) || String.IsNullOrEmpty(m_sCurrentVersion))
            {
                // On invalid input the error is recorded and an empty string returned instead of
                // throwing; callers must check for the empty request. A license ID or a product ID
                // is enough, but product name, language code and current version are all required.
                LastError = new LicenseError(9001);
                return "";
            }

            // Create the XML document
            XmlDocument xml = XmlHelper.CreateDocument(XmlConstants.c_sRootNode_UpdateRequest);
            // Optional elements are written only when set, so a zero or negative ID or an empty
            // password never reaches the server.
            if (m_nLicenseID > 0) XmlHelper.AddNewElement(ref xml, XmlConstants.c_sNode_LicenseID, m_nLicenseID);
            if (!String.IsNullOrEmpty(m_sPassword)) XmlHelper.AddNewElement(ref xml, XmlConstants.c_sNode_Password, m_sPassword);
            if (m_nProductID > 0) XmlHelper.AddNewElement(ref xml, XmlConstants.c_sNode_ProductID, m_nProductID);

            XmlHelper.AddNewElement(ref xml, XmlConstants.c_sNode_DerivedProductName, m_sProductName);
            XmlHelper.AddNewElement(ref xml, XmlConstants.c_sNode_RequestOutputLanguage, m_sLanguageCode);
            // bool.ToString gives "True" or "False" with a capital first letter, which is the form
            // the server receives.
            XmlHelper.AddNewElement(ref xml, XmlConstants.c_sNode_VerifyLicenseExpirationDate, m_bVerifyLicenseExpirationDate.ToString());
            XmlHelper.AddNewElement(ref xml, XmlConstants.c_sNode_CurrentVersion, m_sCurrentVersion);

            return xml.OuterXml;
        }

        /// <summary>
        /// Processes the response from the web service
        /// </summary>
        /// <param name="response">The response from the web service</param>
        /// <returns>Returns a boolean indicating whether the process was successful</returns>
        public override bool ProcessResponse(ref XmlNode response)
        {
            // A badly formed response stops processing before any result property is touched, so
            // earlier values survive.
            if (!ValidateWebServiceResponseFormat(response))
            {
                return false;
            }

            // Get the response
            XmlDocument responseXmlDoc = new XmlDocument();
            // Clearing the resolver stops DTDs and external entities in the reply from being
            // fetched while loading.
            responseXmlDoc.XmlResolver = null;
            responseXmlDoc.LoadXml(response.OuterXml);
            // Stored on the base so callers can still read the raw reply after parsing.
            WebServiceResponse = responseXmlDoc.DocumentElement;

            // Check results
            int nResultCode = 0;
            XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_ResultCode, ref nResultCode);
            ResultCode = nResultCode;
            // Any non-zero code is a server-side failure; the status, action and download fields
            // are left as they were.
            if (nResultCode != 0)
            {
                LastError = new LicenseError(9102, nResultCode, new Exception(Resources.sResult_Prefix + nResultCode));
                return false;
            }

            // Get license update status
            string sTemp = String.Empty;
            XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_LicenseUpdateStatus, ref sTemp);
            m_eLicenseStatus = ParseSOLOServerStatus(sTemp);

            // Get the action to take
            sTemp = String.Empty;
            XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_UpdateAction, ref sTemp);
            // An empty or unknown action string maps to None.
            m_eActionToTake = ParseActionString(sTemp);

            sTemp = String.Empty;
            XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_DownloadUrl, ref sTemp);
            // Always built, even from an empty string, so DownloadUrl is never null after a
            // successful response.
            m_downloadUrl = new UpdateCheckDownloadUrl(sTemp);

            // Get return data
            XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_ReplacedBy, ref m_nReplacedBy);
            XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_LicenseUpdate, ref m_sLicenseUpdate);
            XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_InformationUrl, ref m_sInformationUrl);
            XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_LatestVersion, ref m_sLatestVersion);
            XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_ReleaseDate, ref m_dtReleaseDate);
            XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_ShortMessage, ref m_sShortMessage);

            return true;
        }
        #endregion

        private static UpdateAction ParseActionString(string actionString)
        {
            // Trimmed and upper-cased, so the Resources constants must be upper case to match; for
            // example " http " matches only an upper-case HTTP constant.
            switch (actionString.Trim().ToUpperInvariant())
            {
            case Resources.sUpdateAction_DownloadFtp:
                return UpdateAction.DownloadFtp;
            case Resources.sUpdateAction_DownloadHttp:
                return UpdateAction.DownloadHttp;
            case Resources.sUpdateAction_Secure:
                return UpdateAction.Secure;
            case Resources.sUpdateAction_GoToURL:
                return UpdateAction.GoToUrl;
            case Resources.sUpdateAction_DisplayMessage:
                return UpdateAction.DisplayMessage;
            default:
                return UpdateAction.None;
            }
        }
    }
}
