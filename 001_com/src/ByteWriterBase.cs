/*
 * Appends integer values to the inherited Bytes list as the raw bytes from BitConverter.GetBytes,
 * so byte order follows the machine's endianness, and lets subclasses overwrite a byte already
 * written. The AppendBytes overrides are sealed, so derived writers cannot change how these
 * integer widths are encoded.
 */
using System;
using System.Collections.Generic;

internal abstract class ByteWriterBase : BufferedWriter
{
  internal ByteWriterBase()
  {
  }

  internal ByteWriterBase(int capacity)
    : base(capacity)
  {
  }

  /// <summary>
  /// Only positions already appended can be overwritten; an index at or past Bytes.Count throws
  /// instead of growing the list.
  /// </summary>
  protected void SetByte(int index, byte value)
  {
    if (index >= this.Bytes.Count)
      throw new ArgumentOutOfRangeException(ResourceStrings2.Lookup(8149), (object) index, ResourceStrings2.Lookup(8007));
    this.Bytes[index] = value;
  }

  internal sealed override void AppendBytes(short value)
  {
    this.Bytes.AddRange((IEnumerable<byte>) BitConverter.GetBytes(value));
  }

  internal sealed override void AppendBytes(ushort value)
  {
    this.Bytes.AddRange((IEnumerable<byte>) BitConverter.GetBytes(value));
  }

  internal sealed override void AppendBytes(int value)
  {
    this.Bytes.AddRange((IEnumerable<byte>) BitConverter.GetBytes(value));
  }

  internal sealed override void AppendBytes(uint value)
  {
    this.Bytes.AddRange((IEnumerable<byte>) BitConverter.GetBytes(value));
  }

  internal sealed override void AppendBytes(long value)
  {
    this.Bytes.AddRange((IEnumerable<byte>) BitConverter.GetBytes(value));
  }

  internal sealed override void AppendBytes(ulong value)
  {
    this.Bytes.AddRange((IEnumerable<byte>) BitConverter.GetBytes(value));
  }
}
