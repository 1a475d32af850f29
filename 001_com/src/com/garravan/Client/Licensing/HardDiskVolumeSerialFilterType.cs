namespace com.garravan.Client.Licensing
{
    /// <summary>
    /// Describes types of volume serial number filtering.
    /// </summary>
    public enum HardDiskVolumeSerialFilterType
    {
        /// <summary>
        /// Retrieve all volume serial numbers.
        /// </summary>
        NoFilter = 0,

        /// <summary>
        /// Retrieve only the volume serial number corresponding to the root of the operating system.
        /// </summary>
        OperatingSystemRootVolume = 1,

        /// <summary>
        /// Retrieve only volume serial numbers for standard hard drives.
        /// </summary>
        StandardFixedOnly = 2,

        /// <summary>
        /// Retrieve only volume serial numbers for WMI fixed hard drives.
        /// </summary>
        WmiFixedOnly = 3,
    }
}
