// Stand-in for a GE Series 90 / PACSystems PLC speaking SRTP on TCP (default port 18245); it is not the device.
// It answers session initialisation, read/write of system memory from its own memory tables, and the
// short status, controller type/ID and time-of-day queries from its own state.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Stubs;

public sealed class SrtpStandIn : StandIn
{
    public const int DefaultPort = 18245;
    const int HeaderLength = 56;

    /// <summary>Status the PLC returns for a request it cannot serve: major 5 with a minor code.</summary>
    public const byte MajorServiceError = 0x05;
    public const byte MinorBadService = 0xF1;
    public const byte MinorBadSegment = 0xF3;
    public const byte MinorOutOfRange = 0xF4;

    readonly object sync = new();

    // Memory tables by segment selector. Registers (%R %AI %AQ) are addressed in words, the
    // bit memories in bytes (byte mode).
    readonly Dictionary<byte, byte[]> memory = new()
    {
        [0x08] = new byte[2 * 1024],  // %R, 1024 words
        [0x0A] = new byte[2 * 64],    // %AI
        [0x0C] = new byte[2 * 64],    // %AQ
        [0x10] = new byte[256],       // %I, 2048 bits
        [0x12] = new byte[256],       // %Q
        [0x14] = new byte[32],        // %T
        [0x16] = new byte[512],       // %M
        [0x18] = new byte[16],        // %SA
        [0x1A] = new byte[16],        // %SB
        [0x1C] = new byte[16],        // %SC
        [0x1E] = new byte[16],        // %S
        [0x38] = new byte[160],       // %G
    };
    static readonly HashSet<byte> wordSegments = new() { 0x08, 0x0A, 0x0C };

    /// <summary>Run/stop state: the run switch and the mode in the short status.</summary>
    public bool Running { get; set; } = true;
    /// <summary>Controller ID and type returned by the controller type/ID query.</summary>
    public string ControllerId { get; set; } = "GESTANDIN";
    public byte CpuMajorType { get; set; } = 3;
    public byte CpuMinorType { get; set; } = 0x47;
    public string TaskName { get; set; } = "MAIN";
    /// <summary>The PLC clock runs at this offset from the host clock.</summary>
    public TimeSpan ClockOffset { get; set; }
    /// <summary>When set, the PLC answers nothing (not even session initialisation).</summary>
    public bool Mute { get; set; }
    /// <summary>Added to the sequence number echoed in replies (0: echo it as received).</summary>
    public int SequenceSkew { get; set; }

    public SrtpStandIn(int port) : base(port) { }

    public DateTime Clock => DateTime.Now + ClockOffset;

    /// <summary>Reads memory as the PLC holds it (byte offset within the segment's table).</summary>
    public byte[] Peek(byte segment, int byteOffset, int count)
    {
        lock (sync) return memory[segment].AsSpan(byteOffset, count).ToArray();
    }

    public void Poke(byte segment, int byteOffset, params byte[] data)
    {
        lock (sync) data.CopyTo(memory[segment], byteOffset);
    }

