using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

/// <summary>
/// Wraps an RSA key for string encryption, SHA-1 signing and XML element encryption. Encoding must
/// match on both sides, or text will not round-trip.
/// </summary>
internal class RsaEncryptor : IDisposable {
    private System.Security.Cryptography.RSA rsa;
    #region Member Constants
    private bool disposed = false;
    private bool useOaep = true;
    private KeyStoreLocation keyStore = KeyStoreLocation.Machine;
    private Encoding encoding = Encoding.UTF8;
    /// <summary>
    /// These are the per-block padding overheads in bytes, used when sizing plaintext blocks.
    /// </summary>
    internal const int Pkcs1Overhead = 11;
    internal const int OaepSha1Overhead = 42;
    internal const int DefaultKeySize = 1024;
    internal const int MaxKeySize = 4096;
    #endregion
    internal RsaEncryptor() => rsa = CreateRsa(DefaultKeySize);

    internal RsaEncryptor(int KeyLength) => rsa = CreateRsa(KeyLength);

    [Obsolete("Specifying the KeyStore has no effect as the .NET data protection system employs a discovery mechanism by default to determine where cryptographic keys should be persisted. Use the parameterless RsaHelper constructor instead.")]
    internal RsaEncryptor(KeyStoreLocation KeyStoreDestination) {
        // The store value is kept but does not change how the key is created.
        keyStore = KeyStoreDestination;
        rsa = CreateRsa(DefaultKeySize);
    }

    internal static RSA CreateRsa(int KeyLength) {
        RSA _rsa = RSA.Create();
        // Setting KeySize discards any existing key, so a new key of this length is generated when
        // first needed.
        _rsa.KeySize = KeyLength;
        return _rsa;
    }

    [Obsolete("Specifying the KeyStore has no effect as the .NET data protection system employs a discovery mechanism by default to determine where cryptographic keys should be persisted. Use the override GetNewProvider(int keyLength) method instead.")]
    internal static RSA CreateRsaWithStore(int KeyLength, KeyStoreLocation KeyStoreDestination) {
        RSA SoftProvider = RSA.Create();
        SoftProvider.KeySize = KeyLength;
        return SoftProvider;
    }

    [Obsolete("The Clear method is obsolete as the IDisposable pattern is implemented on this class.")]
    internal void ClearKey() {
        if (rsa != null) {
            rsa.Clear();
            rsa = null;
        }
    }
    #region Properties
    /// <summary>
    /// Gets or sets a value indicating whether the OAEP padding overhead is used when sizing blocks for encryption.
    /// </summary>
    /// <value>
    ///     <c>true</c> to use the OAEP overhead; otherwise, <c>false</c>.
    /// </value>
    internal bool UseOaep {
        get => useOaep;
        set => useOaep = value;
    }

    /// <summary>
    /// Gets or sets the encoding type (UTF-8, ASCII, Unicode).
    /// </summary>
    /// <value>The encoding.</value>
    internal Encoding Encoding {
        get => encoding;
        set => encoding = value;
    }
    #endregion

    /// <summary>
    /// Gets the keypair as an XML string.
    /// </summary>
    internal string ExportKey(bool IncludePrivateParameters) => rsa.ExportToXml(IncludePrivateParameters);

    /// <summary>
    /// Replaces the current key with one read from the given XML string.
    /// </summary>
    internal void ImportKey(string XmlString) {
        // The key size comes from the imported modulus, not from the default size set here.
        rsa.Dispose();
        rsa = CreateRsa(DefaultKeySize);
        rsa.ImportFromXml(XmlString);
    }

    /// <summary>
    /// Generates a new key and returns it as an XML string.
    /// </summary>
    internal static string GenerateKeyXml(int KeyLength) => GenerateKeyXml(KeyLength, true);

    /// <summary>
    /// Generates a new key and returns it as an XML string.
    /// </summary>
    internal static string GenerateKeyXml(int KeyLength, bool IncludePrivateParameters) {
        // The key exists only inside this method; only its XML form is returned.
        using (RSA _asymetricProviderKEY = CreateRsa(KeyLength)) {
            return _asymetricProviderKEY.ExportToXml(IncludePrivateParameters);
        }
    }

