using com.garravan.Client.Encryption;
using com.garravan.Client.Utils;
using System;
using System.Collections.Generic;
using System.Xml;

namespace com.garravan.Client.Licensing.Network
{
    /// <summary>
    /// A certificate returned by the <see cref="IdentityDispenser"/> to the <see cref="NetworkSession"/>.
    /// </summary>
    public class NetworkSessionCertificate
    {
        /// <summary>
        /// Loads a <see cref="NetworkSessionCertificate"/> from the specified XML document, using the specified encryption keys.
        /// </summary>
        /// <param name="encryptionKey">The encryption key to use -- specified in an AuthorEncryptionKey.</param>
        /// <param name="certificate">The certificate.</param>
        /// <param name="useEncryption">Indicates whether to use encryption.</param>
        /// <param name="useSignatures">Indicates whether to use signatures.</param>
        public NetworkSessionCertificate(AuthorEncryptionKey encryptionKey, XmlDocument certificate, bool useEncryption, bool useSignatures)
        {
            _loadCertificate(encryptionKey, certificate, useEncryption, useSignatures);
        }

        /// <summary>
        /// Loads a <see cref="NetworkSessionCertificate"/> from the specified path, using the specified encryption keys.
        /// </summary>
        /// <param name="encryptionKey">The encryption key to use -- specified in an AuthorEncryptionKey.</param>
        /// <param name="certificatePath">The path to the certificate.</param>
        /// <param name="useEncryption">Indicates whether to use encryption.</param>
        /// <param name="useSignatures">Indicates whether to use signatures.</param>
        public NetworkSessionCertificate(AuthorEncryptionKey encryptionKey, string certificatePath, bool useEncryption, bool useSignatures)
        {
            XmlDocument doc = new XmlDocument();
            // CertificatePath is not taken from this argument; it is read only from the
            // CertificatePath element inside the decoded certificate.
            doc.Load(certificatePath);
            _loadCertificate(encryptionKey, doc, useEncryption, useSignatures);
        }

        #region Public Properties

        /// <summary>
        /// The session ID.
        /// </summary>
        public string SessionID { get { return _sessionID; } }
        /// <summary>
        /// The computer name of the computer used to generate the certificate.
        /// </summary>
        public string ComputerName { get { return _computerName; } }
        /// <summary>
        /// The date/time of the last poll.
        /// </summary>
        public DateTime LastPollDate { get { return _lastPollDate; } }
        /// <summary>
        /// The date/time that the certificate was requested.
        /// </summary>
        public DateTime AllocatedDate { get { return _allocatedDate; } }
        /// <summary>
        /// The date/time until which the license allocation/checkout is valid.
        /// </summary>
        public DateTime AllocatedUntilDate { get { return _allocatedUntilDate; } }
        /// <summary>
        /// The total seats on the license.
        /// </summary>
        public int TotalSeats { get { return _totalSeats; } }
        /// <summary>
        /// The seats still available on the license.
        /// </summary>
        public int SeatsAvailable { get { return _seatsAvailable; } }
        /// <summary>
        /// Indicates whether this session is checked out.
        /// </summary>
        public bool CheckedOut { get { return _checkedOut; } }
        /// <summary>
        /// The poll frequency, in seconds.
        /// </summary>
        public int PollFrequency { get { return _pollFrequency; } }
        /// <summary>
        /// The number of times to retry polling in the event that the call fails.
        /// </summary>
        public int PollRetryCount { get { return _pollRetryCount; } }
        /// <summary>
        /// The number of seconds between poll retries.
        /// </summary>
        public int PollRetryFrequency { get { return _pollRetryFrequency; } }
        /// <summary>
        /// The customer ID associated with this certificate.
        /// </summary>
        public int CustomerID { get { return _customerID; } }
        /// <summary>
        /// The license ID that was used to generate this certificate.
        /// </summary>
        public int LicenseID { get { return _licenseID; } }
        /// <summary>
        /// The product ID associated with this certificate.
        /// </summary>
        public int ProductID { get { return _productID; } }
        /// <summary>
        /// The product option ID associated with this certificate.
        /// </summary>
        public int ProductOptionID { get { return _productOptionID; } }
        /// <summary>
        /// The minimum checkout duration in minutes.
        /// </summary>
        public decimal CheckoutDurationMinimum { get { return _checkoutDurationMinimum; } }
        /// <summary>
        /// The maximum checkout duration in minutes.
        /// </summary>
        public decimal CheckoutDurationMaximum { get { return _checkoutDurationMaximum; } }
        /// <summary>
        /// The last error that occurred while loading or saving this certificate, if any occurred.
        /// </summary>
        public LicenseError LastError { get { return _lastError; } }
        /// <summary>
        /// The path to this certificate's XML file on the filesystem. (Not used for generation of the certificate, used internally to inspect if the certificate is the one checked out.)
        /// </summary>
        public string CertificatePath { get { return _certificatePath; } }
        /// <summary>
        /// An XmlDocument representing this certificate.
        /// </summary>
        public XmlDocument CertificateXml { get { return _certificateXml; } }
        /// <summary>
        /// The list of <see cref="SystemIdentifier"/> objects for this certificate.
        /// </summary>
        public List<SystemIdentifier> AuthorizedIdentifiers { get { return _authorizedIdentifiers; } }

        #endregion Public Properties

        #region Protected/Private Members

