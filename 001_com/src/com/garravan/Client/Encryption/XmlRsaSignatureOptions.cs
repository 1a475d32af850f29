namespace com.garravan.Client.Encryption
{
    /// <summary>
    /// Options for signing or verifying an XmlDocument.
    /// </summary>
    public enum XmlRsaSignatureOptions
    {
        /// <summary>
        /// Omit signing or verification.
        /// </summary>
        OmitSignature = 0,

        /// <summary>
        /// Sign or verify using the client key.
        /// </summary>
        UseClientKey = 1,

        /// <summary>
        /// Sign or verify using the server key.
        /// </summary>
        UseServerKey = 2,

        /// <summary>
        /// Default to using the client key when encrypting.
        /// </summary>
        EncryptionDefault = 1,

        /// <summary>
        /// Default to using the server key when decrypting.
        /// </summary>
        DecryptionDefault = 2,
    }
}
