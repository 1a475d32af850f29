// Stand-in for a Siemens S7 PLC (ISO-on-TCP, RFC 1006) on 127.0.0.1; it is not the device.
// It answers COTP connect, setup communication and read/write var from its own memory areas.
using System.Net;
using System.Net.Sockets;

namespace Stubs;

public sealed class S7StandIn : StandIn
{
    // Area codes of the read/write var item address.
    public const byte AreaI = 0x81, AreaQ = 0x82, AreaM = 0x83, AreaDB = 0x84, AreaC = 0x1C, AreaT = 0x1D;

    private readonly object memoryLock = new();

    /// <summary>Process image of inputs, outputs, markers; timers and counters are 2-byte words.</summary>
    public byte[] Inputs { get; } = new byte[1024];
    public byte[] Outputs { get; } = new byte[1024];
    public byte[] Markers { get; } = new byte[4096];
    public byte[] Timers { get; } = new byte[512];
    public byte[] Counters { get; } = new byte[512];
    /// <summary>Data blocks by number (DB1 is V memory on an S7-200). A missing DB answers "object does not exist".</summary>
    public Dictionary<int, byte[]> DataBlocks { get; } = new() { [1] = new byte[4096], [2] = new byte[1024] };
    /// <summary>The PDU size this CPU grants at most.</summary>
    public int MaxPduSize { get; set; } = 480;
    /// <summary>The protocol id put in replies; a PLC answers 32h.</summary>
    public byte ProtocolId { get; set; } = 0x32;
    /// <summary>A CPU with access protection refuses read and write var: error class 81h, code 04h.</summary>
    public bool Protected { get; set; }
    /// <summary>The CPU sits in rack 0; a connect to another rack is refused (COTP DR).</summary>
    public int Rack { get; set; } = 0;

    public const int DefaultPort = 102;

    public S7StandIn(int port) : base(port) { }

