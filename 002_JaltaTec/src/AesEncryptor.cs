using System.Security.Cryptography;

/// <summary>
/// Each constructor wraps a new AesCryptoServiceProvider, so the base class owns the provider and
/// clears it on Dispose.
/// </summary>
internal class AesEncryptor : SymmetricCipherBase {
    #region Constructors
    internal AesEncryptor() : base((SymmetricAlgorithm)(new AesCryptoServiceProvider())) {
    }

    // Initial vector and key are passed in as base64 encoded strings
    internal AesEncryptor(string Initial_Vector_Base64Str, string KeyArray_Base64Str) : base((SymmetricAlgorithm)(new AesCryptoServiceProvider()), Initial_Vector_Base64Str, KeyArray_Base64Str) {
    }

    // Alternatively initial vector and key are passed in as byte arrays
    internal AesEncryptor(byte[] Initial_Vector_Bytes, byte[] KeyArray_Bytes) : base((SymmetricAlgorithm)(Create_AESProvider(Initial_Vector_Bytes, KeyArray_Bytes))) {
    }

    /// <summary>
    /// The IV must be 16 bytes and the key 16, 24 or 32 bytes; other lengths make the provider's
    /// setters throw CryptographicException.
    /// </summary>
    private static AesCryptoServiceProvider Create_AESProvider(byte[] Initial_Vector_Bytes, byte[] KeyArray_Bytes) {
        AesCryptoServiceProvider AESProvider = new AesCryptoServiceProvider();
        AESProvider.IV = Initial_Vector_Bytes;
        AESProvider.Key = KeyArray_Bytes;

        return AESProvider;
    }
    #endregion
}
