/// <summary>
/// Reads and writes integers and floats in big-endian byte order, most significant byte first. The
/// readers build each value from the bytes at offset with shifts, so they do not depend on the
/// host's byte order. The writers take BitConverter's bytes and reverse them.
/// </summary>
internal static class BigEndianConverter
{
    public static short ReadInt16(byte[] buffer, int offset)
    {
        // The shift promotes to int, and the cast keeps the low 16 bits, so bytes 0xFF,0xFE give
        // 0xFFFE, which is -2.
        return (short)(buffer[offset] << 8 | buffer[offset + 1]);
    }

    public static ushort ReadUInt16(byte[] buffer, int offset)
    {
        // Example: bytes 0x12,0x34 give 0x1234, which is 4660.
        return (ushort)((ushort)(buffer[offset] << 8) | buffer[offset + 1]);
    }

    public static int ReadInt32(byte[] buffer, int offset)
    {
        // A first byte of 0x80 or more lands in the sign bit, so four 0xFF bytes give -1.
        return buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3];
    }

    public static uint ReadUInt32(byte[] buffer, int offset)
    {
        // Casting each byte to uint before the shift keeps results above int.MaxValue unsigned.
        return (uint)buffer[offset] << 24 | (uint)buffer[offset + 1] << 16 | (uint)buffer[offset + 2] << 8 | buffer[offset + 3];
    }

    public static long ReadInt64(byte[] buffer, int offset)
    {
        // Each byte is widened to long before shifting, because an int shift uses only the low 5
        // bits of the count and would wrap shifts of 32 or more.
        return (long)buffer[offset] << 56 | (long)buffer[offset + 1] << 48 | (long)buffer[offset + 2] << 40 | (long)buffer[offset + 3] << 32 | (long)buffer[offset + 4] << 24 | (long)buffer[offset + 5] << 16 | (long)buffer[offset + 6] << 8 | buffer[offset + 7];
    }

    public static ulong ReadUInt64(byte[] buffer, int offset)
    {
        return (ulong)buffer[offset] << 56 | (ulong)buffer[offset + 1] << 48 | (ulong)buffer[offset + 2] << 40 | (ulong)buffer[offset + 3] << 32 | (ulong)buffer[offset + 4] << 24 | (ulong)buffer[offset + 5] << 16 | (ulong)buffer[offset + 6] << 8 | buffer[offset + 7];
    }

    public static float ReadSingle(byte[] buffer, int offset)
    {
        IntFloatOverlay overlay = default(IntFloatOverlay);
        // The 32 bits are assembled as an int and read back through the overlay's AsFloat.
        overlay.AsInt = buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3];
        return overlay.AsFloat;
    }

    public static byte[] GetBytesInt16(short value)
    {
        // Example: 0x1234 gives BitConverter bytes 0x34,0x12 on a little-endian host, which are
        // reversed to 0x12,0x34.
        byte[] bytes = System.BitConverter.GetBytes(value);
        System.Array.Reverse(bytes);
        return bytes;
    }

    public static byte[] GetBytesUInt16(ushort value)
    {
        byte[] bytes = System.BitConverter.GetBytes(value);
        System.Array.Reverse(bytes);
        return bytes;
    }

    public static byte[] GetBytesInt32(int value)
    {
        byte[] bytes = System.BitConverter.GetBytes(value);
        System.Array.Reverse(bytes);
        return bytes;
    }

    public static byte[] GetBytesUInt32(uint value)
    {
        byte[] bytes = System.BitConverter.GetBytes(value);
        System.Array.Reverse(bytes);
        return bytes;
    }

    public static byte[] GetBytesInt64(long value)
    {
        byte[] bytes = System.BitConverter.GetBytes(value);
        System.Array.Reverse(bytes);
        return bytes;
    }

    public static byte[] GetBytesUInt64(ulong value)
    {
        byte[] bytes = System.BitConverter.GetBytes(value);
        System.Array.Reverse(bytes);
        return bytes;
    }

    public static byte[] GetBytesSingle(float value)
    {
        byte[] bytes = System.BitConverter.GetBytes(value);
        System.Array.Reverse(bytes);
        return bytes;
    }
}
