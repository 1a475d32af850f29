using System;

using JaltaTec.EvtaVel.AB.Logix;

/// <summary>
/// One CIP request for a Logix item (an entry of a Multiple Service Packet or a message of its
/// own): Read Tag, Read Tag Fragmented, and the two system-tag requests. Also the size
/// arithmetic the channel uses to split items between the packed and the fragmented path.
/// </summary>
internal class ItemRequest : ByteWriterBase
{
    private int size;
    private Item tag;

    internal ItemRequest(int size)
    {
        this.size = size;
    }

    internal ItemRequest(int size, Item tag)
    {
        this.size = size;
        this.tag = tag;
    }

    /// <summary>
    /// Controller name (system tag "@@@CONTROLLER_NAME@@@"): Get_Attributes_All of the controller
    /// object, class 0x64 instance 1.
    /// </summary>
    internal void setControllerNameData()
    {
        WriteBytes(new byte[] { 0x01, 0x02, 0x20, 0x64, 0x24, 0x01 });
    }

    /// <summary>
    /// CPU_INFO (system tag "@@@CPU_INFO@@@"): Get_Attributes_All of the identity object.
    /// </summary>
    internal void setCpuInfoData()
    {
        WriteBytes(new byte[] { 0x01, 0x02, 0x20, 0x01, 0x24, 0x01 });
    }

    /// <summary>
    /// Read Tag Fragmented (0x52) of count elements starting at a byte offset.
    /// </summary>
    internal void setCountedFragmentData(int offset, int count)
    {
        WriteByte(0x52);
        WriteBytes(new RoutePathBuilder(tag).ToBytes());
        AppendBytes((ushort)count);
        AppendBytes((uint)offset);
    }

    /// <summary>
    /// Read Tag (0x4C) of the whole item: the words holding its bits for bit and BOOL-array
    /// items, else its elements. Advances itemOffset past what the request covers.
    /// </summary>
    internal void setPacketData(ref int itemOffset)
    {
        int count = ElementCount(tag);
        WriteByte(0x4C);
        WriteBytes(TagPath());
        AppendBytes((ushort)count);
        itemOffset += count;
    }

    /// <summary>
    /// Read Tag Fragmented (0x52) of the whole item, as setPacketData addresses it, from a byte
    /// offset.
    /// </summary>
    internal void setFragmentData(int offset)
    {
        WriteByte(0x52);
        WriteBytes(TagPath());
        AppendBytes((ushort)ElementCount(tag));
        AppendBytes((uint)offset);
    }

    /// <summary>
    /// Write Tag (0x4D) of count elements, or with a byte offset Write Tag Fragmented (0x53) of a
    /// piece of them. Structures and strings carry their structure handle after the type.
    /// </summary>
    internal void setWriteData(ushort type, int count, byte[] data, int offset, bool fragmented)
    {
        WriteByte((byte)(fragmented ? 0x53 : 0x4D));
        WriteBytes(TagPath());
        AppendBytes(type);
        if (IsStructured(tag))
            AppendBytes(tag.StructureId);
        AppendBytes((ushort)count);
        if (fragmented)
            AppendBytes((uint)offset);
        WriteBytes(data);
    }

    /// <summary>
    /// Bytes the tag's path takes in a request.
    /// </summary>
    internal int PathLength => TagPath().Length;

    private byte[] TagPath()
    {
        return new RoutePathBuilder(tag, tag.IsBoolArray ? tag.TagInfo.structBitBitNumber / 32 : 0).ToBytes();
    }

    /// <summary>
    /// Elements the controller is asked for: words for bits of an integer and for BOOL arrays.
    /// </summary>
    internal static int ElementCount(Item item)
    {
        if (item.TagInfo.atomicBit)
            return (item.TagInfo.atomicBitNumber + item.Elements - 1) / (item.GetElementSize() * 8) + 1;
        if (item.IsBoolArray)
            return (item.TagInfo.structBitBitNumber % 32 + item.Elements - 1) / 32 + 1;
        return item.Elements;
    }

    /// <summary>
    /// Bytes of the item's reply in a Multiple Service Packet: reply header (4), type (2),
    /// structure handle (2) for strings and structures, data.
    /// </summary>
    internal static int calculateBytes(Item item)
    {
        return 6 + (IsStructured(item) ? 2 : 0) + CalculateTotalBytes(item);
    }

    /// <summary>
    /// Data bytes of the whole item.
    /// </summary>
    internal static int CalculateTotalBytes(Item item)
    {
        return ElementCount(item) * item.GetElementSize();
    }

    /// <summary>
    /// Data bytes of one element.
    /// </summary>
    internal static int CalculateBytesPerOffsetPromise(Item item)
    {
        return item.GetElementSize();
    }

    private static bool IsStructured(Item item)
    {
        return item.InternalType == DataKind.STRING || item.InternalType == DataKind.BINARY;
    }
}
