/*
 * Gathers identity data for one mount point: the device and file-system type from two
 * whitespace-separated tables read from files, and a partition name found by running a command on
 * each entry of a device directory. It also reads serial text from a per-device file and the
 * drive's total size. The constructors run the two readers in a fixed order, because the second
 * overwrites FileSystem and the serial-file path depends on the device name it sets. Identifier
 * falls back to serial text, size and file-system type when no partition name is found.
 */
using System;
using System.IO;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Security.Principal;
using System.Text;
using System.Xml;

internal class SystemIdentity
{
    string osVersionInfo = "";
    string drColVersion = "";
    string osKErPath = "";
    string osKErVersion = "";
    /// <summary>
    /// osUName is the mount point matched against the second column of each table line.
    /// </summary>
    string osUName = ResourceStrings2.Lookup(92017);
    string pidIdentifier = "";

    long totalDiskSpace = 0;

    internal SystemIdentity()
    {
        readCDriverFromOsRelease();
        
        readKernelDriverFromProc();
    }

    internal SystemIdentity(string driver)
    {
        osVersionInfo = "";
        drColVersion = "";
        osKErPath = "";
        osKErVersion = "";
        osUName = ResourceStrings2.Lookup(88565);
        pidIdentifier = "";

        osUName = driver;
        readCDriverFromOsRelease();
        
        readKernelDriverFromProc();
    }

    private void readCDriverFromOsRelease()
    {
        // Lines starting with the looked-up prefix are skipped. Of the rest, only a line with at
        // least three fields whose second field equals the mount point counts, and the first such
        // line ends the scan.
        foreach (string line in File.ReadAllLines(ResourceStrings2.Lookup(88567)))
        {
            if (!line.StartsWith(ResourceStrings2.Lookup(88448), StringComparison.Ordinal))
            {
                string[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length >= 3)
                {
                    // found the line for the mount point.
                    if (parts[1] == osUName)
                    {
                        if (line.StartsWith(ResourceStrings2.Lookup(88450), StringComparison.OrdinalIgnoreCase))
                        {
                            // Drops the first five characters of the first field and uses the rest
                            // as both PartitionId and Identifier.
                            drColVersion = parts[0].Substring(5);
                            osVersionInfo = drColVersion;
                        }
                        osKErVersion = parts[2];
                        break;
                    }
                }
            }
        }
     

    }

    private void readKernelDriverFromProc()
    {
        foreach (String line in File.ReadAllLines(ResourceStrings2.Lookup(89887)))
        {
            if (!line.StartsWith(ResourceStrings2.Lookup(89890), StringComparison.Ordinal))
            {
                string[] parts = line.Split(new char[] {' ', '\t'}, StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length >= 3)
                {
                    // found the line containing the mapped volume.
                    if (parts[1] == osUName)
                    {
                        // The first field becomes DeviceName and the third becomes FileSystem,
                        // replacing the value set by readCDriverFromOsRelease.
                        osKErPath = parts[0];
                        osKErVersion = parts[2];
                        break;
                    }
                }
            }

        }

        if (Directory.Exists(DeviceDirectory))
        {
            foreach (string file in Directory.GetFiles(DeviceDirectory))
            {
                // Runs the command once per entry with the entry's path as its argument. The first
                // entry whose trimmed output ends with NormalizedDevice supplies its file name as
                // PartitionId and Identifier, overriding any earlier value.
                ShellCommand myTest = new ShellCommand()
                {
                    Arguments = file,
                    FileName = ResourceStrings2.Lookup(89911),
                    SearchPaths = ShellCommand.BuildSearchPaths(SearchPathKind.Unix)
                };
                
                myTest.RunAndReadStdout();
                
                if (myTest.StandardOutput.Trim().EndsWith(NormalizedDevice, StringComparison.Ordinal))
                {
                    drColVersion = Path.GetFileName(file);
                    osVersionInfo = drColVersion;
                    break;
                }
            }
        }


        if (File.Exists(SerialFilePath))
        {
            // SerialFilePath is built from BaseName, so this read depends on DeviceName having
            // been set above.
            pidIdentifier = File.ReadAllText(SerialFilePath);
        }

        DriveInfo di = new DriveInfo(osUName);
        totalDiskSpace = di.TotalSize;

        if (string.IsNullOrEmpty(osVersionInfo))
        {
            // For example, serial text "A1", size 1000 and file system "t" give "A11000t";
            // XmlConvert formats the size without culture-specific separators.
            osVersionInfo = pidIdentifier +
                XmlConvert.ToString(totalDiskSpace) +
                osKErVersion;
        }
    }

    internal string DeviceName
    {
        get
        {
            return osKErPath;
        }
    }

    internal string DeviceDirectory
    {
        get
        {
            return ResourceStrings2.Lookup(89737);
        }
    }

    internal string FileSystem
    {
        get
        {
            return osKErVersion;
        }
    }
    internal string BaseName
    {
        get
        {
            if (string.IsNullOrEmpty(NormalizedDevice))
            {
                return "";
            }
            StringBuilder sekC = new StringBuilder();

            // Keeps the characters before the first digit, so a NormalizedDevice of "sda1" gives
            // "sda"; a name that starts with a digit gives an empty string.
            foreach (char re in NormalizedDevice.ToCharArray())
            {
                if (Char.IsDigit(re))
                {
                    break;
                }
                sekC.Append(re);
            }
            return sekC.ToString();
        }
    }

    internal string Identifier
    {
        get
        {
            return osVersionInfo;
        }
    }

    internal string FallbackContents
    {
        get
        {
            return pidIdentifier;
        }
    }

    internal string PartitionId
    {
        get
        {
            return drColVersion;
        }
    }

    internal string SerialFilePath
    {
        get
        {
            return ResourceStrings2.Lookup(89671) + BaseName + ResourceStrings2.Lookup(85368);
        }
    }

    internal string MountPoint
    {
        get
        {
            return osUName;
        }
    }

    internal string MountPointPath
    {
        get
        {
            if (string.IsNullOrEmpty(osUName))
            {
                return "";
            }
            else if (osUName != ResourceStrings2.Lookup(85366))
            {
                return ResourceStrings2.Lookup(85256) + osUName.Replace(ResourceStrings2.Lookup(85366), ResourceStrings2.Lookup(114146)).Replace(ResourceStrings2.Lookup(114148), ResourceStrings2.Lookup(114150));
            }
            else
            {
                return ResourceStrings2.Lookup(85256);
            }
        }
    }

    internal string NormalizedDevice
    {
        get
        {
            return DeviceName.Replace(ResourceStrings2.Lookup(114061), "");
        }
    }

    internal double TotalSizeBytes
    {
        get
        {
            return totalDiskSpace;
        }
    }
}
