using System.Runtime.InteropServices;

/// <summary>
/// Reinterprets the bits of an int as a float (BigEndianConverter.ReadSingleBigEndian).
/// </summary>
[StructLayout(LayoutKind.Explicit)]
internal struct FloatUnion
{
  [FieldOffset(0)]
  internal int intValue;

  [FieldOffset(0)]
  internal float floatValue;
}