    protected override void Serve(TcpClient client)
    {
        int pdu = MaxPduSize;
        try
        {
            using NetworkStream stream = client.GetStream();
            while (!disposed)
            {
                byte[] packet = ReadPacket(stream);
                if (packet == null) return;
                if (packet[5] == 0xE0)
                {
                    // COTP CR: called TSAP is parameter C2; its low byte is rack * 32 + slot.
                    int remoteTsap = 0;
                    for (int p = 11; p + 1 < packet.Length; p += 2 + packet[p + 1])
                        if (packet[p] == 0xC2) remoteTsap = (packet[p + 2] << 8) | packet[p + 3];
                    if (((remoteTsap & 0xFF) >> 5) != Rack)
                    {
                        // COTP DR, reason 0 (not specified), then close
                        stream.Write(new byte[] { 3, 0, 0, 11, 6, 0x80, packet[8], packet[9], 0, 1, 0 });
                        return;
                    }
                    byte[] cc = (byte[])packet.Clone();
                    cc[5] = 0xD0;
                    cc[6] = packet[8]; cc[7] = packet[9]; // destination ref = caller's source ref
                    cc[8] = 0; cc[9] = 2;
                    stream.Write(cc);
                    continue;
                }
                if (packet[5] != 0xF0 || packet.Length < 17 || packet[7] != 0x32) return;
                int paramLength = (packet[13] << 8) | packet[14];
                byte[] param = packet[17..(17 + paramLength)];
                byte[] data = packet[(17 + paramLength)..];
                byte[] reply;
                switch (param[0])
                {
                    case 0xF0:
                        pdu = Math.Min(pdu, (param[6] << 8) | param[7]);
                        reply = Reply(packet, new byte[] { 0xF0, 0, 0, 1, 0, 1, (byte)(pdu >> 8), (byte)pdu }, Array.Empty<byte>(), 0);
                        break;
                    case 0x04 or 0x05 when Protected:
                        reply = Reply(packet, Array.Empty<byte>(), Array.Empty<byte>(), 0x8104);
                        break;
                    case 0x04:
                        reply = ReadVar(packet, param, pdu);
                        break;
                    case 0x05:
                        reply = WriteVar(packet, param, data);
                        break;
                    default:
                        // error class 84h (service processing), code 04h
                        reply = Reply(packet, Array.Empty<byte>(), Array.Empty<byte>(), 0x8404);
                        break;
                }
                stream.Write(reply);
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
        finally
        {
            client.Close();
        }
    }

    private static byte[] ReadPacket(NetworkStream stream)
    {
        byte[] header = new byte[4];
        if (!ReadExactly(stream, header, 0, 4)) return null;
        int length = (header[2] << 8) | header[3];
        byte[] packet = new byte[length];
        header.CopyTo(packet, 0);
        return ReadExactly(stream, packet, 4, length - 4) ? packet : null;
    }

    /// <summary>TPKT + COTP DT + ack-data header (32 03) with the job's reference, then param and data.</summary>
    private byte[] Reply(byte[] job, byte[] param, byte[] data, int error)
    {
        int length = 19 + param.Length + data.Length;
        byte[] reply = new byte[length];
        reply[0] = 3;
        reply[2] = (byte)(length >> 8);
        reply[3] = (byte)length;
        reply[4] = 2; reply[5] = 0xF0; reply[6] = 0x80;
        reply[7] = ProtocolId;
        reply[8] = 3;
        reply[11] = job[11]; reply[12] = job[12];
        reply[13] = (byte)(param.Length >> 8); reply[14] = (byte)param.Length;
        reply[15] = (byte)(data.Length >> 8); reply[16] = (byte)data.Length;
        reply[17] = (byte)(error >> 8); reply[18] = (byte)error;
        param.CopyTo(reply, 19);
        data.CopyTo(reply, 19 + param.Length);
        return reply;
    }

    /// <summary>
    /// Finds the memory an item addresses: the area and the byte offset. Return code 0Ah (object
    /// does not exist) for a missing DB or unknown area, 05h (out of range) past its end.
    /// </summary>
    private byte Locate(byte[] spec, int offset, out byte[] memory, out int start, out int bytes)
    {
        int transport = spec[offset + 3];
        int count = (spec[offset + 4] << 8) | spec[offset + 5];
        int db = (spec[offset + 6] << 8) | spec[offset + 7];
        byte area = spec[offset + 8];
        int address = (spec[offset + 9] << 16) | (spec[offset + 10] << 8) | spec[offset + 11];
        memory = area switch
        {
            AreaI => Inputs,
            AreaQ => Outputs,
            AreaM => Markers,
            AreaT => Timers,
            AreaC => Counters,
            AreaDB => DataBlocks.GetValueOrDefault(db),
            _ => null,
        };
        // Timers and counters are addressed by number, 2 bytes each; the rest by bit address.
        bool numbered = area == AreaT || area == AreaC;
        start = numbered ? address * 2 : address >> 3;
        int elementSize = transport switch { 1 => 1, 2 => 1, 4 => 2, 6 => 4, 0x1C => 2, 0x1D => 2, _ => 1 };
        bytes = count * elementSize;
        if (memory == null) return 0x0A;
        if (start + bytes > memory.Length) return 0x05;
        return 0xFF;
    }

    private byte[] ReadVar(byte[] job, byte[] param, int pdu)
    {
        var data = new List<byte>();
        int items = param[1];
        lock (memoryLock)
        {
            for (int i = 0; i < items; i++)
            {
                int offset = 2 + 12 * i;
                byte code = Locate(param, offset, out byte[] memory, out int start, out int bytes);
                if (code != 0xFF)
                {
                    data.AddRange(new byte[] { code, 0, 0, 0 });
                    continue;
                }
                int transport = param[offset + 3];
                byte[] value;
                byte dataTransport;
                int length;
                if (transport == 1)
                {
                    int bit = ((param[offset + 9] << 16) | (param[offset + 10] << 8) | param[offset + 11]) & 7;
                    value = new byte[] { (byte)((memory[start] >> bit) & 1) };
                    dataTransport = 3;
                    length = 1;
                }
                else
                {
                    value = memory[start..(start + bytes)];
                    bool numbered = transport == 0x1C || transport == 0x1D;
                    dataTransport = numbered ? (byte)9 : (byte)4;
                    length = numbered ? bytes : bytes * 8;
                }
                if (data.Count % 2 == 1) data.Add(0);
                data.AddRange(new byte[] { 0xFF, dataTransport, (byte)(length >> 8), (byte)length });
                data.AddRange(value);
            }
        }
        // A reply larger than the PDU: error class 85h (supplies), code 00h.
        if (14 + data.Count > pdu)
            return Reply(job, Array.Empty<byte>(), Array.Empty<byte>(), 0x8500);
        return Reply(job, new byte[] { 4, (byte)items }, data.ToArray(), 0);
    }

    private byte[] WriteVar(byte[] job, byte[] param, byte[] data)
    {
        int items = param[1];
        byte[] codes = new byte[items];
        int position = 0;
        lock (memoryLock)
        {
            for (int i = 0; i < items; i++)
            {
                int offset = 2 + 12 * i;
                int dataTransport = data[position + 1];
                int length = (data[position + 2] << 8) | data[position + 3];
                int bytes = dataTransport == 3 || dataTransport == 4 || dataTransport == 5 ? (length + 7) / 8 : length;
                byte[] value = data[(position + 4)..(position + 4 + bytes)];
                position += 4 + bytes + (bytes & 1);
                codes[i] = Locate(param, offset, out byte[] memory, out int start, out int expected);
                if (codes[i] != 0xFF) continue;
                if (bytes != expected)
                {
                    codes[i] = 0x07; // data size mismatch
                    continue;
                }
                if (param[offset + 3] == 1)
                {
                    int bit = ((param[offset + 9] << 16) | (param[offset + 10] << 8) | param[offset + 11]) & 7;
                    memory[start] = (byte)((memory[start] & ~(1 << bit)) | ((value[0] & 1) << bit));
                }
                else
                    value.CopyTo(memory, start);
            }
        }
        return Reply(job, new byte[] { 5, (byte)items }, codes, 0);
    }
}
