/*
 * Gathers facts about the volume at one mount point from two text tables and from a command run
 * over the files of a store directory. The constructors run ReadMountEntry before
 * ReadDeviceDetails, and the second pass overwrites the mount type and can replace the detected
 * name and key. If no key is found, one is built from serial text, total size and mount type. A
 * missing table file or an unready drive throws out of the constructor.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.IO.Compression;

/// <summary>
/// Reads the device, mount type, serial and size of the volume
/// mounted at a given mount point.
/// </summary>
internal class VolumeInfo
{
	private long totalSize;
	private string deviceName = "";
	private string mountType = "";
	private string volumeKey = "";
	private string serialText = "";
	private string mountPoint = Strings.GetString(55205);
	private string detectedName = "";

	internal VolumeInfo()
	{
		ReadMountEntry();
		ReadDeviceDetails();
	}

	internal VolumeInfo(string strFSRoot)
	{
		mountPoint = strFSRoot;
		ReadMountEntry();
		ReadDeviceDetails();
	}

	private void ReadMountEntry()
	{
		string[] sMountSet = File.ReadAllLines(Strings.GetString(55201));
		for (int x = 0; x < sMountSet.Length; x++)
		{
			string y = sMountSet[x];

			// Lines with the skip prefix are ignored, and the rest split on spaces and tabs: field
			// 1 is compared with the mount point, field 2 gives the type.
			if (!y.StartsWith(Strings.GetString(55226), StringComparison.Ordinal))
			{
				string[] sFields = y.Split(new char[] { ' ', '\t' },
									StringSplitOptions.RemoveEmptyEntries);

				if (sFields.Length >= 3)
				{
					if (sFields[1] == mountPoint)
					{
						// Only a source with the matching prefix yields a name, which is field 0
						// without its first five characters. Other matches still record the type.
						if (y.StartsWith(Strings.GetString(55220), StringComparison.OrdinalIgnoreCase))
						{
							detectedName = sFields[0].Substring(5);
							volumeKey = detectedName; // same
						}

						mountType = sFields[2];
						break;
					}
				}
			}
		}
	}

	private void ReadDeviceDetails()
	{
		string[] sMountSet = File.ReadAllLines(Strings.GetString(55218));

		for (int x = 0; x < sMountSet.Length; x++)
		{
			string y = sMountSet[x];

			if (!y.StartsWith(Strings.GetString(55236), StringComparison.Ordinal))
			{
				string[] sFields = y.Split(new char[] { ' ', '\t' },
									StringSplitOptions.RemoveEmptyEntries);

				if (sFields.Length >= 3)
				{
					if (sFields[1] == mountPoint)
					{
						deviceName = sFields[0];
						mountType = sFields[2];
						break;
					}
				}
			}
		}

		// find the entry whose content names the device
		if (Directory.Exists(StoreDirectory))
		{
			// DeviceKey depends on deviceName set by the loop above, so this search must follow
			// it. The first file whose trimmed command output ends with DeviceKey names the
			// volume.
			foreach (string x1 in Directory.GetFiles(StoreDirectory))
			{
				ShellCommand oss1 = new ShellCommand()
				{
					Arguments = x1,
					FileName = Strings.GetString(55238),
					SearchPaths = ShellCommand.GetSearchPaths(CommandKind.CurrentWorkingDirectory),
				};

				oss1.RunCapturingOutput();

				if (oss1.Output.Trim().EndsWith(DeviceKey, StringComparison.Ordinal))
				{
					detectedName = Path.GetFileName(x1);
					volumeKey = detectedName; // the same
					break;
				}
			}
		}

		// SerialFilePath is built from BaseName and therefore from deviceName. The file text is
		// kept untrimmed.
		if (File.Exists(SerialFilePath))
		{
			serialText = File.ReadAllText(SerialFilePath);
		}

		DriveInfo diAndroid = new DriveInfo(mountPoint);
		totalSize = diAndroid.TotalSize;

		// if this is still empty, build the key from the serial, size and mount type
		if (String.IsNullOrEmpty(volumeKey))
		{
			// Example: serial "A1", size 1024 and type "t" give "A11024t".
			volumeKey = serialText + XmlConvert.ToString(totalSize) + mountType;
		}
	}

	internal string DeviceName
	{
		get { return deviceName; }
	}

	internal string StoreDirectory
	{
		get { return Strings.GetString(55257); }
	}

	internal string BaseName
	{
		get
		{
			if (String.IsNullOrEmpty(DeviceKey))
			{
				return "";
			}

			// Keeps the characters of DeviceKey before the first digit, so "abc12" gives "abc" and
			// "9x" gives "".
			StringBuilder sbJust = new StringBuilder();

			foreach (char sChar in DeviceKey.ToCharArray())
			{
				if (Char.IsDigit(sChar))
				{
					break;
				}

				sbJust.Append(sChar);
			}

			return sbJust.ToString();
		}
	}

	internal string MountType
	{
		get { return mountType; }
	}

	internal string VolumeKey
	{
		get { return volumeKey; }
	}

	internal string SerialText
	{
		get { return serialText; }
	}

	internal string SerialFilePath
	{
		get { return Strings.GetString(55275) + BaseName + Strings.GetString(55295); }
	}

	internal string MountPoint
	{
		get { return mountPoint; }
	}

	internal string MountPath
	{
		get
		{
			if (String.IsNullOrEmpty(mountPoint))
			{
				return "";
			}

			// Any mount point other than the special value gets the prefix plus its text with the
			// two replacements applied. The special value alone maps to the bare prefix.
			if (mountPoint != Strings.GetString(55053))
			{
				return Strings.GetString(55055) + (mountPoint.Replace(Strings.GetString(55053), Strings.GetString(54574))).Replace(Strings.GetString(54568), Strings.GetString(54570));
			}
			else
			{
				return Strings.GetString(55055);
			}
		}
	}

	internal string DeviceKey
	{
		get { return DeviceName.Replace(Strings.GetString(54564), ""); }
	}

	internal double TotalSize
	{
		get { return totalSize; }
	}

	internal string DetectedName
	{
		get { return detectedName; }
	}
}
