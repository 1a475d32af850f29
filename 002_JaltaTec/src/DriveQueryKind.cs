/// <summary>
/// Which disk volumes DiskInventory reads.
/// </summary>
internal enum DriveQueryKind
{
    AllDrives = 0,
    SystemDrive = 1,
    FixedDrives = 2,
    HashedVolumeIDs = 3,
}
