/*
 * Builds the XML request for network floating license session calls and keeps a copy of each
 * response before the shared processing runs. The call type given to the constructor is also
 * passed to the base as the web method name, and it decides which fields GeneratePlainTextRequest
 * writes: OpenSession sends the license ID, password and optional computer name, while every other
 * type sends the session ID plus elements specific to that type. ProcessResponse copies the
 * response into CertificateDocument before the base decrypts and validates it, so Certificate is
 * built from the document as it arrived.
 */
using com.garravan.Client.Licensing;
using com.garravan.Client.Licensing.Network;
using com.garravan.Client.Utils;
using System;
using System.Xml;

namespace com.garravan.Client.WebService.XmlNetworkFloatingService
{
    public abstract class NetworkFloatingServiceCall : WebServiceCall
    {
        public enum NetworkFloatingServiceCallType
        {
            OpenSession
            , PollSession
            , CloseSession
            , CheckinSession
            , CheckoutSession
        }

        #region private data
        /// <summary>
        /// The constructor overwrites this default, so the initial PollSession value is never used.
        /// </summary>
        NetworkFloatingServiceCallType callType = NetworkFloatingServiceCallType.PollSession;
        int licenseID = 0;
        string password = "";
        string sessionID = "";
        string certificatePath = "";
        string computerName = string.Empty;
        /// <summary>
        /// Sent only on CheckoutSession requests, as XmlCheckoutDuration.
        /// </summary>
        decimal checkoutDuration = 0;
        XmlDocument activationDocument;
        XmlDocument certificateDocument;
        /// <summary>
        /// Only affects CheckinSession: CheckoutSession and PollSession always send the certificate
        /// path, and OpenSession and CloseSession never do.
        /// </summary>
        bool alwaysIncludeCertPath;
        #endregion

        #region properties
        public int LicenseID {
            get { return licenseID; }
            set { licenseID = value; }
        }

        public string Password {
            get { return password; }
            set { password = value; }
        }

        public string SessionID {
            set { sessionID = value; }
            get { return sessionID; }
        }

        public string ComputerName {
            get { return computerName; }
            set { computerName = value; }
        }


        /// <summary>
        /// Gets or sets the number of seconds requested to checkout from the network. The requested wait is for an
        /// OpenSession only. Note that the service may grant less wait if the maximum daemon session time is set.
        /// </summary>
        public decimal RequestedCheckoutDuration {
            set { checkoutDuration = value; }
            get { return checkoutDuration; }
        }

        public string CertificatePath {
            set { certificatePath = value; }
            get { return certificatePath; }
        }

        /// <summary>
        /// Gets or sets the optional activation data a developer has generated previously. The
		/// <see cref="XmlDocument"/> passed in will be included in the web service request.
        /// </summary>
        public XmlDocument ActivationData {
            set { activationDocument = value; }
            get { return activationDocument; }
        }

        public bool AlwaysIncludeCertificatePath {
            set { alwaysIncludeCertPath = value; }
            get { return alwaysIncludeCertPath; }
        }

        public XmlDocument CertificateDocument {
            get { return certificateDocument; }
        }

        /// <summary>
        /// A new certificate object is built on every read, from CertificateDocument, which stays
        /// null until ProcessResponse has run.
        /// </summary>
        public NetworkSessionCertificate Certificate {
            get { return new NetworkSessionCertificate(EncryptionKey, CertificateDocument, UseEncryption, true); }
        }
        #endregion

        #region constructors
        /// <summary>
		/// Initializes a new <see cref="NetworkFloatingServiceCall"/> instance.
		/// </summary>
		/// <param name="callType">A <see cref="NetworkFloatingServiceCall.NetworkFloatingServiceCallType"/>
		/// value representing the type of license request being performed.</param>
		/// <param name="client">An <see cref="XmlNetworkFloatingService"/> instance containing the
		/// proxy and firewall information if needed by this class.</param>
		/// <param name="encryptionKey">An <see cref="AuthorEncryptionKey"/> instance.</param>
		public NetworkFloatingServiceCall(NetworkFloatingServiceCallType callType, XmlNetworkFloatingService client, AuthorEncryptionKey encryptionKey)
            : base("NetworkFloatingWebService", callType.ToString(), client, encryptionKey) => this.callType = callType;
		#endregion constructors