        /// <summary>
        /// Holds the certificate exactly as received, before decryption. Save writes this form,
        /// never the decoded one.
        /// </summary>
        private XmlDocument _certificateXml = new XmlDocument();
        private int _totalSeats;
        private int _seatsAvailable;
        private bool _checkedOut;
        private int _pollFrequency;
        private int _pollRetryCount;
        private int _pollRetryFrequency;
        private int _customerID;
        private int _licenseID;
        private int _productID;
        private int _productOptionID;
        private decimal _checkoutDurationMinimum;
        private decimal _checkoutDurationMaximum;
        private string _certificatePath = "";
        private string _sessionID = "";
        private string _computerName = "";
        /// <summary>
        /// Empty strings, zeros and DateTime.MinValue remain in every field when decoding or
        /// verification fails.
        /// </summary>
        private DateTime _lastPollDate = DateTime.MinValue;
        private DateTime _allocatedDate = DateTime.MinValue;
        private DateTime _allocatedUntilDate = DateTime.MinValue;
        private List<SystemIdentifier> _authorizedIdentifiers = new List<SystemIdentifier>();
        private LicenseError _lastError = new LicenseError(0);
        /// <summary>
        /// Order matters: keep a raw copy, decode and verify, then read fields from the decoded
        /// document. If Process fails, LastError comes from the decryptor and no field is read.
        /// </summary>
        private void _loadCertificate(AuthorEncryptionKey encryptionKey, XmlDocument certificate, bool useEncryption, bool useSignatures)
        {
            _certificateXml.XmlResolver = null;
            _certificateXml.LoadXml(certificate.OuterXml);
            // Signatures are verified with the server key unless useSignatures is false.
            XmlRsaDecryption xmlEnc = new XmlRsaDecryption(encryptionKey, certificate);
            if (!useEncryption)
                xmlEnc.EncryptionOptions = XmlRsaEncryptionOptions.OmitEncryption;
            if (!useSignatures)
                xmlEnc.SignatureOptions = XmlRsaSignatureOptions.OmitSignature;
            if (!xmlEnc.Process())
            {
                _lastError = xmlEnc.LastError;
                return;
            }
            // From here on, fields are read from the decoded output, not from the input.
            certificate = xmlEnc.OutputDocument;

            int errorCode = 0;
            string productKey = "";
            XmlHelper.GetNodeValue(certificate.DocumentElement, "ErrorCode", ref errorCode);
            XmlHelper.GetNodeValue(certificate.DocumentElement, "ProductKey", ref productKey);
            XmlHelper.GetNodeValue(certificate.DocumentElement, "SessionID", ref _sessionID);
            XmlHelper.GetNodeValue(certificate.DocumentElement, "ComputerName", ref _computerName);
            XmlHelper.GetNodeValue(certificate.DocumentElement, "LastPollDate", ref _lastPollDate);
            XmlHelper.GetNodeValue(certificate.DocumentElement, "AllocatedDate", ref _allocatedDate);
            XmlHelper.GetNodeValue(certificate.DocumentElement, "AllocatedUntilDate", ref _allocatedUntilDate);
            XmlHelper.GetNodeValue(certificate.DocumentElement, "TotalSeats", ref _totalSeats);
            XmlHelper.GetNodeValue(certificate.DocumentElement, "SeatsAvailable", ref _seatsAvailable);
            XmlHelper.GetNodeValue(certificate.DocumentElement, "CheckedOut", ref _checkedOut);
            XmlHelper.GetNodeValue(certificate.DocumentElement, "PollFrequency", ref _pollFrequency);
            XmlHelper.GetNodeValue(certificate.DocumentElement, "PollRetryCount", ref _pollRetryCount);
            XmlHelper.GetNodeValue(certificate.DocumentElement, "PollRetryFrequency", ref _pollRetryFrequency);
            XmlHelper.GetNodeValue(certificate.DocumentElement, "CustomerID", ref _customerID);
            XmlHelper.GetNodeValue(certificate.DocumentElement, "LicenseID", ref _licenseID);
            XmlHelper.GetNodeValue(certificate.DocumentElement, "ProductID", ref _productID);
            XmlHelper.GetNodeValue(certificate.DocumentElement, "ProductOptionID", ref _productOptionID);
            XmlHelper.GetNodeValue(certificate.DocumentElement, "MinimumCheckoutDuration", ref _checkoutDurationMinimum);
            XmlHelper.GetNodeValue(certificate.DocumentElement, "MaximumCheckoutDuration", ref _checkoutDurationMaximum);
            XmlHelper.GetNodeValue(certificate.DocumentElement, "CertificatePath", ref _certificatePath);

            // The list is rebuilt on each load from SystemIdentifier elements anywhere in the
            // decoded document. Entries that fail to parse are skipped.
            _authorizedIdentifiers.Clear();
            foreach (XmlNode identifierNode in certificate.GetElementsByTagName("SystemIdentifier"))
            {
                SystemIdentifier t;
                if (SystemIdentifier.TryParse(identifierNode.OuterXml, out t))
                    _authorizedIdentifiers.Add(t);
            }

            // A non-zero ErrorCode is recorded only after every field has been read, so the
            // certificate's values remain available alongside error 9102.
            if (errorCode != 0)
                _lastError = new LicenseError(9102, errorCode, new Exception("The web service returned error code " + errorCode.ToString() + " (" + LicenseError.GetWebServiceErrorMessage(errorCode)));
        }

        #endregion Protected/Private Members

        #region Public Methods

        /// <summary>
        /// Saves this instance as an XML file.
        /// </summary>
        /// <param name="certificatePath">The path to save to.</param>
        /// <returns></returns>
        public bool Save(string certificatePath)
        {
            // Writes the raw certificate as received. A write failure is recorded as 9206 instead
            // of thrown.
            try
            {
                _certificateXml.Save(certificatePath);
            }
            catch (Exception e)
            {
                _lastError = new LicenseError(9206, e);
                return false;
            }
            return true;
        }

        #endregion Public Methods
    }
}
