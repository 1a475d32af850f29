using System;
using System.Linq;
using System.Text;

/// <summary>
/// All readers expect the most significant byte first and need the full width available from
/// startIndex, otherwise IndexOutOfRangeException is thrown.
/// </summary>
internal static class BigEndianConverter
{
    /// <summary>
    /// Converts bytes from a given startIndex in a byte array into short (signed)
    /// </summary>
    /// <param name="bytes">Byte array containing the bytes to convert into an int16.</param>
    /// <param name="startIndex">Index within the bytes array to start the conversion.</param>
    public static short ReadInt16BigEndian(byte[] bytes, int startIndex) { return (short)(((short)bytes[startIndex] << 8) | bytes[startIndex + 1]); }
    /// <summary>
    /// Converts bytes from a given startIndex in a byte array into ushort (unsigned)
    /// </summary>
    /// <param name="bytes">Byte array containing the bytes to convert into a ushort.</param>
    /// <param name="startIndex">Index within the bytes array to start the conversion.</param>
    public static ushort ReadUInt16BigEndian(byte[] bytes, int startIndex) { return (ushort)(((ushort)bytes[startIndex] << 8) | bytes[startIndex + 1]); }
    /// <summary>
    /// Converts bytes from a given startIndex in a byte array into int (signed)
    /// </summary>
    /// <param name="bytes">Byte array containing the bytes to convert into an int.</param>
    /// <param name="startIndex">Index within the bytes array to start the conversion.</param>
    public static int ReadInt32BigEndian(byte[] bytes, int startIndex) { return (int)(bytes[startIndex] << 24 | bytes[startIndex + 1] << 16 | bytes[startIndex + 2] << 8 | bytes[startIndex + 3]); }
    /// <summary>
    /// Converts bytes from a given startIndex in a byte array into uint (unsigned)
    /// </summary>
    /// <param name="bytes">Byte array containing the bytes to convert into an uint.</param>
    /// <param name="startIndex">Index within the bytes array to start the conversion.</param>
    public static uint ReadUInt32BigEndian(byte[] bytes, int startIndex) { return (UInt32)((UInt32)bytes[startIndex] << 24 | (UInt32)bytes[startIndex + 1] << 16 | (UInt32)bytes[startIndex + 2] << 8 | (UInt32)bytes[startIndex + 3]); }
    /// <summary>
    /// Converts bytes from a given startIndex in a byte array into long(signed)
    /// </summary>
    /// <param name="bytes">Byte array containing the bytes to convert into an long.</param>
    /// <param name="startIndex">Index within the bytes array to start the conversion.</param>
    public static long ReadInt64BigEndian(byte[] bytes, int startIndex)
    {
        // Each byte is widened to long before shifting because a shift on int would only use the
        // low 5 bits of the count and lose bytes above 32.
        return (long)bytes[startIndex] << 56 | (long)bytes[startIndex + 1] << 48 | (long)bytes[startIndex + 2] << 40 | (long)bytes[startIndex + 3] << 32 |
            (long)bytes[startIndex + 4] << 24 | (long)bytes[startIndex + 5] << 16 | (long)bytes[startIndex + 6] << 8 | bytes[startIndex + 7];
    }
    /// <summary>
    /// Converts bytes from a given startIndex in a byte array into ulong(unsigned)
    /// </summary>
    /// <param name="bytes">Byte array containing the bytes to convert into an ulong.</param>
    /// <param name="startIndex">Index within the bytes array to start the conversion.</param>
    public static ulong ReadUInt64BigEndian(byte[] bytes, int startIndex)
    {
        return (ulong)((ulong)bytes[startIndex] << 56 | (ulong)bytes[startIndex + 1] << 48 | (ulong)bytes[startIndex + 2] << 40 | (ulong)bytes[startIndex + 3] << 32 |
            (ulong)bytes[startIndex + 4] << 24 | (ulong)bytes[startIndex + 5] << 16 | (ulong)bytes[startIndex + 6] << 8 | bytes[startIndex + 7]);
    }
    /// <summary>
    /// Converts bytes from a given startIndex in a byte array into float
    /// </summary>
    /// <param name="bytes">Byte array containing the bytes to convert into a float.</param>
    /// <param name="startIndex">Index within the bytes array to start the conversion.</param>
    public static float ReadSingleBigEndian(byte[] bytes, int startIndex)
    {
        // The four bytes are assembled as an int, then reinterpreted through FloatUnion, so bit
        // patterns including NaN and infinities come through unchanged.
        FloatUnion helper = new FloatUnion { intValue = bytes[startIndex] << 24 | bytes[startIndex + 1] << 16 | bytes[startIndex + 2] << 8 | bytes[startIndex + 3] };
        return helper.floatValue;
    }
    /// <summary>
    /// Returns an array of bytes representing the supplied short (signed)
    /// </summary>
    /// <param name="value">Short (signed) value to convert.</param>
    public static byte[] GetBigEndianBytes(short value)
    {
        // BitConverter returns host byte order. The reverse step assumes a little-endian host,
        // where it produces most-significant-byte first.
        byte[] bytes = BitConverter.GetBytes(value);
        Array.Reverse(bytes);
        return bytes;
    }
    /// <summary>
    /// Returns an array of bytes representing the supplied short (unsigned)
    /// </summary>
    /// <param name="value">Short (unsigned) value to convert.</param>
    public static byte[] GetBigEndianBytes(ushort value)
    {
        byte[] bytes = BitConverter.GetBytes(value);
        Array.Reverse(bytes);
        return bytes;
    }
    /// <summary>
    /// Returns an array of bytes representing the supplied int (signed)
    /// </summary>
    /// <param name="value">Int (signed) value to convert.</param>
    public static byte[] GetBigEndianBytes(int value)
    {
        byte[] bytes = BitConverter.GetBytes(value);
        Array.Reverse(bytes);
        return bytes;
    }
    /// <summary>
    /// Returns an array of bytes representing the supplied int (unsigned)
    /// </summary>
    /// <param name="value">Int (unsigned) value to convert.</param>
    public static byte[] GetBigEndianBytes(uint value)
    {
        byte[] bytes = BitConverter.GetBytes(value);
        Array.Reverse(bytes);
        return bytes;
    }
    /// <summary>
    /// Returns an array of bytes representing the supplied long (signed)
    /// </summary>
    /// <param name="value">Signed long value to convert.</param>
    public static byte[] GetBigEndianBytes(long value)
    {
        byte[] bytes = BitConverter.GetBytes(value);
        Array.Reverse(bytes);
        return bytes;
    }
    /// <summary>
    /// Returns an array of bytes representing the supplied long (unsigned)
    /// </summary>
    /// <param name="value">Unsigned long value to convert.</param>
    public static byte[] GetBigEndianBytes(ulong value)
    {
        byte[] bytes = BitConverter.GetBytes(value);
        Array.Reverse(bytes);
        return bytes;
    }
    /// <summary>
    /// Returns an array of bytes representing the supplied float.
    /// </summary>
    /// <param name="value">Float value to convert.</param>
    public static byte[] GetBigEndianBytes(float value)
    {
        // The float's raw IEEE 754 bits are reversed, pairing with ReadSingleBigEndian.
        byte[] bytes = BitConverter.GetBytes(value);
        Array.Reverse(bytes);
        return bytes;
    }
}