    /// <summary>
    /// Obsolete version of GenerateKeyXml
    /// </summary>
    [Obsolete("Specifying the KeyStore has no effect as the .NET data protection system employs a discovery mechanism by default to determine where cryptographic keys should be persisted. Use the override GetNewProvider(int keyLength) method instead.")]
    internal static string GenerateKeyXmlWithStore(int KeyLength, bool IncludePrivateParameters, KeyStoreLocation KeyStoreDestination) {
        using (RSA _asymetricProviderKEY = CreateRsaWithStore(KeyLength, KeyStoreDestination)) {
            return _asymetricProviderKEY.ExportToXml(IncludePrivateParameters);
        }
    }

    //--- Begin Subroutines for byte[] methods
    /// <summary>
    /// Encode the specified value, using RSA encryption.
    /// </summary>
    internal string Encrypt(string ValueToEncode) {
        byte[] _bInputData = Encoding.GetBytes(ValueToEncode.ToCharArray());
        // Output is the concatenation of RSA-encrypted blocks, encoded as Base64, so its length
        // grows with the input in steps of one modulus.
        return Convert.ToBase64String(ProcessBlocks(rsa, _bInputData, CipherMode.Encrypt));
    }

    /// <summary>
    /// Decode the specified value, using RSA encryption.
    /// </summary>
    internal string Decrypt(string Base64StringToDecode) {
        // This needs a key with private parameters; a public-only import cannot decrypt.
        byte[] _bInput = Convert.FromBase64String(Base64StringToDecode);
        byte[] _bDecryptedData = ProcessBlocks(rsa, _bInput, CipherMode.Decrypt);
        return Encoding.GetString(_bDecryptedData);

    }

