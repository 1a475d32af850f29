using System;

/// <summary>
/// Request with service 0x4C on an addressed object
/// </summary>
internal class ChannelRequestPacket : PatchableWriter
{
    internal static int ChannelOpcode = 486;

    #region constructors

    public ChannelRequestPacket(ushort _OLE_Session_Id, ushort _Attr_0_CCSID, int _numberOLESessions) : base(ChannelOpcode)
    {
        // 0x4C is the service byte; the counters are written after the path.
        WriteByte(0x4c);

        PacketWriter _array = new PacketWriter();
        _array.AddTypedByte(108);

        _array.AddTypedUShort(_OLE_Session_Id);

        WriteByte(Convert.ToByte(_array.ByteCount / 2));

        WriteBytes(_array.ToArray());

        // The int and ushort values go after the path, in this order.
        Write(_numberOLESessions);

        Write(_Attr_0_CCSID);
    }

    #endregion

    #region private void method(s)
    internal override void Finish()
    {
    }
    #endregion

}
