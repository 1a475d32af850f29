/*
 * Reads fields out of reply packets and assembles request packets. ResponseHeader reads single
 * fields at fixed offsets, and DataResponse copies a whole reply and splits it into a record
 * offset, a record count and the payload after byte 9. CommandRequest builds a short command
 * packet from a command byte, function, sequence and optional data. RequestHeader fills a fixed
 * 28-byte header through its constructors and then lets single fields be overwritten by write-only
 * setters.
 */
using System;
using System.Collections.Generic;

internal class ResponseHeader
{
    /// <summary>
    /// The layout read by these helpers is: byte 0 command, byte 1 status, bytes 2–3 sequence, byte
    /// 4 error code. None of them checks the length, so a shorter array throws when indexed.
    /// </summary>
    public static byte GetCommand(byte[] packet)
    {
        return packet[0];
    }

    public static byte GetStatus(byte[] packet)
    {
        return packet[1];
    }

    /// <summary>
    /// BitConverter uses the host byte order, so on a little-endian machine byte 2 is the low byte
    /// and byte 3 the high byte.
    /// </summary>
    public static ushort GetSequence(byte[] packet)
    {
        return BitConverter.ToUInt16(packet, 2);
    }

    public static byte GetErrorCode(byte[] packet)
    {
        return packet[4];
    }
}

/// <summary>
/// Reply layout after the five header bytes: record offset at bytes 5–6, record count at bytes 7–8,
/// and payload from byte 9 to the end.
/// </summary>
internal class DataResponse : ResponseHeader
{
    private byte[] rawBytes;

    private ushort recordOffset;

    private ushort recordCount;

    private byte[] payload;

    public ushort RecordOffset
    {
        get
        {
            return recordOffset;
        }
    }

    public ushort RecordCount
    {
        get
        {
            return recordCount;
        }
    }

    /// <summary>
    /// Returns a new copy on every read, so callers cannot change the stored payload.
    /// </summary>
    public byte[] Payload
    {
        get
        {
            return (byte[])payload.Clone();
        }
    }

    public DataResponse(byte[] packet)
    {
        // The packet is cloned, so later changes to the caller's array do not reach this object.
        rawBytes = (byte[])packet.Clone();
        recordOffset = BitConverter.ToUInt16(packet, 5);
        recordCount = BitConverter.ToUInt16(packet, 7);
        // A 9-byte packet gives an empty payload. A shorter packet already throws in the
        // BitConverter reads above.
        payload = new byte[packet.Length - 9];
        Buffer.BlockCopy(packet, 9, payload, 0, payload.Length);
    }

    public string Describe()
    {
        throw new NotImplementedException(ResourceStrings2.Lookup(56443));
    }
}

internal class CommandRequest
{
    private List<byte> bytes = new List<byte>(250);

    /// <summary>
    /// Bit 0x40 is always ORed into the command byte. Data may be null, which gives a 4-byte
    /// request. Example on a little-endian host: command 0x0F, function 0xA2 and sequence 1 give 4F
    /// A2 01 00.
    /// </summary>
    public CommandRequest(byte command, byte function, ushort sequence, byte[] data)
    {
        bytes.Add((byte)(command | 0x40));
        bytes.Add(function);
        byte[] sequenceBytes = BitConverter.GetBytes(sequence);
        bytes.Add(sequenceBytes[0]);
        bytes.Add(sequenceBytes[1]);
        if (data != null)
            bytes.AddRange(data);
    }

    /// <summary>
    /// ToArray returns a new array on each call, so repeated calls do not share storage.
    /// </summary>
    public byte[] GetBytes()
    {
        return bytes.ToArray();
    }
}
/// <summary>
/// Fixed 28-byte request header. Offset and the transaction, source and session IDs are stored
/// big-endian, as EncapsulationHeader reads them.
/// </summary>
internal class RequestHeader
{
    internal const int HeaderLength = 28;

    /// <summary>
    /// Layout: 0 command, 1 function, 2–3 offset, 4–7 transaction, 8–11 source, 12–19 signature,
    /// 20–23 session, 24–27 trailing bytes.
    /// </summary>
    internal byte[] headerBytes = new byte[28];

    /// <summary>
    /// Returns a clone, so callers cannot alter the header through the returned array.
    /// </summary>
    public byte[] Bytes
    {
        get
        {
            return (byte[])headerBytes.Clone();
        }
    }

    /// <summary>
    /// The setters are write-only and each overwrites just its own bytes, so they can be applied in
    /// any order after either constructor.
    /// </summary>
    public CommandCode Command
    {
        set
        {
            headerBytes[0] = (byte)value;
        }
    }

