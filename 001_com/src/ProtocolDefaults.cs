internal class ProtocolDefaults
{
    /// <summary>
    /// Default buffer capacity handed to every request writer below; 0x1EE is 494.
    /// </summary>
    public static int DefaultCapacity = 0x1EE;
}
