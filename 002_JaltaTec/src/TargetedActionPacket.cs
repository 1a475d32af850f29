using System;

/// <summary>
/// Request for an action on an addressed object
/// </summary>
internal class TargetedActionPacket : PatchableWriter
{
    internal static int ActionOpcode = 486;

    #region private void method(s)

    public TargetedActionPacket(byte _application, ushort _attr_1_term, ushort _attr_2_save, ushort _attr_3_timeout, byte[] _additional_data) : base(ActionOpcode)
    {
        // The first argument is written raw as the service byte.
        WriteByte(_application);

        PacketWriter _quit_array = new PacketWriter();
        // Values above 255 need the four-byte form, so the path grows by four bytes.
        if (_attr_1_term > 0xff)
        {
            _quit_array.AddTypedInt(_attr_1_term);
        }
        else
        {
            _quit_array.AddTypedByte((byte)_attr_1_term);
        }

        // zero means do not add
        if (_attr_2_save > 0)
        {
            if (_attr_2_save > 0xff)
            {
                _quit_array.AddTypedUShort(_attr_2_save);
            }
            else
            {
                _quit_array.AddAltByte((byte)_attr_2_save);
            }
        }

        // zero means do not add
        if (_attr_3_timeout > 0)
        {
            if (_attr_3_timeout > 0xff)
            {
                _quit_array.AddStatusUShort(_attr_3_timeout);
            }
            else
            {
                _quit_array.AddStatusByte((byte)_attr_3_timeout);
            }
        }

        WriteByte(Convert.ToByte(_quit_array.ByteCount / 2));

        WriteBytes(_quit_array.ToArray());

        // Null adds nothing after the path, and an empty array gives the same bytes.
        if (_additional_data != null)
        {
            WriteBytes(_additional_data);
        }
    }

    public TargetedActionPacket(ActionKind _application, ushort _attr_1_term, ushort _attr_2_save, ushort _attr_3_timeout, byte[] _additional_data) : this((byte)_application, _attr_1_term, _attr_2_save, _attr_3_timeout, _additional_data)
    {
    }

    public TargetedActionPacket(ActionKind _application, ushort _attr_1_term, ushort _attr_2_save, ushort _attr_3_timeout) : this((byte)_application, _attr_1_term, _attr_2_save, _attr_3_timeout, Array.Empty<byte>())
    {
    }

    public TargetedActionPacket(byte _application, ushort _attr_1_term, ushort _attr_2_save, ushort _attr_3_timeout) : this(_application, _attr_1_term, _attr_2_save, _attr_3_timeout, Array.Empty<byte>())
    {
    }

    internal override void Finish()
    {
    }
    #endregion

}
