using System.Collections.Generic;
using System.Text;

/// <summary>
/// Represents a list of BYTE values, with functions to automatically convert
/// System-defined types to BYTE values, and to perform list management operations.
/// </summary>
internal abstract class BufferWriter
{
    /// <summary>
    /// Complete the contents of this instance.
    /// </summary>
    internal abstract void Finish();

    /// <summary>
    /// Create a new, empty instance of the object.
    /// </summary>
    internal BufferWriter()
    {
    }

    /// <summary>
    /// Create a new instance of the object, with an initial default capacity.
    /// </summary>
    internal BufferWriter(int iCapacity)
    {
        // Capacity only presizes the list; Length still starts at zero.
        bytes = new List<byte>(iCapacity);
    }

    /// <summary>
    /// Used to hold elements being added to the internal list.
    /// </summary>
    protected List<byte> bytes = new List<byte>();

    /// <summary>
    /// Return the number of objects stored in this instance.
    /// </summary>
    internal int Length
    {
        get { return bytes.Count; }
    }

    /// <summary>
    /// Clear the internal byte list.
    /// </summary>
    internal void Clear()
    {
        bytes.Clear();
    }

    /// <summary>
    /// Return this list as an array of bytes.
    /// </summary>
    internal byte[] ToArray()
    {
        return bytes.ToArray();
    }

    /// <summary>
    /// Add one byte to this instance.
    /// </summary>
    internal void WriteByte(byte b)
    {
        bytes.Add(b);
    }

    /// <summary>
    /// The cast keeps the bit pattern, e.g. -1 is stored as 0xFF.
    /// </summary>
    internal void WriteSByte(sbyte b)
    {
        bytes.Add((byte)b);
    }

    /// <summary>
    /// Add an array of bytes to this instance.
    /// </summary>
    internal void WriteBytes(byte[] ba, int iIndex)
    {
        // iIndex is ignored; the whole array is always appended.
        bytes.AddRange(ba);
    }

    /// <summary>
    /// Add an array of bytes to this instance.
    /// </summary>
    internal void WriteBytes(byte[] ba)
    {
        bytes.AddRange(ba);
    }

    /// <summary>
    /// Add an ASCII string to this instance.
    /// </summary>
    internal virtual void Write(string s)
    {
        // Non-ASCII characters are replaced by '?' by the ASCII encoder, and each character yields
        // exactly one byte.
        bytes.AddRange(Encoding.ASCII.GetBytes(s));
    }

    /// <summary>
    /// Add a number of this specific type to the byte list.
    /// </summary>
    internal abstract void Write(short si);
    internal abstract void Write(ushort si);
    internal abstract void Write(int i);
    internal abstract void Write(uint i);
    internal abstract void Write(long li);
    internal abstract void Write(ulong li);
}
