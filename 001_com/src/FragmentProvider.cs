using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Base for producers of identifier items of this machine (twin: 002 InventorySource; ns
/// SystemIdentifierAlgorithm). htr is the same call as CreateItems. The string ids in this file
/// are 002's.
/// </summary>
internal abstract class FragmentProvider
{
	protected string sourceName;

	public abstract List<LicenseEntry> CreateItems();

	public List<LicenseEntry> htr()
	{
		return CreateItems();
	}

	public FragmentProvider(string typeName)
	{
		this.sourceName = typeName;
	}
}

/// <summary>
/// Lists the hardware addresses of the network interfaces that IsExcluded lets through (twin: 002
/// NetworkAdapterSource).
/// </summary>
internal class FirstStep : FragmentProvider
{
	public FirstStep()
		: base(ResourceStrings2.Lookup(35930))
	{
	}

	public override List<LicenseEntry> CreateItems()
	{
		// The counter is local, so names restart at 1 on every call.
		int counter = 1;
		List<LicenseEntry> nics = new List<LicenseEntry>();

		foreach (var ni in NetworkInterface.GetAllNetworkInterfaces())
		{
			if (!IsExcluded(ni))
			{
				PhysicalAddress address = ni.GetPhysicalAddress();
				nics.Add(new NetworkAdapterItem(ResourceStrings2.Lookup(35923) + counter.ToString(), address.ToString()));
				counter++;
			}
		}

		return nics;
	}

	/// <summary>
	/// The checks run in order: interface type, empty address, the Unix name prefixes, address
	/// prefixes, a description that keeps the interface, and then the name and description deny
	/// list.
	/// </summary>
	protected static bool IsExcluded(NetworkInterface networkInterface)
	{
		switch (networkInterface.NetworkInterfaceType)
		{
			case NetworkInterfaceType.Ppp:
			case NetworkInterfaceType.Loopback:
			case NetworkInterfaceType.Tunnel:
				return true;
			default:
				{
					PhysicalAddress address = networkInterface.GetPhysicalAddress();

					if (string.IsNullOrEmpty(address.ToString()))
						return true;

					// On Unix only interfaces whose name starts with one of these prefixes are kept.
					if (Environment.OSVersion.Platform == PlatformID.Unix)
					{
						string[] virtualLikePatterns = new string[] {
							ResourceStrings2.Lookup(35937),
							ResourceStrings2.Lookup(35938),
							ResourceStrings2.Lookup(35967),
							ResourceStrings2.Lookup(35963),
							ResourceStrings2.Lookup(35956)
						};

						bool isKnownName = false;
						foreach (string virtualLikePattern in virtualLikePatterns)
						{
							if (networkInterface.Name.StartsWith(virtualLikePattern, StringComparison.OrdinalIgnoreCase))
							{
								isKnownName = true;
								break;
							}
						}

						if (!isKnownName) return true;
					}

					string[] addressPatterns = new string[] { ResourceStrings2.Lookup(35953) };
					foreach (string pattern in addressPatterns)
					{
						if ((address.ToString().Length >= pattern.Length) && address.ToString().Substring(0, pattern.Length).Equals(pattern, StringComparison.OrdinalIgnoreCase))
							return true;
					}

					// A description containing this text keeps the interface.
					if (networkInterface.Description.IndexOf(ResourceStrings2.Lookup(36232), StringComparison.OrdinalIgnoreCase) >= 0)
						return false;

					string[] patterns = new string[] {
						ResourceStrings2.Lookup(36267),
						ResourceStrings2.Lookup(36256),
						ResourceStrings2.Lookup(36276),
						ResourceStrings2.Lookup(36302),
						ResourceStrings2.Lookup(36309),
						ResourceStrings2.Lookup(36327),
						ResourceStrings2.Lookup(36339),
						ResourceStrings2.Lookup(36139),
						ResourceStrings2.Lookup(36155),
						ResourceStrings2.Lookup(36170),
						ResourceStrings2.Lookup(36188),
						ResourceStrings2.Lookup(36196),
						ResourceStrings2.Lookup(36208)
					};

					foreach (string pattern in patterns)
					{
						if ((networkInterface.Name.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0) || (networkInterface.Description.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0))
							return true;
					}

					return false;
				}
		}
	}
}

// Which volumes ThirdStep reads (twin: ns HardDiskVolumeSerialFilterType, 002 DriveQueryKind).
internal enum DriveQueryKind : int
{
	SystemDrive = 1,
	FixedDrives = 2,
}

/// <summary>
/// One item per disk volume (twin: 002 DiskInventory). Windows reads the volume serial, macOS a
/// system command's output, and elsewhere SystemIdentity gives the mount path and volume key.
/// </summary>
internal class ThirdStep : FragmentProvider
{
	private DriveQueryKind queryKind = PlatformDetector.Platform == Channel2.Windows ? DriveQueryKind.FixedDrives : DriveQueryKind.SystemDrive;

	public ThirdStep()
		: base(ResourceStrings2.Lookup(36380))
	{
		PlatformDetector.RequirePlatform(supportedPlatforms);
	}

	public override List<LicenseEntry> CreateItems()
	{
		List<LicenseEntry> hdds = null;

		switch (queryKind)
		{
			case DriveQueryKind.SystemDrive:
				hdds = new List<LicenseEntry>();
				if (PlatformDetector.Platform == Channel2.Windows)
					hdds.Add(CreateItem(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System))));
				else
					hdds.Add(CreateItem(ResourceStrings2.Lookup(36406)));
				break;
			default:
				hdds = new List<LicenseEntry>();
				foreach (string drive in Environment.GetLogicalDrives())
				{
					DriveInfo info = new DriveInfo(drive);
					if (info.DriveType == DriveType.Fixed)
					{
						LicenseEntry hdd = CreateItem(drive);
						if (!string.IsNullOrEmpty(hdd.Value) && !hdd.Value.Equals(ResourceStrings2.Lookup(36400), StringComparison.OrdinalIgnoreCase))
							hdds.Add(hdd);
					}
				}
				break;
		}

		return hdds;
	}

	private LicenseEntry CreateItem(string driveLetter)
	{
		if (PlatformDetector.Platform == Channel2.Windows)
		{
			return new UserNameItem(string.Format(ResourceStrings2.Lookup(36402), driveLetter.Substring(0, 1).ToLowerInvariant()), ReadVolumeSerial(driveLetter));
		}
		else if (PlatformDetector.Platform == Channel2.MacOsX)
		{
			return new UserNameItem(string.Format(ResourceStrings2.Lookup(36402), ResourceStrings2.Lookup(36463)), ValueExtractor.ReadValue());
		}

		SystemIdentity volume = new SystemIdentity(driveLetter);
		return new UserNameItem(string.Format(ResourceStrings2.Lookup(36402), volume.MountPointPath), volume.Identifier);
	}

	private static string ReadVolumeSerial(string driveLetter)
	{
		StringBuilder volLabel = new StringBuilder(256);
		StringBuilder fileSysName = new StringBuilder(256);
		uint serNum = 0;
		uint maxCompLen = 0;
		uint flags = 0;

		// serNum starts at 0, so unless the call writes a serial the result is "0".
		GetVolumeInformation(driveLetter, volLabel, (uint)volLabel.Capacity, ref serNum, ref maxCompLen, ref flags, fileSysName, (uint)fileSysName.Capacity);

		return serNum.ToString();
	}

	[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
	private static extern bool GetVolumeInformation(string rootPathName, StringBuilder volumeNameBuffer, uint volumeNameSize, ref uint volumeSerialNumber, ref uint maximumComponentLength, ref uint fileSystemFlags, StringBuilder fileSystemNameBuffer, uint nFileSystemNameSize);

	private static readonly Channel2[] supportedPlatforms = new Channel2[] { Channel2.Windows, Channel2.Linux, Channel2.MacOsX };
}
