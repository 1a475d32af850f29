namespace com.garravan.Client.Encryption
{
    /// <summary>
    /// Options for encrypting an XmlDocument.
    /// </summary>
    public enum XmlRsaEncryptionOptions
    {
        /// <summary>
        /// Omit encryption.
        /// </summary>
        OmitEncryption = 0,

        /// <summary>
        /// Encrypt using the client key.
        /// </summary>
        UseClientKey = 1,

        /// <summary>
        /// Encrypt using the server key.
        /// </summary>
        UseServerKey = 2,

        /// <summary>
        /// Use the default encryption behavior.
        /// </summary>
        Default = 3,
    }
}
