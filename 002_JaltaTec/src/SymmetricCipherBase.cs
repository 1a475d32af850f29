using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

/// <summary>
/// Base for symmetric ciphers with a shared provider. After Dispose the provider is null, and any
/// member that uses it throws.
/// </summary>
internal abstract class SymmetricCipherBase : IDisposable {
    private SymmetricAlgorithm algorithm;
    private bool disposed;

    internal SymmetricCipherBase(SymmetricAlgorithm SymetricImplementation) => Initialize(SymetricImplementation);

    internal SymmetricCipherBase(SymmetricAlgorithm SymetricImplementation, string Initial_Vector_Base64Str, string KeyArray_Base64Str) => Initialize(SymetricImplementation, Initial_Vector_Base64Str, KeyArray_Base64Str);

    #region Properties

    /// <summary>
    /// Gets or sets the SymmetricAlgorithm provider
    /// </summary>
    internal SymmetricAlgorithm Algorithm {
        get => algorithm;
        set => algorithm = value;
    }

    /// <summary>
    /// Gets or sets the Initial Vector, base64-encoded.
    /// </summary>
    internal string IvBase64 {
        get => Convert.ToBase64String(Algorithm.IV);
        set => Algorithm.IV = Convert.FromBase64String(value);
    }

    /// <summary>
    /// Gets or sets the key for this implementation, base64-encoded.
    /// </summary>
    internal string KeyBase64 {
        get => Convert.ToBase64String(Algorithm.Key);
        set => Algorithm.Key = Convert.FromBase64String(value);
    }
    #endregion

    private void Initialize(SymmetricAlgorithm SymetricImplementation) => algorithm = SymetricImplementation;

    private void Initialize(SymmetricAlgorithm SymetricImplementation, string Initial_Vector_Base64Str, string KeyArray_Base64Str) {
        algorithm = SymetricImplementation;
        // The IV is set before the key. Invalid Base64 in either throws FormatException, and a bad
        // length throws CryptographicException.
        IvBase64 = Initial_Vector_Base64Str;
        KeyBase64 = KeyArray_Base64Str;
    }

    /// <summary>
    /// Encrypts a given data block with the implemented SymmetricAlgorithm.
    /// </summary>
    /// <param name="DataBlockToEncrypt"></param>
    /// <returns></returns>
    internal virtual byte[] Encrypt(byte[] DataBlockToEncrypt) {
        // Declare a new encrytor from the private property
        byte[] EncryptedString = null;
        using (ICryptoTransform encryptor = Algorithm.CreateEncryptor()) {
            // Create the crypto stream
            using (MemoryStream memStream = new MemoryStream()) { //MemoryStream
                using (var CryptoStreamingElement = new CryptoStream(memStream, encryptor, CryptoStreamMode.Write)) { //CryptStream (outbound)
                    // Write all data to the stream.
                    CryptoStreamingElement.Write(DataBlockToEncrypt, 0, DataBlockToEncrypt.Length);
                    // FlushFinalBlock writes the padded last block. The stream must not be read
                    // before this point, or the output is short.
                    CryptoStreamingElement.FlushFinalBlock();
                    EncryptedString = memStream.ToArray();
                }
            }
        }

        //Return function
        return EncryptedString;
    }

