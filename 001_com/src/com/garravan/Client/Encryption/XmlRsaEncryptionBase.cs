using com.garravan.Client.Licensing;
using com.garravan.Client.Utils;
using System;
using System.Xml;

namespace com.garravan.Client.Encryption
{
    /// <summary>
    /// Provides the base for the <see cref="XmlRsaDecryption"/> and <see cref="XmlRsaEncryption"/> classes.
    /// </summary>
    public abstract class XmlRsaEncryptionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlRsaEncryptionBase"/> class for XML document encryption.
        /// </summary>
        public XmlRsaEncryptionBase()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlRsaEncryptionBase"/> class for XML document encryption, using the specified encryption key and input document.
        /// </summary>
        /// <param name="encryptionKey">The encryption key -- specified in a <see cref="AuthorEncryptionKey"/> subclass.</param>
        /// <param name="input">The input document, which must conform to the XML RSA Encryption Specification.</param>
        public XmlRsaEncryptionBase(AuthorEncryptionKey encryptionKey, XmlDocument input)
        {
            _encryptionKey = encryptionKey;
            InputDocument = input;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlRsaEncryptionBase"/> class for XML document encryption, using the specified encryption key and input document.
        /// </summary>
        /// <param name="encryptionKey">The encryption key -- specified in the a <see cref="AuthorEncryptionKey"/> subclass.</param>
        /// <param name="input">The input document, which must conform to the XML RSA Encryption Specification.</param>
        public XmlRsaEncryptionBase(AuthorEncryptionKey encryptionKey, string input)
        {
            _encryptionKey = encryptionKey;
            // A parse failure is recorded as 9001 instead of thrown and leaves InputDocument null,
            // so Process has no document to read. Check LastError after construction.
            InputDocumentString = input;
        }

        public XmlRsaEncryptionBase(AuthorEncryptionKey encryptionKey, XmlNode input)
        {
            _encryptionKey = encryptionKey;
            // The node's outer markup becomes the root of a fresh document, detached from the
            // node's owner document.
            InputDocumentString = input.OuterXml;
        }

        #region Public Properties

        /// <summary>
        /// Gets/sets the encryption key.
        /// </summary>
        public AuthorEncryptionKey EncryptionKey { get { return _encryptionKey; } set { _encryptionKey = value; } }
        /// <summary>
        /// Gets/sets the options indicating whether to encrypt the input document.
        /// </summary>
        public XmlRsaEncryptionOptions EncryptionOptions { get { return _encryptionOptions; } set { _encryptionOptions = value; } }
        /// <summary>
        /// Gets/sets the options indicating whether to sign the input document.
        /// </summary>
        public XmlRsaSignatureOptions SignatureOptions { get { return _signatureOptions; } set { _signatureOptions = value; } }
        /// <summary>
        /// Gets/sets the XML document to encrypt/decrypt.
        /// </summary>
        public XmlDocument InputDocument
        {
            get { return _inputDocument; }
            set { _inputDocument = value; }
        }

        internal EnvelopeVersion KeyVersion
        {
            get
            {
                int version = 0;
                // Only a Version element with value 2 selects the new envelope; a missing element
                // or any other value means the old one.
                XmlHelper.GetNodeValue(InputDocument.DocumentElement, "Version", ref version);
                if (version == 2)
                    return EnvelopeVersion.NewEnvelope;
                return EnvelopeVersion.OldEnvelope;
            }
        }

        /// <summary>
        /// Gets/sets the XML document to encrypt/decrypt.
        /// </summary>
        public string InputDocumentString
        {
            get
            {
                if (_inputDocument != null)
                    return _inputDocument.InnerXml;
                return string.Empty;
            }
            set
            {
                // A new document with external resolution disabled replaces the previous one
                // before parsing, so a failed parse never leaves the old document in place.
                _inputDocument = new XmlDocument();
                _inputDocument.XmlResolver = null;
                try
                {
                    _inputDocument.LoadXml(value);
                }
                catch (Exception e)
                {
                    _lastError = new LicenseError(9001, e);
                    _inputDocument = null;
                }
            }
        }
        /// <summary>
        /// Gets/sets the document output by the <see cref="XmlRsaEncryptionBase.Process"/> method.
        /// </summary>
        public XmlDocument OutputDocument { get { return _outputDocument; } set { _outputDocument = value; } }
        /// <summary>
        /// Indicates any error that occurred in the processing of this instance, if an error occurred in <see cref="XmlRsaEncryptionBase.Process"/>.
        /// </summary>
        public LicenseError LastError { get { return _lastError; } set { _lastError = value; } }
        /// <summary>
        /// Indicates whether older envelopes are accepted when the newer envelope cannot be processed. This option is
        /// only used during decryption. Default is to allow older envelopes.
        /// </summary>
        public EnvelopeUpgradeBehaviorOptions EnvelopeUpgradeBehavior { get { return _envelopeUpgradeBehavior; } set { _envelopeUpgradeBehavior = value; } }

        /// <summary>
        /// Gets the output document as a string.
        /// </summary>
        public string OutputDocumentString
        {
            get
            {
                // Strips empty default-namespace declarations, which the DOM writes on elements
                // created without a namespace beneath a parent that has one.
                if (_outputDocument != null)
                    return _outputDocument.InnerXml.Replace("xmlns=\"\"", "");
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns true if the configured <see cref="XmlRsaEncryptionBase.EncryptionOptions"/> stipulate that encryption should be used.
        /// </summary>
        public virtual bool UseEncryption
        {
            get
            {
                // Treats the options as bit flags: true when either key flag is set, regardless of
                // other bits.
                return (EncryptionOptions & XmlRsaEncryptionOptions.UseClientKey) != 0 || (EncryptionOptions & XmlRsaEncryptionOptions.UseServerKey) != 0;
            }
        }
        /// <summary>
        /// Returns true if the configured <see cref="XmlRsaEncryptionBase.SignatureOptions"/> stipulate that signatures should be used.
        /// </summary>
        public virtual bool UseSignatures { get { return SignatureOptions != XmlRsaSignatureOptions.OmitSignature; } }

        #endregion Public Properties

        #region Protected/Private Members

        private AuthorEncryptionKey _encryptionKey;
        private XmlRsaEncryptionOptions _encryptionOptions = XmlRsaEncryptionOptions.Default;
        /// <summary>
        /// These defaults hold for the parameterless constructors. The keyed constructors of both
        /// subclasses overwrite SignatureOptions.
        /// </summary>
        private XmlRsaSignatureOptions _signatureOptions = XmlRsaSignatureOptions.UseClientKey;
        private EnvelopeUpgradeBehaviorOptions _envelopeUpgradeBehavior = EnvelopeUpgradeBehaviorOptions.AllowOlder;
        private XmlDocument _inputDocument;
        private XmlDocument _outputDocument;
        private LicenseError _lastError = new LicenseError(0);

        #endregion Protected/Private Members

        /// <summary>
        /// The method called to process the <see cref="XmlRsaEncryptionBase.InputDocument"/> and generate the <see cref="OutputDocument"/>.
        /// </summary>
        /// <returns></returns>
        public abstract bool Process();
    }
}