    /// <summary>
    /// Creates a digital signature hash for a given input document.
    /// </summary>
    /// <param name="ValueToSign"></param>
    internal string SignData(string ValueToSign) {
        byte[] _ToSign = Encoding.GetBytes(ValueToSign.ToCharArray());
        using (SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider()) {
            // The signature is PKCS#1 v1.5 over a SHA-1 hash of the text in the current Encoding.
            return Convert.ToBase64String(rsa.SignHash(sha.ComputeHash(_ToSign), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
        }
    }

    /// <summary>
    /// Validates that given signature hash is correct for the given input document.
    /// </summary>
    /// <param name="ValueToCheck"></param>
    /// <param name="SignatureValue"></param>
    internal bool VerifySignature(string ValueToCheck, string SignatureValue) {
        byte[] _Signed = Encoding.GetBytes(ValueToCheck.ToCharArray());
        using (SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider()) {
            // A malformed Base64 signature throws FormatException instead of returning false.
            return rsa.VerifyHash(sha.ComputeHash(_Signed), Convert.FromBase64String(SignatureValue), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
        }
    }
    //--- End Subroutines for byte[] methods

    //--- Begin Subroutines for byte[] ProcessBlocks
    /// <summary>
    /// Encrypt / Decrypt byte data in blocks, using RSA encryption with OAEP padding.
    /// Required by BOTH encode and decode.
    /// </summary>
    internal byte[] ProcessBlocks(RSA CryptKey, byte[] DataToWorkWith, CipherMode Operation) {
        using (MemoryStream ms = new MemoryStream()) {
            //Determine proper blocksize of data to process
            int _BlockSize = CryptKey.ExportParameters(false).Modulus.Length;
            // With a 1024-bit key the modulus is 128 bytes. Decryption therefore takes 128-byte
            // chunks, each one a single encrypted block.
            int _ArrayLength = DataToWorkWith.Length;
            int _loops = 0;
            int _OutputSize = 0;

            if (Operation == CipherMode.Encrypt) {
                // Encryption uses half the modulus, for example 64 bytes for 1024 bits. Since 64
                // is not above 128-42, no overhead is subtracted.
                _BlockSize = (int)(_BlockSize / 2);
                if (useOaep && _BlockSize > (CryptKey.ExportParameters(false).Modulus.Length - OaepSha1Overhead)) _BlockSize -= OaepSha1Overhead;
                else if (_BlockSize > (CryptKey.ExportParameters(false).Modulus.Length - Pkcs1Overhead)) _BlockSize -= Pkcs1Overhead;
            }

            //Operate in blocks of specified size (above)
            _loops = (int)(_ArrayLength / _BlockSize);
            // A remainder adds one more block. For example, 100 bytes with 64-byte blocks gives
            // blocks of 64 and 36, and 256 bytes of output.
            if ((_ArrayLength % _BlockSize) != 0) _loops += 1;

            // Empty input gives zero loops and an empty result.
            for (int block_index = 0; block_index <= _loops - 1; block_index++) {
                int _ChunkSize = _BlockSize;

                //Force the size of the "final" chunk, as it will almost certainly not be BlockSize
                if (block_index == _loops - 1) _ChunkSize = _ArrayLength - (block_index * _BlockSize);

                //Extract current chunk out of the source data
                byte[] _Chunk = new byte[_ChunkSize];
                Array.Copy(DataToWorkWith, block_index * _BlockSize, _Chunk, 0, _ChunkSize);

                byte[] _ProcessedChunk = null;

                //Encrypt or Decrypt the current chunk, using asymetric encryption
                switch (Operation) {
                    case CipherMode.Encrypt:
                        // Each chunk is OAEP SHA-1 padded, and each output chunk is one modulus
                        // long.
                        _ProcessedChunk = CryptKey.Encrypt(_Chunk, RSAEncryptionPadding.OaepSHA1);
                        break;
                    case CipherMode.Decrypt:
                        _ProcessedChunk = CryptKey.Decrypt(_Chunk, RSAEncryptionPadding.OaepSHA1);
                        break;
                    default:
                        return null;
                }

                //Append the chunk to the current destination stream.
                ms.Write(_ProcessedChunk, 0, _ProcessedChunk.Length);
                _OutputSize += _ProcessedChunk.Length;
                _Chunk = null;
            }

            //Stream to byte array
            byte[] _Output = new byte[_OutputSize];
            ms.Seek(0, SeekOrigin.Begin);
            // The stream is read back in one call, sized by the byte count collected above.
            ms.Read(_Output, 0, _OutputSize);

            //Return function result!
            return _Output;
        }
    }
    //--- End Subroutines for byte[] ProcessBlocks

    //--- Begin Subroutines for XmlDocument references
    /// <summary>
    /// Serializes the [whole] input XmlDocument to a string.
    /// </summary>
    /// <param name="Document">XmlDocument to serialize.</param>
    internal string SerializeXml(XmlDocument Document) {
        #region "Handle Document"
        //Initialize resolver and writer
        var ResolverInstance = new XmlUrlResolver();
        ResolverInstance.Credentials = CredentialCache.DefaultCredentials;
        // Signing and verifying both serialize through here, so the signed bytes are this writer's
        // output in the current Encoding.
        XmlSerializer ThisWriter = new XmlSerializer(false) { Resolver = ResolverInstance };

        //Write xml to stream
        ThisWriter.WriteDocument(Document);
        using (MemoryStream xw = (MemoryStream)ThisWriter.GetStream()) {
            return Encoding.GetString(xw.ToArray());
        }
        #endregion
    }

    /// <summary>
    /// Signs the input XmlDocument and stores the signature in the document.
    /// </summary>
    /// <param name="Document">XmlDocument to sign.</param>
    internal void SignDocument(ref XmlDocument Document) {
        // The hash covers the document before the signature element is added, which matches how
        // verification removes that element first.
        string _signed = SerializeXml(Document);

        //--- Begin Signature Implementation
        using (var sha = new SHA1CryptoServiceProvider()) {
            // Create signature element
            XmlAttribute XmlNs = Document.CreateAttribute(Strings.GetString(34299));
            XmlNs.Value = Strings.GetString(34289);
            XmlElement SignatureElement = XmlHelper.AddElement(ref Document, Strings.GetString(34123), "");
            SignatureElement.Attributes.Append(XmlNs);
            // The signature value goes in the signature element's first child, which is where
            // verification reads it.
            XmlHelper.AddChildElement(ref Document, ref SignatureElement, Strings.GetString(34141), Convert.ToBase64String(rsa.SignHash(sha.ComputeHash(Encoding.GetBytes(_signed.ToCharArray())), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1)));
        }
        //--- End Signature Implementation
    }

    /// <summary>
    /// Encrypts the first element in an XmlDocument with a given tag name.  Can only encrypt innerXML (like tags).
    /// </summary>
    /// <param name="Document">XmlDocument to work with.</param>
    /// <param name="TagNameToEncrypt">Tag name of the element to encrypt.</param>
    internal void EncryptElement(ref XmlDocument Document, string TagNameToEncrypt) {

        #region "Handle Document"
        // Only the first matching element is encrypted; no match gives a null element and an
        // exception on the next line.
        XmlElement RequestedTag = Document.GetElementsByTagName(TagNameToEncrypt)[0] as XmlElement;
        // The element's inner XML is encrypted with this key, so decrypting it needs the private
        // key.
        byte[] encrypted_data_bytes = ProcessBlocks(rsa, Encoding.GetBytes(RequestedTag.InnerXml.ToCharArray()), CipherMode.Encrypt);
        EncryptedNodeInfo TempResponse = new EncryptedNodeInfo();
        TempResponse.Method = Strings.GetString(34130);
        TempResponse.ElementName = TagNameToEncrypt;
        TempResponse.CipherData.Value = encrypted_data_bytes;
        XmlElementWriter.Replace(RequestedTag, TempResponse, false);
        #endregion
    }

    /// <summary>
    /// Decrypts every encryption block in the document.
    /// </summary>
    /// <param name="Document">XmlDocument to work with.</param>
    internal void DecryptDocument(ref XmlDocument Document) => DecryptElements(ref Document, true);

    /// <summary>
    /// Decrypts the encryption blocks in the document.
    /// </summary>
    /// <param name="Document">XmlDocument to work with.</param>
    /// <param name="UseChildTags">True searches the whole document; false looks only at the direct children of the root element.</param>
    internal void DecryptElements(ref XmlDocument Document, bool UseChildTags) {
        // Each pass replaces one block and searches again, so blocks revealed inside decrypted
        // content are also handled. The loop ends when none remain.
        while (true) {
            //Test for an encryption block anywhere in the document
            List<System.Xml.XmlNode> HolderNodes = new List<XmlNode>();
            if (UseChildTags) {
                XmlNodeList HolderContainers = Document.GetElementsByTagName(Strings.GetString(47749));
                for (int i = 0; i < HolderContainers.Count; i++) HolderNodes.Add(HolderContainers[i]);
            } else {
                for (int i = 0; i < Document.DocumentElement.ChildNodes.Count; i++) if (Strings.GetString(47749) == Document.DocumentElement.ChildNodes[i].Name) HolderNodes.Add(Document.DocumentElement.ChildNodes[i]);
            }
            if (HolderNodes.Count < 1) { break; }
            //Get the specific block
            XmlNode ThisBlock = HolderNodes[0];
            //Recover attributes
            string _type = ThisBlock.Attributes[Strings.GetString(47771)].Value;
            // The cipher text is expected in the first grandchild of the block.
            XmlNode ThisCipherData = ThisBlock.ChildNodes[0].ChildNodes[0];
            //Decrypt the data (AsymmetricEncryption)
            XmlElement thisElem = Document.CreateElement(_type);
            thisElem.InnerXml = Decrypt(ThisCipherData.InnerXml);
            // If decryption throws, blocks replaced in earlier passes stay replaced.
            ThisBlock.ParentNode.ReplaceChild(thisElem, ThisBlock);
        }
    }

    /// <summary>
    /// Decrypts the encryption blocks with a given tag name, optionally only those whose type attribute matches.
    /// </summary>
    /// <param name="Document">XmlDocument to work with.</param>
    /// <param name="UseChildTags">True searches the whole document; false looks only at the direct children of the root element.</param>
    /// <param name="TagName">Tag name of the encryption blocks.</param>
    /// <param name="TypeName">Type attribute to match; empty takes the first block.</param>
    internal void DecryptNamedElement(ref XmlDocument Document, bool UseChildTags, string TagName, string TypeName) {
        while (true) {
            //Find the encryption blocks with the given tag name
            List<XmlNode> HolderNodes = new List<XmlNode>();
            if (UseChildTags) {
                XmlNodeList HolderContainers = Document.GetElementsByTagName(TagName);
                for (int i = 0; i < HolderContainers.Count; i++) HolderNodes.Add(HolderContainers[i]);
            } else {
                for (int i = 0; i < Document.DocumentElement.ChildNodes.Count; i++) if (TagName == Document.DocumentElement.ChildNodes[i].Name) HolderNodes.Add(Document.DocumentElement.ChildNodes[i]);
            }
            if (HolderNodes.Count < 1) { break; }
            //Get the specific block
            XmlNode ThisBlock = null;
            if (string.IsNullOrEmpty(TypeName)) ThisBlock = HolderNodes[0];
            else {
                // Without a break, the last block whose type matches is chosen.
                for (int i = 0; i < HolderNodes.Count; i++) if (HolderNodes[i].Attributes[Strings.GetString(47763)].Value == TypeName) ThisBlock = HolderNodes[i];
            }
            // Blocks remain, but none match the type, so the loop stops.
            if (ThisBlock == null) { break; }
            //Recover attributes
            string _type = ThisBlock.Attributes[Strings.GetString(47763)].Value;
            XmlNode ThisCipherData = ThisBlock.ChildNodes[0].ChildNodes[0];
            //Decrypt the data (AsymmetricEncryption)
            XmlElement thisElem = Document.CreateElement(_type);
            thisElem.InnerXml = Decrypt(ThisCipherData.InnerXml);
            ThisBlock.ParentNode.ReplaceChild(thisElem, ThisBlock);
        }
    }

    /// <summary>
    /// Removes the signature element from the document and checks it against the rest of the document.
    /// </summary>
    /// <param name="Document">XmlDocument to check.</param>
    internal bool VerifyDocumentSignature(XmlDocument Document) {
        XmlNode SignatureNode = null;
        // The signature is looked for only among the root's direct children.
        for (int i = 0; i < Document.DocumentElement.ChildNodes.Count; i++) if (Strings.GetString(47807) == Document.DocumentElement.ChildNodes[i].Name) {
            SignatureNode = Document.DocumentElement.ChildNodes[i];
            break;
        }
        if (SignatureNode == null) return false;
        XmlNode SignatureValue = SignatureNode.ChildNodes[0];
        // An empty signature element has no first child, so it is rejected here.
        if (SignatureValue == null) return false;
        // The caller's document loses its signature element even when verification fails.
        Document.DocumentElement.RemoveChild(SignatureNode);
        return VerifySignature(SerializeXml(Document), SignatureValue.InnerText);
    }

    /// <summary>
    /// Removes the named signature element from the document and checks it against the rest of the document.
    /// </summary>
    /// <param name="SignatureTag">Tag name of the signature element; empty uses the default name.</param>
    /// <param name="Document">XmlDocument to check.</param>
    internal bool VerifyNamedSignature(string SignatureTag, XmlDocument Document) {
        // An empty or null tag uses the default signature name.
        string TagName = string.IsNullOrEmpty(SignatureTag) ? Strings.GetString(47811) : SignatureTag;
        XmlNode SignatureNode = null;
        for (int i = 0; i < Document.DocumentElement.ChildNodes.Count; i++) if (TagName == Document.DocumentElement.ChildNodes[i].Name) {
            SignatureNode = Document.DocumentElement.ChildNodes[i];
            break;
        }
        if (SignatureNode == null) return false;
        XmlNode SignatureValue = SignatureNode.ChildNodes[0];
        if (SignatureValue == null) return false;
        // The caller's document is changed here, as in VerifyDocumentSignature.
        Document.DocumentElement.RemoveChild(SignatureNode);
        return VerifySignature(SerializeXml(Document), SignatureValue.InnerText);
    }
    //--- End Subroutines for XmlDocument references
    protected virtual void Dispose(bool disposing) {
        // Repeated calls are harmless; the key is disposed only once.
        if (!disposed) {
            if (disposing) {
                if (rsa != null) {
                    rsa.Dispose();
                    rsa = null;
                }
            }
            disposed = true;
        }
    }
    public void Dispose() => Dispose(true);

    #region Enumerations

    /// <summary>
    /// Internal structure used to indicate whether the encryption operation
    /// is encrypting or decrypting data.
    /// </summary>
    internal enum CipherMode {
        /// <summary>
        /// Encrypt the data block.
        /// </summary>
        Encrypt,
        /// <summary>
        /// Decrypt the data block.
        /// </summary>
        Decrypt
    }

    /// <summary>
    /// Selection options for where to save a generated key, or use a key from.
    /// </summary>
    internal enum KeyStoreLocation {
        /// <summary>
        /// Store the generated key on the local machine (requires elevated permissions!)
        /// </summary>
        Machine = 1,
        /// <summary>
        /// Store the generated key only in the active user profile.
        /// </summary>
        User = 2
    }
    #endregion
}
