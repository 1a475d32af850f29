namespace com.garravan.Client.Encryption
{
    /// <summary>
    /// Options for incorporating an <see cref="Envelope"/> inside an outer <see cref="Envelope"/>.
    /// </summary>
    public enum EnvelopeUpgradeBehaviorOptions
    {
        /// <summary>
        /// Flag the <see cref="Envelope"/> as requiring the latest version.
        /// </summary>
        RequireLatest = 0,

        /// <summary>
        /// Keep the <see cref="Envelope"/> as its current version.
        /// </summary>
        AllowOlder = 1,
    }
}
