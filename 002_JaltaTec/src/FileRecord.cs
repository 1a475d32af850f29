/*
 * Holds one record's index, size, offsets, text and a 16-bit flags word, and decodes that word
 * through properties. The low 12 bits give the type code, bit 12 is an extended flag, bits 13–14
 * form a two-bit kind, and bit 15 is a marker. IsNone holds when the top four bits are all clear.
 */
using System;

internal class FileRecord
{
    internal UInt16 index;
    internal UInt16 reserved;
    internal UInt16 flags;
    internal UInt16 attributes;
    internal UInt32 size;
    internal UInt32 offset;
    internal UInt32 position;
    internal Boolean active;
    internal String text;

    internal String Text
    {
        get { return text; }
    }
    internal UInt16 Flags
    {
        get { return flags; }
    }
    internal UInt16 TypeCode
    {
        get { return (UInt16)(flags & 4095); }
    }
    internal UInt16 Index
    {
        get { return index; }
    }
    internal Boolean IsNone
    {
        get { return (flags & 0xF000) == 0; }
    }
    internal Boolean IsKindOne
    {
        // Mask 0x6000 isolates bits 13–14; for flags 0xA0D3 this yields 0x2000, so IsKindOne and
        // IsFlagged are true and TypeCode is 211. A zero kind matches none of the three tests.
        get { return ((flags & 0x6000) == (1 << 13)); }
    }
    internal Boolean IsKindTwo
    {
        get { return ((flags & 0x6000) == (2 << 13)); }
    }
    internal Boolean IsKindThree
    {
        get { return ((flags & 0x6000) == (3 << 13)); }
    }
    internal Boolean HasExtendedFlag
    {
        get { return ((flags & (1 << 12)) == (1 << 12)); }
    }
    internal Boolean IsFlagged
    {
        get { return ((flags & (1 << 15)) == (1 << 15)); }
    }
    internal Boolean IsActive
    {
        get { return active; }
        set { active = value; }
    }
    internal FileRecord()
    {

    }
    internal FileRecord(String name, UInt16 typenumber, UInt32 aggregatedata, Boolean accessible)
    {
        text = name;
        // typenumber becomes the whole flags word, so its top bits feed the kind and flag tests as
        // well as TypeCode.
        flags = typenumber;
        size = aggregatedata;
        active = accessible;
    }
}
