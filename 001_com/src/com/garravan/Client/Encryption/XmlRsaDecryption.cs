/*
 * Reverses XmlRsaEncryption: it copies the input document, decrypts or decodes it, then checks its
 * signature, leaving the result in OutputDocument and any failure in LastError. Process picks
 * between two paths. When the client key is a NewEnvelope key and the input text contains
 * ReversibleSecret, it decrypts with the second key pair, unwraps the ClientSignature block with
 * an RsaExchangeEnvelope built from key material in WrappedEnvelope, verifies with the second key
 * pair and strips the signature. Otherwise, or after a failed new-style attempt when older
 * envelopes are allowed, it decodes and verifies with the first key pair.
 */
using com.garravan.Client.Licensing;
using com.garravan.Client.Utils;
using System;
using System.Collections.Generic;
using System.Xml;

namespace com.garravan.Client.Encryption
{
    /// <summary>
    /// Provides direction for decrypting and/or decoding an XML document using the provided encryption keys.
    /// </summary>
    public class XmlRsaDecryption : XmlRsaEncryptionBase
    {
        // Processing
        private bool _verifyWithBothKeys;
        /// <summary>
        /// Passed to DecodeDocument and DecryptDocument, and used by _decryptSignature to choose
        /// between searching the whole document and searching only the root's direct children. The
        /// default is the whole document.
        /// </summary>
        private bool _recursiveProcessing = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlRsaDecryption"/> class for XML document decryption.
        /// </summary>
        public XmlRsaDecryption()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlRsaDecryption"/> class for XML document decryption, using the specified encryption key and input document.
        /// </summary>
        /// <param name="encryptionKey">The encryption key -- specified in a <see cref="AuthorEncryptionKey"/> subclass.</param>
        /// <param name="input">The input document, which must conform to the XML RSA Encryption Specification.</param>
        public XmlRsaDecryption(AuthorEncryptionKey encryptionKey, XmlDocument input)
            : base(encryptionKey, input)
        {
            // Decryption defaults to verifying with the server key, while the parameterless
            // constructor keeps the base default of UseClientKey.
            SignatureOptions = XmlRsaSignatureOptions.UseServerKey;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlRsaDecryption"/> class for XML document decryption, using the specified encryption key and input document.
        /// </summary>
        /// <param name="encryptionKey">The encryption key -- specified in the a <see cref="AuthorEncryptionKey"/> subclass.</param>
        /// <param name="input">The input document, which must conform to the XML RSA Encryption Specification.</param>
        public XmlRsaDecryption(AuthorEncryptionKey encryptionKey, string input)
            : base(encryptionKey, input)
        {
            SignatureOptions = XmlRsaSignatureOptions.UseServerKey;
        }

        public XmlRsaDecryption(AuthorEncryptionKey encryptionKey, XmlNode input)
            : base(encryptionKey, input)
        {
            SignatureOptions = XmlRsaSignatureOptions.UseServerKey;
        }

        /// <summary>
        /// Indicates whether to process the entire document recursively, or the root element only, when looking for encrypted
        /// or signed parts of the document. Default is true.
        /// </summary>
        public bool Recursive { get { return _recursiveProcessing; } set { _recursiveProcessing = value; } }

        /// <summary>
        /// Indicates whether the signature should be verified using both public keys.
        /// </summary>
        public bool VerifyWithBothKeys { get { return _verifyWithBothKeys; } set { _verifyWithBothKeys = value; } }

        /// <summary>
        /// Processes this instance. The result can be found in <see cref="XmlRsaEncryptionBase.OutputDocument"/>.
        /// </summary>
        /// <returns>
        /// true if no errors are detected, false otherwise.
        /// </returns>
        public override bool Process()
        {
            XmlDocument output = new XmlDocument();
            output.XmlResolver = null;
            // Working on a reparsed copy leaves InputDocument untouched. The steps below rewrite
            // output in place through ref parameters.
            output.LoadXml(InputDocument.OuterXml);
            // The new path is tried only when both conditions hold: the client key is a
            // NewEnvelope key, and the raw input text contains ReversibleSecret anywhere, even as
            // plain text inside another element.
            if (EncryptionKey.ClientKey.Version == GarraVanAsymmetricKey.KeyVersion.NewEnvelope && InputDocument.OuterXml.Contains("ReversibleSecret"))
            {
                if (!_processDecryptionNewKey(ref output))
                {
                    // With AllowOlder, a failed new-style decryption is not final. LastError is
                    // reset to a fresh LicenseError, replacing the 9006 error, and control falls
                    // through to the old-key path below with the same output document. Any other
                    // setting returns false and keeps the 9006 error.
                    if (EnvelopeUpgradeBehavior == EnvelopeUpgradeBehaviorOptions.AllowOlder)
                        LastError = new LicenseError();
                    else
                        return false;
                }
                else
                {
                    // Once the new-style decryption succeeds, a signature failure is final; there
                    // is no fallback to the old key pair.
                    if (!_processSignature2(ref output))
                        return false;
                    else
                    {
                        OutputDocument = output;
                        return true;
                    }
                }
            }
            // Old path: decode first and verify afterwards, so the signature is checked on the
            // decoded document.
            if (!_processDecryptionOldKey(ref output))
                return false;
            if (!_processSignature1(ref output))
                return false;
            OutputDocument = output;
            return true;
        }

        /// <summary>
        /// Returns true without touching output when encryption is omitted. Any exception from
        /// DecodeDocument is caught and stored as error 9006 with the exception attached.
        /// </summary>
        private bool _processDecryptionOldKey(ref XmlDocument output)
        {
            if (EncryptionOptions == XmlRsaEncryptionOptions.OmitEncryption)
                return true;

            EncryptionScheme defaultKey;
            // Default and UseClientKey both select the client key here, the reverse of the
            // encryption side, where Default selects the server key.
            if (EncryptionOptions == XmlRsaEncryptionOptions.Default || EncryptionOptions == XmlRsaEncryptionOptions.UseClientKey)
                defaultKey = EncryptionKey.ClientKey1;
            else
                defaultKey = EncryptionKey.ServerKey1;

            try
            {
                defaultKey.DecodeDocument(ref output, Recursive);
                return true;
            }
            catch (Exception e)
            {
                LastError = new LicenseError(9006, e);
            }

            return false;
        }

        /// <summary>
        /// Works in two steps, and either one can fail with error 9006. First DecryptDocument
        /// processes the ReversibleSecret and WrappedEnvelope parts with the second key pair. Then
        /// the Base64 text now in the WrappedEnvelope element supplies the key material used to
        /// unwrap the ClientSignature block.
        /// </summary>
        private bool _processDecryptionNewKey(ref XmlDocument output)
        {
            if (EncryptionOptions == XmlRsaEncryptionOptions.OmitEncryption)
                return true;

            EncryptionScheme defaultKey;
            if (EncryptionOptions == XmlRsaEncryptionOptions.Default || EncryptionOptions == XmlRsaEncryptionOptions.UseClientKey)
                defaultKey = EncryptionKey.ClientKey2;
            else
                defaultKey = EncryptionKey.ServerKey2;

            try
            {
                defaultKey.DecryptDocument(ref output, Recursive, "ReversibleSecret", "WrappedEnvelope");
            }
            catch (Exception e)
            {
                LastError = new LicenseError(9006, e);
                return false;
            }

            string encSignature = string.Empty;
            // Read only after DecryptDocument has rewritten output, so it sees that call's result.
            XmlHelper.GetNodeValue(output.DocumentElement, "WrappedEnvelope", ref encSignature);
            try
            {
                _decryptSignature(ref output, encSignature, "ReversibleSecret", "ClientSignature");
            }
            catch (Exception e)
            {
                LastError = new LicenseError(9006, e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each pass finds the nestedElementName elements whose Name attribute equals elementName,
        /// or takes the first one when elementName is empty. It decrypts the Base64 text of that
        /// element's first grandchild and replaces the element with a new one named after the Name
        /// attribute, holding the decrypted XML. Passes continue until no matching element remains,
        /// so every match is handled, one per pass.
        /// </summary>
        private void _decryptSignature(ref XmlDocument output, string encryptedEnvelopeString, string nestedElementName, string elementName)
        {
            while (true)
            {
                // The list is rebuilt on every pass because the previous pass replaced a node,
                // which changes what GetElementsByTagName and ChildNodes return.
                List<XmlNode> nodesFound = new List<XmlNode>();
                if (Recursive)
                {
                    XmlNodeList nodes = output.GetElementsByTagName(nestedElementName);
                    for (int nodeIndex = 0; nodeIndex < nodes.Count; nodeIndex++)
                        nodesFound.Add(nodes[nodeIndex]);
                }
                else
                {
                    for (int nodeIndex = 0; nodeIndex < output.DocumentElement.ChildNodes.Count; nodeIndex++)
                        if (nestedElementName == output.DocumentElement.ChildNodes[nodeIndex].Name)
                            nodesFound.Add(output.DocumentElement.ChildNodes[nodeIndex]);
                }

                if (nodesFound.Count < 1)
                    break;

                XmlNode nodeToDecode = null;
                if (string.IsNullOrEmpty(elementName))
                    nodeToDecode = nodesFound[0];
                else
                {
                    // The loop does not stop at the first hit, so when several elements match, the
                    // last one in document order is taken on this pass. A candidate without a Name
                    // attribute throws a NullReferenceException, which the caller records as error
                    // 9006.
                    for (int nodeIndex = 0; nodeIndex < nodesFound.Count; nodeIndex++)
                        if (nodesFound[nodeIndex].Attributes["Name"].Value == elementName)
                            nodeToDecode = nodesFound[nodeIndex];
                }

                // No candidate carries the wanted Name, so there is nothing left to unwrap.
                if (nodeToDecode == null)
                    break;

                string name = nodeToDecode.Attributes["Name"].Value;
                // The encrypted payload is expected as the first child of the first child. A
                // candidate without that nesting throws.
                XmlNode element = nodeToDecode.ChildNodes[0].ChildNodes[0];
                XmlNode nodeToReplace = output.CreateElement(name);

                byte[] keyIV = new byte[16];
                byte[] key = new byte[32];
                // The decoded envelope must be at least 48 bytes: bytes 0-31 become the key and
                // bytes 32-47 the IV. A shorter value makes Array.Copy throw, which the caller
                // turns into error 9006. The string is decoded again on every pass.
                byte[] sumBytes = Convert.FromBase64String(encryptedEnvelopeString);
                Array.Copy(sumBytes, 32, keyIV, 0, 16);
                Array.Copy(sumBytes, key, 32);

                using (RsaExchangeEnvelope aesCSP = new RsaExchangeEnvelope(keyIV, key))
                {
                    byte[] bufferToEncrypt = Convert.FromBase64String(element.InnerXml);
                    byte[] encryptedBuffer = aesCSP.Decrypt(bufferToEncrypt);
                    // The decrypted bytes are read as UTF-8 text. Assigning InnerXml parses them,
                    // so text that is not well-formed XML throws an XmlException.
                    nodeToReplace.InnerXml = System.Text.Encoding.UTF8.GetString(encryptedBuffer);
                }

                // Together the two loops clear bytes 0-15 and 16-47 of sumBytes, which are all 48
                // bytes read above, and also clear the key and IV copies once they are no longer
                // needed.
                for (int byteIndex = 0; byteIndex < 16; byteIndex++)
                {
                    sumBytes[byteIndex] = 0;
                    keyIV[byteIndex] = 0;
                }

                for (int byteIndex = 0; byteIndex < 32; byteIndex++)
                {
                    sumBytes[byteIndex + 16] = 0;
                    key[byteIndex] = 0;
                }

                // The replacement is named after the Name attribute rather than nestedElementName,
                // so the next pass does not find it again unless those two names are equal.
                nodeToDecode.ParentNode.ReplaceChild(nodeToReplace, nodeToDecode);
            }
        }

        /// <summary>
        /// Verifies the decoded document with the first key pair. A false result sets error 9005,
        /// and an exception also sets 9005 with the exception attached.
        /// </summary>
        private bool _processSignature1(ref XmlDocument output)
        {
            if (SignatureOptions == XmlRsaSignatureOptions.OmitSignature)
                return true;

            EncryptionScheme defaultKey;
            // Only UseClientKey selects the client key; UseServerKey and any other value use the
            // server key.
            if (SignatureOptions == XmlRsaSignatureOptions.UseClientKey)
                defaultKey = EncryptionKey.ClientKey1;
            else
                defaultKey = EncryptionKey.ServerKey1;

            try
            {
                if (VerifyWithBothKeys)
                {
                    // The copy is taken before the client-key check so that, if that check fails,
                    // the server key is checked against the document as it was before the first
                    // call, not as that call may have left it.
                    XmlDocument output2 = new XmlDocument();
                    output2.XmlResolver = null;
                    output2.LoadXml(output.OuterXml);

                    if (!EncryptionKey.ClientKey1.VerifySignature(output))
                    {
                        output = output2;

                        if (!EncryptionKey.ServerKey1.VerifySignature(output))
                        {
                            LastError = new LicenseError(9005);
                            return false;
                        }
                    }
                }
                else
                {
                    if (!defaultKey.VerifySignature(output))
                    {
                        LastError = new LicenseError(9005);
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                LastError = new LicenseError(9005, e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works like _processSignature1 but uses the second key pair. On success it also removes
        /// the signature element from the root, so that element does not appear in OutputDocument.
        /// The removal is skipped when signatures are omitted.
        /// </summary>
        private bool _processSignature2(ref XmlDocument output)
        {
            if (SignatureOptions == XmlRsaSignatureOptions.OmitSignature)
                return true;

            EncryptionScheme defaultKey;
            if (SignatureOptions == XmlRsaSignatureOptions.UseClientKey)
                defaultKey = EncryptionKey.ClientKey2;
            else
                defaultKey = EncryptionKey.ServerKey2;

            try
            {
                if (VerifyWithBothKeys)
                {
                    XmlDocument output2 = new XmlDocument();
                    output2.XmlResolver = null;
                    output2.LoadXml(output.OuterXml);

                    if (!EncryptionKey.ClientKey2.VerifySignature(output))
                    {
                        output = output2;

                        if (!EncryptionKey.ServerKey2.VerifySignature(output))
                        {
                            LastError = new LicenseError(9005);
                            return false;
                        }
                    }
                }
                else
                {
                    if (!defaultKey.VerifySignature(output))
                    {
                        LastError = new LicenseError(9005);
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                LastError = new LicenseError(9005, e);
                return false;
            }

            output.DocumentElement.RemoveChild(output.DocumentElement.SelectSingleNode(XmlSignedDocument.XmlDigitalSignatureName));
            return true;
        }
    }
}
