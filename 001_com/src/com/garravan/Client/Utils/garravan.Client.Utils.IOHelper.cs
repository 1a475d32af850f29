namespace com.garravan.Client.Utils
{
    using System;
    using System.Reflection;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Class that encapsulates some common Input/Output processes/functions/features.
    /// </summary>
    public class IOHelper
    {
        /// <summary>
        /// If the passed path is a valid network share, then this function will return a 
        /// full UNC path to the specified share.
        /// </summary>
        /// <param name="path">UNC path</param>
        /// <returns>Normalized path</returns>
        public static string ToUncPath(string path)
        {
            throw new PlatformNotSupportedException();
        }

        /// <summary>
        /// Checks if the passed file path is remote or local
        /// </summary>
        /// <param name="path">File path to check</param>
        /// <returns>True if the file path is remote</returns>
        /// <remarks></remarks>
        public static bool FilePathIsRemote(string path)
        {
            // Check to ensure IsRemote property is somewhat supported...
            mu.ivj(new mt[] { mt.FileSystemDriveInformationIsRemote });

            // A null path throws ArgumentNullException, an empty path throws ArgumentException,
            // and a relative path throws ArgumentException.
            if (path == null)
                throw new ArgumentNullException();

            if (string.IsNullOrEmpty(path))
                throw new System.ArgumentException(pg.kqn(83831));

            // Prefixed paths are reported as remote before the rooted-path and drive checks run.
            foreach (string prefix in new string[] { pg.kqn(83841) })
            {
                if (path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            if (Path.IsPathRooted(path) == false)
                throw new ArgumentException(pg.kqn(83868));

            string pathRoot = Path.GetPathRoot(path);
            // If the root directory does not exist, DriveNotFoundException is thrown rather than
            // false being returned.
            if (!(Directory.Exists(pathRoot)))
                throw new DriveNotFoundException();

            DriveInfo drinfo = new DriveInfo(pathRoot);
            if (drinfo.DriveType == DriveType.Network)
                return true;

            return false;
        }

        /// <summary>
        /// Grants Control permissions to the Everyone account for the specified file/directory.
        /// </summary>
        /// <param name="path">The file system path to grant permissions on</param>
        public static void GrantControlToWorld(string path)
        {
            throw new PlatformNotSupportedException();
        }

        internal static void ivy(string a)
        {
        }

        /// <summary>
        /// Returns the locale invariant version of the Everyone account, e.g. on a machine running a native english version, "Everyone", a French machine "Tout le monde"
        /// </summary>
        /// <returns>The name of the Everyone account on the host machine</returns>
        public static string GetEveryoneAccountNameString()
        {
            throw new PlatformNotSupportedException();
        }

        /// <summary>
        /// Returns the file version of an assembly that is stamped with AssemblyFileVersion attributes of a valid version format, or an empty
        /// string if the file version attribute is in an invalid format.
        /// </summary>
        /// <param name="assembly">The assembly object to get the AssemblyFileVersion value from</param>
        /// <returns>The hot file version attribute or an empty string if it is either a null reference or the string is not in a valid file version format.</returns>
        public static string GetAssemblyFileVersion(System.Reflection.Assembly assembly)
        {
            string returnVal = "";
            //To get the physical location of the assembly on disk, the file that was loaded
            try
            {
                // A null assembly, an empty location, or an unparsable version is caught and
                // yields "".
                System.Version ver = new System.Version(FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion);
                // Each component must be between 0 and 99999. An unset build or revision is -1 and
                // fails, so a version like "1.2" yields "".
                if ((ver.Major >= 0 && ver.Major <= 99999)
                            && (ver.Minor >= 0 && ver.Minor <= 99999)
                            && (ver.Build >= 0 && ver.Build <= 99999)
                            && (ver.Revision >= 0 && ver.Revision <= 99999))
                    returnVal = ver.ToString(4);
            }
            catch (System.Exception)
            {
            }
            return returnVal;
        }
    }
}
