/*
 * Keeps a private copy of the first 28 bytes of a received buffer and decodes header fields from
 * fixed offsets on demand. Byte 0 gives the kind and byte 1 the command. The wider numeric fields
 * are read through BigEndianConverter, and the sender context is returned as a 16-byte copy.
 */
using System;

internal class EncapsulationHeader
{
    internal const int HeaderLength = 28;
    internal byte[] headerBytes = new byte[HeaderLength];

    public EncapsulationHeader(byte[] data)
    {
        // The source must hold at least 28 bytes or BlockCopy throws; any bytes past 28 are
        // ignored.
        Buffer.BlockCopy(data, 0, headerBytes, 0, headerBytes.Length);
    }

    public byte[] Bytes
    {
        // Returns the stored array itself, not a copy, so writes through it change what every
        // other getter reads.
        get { return headerBytes; }
    }

    public CommandCode Kind
    {
        get { return (CommandCode)headerBytes[0]; }
    }

    public CommandCode2 Command
    {
        get { return (CommandCode2)headerBytes[1]; }
    }

    public ushort Length
    {
        get { return BigEndianConverter.ReadUInt16(headerBytes, 2); }
    }

    public uint SessionHandle
    {
        get { return BigEndianConverter.ReadUInt32(headerBytes, 4); }
    }

    public uint Status
    {
        get { return BigEndianConverter.ReadUInt32(headerBytes, 8); }
    }

    public byte[] SenderContext
    {
        get
        {
            // A new array is made on each call, so callers cannot alter the stored header through
            // it.
            byte[] context = new byte[16];
            Buffer.BlockCopy(headerBytes, 12, context, 0, 16);
            return context;
        }
    }

    public uint Options
    {
        get { return BigEndianConverter.ReadUInt32(headerBytes, 20); }
    }
}
