/*
 * Reads a fixed binary header: three version words at offsets 4, 6 and 8 and a length word at 10,
 * in the machine's byte order, plus a packed bit from the low bit of byte 18. The array must
 * therefore hold at least 19 bytes.
 */
using System;

internal class ImageHeader
{
    private readonly ushort majorVersion;

    private readonly ushort minorVersion;

    private readonly ushort buildNumber;

    private readonly ushort headerLength;

    private readonly bool packed;

    public ImageHeader(byte[] data)
    {
        majorVersion = BitConverter.ToUInt16(data, 4);
        minorVersion = BitConverter.ToUInt16(data, 6);
        buildNumber = BitConverter.ToUInt16(data, 8);
        headerLength = BitConverter.ToUInt16(data, 10);
        packed = (data[18] & 1) == 1;
    }

    public ushort MajorVersion
    {
        get { return majorVersion; }
    }

    public ushort MinorVersion
    {
        get { return minorVersion; }
    }

    public ushort BuildNumber
    {
        get { return buildNumber; }
    }

    public ushort DataOffset
    {
        // The length word counts 4-byte units with 5 taken off, so a stored 9 gives (9-5)*4 = 16.
        get { return (ushort)((headerLength - 5) * 4); }
    }

    public bool IsPacked
    {
        get { return packed; }
    }
}
