using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// The Windows volume information call (kernel32).
/// </summary>
internal static class NativeVolumeApi
{
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern bool GetVolumeInformation(string rootPathName, StringBuilder volumeNameBuffer, uint volumeNameSize,
        ref uint volumeSerialNumber, ref uint maximumComponentLength, ref uint fileSystemFlags, StringBuilder fileSystemNameBuffer, uint nFileSystemNameSize);
}
