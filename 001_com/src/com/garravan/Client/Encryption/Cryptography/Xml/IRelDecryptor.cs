using System.IO;

namespace com.garravan.Client.Encryption.Cryptography.Xml
{
    /// <summary>
    /// Decrypts encrypted XML content.
    /// </summary>
    public interface IRelDecryptor
    {
        /// <summary>
        /// Decrypts the given data.
        /// </summary>
        /// <param name="encryptionMethod">The encryption method used.</param>
        /// <param name="keyInfo">The key information.</param>
        /// <param name="toDecrypt">The data to decrypt.</param>
        /// <returns>The decrypted data.</returns>
        Stream Decrypt(EncryptionMethod encryptionMethod, KeyInfo keyInfo, Stream toDecrypt);
    }
}
