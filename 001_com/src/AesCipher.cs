internal class AesCipher : SymmetricCipherBase
  {
    #region CONSTRUCTORS

    /// <summary>
    /// Initializes an instance of the implementing class
    /// </summary>
    internal AesCipher() : base( new System.Security.Cryptography.AesCryptoServiceProvider() ) { }

    /// <summary>
    /// Initializes an instance of the implementing class
    /// </summary>
    internal AesCipher( string first, string second ) : base( new System.Security.Cryptography.AesCryptoServiceProvider(), first, second ) { }

    /// <summary>
    /// Initializes an instance of the implementing class
    /// </summary>
    internal AesCipher( byte[] iv, byte[] key ) : base( CreateProvider(iv, key) ) { }

    private static System.Security.Cryptography.AesCryptoServiceProvider CreateProvider( byte[] iv, byte[] key )
    {
     // Setting the IV and key checks their lengths. The IV must be 16 bytes and the key 16, 24 or
     // 32 bytes, or a CryptographicException is thrown.
     return new System.Security.Cryptography.AesCryptoServiceProvider
      {
        IV  = iv,
        Key = key
      };
    }

    #endregion
  }
