/*
 * Explicit layout puts both fields of each struct at offset 0, so an int's bits read as a float
 * and a ulong's as a double.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Explicit)]
internal struct IntFloatOverlay {
    [FieldOffset(0)]
    internal int AsInt;

    [FieldOffset(0)]
    internal float AsFloat;
}

[StructLayout(LayoutKind.Explicit)]
internal struct UlongDoubleOverlay {
    [FieldOffset(0)]
    internal ulong AsULong;

    [FieldOffset(0)]
    internal double AsDouble;
}