    public CommandCode2 Function
    {
        set
        {
            headerBytes[1] = (byte)value;
        }
    }

    public ushort Offset
    {
        set
        {
            byte[] array = BigEndianConverter.GetBytesUInt16(value);
            headerBytes[2] = array[0];
            headerBytes[3] = array[1];
        }
    }

    public uint TransactionId
    {
        set
        {
            byte[] bytes = BigEndianConverter.GetBytesUInt32(value);
            headerBytes[4] = bytes[0];
            headerBytes[5] = bytes[1];
            headerBytes[6] = bytes[2];
            headerBytes[7] = bytes[3];
        }
    }

    public uint SourceId
    {
        set
        {
            byte[] bytes = BigEndianConverter.GetBytesUInt32(value);
            headerBytes[8] = bytes[0];
            headerBytes[9] = bytes[1];
            headerBytes[10] = bytes[2];
            headerBytes[11] = bytes[3];
        }
    }

    public byte[] Signature
    {
        set
        {
            // Lengths other than 8 throw before anything is copied, so the header is left
            // unchanged on failure.
            if (value.Length != 8)
            {
                throw new ArgumentException(ResourceStrings2.Lookup(54230), ResourceStrings2.Lookup(54147));
            }
            Buffer.BlockCopy(value, 0, headerBytes, 12, 8);
        }
    }

    public uint SessionId
    {
        set
        {
            byte[] bytes = BigEndianConverter.GetBytesUInt32(value);
            headerBytes[20] = bytes[0];
            headerBytes[21] = bytes[1];
            headerBytes[22] = bytes[2];
            headerBytes[23] = bytes[3];
        }
    }

    /// <summary>
    /// Sets command, function and transaction, and zeroes offset, source, session and bytes 24–27.
    /// Signature bytes 12–19 get one fixed pattern for Identify and another for Open. For any other
    /// function they keep the zeroes of the newly created array.
    /// </summary>
    public RequestHeader(CommandCode command, CommandCode2 function, uint transactionId)
    {
        headerBytes[0] = (byte)command;
        headerBytes[1] = (byte)function;
        headerBytes[2] = 0;
        headerBytes[3] = 0;
        byte[] bytes = BigEndianConverter.GetBytesUInt32(transactionId);
        headerBytes[4] = bytes[0];
        headerBytes[5] = bytes[1];
        headerBytes[6] = bytes[2];
        headerBytes[7] = bytes[3];
        headerBytes[8] = 0;
        headerBytes[9] = 0;
        headerBytes[10] = 0;
        headerBytes[11] = 0;
        if (function == CommandCode2.Identify)
        {
            headerBytes[12] = 42;
            headerBytes[13] = 65;
            headerBytes[14] = 46;
            headerBytes[15] = 83;
            headerBytes[16] = 46;
            headerBytes[17] = 84;
            headerBytes[18] = 46;
            headerBytes[19] = 42;
        }
        else if (function == CommandCode2.Open)
        {
            headerBytes[12] = 0;
            headerBytes[13] = 4;
            headerBytes[14] = 0;
            headerBytes[15] = 5;
            headerBytes[16] = 0;
            headerBytes[17] = 0;
            headerBytes[18] = 0;
            headerBytes[19] = 0;
        }
        headerBytes[20] = 0;
        headerBytes[21] = 0;
        headerBytes[22] = 0;
        headerBytes[23] = 0;
        headerBytes[24] = 0;
        headerBytes[25] = 0;
        headerBytes[26] = 0;
        headerBytes[27] = 0;
    }

    public RequestHeader(CommandCode command, CommandCode2 function, uint transactionId, uint sourceId, byte[] trailer)
    {
        // The 16 trailer bytes fill positions 12–27, covering signature, session and the last four
        // bytes in one copy. Any other length throws before the header is touched.
        if (trailer.Length != 16)
        {
            throw new ArgumentException(ResourceStrings2.Lookup(56377), ResourceStrings2.Lookup(54238));
        }
        headerBytes[0] = (byte)command;
        headerBytes[1] = (byte)function;
        headerBytes[2] = 0;
        headerBytes[3] = 0;
        byte[] bytes = BigEndianConverter.GetBytesUInt32(transactionId);
        headerBytes[4] = bytes[0];
        headerBytes[5] = bytes[1];
        headerBytes[6] = bytes[2];
        headerBytes[7] = bytes[3];
        bytes = BigEndianConverter.GetBytesUInt32(sourceId);
        headerBytes[8] = bytes[0];
        headerBytes[9] = bytes[1];
        headerBytes[10] = bytes[2];
        headerBytes[11] = bytes[3];
        Buffer.BlockCopy(trailer, 0, headerBytes, 12, 16);
    }
}
