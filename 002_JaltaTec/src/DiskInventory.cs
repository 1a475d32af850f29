/*
 * Lists disk-derived inventory items for the current platform, chosen by a DriveQueryKind.
 * GetItems passes QueryKind to GetItemsByKind, which picks drives and turns each into an item
 * through CreateItem. On Windows an item's value is the volume serial number read through
 * GetVolumeInformation, on macOS it is the OS version string, and elsewhere it is the key of a
 * VolumeInfo for the path. Both constructors reject any platform outside supportedPlatforms before
 * doing anything else.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

internal class DiskInventory : InventorySource
{
    private const string VolumeSerialKey = "HardDiskVolumeSerial";

    /// <summary>
    /// The default depends on platform: Windows scans fixed drives, other platforms use only the
    /// system drive.
    /// </summary>
    private DriveQueryKind queryKind = PlatformInfo.Platform == OsPlatform.Windows ? DriveQueryKind.FixedDrives : DriveQueryKind.SystemDrive;

    public DiskInventory()
        : base(Strings.GetString(36380))
    {
        PlatformInfo.RequirePlatform(supportedPlatforms);
    }

    public DiskInventory(DriveQueryKind aggregationLevel)
        : base(Strings.GetString(36395))
    {
        PlatformInfo.RequirePlatform(supportedPlatforms);

        this.QueryKind = aggregationLevel;
    }

    public DriveQueryKind QueryKind
    {
        get
        {
            return queryKind;
        }
        set
        {
            queryKind = value;
        }
    }

    public override List<InventoryItem> GetItems()
    {
        return this.GetItemsByKind(this.QueryKind);
    }

    public List<InventoryItem> GetItemsByKind(DriveQueryKind aggregationLevel)
    {
        List<InventoryItem> hdds = null;

        switch (aggregationLevel)
        {
            case DriveQueryKind.AllDrives:
                // AllDrives keeps every logical drive with no type test and no value filter.
                hdds = this.CreateItems(Environment.GetLogicalDrives());
                break;
            case DriveQueryKind.SystemDrive:
                hdds = new List<InventoryItem>();

                // On Windows the system drive is the root of the System folder path, e.g. a folder
                // on C: gives "C:\"; other platforms pass a fixed string instead.
                if (PlatformInfo.Platform == OsPlatform.Windows)
                {
                    hdds.Add(this.CreateItem(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System))));
                }
                else
                {
                    hdds.Add(this.CreateItem(Strings.GetString(36406)));
                }
                break;
            case DriveQueryKind.HashedVolumeIDs:
                PlatformInfo.RequirePlatform(new OsPlatform[] { OsPlatform.Windows });
                hdds = GetHashedVolumeIds();
                break;
            // Only drives DriveInfo reports as Fixed are kept, and an item is dropped when its
            // value is empty or equals a fixed string, compared ignoring case.
            default:            // includes DriveQueryKind.FixedDrives
                hdds = new List<InventoryItem>();

                string[] drives = Environment.GetLogicalDrives();
                foreach (string drive in drives)
                {
                    DriveInfo info = new DriveInfo(drive);
                    if (info.DriveType == DriveType.Fixed)
                    {
                        // The cast holds because CreateItem returns a UserNameItem on every
                        // branch.
                        UserNameItem hdd = (UserNameItem) this.CreateItem(drive);
                        if (!string.IsNullOrEmpty(hdd.Value) && !hdd.Value.Equals(Strings.GetString(36400), StringComparison.OrdinalIgnoreCase))
                        {
                            hdds.Add(hdd);
                        }
                    }
                }
                break;
        }

        return hdds;
    }

    public List<InventoryItem> CreateItems(string[] windowsDrives)
    {
        List<InventoryItem> hdds = new List<InventoryItem>();
        foreach (string drive in windowsDrives)
        {
            hdds.Add(this.CreateItem(drive));
        }

        return hdds;
    }

    public InventoryItem CreateItem(string driveLetter)
    {
        if (PlatformInfo.Platform == OsPlatform.Windows)
        {
            // The name embeds only the first character of the drive, lowercased, so "C:\" and "c:"
            // give the same name.
            return new UserNameItem(string.Format(Strings.GetString(36402), driveLetter.Substring(0, 1).ToLowerInvariant()), ReadVolumeSerial(driveLetter));
        }
        else if (PlatformInfo.Platform == OsPlatform.MacOs)
        {
            // The drive argument is not used on macOS, so every drive yields the same name and
            // value.
            string hdd = OsVersionReader.ReadOsVersionString();
            return new UserNameItem(string.Format(Strings.GetString(36402), Strings.GetString(36463)), hdd);
        }

        VolumeInfo volume = new VolumeInfo(driveLetter);
        return new UserNameItem(string.Format(Strings.GetString(36402), volume.MountPath), volume.VolumeKey);
    }

    private static string ReadVolumeSerial(string driveLetter)
    {
        // Both buffers are output slots for the native call; their contents are discarded.
        StringBuilder volLabel = new StringBuilder(256); // Label

        StringBuilder fileSysName = new StringBuilder(256); // File System Name
        uint serNum = 0;
        uint maxCompLen = 0;
        uint flags = 0;

        NativeVolumeApi.GetVolumeInformation(driveLetter, volLabel,
            (uint)volLabel.Capacity, ref serNum,
            ref maxCompLen, ref flags,
            fileSysName, (uint) fileSysName.Capacity);

        // serNum starts at 0 and only the native call writes it; the result is its decimal text,
        // e.g. 1234 gives "1234".
        return serNum.ToString();

    }

    private static List<InventoryItem> GetHashedVolumeIds()
    {
        return null;
    }

    /// <summary>
    /// Static, so it is initialized before either constructor's RequirePlatform call reads it.
    /// </summary>
    private static readonly OsPlatform[] supportedPlatforms = new OsPlatform[] { OsPlatform.Windows, OsPlatform.Linux, OsPlatform.MacOs };

}
