/*
 * Decodes one entry from ASCII label bytes and an 8-byte header read as four 16-bit words in the
 * machine's byte order: index, flags, and two further words. The flags word uses the same layout
 * as BlockRecord's type: the low 12 bits are a type code and the top bit is a marker. The range
 * properties use the same thresholds. The three-argument constructor also keeps the second
 * character of a code string, which IsBlockType compares with 'B'.
 */
using System;

internal class TableEntry
{
    private readonly string label;
    private readonly ushort index;
    private readonly ushort flags;
    private readonly ushort thirdWord;
    private readonly ushort fourthWord;
    private readonly char kindMarker;

    public TableEntry(byte[] nameBytes, byte[] header, string code)
    {
        var aSCIIEncoding = new System.Text.ASCIIEncoding();
        label = aSCIIEncoding.GetString(nameBytes);
        index = BitConverter.ToUInt16(header, 0);
        flags = BitConverter.ToUInt16(header, 2);
        thirdWord = BitConverter.ToUInt16(header, 4);
        fourthWord = BitConverter.ToUInt16(header, 6);
        // code must have at least two characters; a one-character code makes code[1] throw
        // IndexOutOfRangeException.
        kindMarker = code[1];
    }

    /// <summary>
    /// Without a code, kindMarker stays '\0', so IsBlockType is false.
    /// </summary>
    public TableEntry(byte[] nameBytes, byte[] header)
    {
        var aSCIIEncoding = new System.Text.ASCIIEncoding();
        label = aSCIIEncoding.GetString(nameBytes);
        index = BitConverter.ToUInt16(header, 0);
        flags = BitConverter.ToUInt16(header, 2);
        thirdWord = BitConverter.ToUInt16(header, 4);
        fourthWord = BitConverter.ToUInt16(header, 6);
    }

    public string Label
    {
        get { return label; }
    }

    public ushort Flags
    {
        get { return flags; }
    }

    public ushort TypeCode
    {
        get { return (ushort)(flags & 4095); }
    }

    public bool CompressionMethod
    {
        // Mask 28672 is 0x7000, covering bits 12–14, and the result is true when any of them is
        // set; flags 0x20D3 gives true.
        get { return (flags & 28672) != 0; }
    }

    public bool IsMarked
    {
        get { return (flags & 32768) != 0; }
    }

    public bool IsSpecialRecord
    {
        get { return TypeCode == 211; }
    }

    public ushort Index
    {
        get { return index; }
    }

    public bool IsPseudoEntry
    {
        get { return label.StartsWith(Strings.GetString(27920)); }
    }

    public bool HasPathSeparator
    {
        get { return label.Contains(Strings.GetString(27962)); }
    }

    public bool IsReservedRange
    {
        // For flags 0x8F01 the marker is set and TypeCode is 0xF01 = 3841, so the entry is
        // reserved unless its label is a pseudo entry.
        get { return IsMarked && TypeCode >= 3840 && !IsPseudoEntry; }
    }

    public bool IsUserRange
    {
        get { return IsMarked && TypeCode >= 256 && TypeCode <= 3839 && !IsPseudoEntry; }
    }

    internal bool IsBlockType
    {
        get { return kindMarker == 'B'; }
    }
}
