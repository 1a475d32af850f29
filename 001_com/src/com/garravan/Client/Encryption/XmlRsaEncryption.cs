/*
 * Builds a signed and encrypted XML document from InputDocument, the counterpart of
 * XmlRsaDecryption. The result goes to OutputDocument, and failures go to LastError as 9006 for
 * encryption or 9007 for signing. Process chooses a path by the key's envelope version. For
 * NewEnvelope keys it adds a ReversibleSecret element holding the exchange envelope's encrypted
 * key material, signs and encodes with the second key pair, and wraps the result into
 * WrappedEnvelope. For older keys it signs and then encodes with the first key pair. When
 * ForceCertificateNamespace is set, both paths then remove one embedded element.
 */
using com.garravan.Client.Licensing;
using com.garravan.Client.Utils;
using System;
using System.Xml;

namespace com.garravan.Client.Encryption
{
    /// <summary>
    /// Direction for encrypting/encoding an XML document using the provided encryption keys.
    /// </summary>
    public class XmlRsaEncryption : XmlRsaEncryptionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlRsaEncryption"/> class for XML document encryption.
        /// </summary>
        public XmlRsaEncryption()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlRsaEncryption"/> class for XML document encryption, using the specified encryption key and input document.
        /// </summary>
        /// <param name="encryptionKey">The encryption key -- specified in a <see cref="AuthorEncryptionKey"/> subclass.</param>
        /// <param name="input">The input document, which must conform to the XML RSA Encryption Specification (at the root node).</param>
        public XmlRsaEncryption(AuthorEncryptionKey encryptionKey, XmlDocument input)
            : base(encryptionKey, input)
        {
            // Encryption signs with the client key by default, while XmlRsaDecryption's
            // constructors verify with the server key.
            SignatureOptions = XmlRsaSignatureOptions.UseClientKey;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlRsaEncryption"/> class for XML document encryption, using the specified encryption key and input document.
        /// </summary>
        /// <param name="encryptionKey">The encryption key -- specified in a <see cref="AuthorEncryptionKey"/> subclass</param>
        /// <param name="input">The input document, which must conform to the XML RSA Encryption Specification (at the root node).</param>
        public XmlRsaEncryption(AuthorEncryptionKey encryptionKey, string input)
            : base(encryptionKey, input)
        {
            SignatureOptions = XmlRsaSignatureOptions.UseClientKey;
        }

        public XmlRsaEncryption(AuthorEncryptionKey encryptionKey, XmlNode input)
            : base(encryptionKey, input)
        {
            SignatureOptions = XmlRsaSignatureOptions.UseClientKey;
        }

        public override bool Process()
        {
            XmlDocument output = new XmlDocument();
            output.XmlResolver = null;
            // The input is reparsed into a new document so the ref-based steps below never modify
            // InputDocument.
            output.LoadXml(InputDocument.InnerXml);


            // New envelope
            if (EncryptionKey.KeyVersion == GarraVanAsymmetricKey.KeyVersion.NewEnvelope)
            {
                // In the new-envelope path, signing happens inside _processEncryptionNewKey, so
                // _processSignature1 is not called.
                if (!_processEncryptionNewKey(ref output))
                    return false;
                OutputDocument = output;
                return true;
            }

            // Old envelope
            if (!_processSignature1(ref output))
                return false;
            // Old path: the signature is generated before encoding, which matches XmlRsaDecryption
            // decoding before it verifies.
            if (!_processEncryptionOldKey(ref output))
                return false;
            OutputDocument = output;
            return true;
        }

        private bool _processEncryptionOldKey(ref XmlDocument output)
        {
            if (EncryptionOptions == XmlRsaEncryptionOptions.OmitEncryption)
                return true;

            EncryptionScheme defaultKey;
            // Default and UseServerKey select the server key; any other value that reaches here
            // uses the client key.
            if (EncryptionOptions == XmlRsaEncryptionOptions.Default || EncryptionOptions == XmlRsaEncryptionOptions.UseServerKey)
                defaultKey = EncryptionKey.ServerKey1;
            else
                defaultKey = EncryptionKey.ClientKey1;

            try
            {
                // An exception from EncodeDocument is stored as error 9006 and stops processing
                // before the namespace cleanup.
                defaultKey.EncodeDocument(ref output, "Certificate");
            }
            catch (Exception e)
            {
                LastError = new LicenseError(9006, e);
                return false;
            }

            if (XmlSignedDocument.ForceCertificateNamespace)
            {
                // Only the first Document element below the root is removed, and only when
                // ForceCertificateNamespace is set. With no match, the output is left as is.
                XmlNodeList embeddedDocs = output.DocumentElement.GetElementsByTagName("Document");
                if (embeddedDocs.Count > 0)
                {
                    XmlNode docNode = embeddedDocs[0];
                    if (docNode != null && docNode.ParentNode != null)
                        docNode.ParentNode.RemoveChild(docNode);
                }
            }

            return true;
        }

        private bool _processEncryptionNewKey(ref XmlDocument output)
        {
            // With OmitEncryption this returns before signing as well, so Process outputs the
            // copied input with no ReversibleSecret and no signature.
            if (EncryptionOptions == XmlRsaEncryptionOptions.OmitEncryption)
                return true;

            EncryptionScheme defaultKey;
            if (EncryptionOptions == XmlRsaEncryptionOptions.Default || EncryptionOptions == XmlRsaEncryptionOptions.UseServerKey)
                defaultKey = EncryptionKey.ServerKey2;
            else
                defaultKey = EncryptionKey.ClientKey2;

            try
            {
                using (RsaExchangeEnvelope envelope = new RsaExchangeEnvelope())
                {
                    byte[] encryptedKeyIV = Convert.FromBase64String(envelope.AesKeyEncrypted);
                    byte[] encryptedKey = Convert.FromBase64String(envelope.AesIVEncrypted);
                    // ReversibleSecret holds the bytes decoded from AesIVEncrypted followed by the
                    // bytes decoded from AesKeyEncrypted, re-encoded as one Base64 string.
                    byte[] wkEncodedSecret = new byte[encryptedKey.Length + encryptedKeyIV.Length];
                    Array.Copy(encryptedKey, wkEncodedSecret, encryptedKey.Length);
                    Array.Copy(encryptedKeyIV, 0, wkEncodedSecret, encryptedKey.Length, encryptedKeyIV.Length);
                    XmlHelper.AddNewElement(ref output, "ReversibleSecret", Convert.ToBase64String(wkEncodedSecret));

                    // The signature is generated on a document that already contains
                    // ReversibleSecret and before that element is encoded. Only UseServerKey signs
                    // with the server key; any other option signs with the client key. A signing
                    // exception is stored as 9007.
                    if (SignatureOptions != XmlRsaSignatureOptions.OmitSignature)
                    {
                        try
                        {
                            if (SignatureOptions == XmlRsaSignatureOptions.UseServerKey)
                                EncryptionKey.ServerKey2.GenerateSignature(ref output);
                            else
                                EncryptionKey.ClientKey2.GenerateSignature(ref output);
                        }
                        catch (Exception e)
                        {
                            LastError = new LicenseError(9007, e);
                            return false;
                        }
                    }
                    // EncodeDocument has no catch of its own here. Its exceptions reach the outer
                    // handler and are recorded as 9006, like the other failures in this block.
                    defaultKey.EncodeDocument(ref output, "ReversibleSecret");
                    try
                    {
                        // In the last step the envelope wraps the document under WrappedEnvelope.
                        // This call must stay inside the using block, because the envelope is
                        // disposed when the block ends.
                        envelope.EncryptDocument(ref output, "WrappedEnvelope");
                    }
                    catch (Exception e)
                    {
                        LastError = new LicenseError(9006, e);
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                LastError = new LicenseError(9006, e);
                return false;
            }

            if (XmlSignedDocument.ForceCertificateNamespace)
            {
                // The same cleanup as the old path, except that the element removed is the first
                // one named by RsaExchangeEnvelope.XmlDigitalSignatureName2.
                XmlNodeList embeddedDocs = output.DocumentElement.GetElementsByTagName(RsaExchangeEnvelope.XmlDigitalSignatureName2);
                if (embeddedDocs.Count > 0)
                {
                    XmlNode docNode = embeddedDocs[0];
                    if (docNode != null && docNode.ParentNode != null)
                        docNode.ParentNode.RemoveChild(docNode);
                }
            }

            return true;
        }

        /// <summary>
        /// Signs with the first key pair: UseServerKey selects the server key and any other value
        /// the client key, while OmitSignature adds nothing. Exceptions are stored as error 9007.
        /// </summary>
        private bool _processSignature1(ref XmlDocument output)
        {
            if (SignatureOptions == XmlRsaSignatureOptions.OmitSignature)
                return true;

            try
            {
                if (SignatureOptions == XmlRsaSignatureOptions.UseServerKey)
                    EncryptionKey.ServerKey1.GenerateSignature(ref output);
                else
                    EncryptionKey.ClientKey1.GenerateSignature(ref output);
            }
            catch (Exception e)
            {
                LastError = new LicenseError(9007, e);
                return false;
            }

            return true;
        }
    }
}
