using System;

/// <summary>
/// Object which allows us to place values into protocol string in a hardware-dependent manor, taking into
/// the account MSB to LSB ordering.
/// </summary>
internal abstract class PatchableWriter : BufferWriter
{
    internal PatchableWriter()
    {
    }

    /// <summary>
    /// Create a new instance of the object, with an initial default capacity.
    /// </summary>
    internal PatchableWriter(int iCapacity) : base(iCapacity)
    {
    }

    /// <summary>
    /// Change a byte already inside the protocol string.
    /// </summary>
    protected void SetByteAt(int iOffset, byte b)
    {
        // Only existing bytes can be patched; a negative offset is rejected by the list indexer
        // instead.
        if (iOffset >= bytes.Count)
            throw (new ArgumentOutOfRangeException("iOffset", iOffset, "Value must fall within the bounds of the list"));
        bytes[iOffset] = b;
    }

    /// <summary>
    /// Add an Int16 to the byte list.
    /// </summary>
    internal sealed override void Write(Int16 si)
    {
        // BitConverter follows the host byte order, so on little-endian machines 0x1234 is written
        // as 34 12.
        bytes.AddRange(BitConverter.GetBytes(si));
    }

    /// <summary>
    /// Add a UInt16 to the byte list.
    /// </summary>
    internal sealed override void Write(UInt16 si)
    {
        bytes.AddRange(BitConverter.GetBytes(si));
    }

    /// <summary>
    /// Add an Int32 to the byte list.
    /// </summary>
    internal sealed override void Write(Int32 i)
    {
        bytes.AddRange(BitConverter.GetBytes(i));
    }

    /// <summary>
    /// Add a UInt32 to the byte list.
    /// </summary>
    internal sealed override void Write(UInt32 i)
    {
        bytes.AddRange(BitConverter.GetBytes(i));
    }

    /// <summary>
    /// Add an Int64 to the byte list.
    /// </summary>
    internal sealed override void Write(long li)
    {
        bytes.AddRange(BitConverter.GetBytes(li));
    }

    /// <summary>
    /// Add a UInt64 to the byte list.
    /// </summary>
    internal sealed override void Write(ulong li)
    {
        bytes.AddRange(BitConverter.GetBytes(li));
    }
}
