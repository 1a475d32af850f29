/*
 * Answers disk questions: IsNetworkPath decides whether a Windows path lives on a network drive,
 * and GetFileVersion turns an assembly's file version into a four-part string. The mount point,
 * eject and current mount point members throw PlatformNotSupportedException and ReleaseHandle does
 * nothing, so only the two working methods return results.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;

/// <summary>
/// A utility class with disk and file related operations.
/// </summary>
internal class StorageHelper
{
	public static string GetMountPoint(string strResource)
	{
		throw new PlatformNotSupportedException();
	}

	/// <summary>
	/// Test to see if the path is of type DriveType.Network in the OS.
	/// </summary>
	/// <param name="strPath">The path.</param>
	/// <returns>A value indicating if the path is a network path.</returns>
	public static bool IsNetworkPath(string strPath)
	{
		// Throws PlatformNotSupportedException on anything but Windows, before any argument check.
		PlatformInfo.RequirePlatform(new OsPlatform[] { OsPlatform.Windows });

		if (strPath == null) { throw new ArgumentNullException(); }
		if (String.IsNullOrEmpty(strPath)) { throw new ArgumentException(Strings.GetString(54864)); }

		List<string> lAttemptWithoutFail = new List<string> {
			Strings.GetString(54903),
		};

		// A path that begins with a listed prefix, compared ignoring case, counts as network with
		// no disk access.
		foreach (string x1 in lAttemptWithoutFail)
		{
			if (strPath.StartsWith(x1, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}

		if (!Path.IsPathRooted(strPath)) { throw new ArgumentException(Strings.GetString(54896)); }
		string strRootPath = Path.GetPathRoot(strPath);
		// An unreachable root raises DriveNotFoundException instead of returning false.
		if (!Directory.Exists(strRootPath)) { throw new DriveNotFoundException(); }

		DriveInfo di = new DriveInfo(strRootPath);
		if (DriveType.Network == di.DriveType) { return true; }

		return false;
	}

	public static void EjectVolume(string normalPath)
	{
		throw new PlatformNotSupportedException();
	}

	internal static void ReleaseHandle(string strPath)
	{
	}

	public static string GetCurrentMountPoint()
	{
		throw new PlatformNotSupportedException();
	}

	public static string GetFileVersion(Assembly asm)
	{
		string strVersion = "";

		try
		{
			Version vEntry = new Version(FileVersionInfo.GetVersionInfo(asm.Location).FileVersion);
			// Each of the four parts must lie in 0 to 99999, so a two-part version such as 1.2 has
			// Build -1 and yields an empty string.
			if (vEntry.Major >= 0 && (vEntry.Major <= 99999 && vEntry.Minor >= 0) && (vEntry.Minor <= 99999
			 && (vEntry.Build >= 0 && vEntry.Build <= 99999)) && (vEntry.Revision >= 0 && vEntry.Revision <= 99999))
			{
				strVersion = vEntry.ToString(4);
			}
		}
		catch (Exception)
		{
		}

		return strVersion;
	}
}
