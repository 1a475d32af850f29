/// <summary>
/// The operating system PlatformInfo detects; Mac and MacOs are one value under two names.
/// </summary>
internal enum OsPlatform
{
    Unknown,
    Windows,
    Linux,
    Mac,
    MacOs = Mac,
    Android,
    Freebsd,
    Netbsd,
    Aix,
}
