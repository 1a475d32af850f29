internal class ProtocolDefaults
{
    /// <summary>
    /// Default timeout handed to every request writer below; 0x1EE is 494.
    /// </summary>
    public static int DefaultTimeout = 0x1EE;
}
