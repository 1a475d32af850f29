using System.Collections.Generic;

/// <summary>
/// A growing list of bytes with helpers to append values, the base of the request builders
/// (ByteWriterBase). Twin of 002's BufferWriter; the verbs are named as this assembly calls them.
/// </summary>
internal abstract class BufferedWriter
{
    /// <summary>
    /// The bytes appended so far.
    /// </summary>
    protected List<byte> Bytes = new List<byte>();

    internal BufferedWriter()
    {
    }

    /// <summary>
    /// Capacity only presizes the list; Length still starts at zero.
    /// </summary>
    internal BufferedWriter(int capacity)
    {
        Bytes = new List<byte>(capacity);
    }

    internal int Length
    {
        get { return Bytes.Count; }
    }

    internal int ByteCount
    {
        get { return Bytes.Count; }
    }

    internal void ClearBuffer()
    {
        Bytes.Clear();
    }

    internal byte[] GetBytes()
    {
        return Bytes.ToArray();
    }

    internal byte[] ToArray()
    {
        return Bytes.ToArray();
    }

    internal void WriteByte(byte b)
    {
        Bytes.Add(b);
    }

    internal void WriteValue(byte b)
    {
        Bytes.Add(b);
    }

    internal void AppendByte(byte b)
    {
        Bytes.Add(b);
    }

    internal void WriteBytes(byte[] ba)
    {
        Bytes.AddRange(ba);
    }

    internal abstract void AppendBytes(short value);
    internal abstract void AppendBytes(ushort value);
    internal abstract void AppendBytes(int value);
    internal abstract void AppendBytes(uint value);
    internal abstract void AppendBytes(long value);
    internal abstract void AppendBytes(ulong value);

    /// <summary>
    /// Completes the contents (fills counts and lengths) before the bytes are taken.
    /// </summary>
    internal virtual void WriteTable()
    {
    }

    /// <summary>
    /// The same finishing step under the name the reply builders use.
    /// </summary>
    internal virtual void Prepare()
    {
    }
}
