using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

/// <summary>
/// A utility class for operating system and runtime information.
/// </summary>
internal static class PlatformInfo
{
	// static variables and readonly properties
	private static OsPlatform? platform = null;
	private static bool? isSupported = null;
	private static string runtimeName = "";
	private static Version runtimeVersion = null;

	internal static OsPlatform Platform
	{
		get
		{
			// This reloads runtime info on every access, not only the first.
			LoadRuntimeInfo();

			// The platform is cached after the first detection; on Unix that runs a shell command
			// only once.
			if (platform == null)
			{
				switch (Environment.OSVersion.Platform)
				{
					case PlatformID.Unix:
						platform = DetectUnixPlatform();
						break;

					case PlatformID.MacOSX:
						platform = OsPlatform.Mac;
						break;
					
					case PlatformID.Win32Windows:
					case PlatformID.Win32NT: 
					case PlatformID.WinCE:
					case PlatformID.Xbox:
					// Any unlisted platform value is treated as Windows.
					default:
						platform = OsPlatform.Windows;
						break;
				}
			}

			return (OsPlatform)platform;
		}
	}

	/// <summary>
	/// Gets a value that indicates whether the runtime information type could be loaded.
	/// </summary>
	internal static bool IsSupported
	{
		get
		{
			if (isSupported == null)
			{
				PlatformInfo.LoadRuntimeInfo();
			}

			// LoadRuntimeInfo always sets isSupported, so the cast cannot fail.
			return (bool)isSupported;
		}
	}

	/// <summary>
	/// Gets the runtime version or null if it cannot be confirmed.
	/// </summary>
	internal static Version RuntimeVersion
	{
		get
		{
			if (!PlatformInfo.IsSupported)
			{
				return null;
			}

			if (runtimeVersion == null)
			{
				// determine the latest assembly version
				PlatformInfo.LoadRuntimeInfo();
			}

			return runtimeVersion;
		}
	}



	// *****************************
	// === PUBLIC PROPERTIES ===
	// *****************************
	/// <summary>
	/// Gets the runtime name.
	/// </summary>
	internal static string RuntimeName
	{
		get
		{
			if (!PlatformInfo.IsSupported)
			{
				return "";
			}

			return runtimeName;
		}
	}
	// *****************************
	// === END PUBLIC PROPERTIES ===
	// *****************************



	// *****************************
	// === PUBLIC METHODS ===
	// *****************************

	/// <summary>
	/// Makes a string usable as a file name.
	/// </summary>
	/// <param name="strSkip">A string to convert.</param>
	/// <returns>The converted string.</returns>
	internal static string MakeSafeName(string strSkip)
	{
		if (string.IsNullOrEmpty(strSkip))
		{
			return "";
		}

		// Colons are replaced on every platform before separator handling.
		string strFName = strSkip.Replace(':', '_');

		if (PlatformInfo.Platform != OsPlatform.Windows)
		{
			// A name that is only the path separator maps straight to the prefix string alone.
			if (strSkip == System.IO.Path.DirectorySeparatorChar.ToString())
			{
				return Strings.GetString(53606);
			}

			strFName = Strings.GetString(53606) + strFName;
		}

		strFName = strFName.Replace(System.IO.Path.DirectorySeparatorChar, '-');
		return strFName;
	}

	/// <summary>
	/// Determines if the runtime version is at least the version specified.
	/// </summary>
	/// <param name="strVersion">The minimum version as a string.</param>
	/// <returns>True if the runtime version is at least the version specified.</returns>
	internal static bool IsVersionAtLeast(string strVersion)
	{
		Version vMin = new Version(strVersion);
		return PlatformInfo.IsVersionAtLeast(vMin);
	}

	internal static bool IsVersionAtLeast(Version vMin)
	{
		// The cached version is read directly, so this stays false until another property has
		// loaded runtime info.
		if (!PlatformInfo.IsSupported || runtimeVersion == null)
		{
			return false;
		}

		return runtimeVersion >= vMin;
	}

	internal static void RequirePlatform(OsPlatform[] oosValid)
	{
		// An empty array always throws.
		bool isNotSupported = true;

		foreach (OsPlatform x1 in oosValid)
		{
			if (PlatformInfo.Platform == x1)
			{
				isNotSupported = false;
				break;
			}
		}

		if (isNotSupported)
		{
			throw new System.PlatformNotSupportedException();
		}
	}
	// *****************************
	// === END PUBLIC METHODS ===
	// *****************************



	// *****************************
	// === PRIVATE METHODS ===
	// *****************************
	/// <summary>
	/// Determines the Unix flavour from the output of a system command.
	/// </summary>
	/// <returns>The detected platform.</returns>
	private static OsPlatform DetectUnixPlatform()
	{
		ShellCommand srhProc = new ShellCommand()
		{
			FileName = Strings.GetString(54919),
			SearchPaths = ShellCommand.GetSearchPaths(CommandKind.CurrentWorkingDirectory),
		};

		srhProc.RunCapturingOutput();

		// The output is trimmed, so a trailing newline does not affect the exact matches below.
		string strVal = srhProc.Output.Trim();

		if (strVal == Strings.GetString(54956))
		{
			return OsPlatform.Mac;
		}

		if (strVal == Strings.GetString(54949))
		{
			return OsPlatform.Linux;
		}

		if (strVal == Strings.GetString(54973))
		{
			return OsPlatform.Android;
		}

		if (strVal == Strings.GetString(54971))
		{
			return OsPlatform.Freebsd;
		}

		if (strVal == Strings.GetString(54960))
		{
			return OsPlatform.Netbsd;
		}

		if (strVal == Strings.GetString(54984))
		{
			return OsPlatform.Aix;
		}

		// Output that matches none of the known values yields Unknown rather than an exception.
		return OsPlatform.Unknown;
	}

	private static void LoadRuntimeInfo()
	{
		// The default name stays in place when the type or method cannot be found.
		runtimeName = Strings.GetString(54982);

		Type t1 = System.Type.GetType(Strings.GetString(55006));

		isSupported = (t1 != null);

		// make sure that the type is loadable
		if (t1 != null)
		{
			MethodInfo mStandardVersion = t1.GetMethod(Strings.GetString(55021), BindingFlags.Static | BindingFlags.NonPublic);

			if (mStandardVersion != null)
			{
				runtimeName = (string)mStandardVersion.Invoke(null, null);

				try
				{
					string strVersion = runtimeName;
					// Text from the marker onward is cut off so that only the leading part is
					// parsed as a version.
					if (strVersion.Contains(Strings.GetString(55010)))
					{
						strVersion = strVersion.Substring(0, strVersion.IndexOf(Strings.GetString(55010)));
					}

					// A failed parse is swallowed and leaves runtimeVersion as it was, so
					// RuntimeVersion may be null while IsSupported is true.
					runtimeVersion = new Version(strVersion);
				}
				catch (Exception)
				{
				}
			}
		}
	}
	// *****************************
	// === END PRIVATE METHODS ===
	// *****************************
}
