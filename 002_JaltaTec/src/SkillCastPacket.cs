using System;

/// <summary>
/// Request with service 0x01 on an addressed object
/// </summary>
internal class SkillCastPacket : PatchableWriter
{
    internal static int SkillOpcode = 486;
    #region private void method(s)

    public SkillCastPacket(ushort _attr_1_CCSID) : base(SkillOpcode)
    {
        // Service byte 1 comes first, then the path size in words, then the path.
        WriteByte(1);
        PacketWriter _array = new PacketWriter();
        _array.AddTypedByte(108);
        _array.AddTypedUShort(_attr_1_CCSID);
        WriteByte(Convert.ToByte(_array.ByteCount / 2));
        WriteBytes(_array.ToArray());
    }

    public SkillCastPacket(SkillKind _application, ushort _attr_0, ushort _attr_1) : base(SkillOpcode)
    {
        WriteByte(1);
        PacketWriter _array = new PacketWriter();

        // Only _SB_ adds a segment; any other kind leaves the path without a leading segment.
        switch (_application)
        {
            case SkillKind._SB_:
                _array.AddTypedByte((byte)_application);
                break;
            default:
                break;
        }

        // zero means do not add
        if (_attr_0 > 0)
        {
            if (_attr_0 > 0xff)
            {
                _array.AddTypedUShort(_attr_0);
            }
            else
            {
                _array.AddAltByte((byte)_attr_0);
            }
        }

        // zero means do not add
        if (_attr_1 > 0)
        {
            if (_attr_1 > 0xff)
            {
                _array.AddStatusUShort(_attr_1);
            }
            else
            {
                _array.AddStatusByte((byte)_attr_1);
            }
        }


        // Convert.ToByte throws if the path is longer than 510 bytes.
        WriteByte(Convert.ToByte(_array.ByteCount / 2));
        WriteBytes(_array.ToArray());
    }

    public SkillCastPacket(ushort _attr_1_application, ushort _attr_2_0, ushort _attr_3_1) : base(SkillOpcode)
    {
        WriteByte(1);
        PacketWriter _array = new PacketWriter();

        // Values above 255 use the four-byte form; values up to 255 use the two-byte form.
        if (_attr_1_application > 255)
        {
            _array.AddTypedInt(_attr_1_application);
        }
        else
        {
            _array.AddTypedByte((byte)_attr_1_application);
        }

        // zero means do not add
        if (_attr_2_0 > 0)
        {
            if (_attr_2_0 > 0xff)
            {
                _array.AddTypedUShort(_attr_2_0);
            }
            else
            {
                _array.AddAltByte((byte)_attr_2_0);
            }
        }

        // zero means do not add
        if (_attr_3_1 > 0)
        {
            if (_attr_3_1 > 0xff)
            {
                _array.AddStatusUShort(_attr_3_1);
            }
            else
            {
                _array.AddStatusByte((byte)_attr_3_1);
            }
        }


        WriteByte(Convert.ToByte(_array.ByteCount / 2));
        WriteBytes(_array.ToArray());
    }

    /// <summary>
    /// Final setup code for this request
    /// </summary>
    internal override void Finish()
    {
    }
    #endregion
}