		#region base Implementations
		/// <summary>
		/// On missing input this sets LastError to 9001 and returns an empty string; the base
		/// request generation then returns empty, and CallWebService treats that as failure.
		/// </summary>
		public override string GeneratePlainTextRequest()
        {
            // Every call except OpenSession needs a session ID from an earlier OpenSession.
            if (this.callType != NetworkFloatingServiceCallType.OpenSession && string.IsNullOrEmpty(this.SessionID)) {
                LastError = new LicenseError(9001);
                return "";
            }
            // OpenSession needs both a nonzero license ID and a password; either one missing fails
            // before any XML is built.
            if (this.callType == NetworkFloatingServiceCallType.OpenSession && (this.LicenseID == 0 || string.IsNullOrEmpty(this.Password))) {
                LastError = new LicenseError(9001);
                return "";
            }
            try {
                XmlDocument requestDoc = XmlHelper.CreateDocument("XmlGarraVanRequest");
                XmlHelper.AddNewElement(ref requestDoc, "XmlMethod", this.MethodName);
                XmlHelper.AddNewElement(ref requestDoc, "XmlEncryptionKeyID", EncryptionKey.EncryptionKeyID);
                XmlElement data = requestDoc.CreateElement("XmlData");
                requestDoc.DocumentElement.AppendChild(data);
                // The timestamp is converted to UTC and formatted to millisecond precision with a
                // trailing Z.
                XmlHelper.AddNewElement(ref requestDoc, ref data, "XmlLocalDateTime",
                    DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff") + "Z");

                if (this.callType == NetworkFloatingServiceCallType.OpenSession) {
                    XmlHelper.AddNewElement(ref requestDoc, ref data, "XmlLicenseID", this.LicenseID);
                    XmlHelper.AddNewElement(ref requestDoc, ref data, "XmlPassword", this.Password);
                    if (!string.IsNullOrEmpty(this.ComputerName))
                        XmlHelper.AddNewElement(ref requestDoc, ref data, "XmlComputerName", this.ComputerName);
                }
                else {
                    XmlHelper.AddNewElement(ref requestDoc, ref data, "XmlSessionID", this.SessionID);
                    if (this.callType == NetworkFloatingServiceCallType.CheckoutSession)
                        XmlHelper.AddNewElement(ref requestDoc, ref data, "XmlCheckoutDuration", this.RequestedCheckoutDuration);
                    // For example, a CheckinSession with CertificatePath set and
                    // AlwaysIncludeCertificatePath true passes the third clause. The same call
                    // with the flag false sends no path element. A PollSession sends the element
                    // even when the path is empty.
                    if (this.callType == NetworkFloatingServiceCallType.CheckoutSession ||
                        this.callType == NetworkFloatingServiceCallType.PollSession ||
                        (this.callType != NetworkFloatingServiceCallType.CloseSession && !string.IsNullOrEmpty(CertificatePath) && this.AlwaysIncludeCertificatePath)) {
                        XmlHelper.AddNewElement(ref requestDoc, ref data, "XmlAllowCertificatePath", this.CertificatePath);
                    }
                }

                // Activation data is imported under XmlData for any call type, after the
                // type-specific elements.
                if (this.ActivationData != null)
                    XmlHelper.ImportDocument(ref requestDoc, ref data, this.ActivationData);
                // Returns the serialized document; session code and encryption are added later by
                // the base class.
                return requestDoc.InnerXml;
            }
            catch (Exception plaintextException) {
                LastError = new LicenseError(9001, plaintextException);
                return "";
            }
        }

        public override bool ProcessResponse(ref XmlNode response)
        {
            // A fresh document is created on every call, before the base decrypts or checks the
            // response. CertificateDocument is therefore replaced even when base processing then
            // fails.
            this.certificateDocument = new XmlDocument();
			// Never trust incoming untrusted XML data
			this.certificateDocument.XmlResolver = null;
            this.certificateDocument.LoadXml(response.OuterXml);
            return base.ProcessResponse(ref response);
        }
        #endregion
    }
}
