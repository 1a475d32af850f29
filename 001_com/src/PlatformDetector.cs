using System;
using System.IO;

/// <summary>
/// Contains static members that test for support for and identify the current
/// .NET runtime (i.e., Mono versus Microsoft).
/// </summary>
internal static class PlatformDetector
{
    // Static fields
    static Channel2? platform = null;
    static bool? isOnnet = null;
    static string runtimeString = "";
    static Version runtimeVersion = null;

    // Determines the platform for this executable.
    internal static Channel2 Platform
    {
        get
        {
            // initialize runs on every access and resets the runtime fields each time. Only the
            // platform value itself is cached.
            initialize();

            // The platform is detected once. Unix detection starts an external process, so repeat
            // calls must not redo it.
            if (!platform.HasValue)
            {
                // determine platform
                switch (Environment.OSVersion.Platform)
                {
                    case PlatformID.Unix:
                        platform = getUnixPlatform();
                        break;
                    case PlatformID.MacOSX:
                        platform = Channel2.MacOsX;
                        break;
                    default:
                        platform = Channel2.Windows;
                        break;
                }
            }

            return platform.Value;
        }
    }

    // Determines if the current .NET framework is Mono.
    internal static bool IsMonoAvailable
    {
        get
        {
            // isOnnet is always set by initialize, so the .Value below cannot throw once it has
            // run.
            if (!isOnnet.HasValue)
            {
                initialize();
            }

            return isOnnet.Value;
        }
    }

    // Returns the Mono runtime version, or null if not Mono.
    internal static Version MonoVersion
    {
        get
        {
            if (!IsMonoAvailable)
            {
                return null;
            }

            if (runtimeVersion == null)
            {
                initialize();
            }

            return runtimeVersion;
        }
    }

    // Returns the version/marketing information of the Mono runtime.
    internal static string MonoDescription
    {
        get
        {
            if(!IsMonoAvailable)
            {
                return "";
            }

            return runtimeString;
        }
    }

    // Formats a file/directory name to conform to platform naming requirements.
    internal static string ToSafeFileName(string fileOrDirName)
    {
        if (string.IsNullOrEmpty(fileOrDirName))
        {
            return "";
        }

        // Colons are replaced before anything else, so drive-letter forms like "C:" become "C_".
        string fName = fileOrDirName.Replace(':', '_');

        if (Platform != Channel2.Windows)
        {
            // A name made only of the path separator maps to a fixed name instead of becoming a
            // lone "-".
            if (fileOrDirName == Path.DirectorySeparatorChar.ToString())
            {
                return ResourceStrings2.Lookup(90236);
            }

            fName = ResourceStrings2.Lookup(90236) + fName;
        }

        // Path.DirectorySeparatorChar is the directory separator, not the list separator.
        fName = fName.Replace(Path.DirectorySeparatorChar,'-');

        return fName;
    }

    // Returns true if the running Mono runtime is at least the passed in version.
    internal static bool IsMonoVersionAtLeast(string verString)
    {
        return IsMonoVersionAtLeast(new Version(verString));
    }

    // Returns true if the running Mono runtime is at least the passed in version.
    internal static bool IsMonoVersionAtLeast(Version ver)
    {
        if (!IsMonoAvailable || runtimeVersion == null)
        {
            return false;
        }

        return (runtimeVersion >= ver);
    }

    #region Private static methods

    // Following method throws a PlatformNotSupportedException
    // if the current platform is not in the set of
    // allowed platforms.
    internal static void RequirePlatform(Channel2[] allowedPlatforms)
    {
        // Throws PlatformNotSupportedException unless the current platform is in the list. An
        // empty list always throws.
        bool ok = false;
        foreach (Channel2 plat in allowedPlatforms)
        {
            if (plat == Platform)
            {
                ok = true;
                break;
            }
        }

        if (!ok)
        {
            throw new PlatformNotSupportedException();
        }
    }

    /// <summary>
    /// Runs a system command and matches its trimmed output against known Unix names.
    /// </summary>
    private static Channel2 getUnixPlatform()
    {
        ShellCommand es = new ShellCommand
        {
            FileName = ResourceStrings2.Lookup(90123),
            SearchPaths = ShellCommand.BuildSearchPaths(SearchPathKind.Unix)
        };

        es.RunAndReadStdout();
        string trueExited = es.StandardOutput.Trim();
        if (trueExited == ResourceStrings2.Lookup(90117))
            return Channel2.MacOsX;
        if (trueExited == ResourceStrings2.Lookup(90138))
            return Channel2.Solaris;
        if (trueExited == ResourceStrings2.Lookup(90175))
            return Channel2.Aix;
        if (trueExited == ResourceStrings2.Lookup(92000))
            return Channel2.HpHpUx;
        if (trueExited == ResourceStrings2.Lookup(92025))
            return Channel2.DecOsf1;
        if (trueExited == ResourceStrings2.Lookup(92019))
            return Channel2.FreeBsd;
        // Any output that does not match, including empty output, is treated as Linux.
        return Channel2.Linux;
    }

    private static void initialize()
    {
        // defaults.
        runtimeString = ResourceStrings2.Lookup(91709);

        // Is this DotNet or Mono?
        Type monoRuntimeType = Type.GetType(ResourceStrings2.Lookup(86743));
        // Mono is recognised by whether its runtime type can be loaded by name.
        isOnnet = (monoRuntimeType != null);
        
        // try to get the version info.
        if (monoRuntimeType != null)
        {
            System.Reflection.MethodInfo monoDisplayNameMethod;

            monoDisplayNameMethod = monoRuntimeType.GetMethod(ResourceStrings2.Lookup(86407),
                System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.Static);

            if (monoDisplayNameMethod != null)
            {
                runtimeString = (string)monoDisplayNameMethod.Invoke(null, null);

                // attempt to get the version (e.g., 4.000)
                try
                {
                    string runtimeComparisonString = runtimeString;

                    // Keeps only the part before the marker, because Version parsing needs a
                    // purely numeric string.
                    if (runtimeComparisonString.Contains(ResourceStrings2.Lookup(87709)))
                    {
                        runtimeComparisonString = runtimeComparisonString.Substring(0, runtimeComparisonString.IndexOf(ResourceStrings2.Lookup(87709)));
                    }

                    // If parsing fails, runtimeVersion stays at its previous value (null at
                    // first), and IsMonoVersionAtLeast then returns false.
                    runtimeVersion = new Version(runtimeComparisonString);
                }
                catch (Exception)
                {
                    // ignore errors
                }
            }
            
        }
    }
    #endregion
}
