using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

internal class PathUtilities
{

    public static string ReadUnsupported(String DirName)
    {
        throw new PlatformNotSupportedException();
    }

    /// <summary>
    /// Determines whether a given drive path is a network share or similar.
    /// </summary>
    /// <param name="drivePath">
    /// Drive root path or other static drive path to verify.
    /// </param>
    /// <returns>
    /// Returns true if the path is a share (network) drive.
    /// </returns>
    public static bool IsNetworkPath(string drivePath)
    {
        // Windows only. Any other platform throws before the arguments are checked.
        PlatformDetector.RequirePlatform(new Channel2[] { Channel2.Windows });
        
        if (drivePath == null)
        {
            throw new ArgumentNullException();
        }

        if (string.IsNullOrEmpty(drivePath))
        {
            throw new ArgumentException(ResourceStrings2.Lookup(92036));
        }

        // Prefix match on known share forms succeeds before the rooted-path check, so share paths
        // never reach DriveInfo.
        foreach (string share in new string[] { ResourceStrings2.Lookup(92069) })
        {
            if (drivePath.StartsWith(share, StringComparison.OrdinalIgnoreCase))
            {
                return true; // is a share.
            }
        }

        // It could be a root path or other static path, but we need the full path first.
        if (!Path.IsPathRooted(drivePath))
        {
            throw new ArgumentException(ResourceStrings2.Lookup(92070));
        }

        string drivePathLetter = Path.GetPathRoot(drivePath);

        // A missing drive root throws instead of returning false.
        if (!Directory.Exists(drivePathLetter))
        {
            throw new DriveNotFoundException();
        }

        DriveInfo dInfo = new DriveInfo(drivePathLetter);

        return (DriveType.Network == dInfo.DriveType);
    }




    public static void WriteUnsupported(string mailSlot)
    {
        throw new PlatformNotSupportedException();
    }

    internal static void ReservedHook(String mailSlot)
    {
    }




    public static string ReadDefaultUnsupported()
    {
        throw new PlatformNotSupportedException();
    }

    /// <summary>
    /// Returns an empty string when the version is missing or unparsable, or when any part is
    /// outside 0–99999.
    /// </summary>
    public static string GetSafeFileVersion(Assembly moduleAssembly)
    {
        string nReturn = "";

        try
        {
            Version moduleVersion;
            moduleVersion = new Version(FileVersionInfo.GetVersionInfo(moduleAssembly.Location).FileVersion);

            // Version reports -1 for absent parts, so "1.2" fails this check and yields an empty
            // result.
            if (
                moduleVersion.Major >= 0 && moduleVersion.Major <= 99999 &&
                moduleVersion.Minor >= 0 && moduleVersion.Minor <= 99999 &&
                moduleVersion.Build >= 0 && moduleVersion.Build <= 99999 &&
                moduleVersion.Revision >= 0 && moduleVersion.Revision <= 99999
            )
            {
                nReturn = moduleVersion.ToString(4); // Get the entire version including Major.Minor.Build.Revision
            }
        }
        catch (Exception)
        {
        }

        return nReturn;
    }
}