    /// <summary>
    /// Decrypts a given data block with the implemented SymmetricAlgorithm.
    /// </summary>
    /// <param name="DataBlockToDecrypt"></param>
    internal virtual byte[] Decrypt(byte[] DataBlockToDecrypt) {
        //Set up the decryption
        byte[] DecryptedString = new byte[DataBlockToDecrypt.Length];
        using (ICryptoTransform decrypter = Algorithm.CreateDecryptor()) {
            //Create the crypto stream
            using (MemoryStream dataStream = new MemoryStream(DataBlockToDecrypt)) { //MemoryStream
                using (MemoryStream TempHandoff = new MemoryStream()) { //MemoryStream (output)
                    using (var CryptoStreamingElement = new CryptoStream(dataStream, decrypter, CryptoStreamMode.Read)) { //CryptStream (inbound)
                        //Read and process the current block in 1K chunks
                        byte[] DecryptChunk = new byte[1024];
                        // Reading continues until Read returns 0, so output of any length is
                        // collected in 1024-byte steps.
                        int Status = CryptoStreamingElement.Read(DecryptChunk, 0, DecryptChunk.Length);
                        do {
                            //Write / concatenize to our other memory stream
                            TempHandoff.Write(DecryptChunk, 0, Status);
                            Status = CryptoStreamingElement.Read(DecryptChunk, 0, DecryptChunk.Length);
                        } while (Status > 0);

                        CryptoStreamingElement.Flush();
                        // Padding is removed, so the result is usually shorter than the input. A
                        // wrong key or IV usually throws on padding.
                        DecryptedString = TempHandoff.ToArray();
                    }
                }
            }
        }

        return DecryptedString;
    }

    internal virtual void EncryptElement(ref XmlDocument Document, string TagName) {
        #region "Handle Document"
        XmlElement RequestedTag = Document.GetElementsByTagName(TagName)[0] as XmlElement;
        // This always uses UTF-8, whatever encoding other code uses.
        byte[] encryptedInputTag = Encrypt(UTF8Encoding.UTF8.GetBytes(RequestedTag.InnerXml.ToCharArray()));
        EncryptedNodeInfo TempResponse = new EncryptedNodeInfo();
        TempResponse.Method = Strings.GetString(48123);
        TempResponse.ElementName = TagName;
        TempResponse.CipherData.Value = encryptedInputTag;
        XmlElementWriter.Replace(RequestedTag, TempResponse, false);
        #endregion
    }
    #region "IDisposable Implementation"
    internal virtual void ClearAlgorithm() {
        if (algorithm != null) {
            algorithm.Clear();
            algorithm = null;
        }
    }

    public void Dispose() {
        DisposeCore(true);
        GC.SuppressFinalize(this);
    }

    private void DisposeCore(bool disposing) {
        // Later calls do nothing; Algorithm is null from here on.
        if (!disposed) ClearAlgorithm();
        disposed = true;
    }
    #endregion

    #region "Implemented Helper Services"
    /// <summary>
    /// Returns a new SymmetricAlgorithm instance of the same type as the one used to instantiate this class.
    /// </summary>
    internal virtual SymmetricAlgorithm CreateAlgorithm() => (SymmetricAlgorithm)Assembly.GetAssembly(Algorithm.GetType()).CreateInstance(Algorithm.GetType().FullName);

    /// <summary>
    /// Returns a new randomized key for generic use with the implemented SymmetricAlgorithm.
    /// </summary>
    /// <returns>A Base64-encoded random value.</returns>
    /// <param name="KeyLength">Desired key length for generation (bits).</param>
    internal virtual string GenerateKey(int KeyLength) {
        string _Key = "";
        using (SymmetricAlgorithm s_provider = CreateAlgorithm()) {
            // The length is in bits and must be legal for the algorithm, for example 128, 192 or
            // 256 for AES, or the setter throws.
            s_provider.KeySize = KeyLength;
            s_provider.GenerateKey();
            // A separate provider is used, so this instance's own key is not changed.
            _Key = Convert.ToBase64String(s_provider.Key);
        }

        return _Key;
    }

    /// <summary>
    /// Returns a new randomized key for generic use with the implemented SymmetricAlgorithm using the preconfigured KeySize.
    /// </summary>
    internal virtual string GenerateKey() => GenerateKey(Algorithm.KeySize);

    /// <summary>
    /// Returns a Base64-encoded random initial vector for the implemented SymmtricAlgorithm instance.
    /// </summary>
    /// <returns>A Base64-encoded random value.</returns>
    internal virtual string GenerateIv() {
        string _IV = "";
        using (SymmetricAlgorithm s_provider = CreateAlgorithm()) {
            s_provider.GenerateIV();
            // The IV length equals the block size; for AES, 16 bytes become 24 Base64 characters.
            _IV = Convert.ToBase64String(s_provider.IV);
        }

        return _IV;
    }
    #endregion
}
