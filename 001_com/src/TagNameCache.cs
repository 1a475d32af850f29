/// <summary>
/// The parsed form of a Logix item's tag name, kept on the item (Item.TagInfo) and read under the
/// names the channel code uses. System tags are the names between "@@@" marks
/// ("@@@CPU_INFO@@@", "@@@CONTROLLER_NAME@@@"); the item code tests them as HasPrefix.
/// </summary>
internal class TagNameCache : TagIndexParser
{
    private bool _systemTag;

    public TagNameCache() { }

    public new void Parse(string tagname)
    {
        base.Parse(tagname);
        _systemTag = tagname.StartsWith("@@@");
    }

    public bool gotHardwareTagName { get { return _systemTag; } }
    public new bool HasPrefix { get { return _systemTag; } }
    public bool hasBitIndex { get { return HasBitIndex; } }
    public bool atomicBit { get { return HasBitIndex; } }
    public int atomicBitNumber { get { return BitIndex; } }
    // BOOL arrays: the first index is the number of the first bit.
    public int structBitBitNumber { get { return Dim1Index; } }
    public int kvt { get { return DimensionCount; } }
}