    protected override void Serve(TcpClient client)
    {
        try
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                byte[] header = new byte[HeaderLength];
                while (ReadExactly(stream, header, 0, header.Length))
                {
                    byte[] text = new byte[BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(4))];
                    if (text.Length > 0 && !ReadExactly(stream, text, 0, text.Length)) return;
                    if (Mute) continue;
                    byte[] reply = header[0] == 0x02 ? Answer(header, text) : SessionReply();
                    stream.Write(reply, 0, reply.Length);
                }
            }
        }
        catch (Exception) { /* connection closed */ }
    }

    static byte[] SessionReply()
    {
        byte[] reply = new byte[HeaderLength];
        reply[0] = 0x01;
        return reply;
    }

    byte[] Answer(byte[] request, byte[] text)
    {
        // Without data the service block is at 42-47; with data (message type 0x80) at 50-55.
        int block = request[31] == 0x80 ? 50 : 42;
        byte service = request[block];
        byte segment = request[block + 1];
        int start = BinaryPrimitives.ReadUInt16LittleEndian(request.AsSpan(block + 2));
        int count = BinaryPrimitives.ReadUInt16LittleEndian(request.AsSpan(block + 4));
        ushort seq = (ushort)(BinaryPrimitives.ReadUInt16LittleEndian(request.AsSpan(2)) + SequenceSkew);

        switch (service)
        {
            case 0x00:
                return Reply(seq, ShortStatus());
            case 0x43:
                return Reply(seq, ControllerType());
            case 0x25:
                return Reply(seq, TimeAndDate());
            case 0x04:
            case 0x07:
                {
                    if (!memory.TryGetValue(segment, out byte[] table))
                        return Error(seq, MinorBadSegment);
                    int scale = wordSegments.Contains(segment) ? 2 : 1;
                    int offset = start * scale, length = count * scale;
                    if (offset + length > table.Length || (service == 0x07 && text.Length < length))
                        return Error(seq, MinorOutOfRange);
                    lock (sync)
                    {
                        if (service == 0x04)
                            return Reply(seq, table.AsSpan(offset, length).ToArray());
                        text.AsSpan(0, length).CopyTo(table.AsSpan(offset));
                    }
                    return Reply(seq, Array.Empty<byte>());
                }
            default:
                return Error(seq, MinorBadService);
        }
    }

    byte[] ShortStatus()
    {
        byte[] s = new byte[6];
        s[0] = 1;                                      // program number
        s[1] = 4;                                      // access level
        BinaryPrimitives.WriteInt16LittleEndian(s.AsSpan(2), 10); // sweep time
        s[4] = (byte)(0x40 | (Running ? 0x80 : 0));    // program attached, outputs enabled when running
        s[5] = (byte)((Running ? 0x01 : 0) | ((Running ? 0 : 2) << 4)); // run switch, mode 0 run / 2 stop
        return s;
    }

    byte[] ControllerType()
    {
        byte[] c = new byte[40];
        Encoding.Latin1.GetBytes(ControllerId.Length > 8 ? ControllerId[..8] : ControllerId).CopyTo(c, 0);
        c[8] = CpuMajorType;
        c[9] = CpuMinorType;
        c[10] = 1;                                     // control programs
        Encoding.Latin1.GetBytes(TaskName.Length > 8 ? TaskName[..8] : TaskName).CopyTo(c, 12);
        BinaryPrimitives.WriteInt16LittleEndian(c.AsSpan(20), 1);
        lock (sync)
        {
            // Program and configuration figures computed from the memory the PLC holds.
            BinaryPrimitives.WriteInt32LittleEndian(c.AsSpan(22), memory[0x08].Length / 2);
            BinaryPrimitives.WriteInt32LittleEndian(c.AsSpan(28), Checksum(memory[0x08]));
        }
        BinaryPrimitives.WriteInt16LittleEndian(c.AsSpan(32), (short)memory.Count);
        return c;
    }

    static int Checksum(byte[] data)
    {
        int sum = 0;
        foreach (byte b in data) sum = sum * 31 + b;
        return sum;
    }

    byte[] TimeAndDate()
    {
        DateTime t = Clock;
        static byte Bcd(int v) => (byte)((v / 10 << 4) | (v % 10));
        return new[] { Bcd(t.Second), Bcd(t.Minute), Bcd(t.Hour), Bcd(t.Day), Bcd(t.Month), Bcd(t.Year % 100), Bcd((int)t.DayOfWeek + 1) };
    }

    /// <summary>An ack: up to 6 data bytes inside the header (0xD4), more after it (0x94).</summary>
    static byte[] Reply(ushort seq, byte[] data)
    {
        bool inline = data.Length <= 6;
        byte[] reply = new byte[HeaderLength + (inline ? 0 : data.Length)];
        Header(reply, seq, inline ? (byte)0xD4 : (byte)0x94);
        if (inline)
            data.CopyTo(reply, 44);
        else
        {
            BinaryPrimitives.WriteUInt16LittleEndian(reply.AsSpan(4), (ushort)data.Length);
            data.CopyTo(reply, HeaderLength);
        }
        return reply;
    }

    static byte[] Error(ushort seq, byte minor)
    {
        byte[] reply = new byte[HeaderLength];
        Header(reply, seq, 0xD1);
        reply[42] = MajorServiceError;
        reply[43] = minor;
        return reply;
    }

    static void Header(byte[] reply, ushort seq, byte messageType)
    {
        reply[0] = 0x03;
        BinaryPrimitives.WriteUInt16LittleEndian(reply.AsSpan(2), seq);
        reply[30] = (byte)seq;
        reply[31] = messageType;
        reply[36] = 0x0E;
        reply[37] = 0x10;
        reply[40] = 0x01;
        reply[41] = 0x01;
    }
}
