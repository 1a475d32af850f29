using System;

/// <summary>
/// Request with service 0x55 and a fixed list of attributes
/// </summary>
internal class ObjectInfoPacket : PatchableWriter
{
    internal static int RequestOpcode = 486;

    #region constructors

    public ObjectInfoPacket(uint _ccsid) : base(RequestOpcode)
    {
        // 0x55 is the service byte, written before the path size and path.
        WriteByte(0x55);

        PacketWriter _ccsid_array = new PacketWriter();
        _ccsid_array.AddTypedByte(107);

        // Convert.ToUInt16 throws OverflowException for a ccsid above 65535.
        _ccsid_array.AddTypedUShort(Convert.ToUInt16(_ccsid));

        // The size is counted in 16-bit words: segments of 2 and 4 bytes give 6 bytes, written as
        // 3.
        WriteByte(Convert.ToByte(_ccsid_array.ByteCount / 2));

        WriteBytes(_ccsid_array.ToArray());

        // Five two-byte attribute codes follow the path; their order is part of the request.
        WriteByte(0x04);
        WriteByte(0x00);

        WriteByte(0x02);
        WriteByte(0x00);

        WriteByte(0x07);
        WriteByte(0x00);

        WriteByte(0x08);
        WriteByte(0x00);

        WriteByte(0x01);
        WriteByte(0x00);
    }

    public ObjectInfoPacket(uint _ccsid, string _identifier) : base(RequestOpcode)
    {
        WriteByte(0x55);

        PacketWriter _array = new PacketWriter();

        // The string segment comes first, so the path size includes it and its pad byte.
        _array.AddString(_identifier);

        _array.AddTypedByte(107);

        _array.AddTypedUShort(Convert.ToUInt16(_ccsid));

        WriteByte(Convert.ToByte(_array.ByteCount / 2));

        WriteBytes(_array.ToArray());

        WriteByte(0x04);
        WriteByte(0x00);

        WriteByte(0x02);
        WriteByte(0x00);

        WriteByte(0x07);
        WriteByte(0x00);

        WriteByte(0x08);
        WriteByte(0x00);

        WriteByte(0x01);
        WriteByte(0x00);
    }

    #endregion

    #region private void method(s)

    /// <summary>
    /// Final setup code for this request
    /// </summary>
    internal override void Finish()
    {
    }

    #endregion

}
