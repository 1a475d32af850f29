// Stand-in for an Allen-Bradley PLC-5 / SLC 500 / MicroLogix answering PCCC on 127.0.0.1; it is not the device.
// One port serves both encapsulations, told apart by the first frame: EtherNet/IP (Register Session,
// then Send RR Data with Execute PCCC 0x4B, directly or inside an Unconnected Send 0x52 as a
// ControlLogix gateway passes it on) and CSP (28-byte big-endian header: Open, then Execute PCCC).
// Every reply is computed from the data table below: SLC typed reads/writes (0x0F A2/AA/AB) and
// PLC-5 typed reads/writes (0x0F 68/67, read-modify-write 26). Other commands, and an SLC typed
// write whose data does not match its size, get STS 0x10 (illegal command or format); an
// address outside the table gets STS 0xF0 with EXT STS 0x06.
using System.Net;
using System.Net.Sockets;

namespace Stubs;

public sealed class PcccStandIn : StandIn
{
    // file number -> (SLC file type code, bytes per element, data)
    private readonly Dictionary<int, (byte Type, int Size, byte[] Data)> files = new();
    private uint nextSession = 0x1000;

    public PcccStandIn(int port) : base(port)
    {
        AddFile(0, 0x8B, 2); AddFile(1, 0x8C, 2); AddFile(2, 0x84, 2); AddFile(3, 0x85, 2);
        AddFile(4, 0x86, 6); AddFile(5, 0x87, 6); AddFile(6, 0x88, 6); AddFile(7, 0x89, 2);
        AddFile(8, 0x8A, 4); AddFile(9, 0x8D, 84); AddFile(10, 0x91, 4); AddFile(255, 0x89, 2);
    }

    /// <summary>EtherNet/IP's port; CSP's is 2222.</summary>
    public const int DefaultPort = 44818;

    private void AddFile(int number, byte type, int size) => files[number] = (type, size, new byte[size * 64]);

    protected override void Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                byte[] first = ReadExact(stream, 2);
                if (first == null) return;
                if (first[0] == 0x65 && first[1] == 0x00) ServeEip(stream, first);
                else ServeCsp(stream, first);
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }
    }

    private static byte[] ReadExact(NetworkStream stream, int count)
    {
        byte[] buffer = new byte[count];
        return ReadExactly(stream, buffer, 0, count) ? buffer : null;
    }

    // ---------------- EtherNet/IP ----------------

    private void ServeEip(NetworkStream stream, byte[] first)
    {
        byte[] rest = ReadExact(stream, 22);
        byte[] header = first.Concat(rest).ToArray();
        while (header != null)
        {
            ushort command = BitConverter.ToUInt16(header, 0);
            int length = BitConverter.ToUInt16(header, 2);
            byte[] body = length > 0 ? ReadExact(stream, length) : Array.Empty<byte>();
            if (body == null) return;
            byte[] replyBody = null;
            uint status = 0;
            switch (command)
            {
                case 0x65:
                    BitConverter.GetBytes(Interlocked.Increment(ref nextSession)).CopyTo(header, 4);
                    replyBody = body;
                    break;
                case 0x66:
                    return;
                case 0x6F:
                    replyBody = SendRRData(body);
                    break;
                default:
                    status = 1;
                    replyBody = Array.Empty<byte>();
                    break;
            }
            byte[] reply = new byte[24 + replyBody.Length];
            Buffer.BlockCopy(header, 0, reply, 0, 24);
            BitConverter.GetBytes((ushort)replyBody.Length).CopyTo(reply, 2);
            BitConverter.GetBytes(status).CopyTo(reply, 8);
            replyBody.CopyTo(reply, 24);
            stream.Write(reply, 0, reply.Length);
            header = ReadExact(stream, 24);
        }
    }

    // CPF body: interface(4) timeout(2) count(2) then items; the request is the 0xB2 item.
    private byte[] SendRRData(byte[] body)
    {
        int count = BitConverter.ToUInt16(body, 6);
        int p = 8;
        byte[] request = null;
        for (int i = 0; i < count; i++)
        {
            ushort type = BitConverter.ToUInt16(body, p);
            int len = BitConverter.ToUInt16(body, p + 2);
            if (type == 0xB2) request = body.Skip(p + 4).Take(len).ToArray();
            p += 4 + len;
        }
        byte[] replyMr = MessageRouter(request);
        var w = new List<byte>();
        w.AddRange(new byte[6]);
        w.AddRange(BitConverter.GetBytes((ushort)2));
        w.AddRange(new byte[] { 0, 0, 0, 0, 0xB2, 0 });
        w.AddRange(BitConverter.GetBytes((ushort)replyMr.Length));
        w.AddRange(replyMr);
        return w.ToArray();
    }

    private byte[] MessageRouter(byte[] mr)
    {
        byte service = mr[0];
        int pathEnd = 2 + mr[1] * 2;
        if (service == 0x52)
        {
            // Unconnected Send: tick, timeout, embedded length, embedded message, pad, route path
            int embeddedLength = BitConverter.ToUInt16(mr, pathEnd + 2);
            return MessageRouter(mr.Skip(pathEnd + 4).Take(embeddedLength).ToArray());
        }
        if (service == 0x4B)
        {
            int idLength = mr[pathEnd];
            byte[] requestorId = mr.Skip(pathEnd).Take(idLength).ToArray();
            byte[] pccc = mr.Skip(pathEnd + idLength).ToArray();
            return new byte[] { 0xCB, 0, 0, 0 }.Concat(requestorId).Concat(Pccc(pccc)).ToArray();
        }
        // service not supported
        return new byte[] { (byte)(service | 0x80), 0, 0x08, 0 };
    }

    // ---------------- CSP ----------------

    private void ServeCsp(NetworkStream stream, byte[] first)
    {
        byte[] rest = ReadExact(stream, 26);
        byte[] header = rest == null ? null : first.Concat(rest).ToArray();
        uint session = 0;
        while (header != null)
        {
            int length = (header[2] << 8) | header[3];
            byte[] body = length > 0 ? ReadExact(stream, length) : Array.Empty<byte>();
            if (body == null) return;
            byte[] replyBody;
            switch (header[1])
            {
                case 0x01:
                    session = Interlocked.Increment(ref nextSession);
                    replyBody = Array.Empty<byte>();
                    break;
                case 0x02:
                    return;
                case 0x07:
                    int prefixLength = body[3] == 1 ? 15 : 4;
                    replyBody = body.Take(prefixLength).Concat(Pccc(body.Skip(prefixLength).ToArray())).ToArray();
                    break;
                default:
                    replyBody = Array.Empty<byte>();
                    break;
            }
            byte[] reply = new byte[28 + replyBody.Length];
            Buffer.BlockCopy(header, 0, reply, 0, 28);
            reply[0] = 0x02;
            reply[2] = (byte)(replyBody.Length >> 8);
            reply[3] = (byte)replyBody.Length;
            reply[4] = (byte)(session >> 24); reply[5] = (byte)(session >> 16); reply[6] = (byte)(session >> 8); reply[7] = (byte)session;
            replyBody.CopyTo(reply, 28);
            stream.Write(reply, 0, reply.Length);
            header = ReadExact(stream, 28);
        }
    }

    // ---------------- PCCC ----------------

    private sealed class PcccError : Exception
    {
        public PcccError(byte sts, byte ext = 0) { Sts = sts; Ext = ext; }
        public byte Sts { get; }
        public byte Ext { get; }
    }

    private byte[] Pccc(byte[] request)
    {
        byte cmd = request[0];
        byte[] head = { (byte)(cmd | 0x40), 0, request[2], request[3] };
        try
        {
            if (cmd != 0x0F) throw new PcccError(0x10);
            byte[] data;
            lock (files) data = Function(request);
            return head.Concat(data).ToArray();
        }
        catch (PcccError e)
        {
            head[1] = e.Sts;
            return e.Sts == 0xF0 ? head.Append(e.Ext).ToArray() : head;
        }
        catch (ArgumentException) { head[1] = 0xF0; return head.Append((byte)0x06).ToArray(); }
        catch (IndexOutOfRangeException) { head[1] = 0x10; return head; }
    }

    private byte[] Function(byte[] r)
    {
        byte fnc = r[4];
        int p = 5;
        switch (fnc)
        {
            case 0xA2: // SLC protected typed logical read, three address fields
            case 0xAA: // ... write
            case 0xAB: // ... masked write
            {
                int size = r[p++];
                int file = Field(r, ref p);
                byte type = r[p++];
                int element = Field(r, ref p);
                int sub = Field(r, ref p);
                var f = File(file, type);
                int offset = element * f.Size + sub * 2;
                if (fnc == 0xAA && r.Length - p != size) throw new PcccError(0x10);
                Check(f, offset, size);
                if (fnc == 0xA2) return f.Data.Skip(offset).Take(size).ToArray();
                if (fnc == 0xAA) { Buffer.BlockCopy(r, p, f.Data, offset, size); return Array.Empty<byte>(); }
                for (int i = 0; i < size; i++)
                    f.Data[offset + i] = (byte)((f.Data[offset + i] & ~r[p + i]) | (r[p + size + i] & r[p + i]));
                return Array.Empty<byte>();
            }
            case 0x68: // PLC-5 typed read: offset, total, address, size
            case 0x67: // PLC-5 typed write: offset, total, address, type/size descriptor, data
            {
                int total = BitConverter.ToUInt16(r, 7);
                p = 9;
                (int file, int element, int sub, bool hasSub) = Plc5Address(r, ref p);
                var f = File(file, 0);
                int unit = hasSub ? 2 : f.Size;
                int offset = element * f.Size + sub * 2;
                Check(f, offset, total * unit);
                if (fnc == 0x68)
                    return Descriptor(hasSub ? (byte)0x89 : f.Type, unit, total).Concat(f.Data.Skip(offset).Take(total * unit)).ToArray();
                p = SkipDescriptor(r, p);
                Buffer.BlockCopy(r, p, f.Data, offset, total * unit);
                return Array.Empty<byte>();
            }
            case 0x26: // PLC-5 read-modify-write: address, AND mask, OR mask (repeated)
            {
                while (p < r.Length)
                {
                    (int file, int element, int sub, _) = Plc5Address(r, ref p);
                    var f = File(file, 0);
                    int offset = element * f.Size + sub * 2;
                    Check(f, offset, 2);
                    ushort word = BitConverter.ToUInt16(f.Data, offset);
                    word = (ushort)((word & BitConverter.ToUInt16(r, p)) | BitConverter.ToUInt16(r, p + 2));
                    BitConverter.GetBytes(word).CopyTo(f.Data, offset);
                    p += 4;
                }
                return Array.Empty<byte>();
            }
            default:
                throw new PcccError(0x10);
        }
    }

    private (byte Type, int Size, byte[] Data) File(int number, byte type)
    {
        if (!files.TryGetValue(number, out var f) || (type != 0 && type != f.Type)) throw new ArgumentException("no such file");
        return f;
    }

    private static void Check((byte Type, int Size, byte[] Data) f, int offset, int size)
    {
        if (offset < 0 || size < 0 || offset + size > f.Data.Length) throw new ArgumentException("outside the file");
    }

    private static int Field(byte[] r, ref int p)
    {
        if (r[p] != 0xFF) return r[p++];
        int v = BitConverter.ToUInt16(r, p + 1);
        p += 3;
        return v;
    }

    // PLC-5 logical binary address: mask, then one level per mask bit (data table, file, element, sub).
    private static (int, int, int, bool) Plc5Address(byte[] r, ref int p)
    {
        byte mask = r[p++];
        int[] levels = new int[8];
        for (int bit = 0; bit < 8; bit++)
            if ((mask & (1 << bit)) != 0) levels[bit] = Field(r, ref p);
        return (levels[1], levels[2], levels[3], (mask & 0x08) != 0);
    }

    // PLC-5 type ids: 4 integer, 5 timer, 6 counter, 7 control, 8 float, 3 string; an array (9) of them.
    private static byte[] Descriptor(byte slcType, int unit, int count)
    {
        byte id = slcType switch { 0x86 => 5, 0x87 => 6, 0x88 => 7, 0x8A => 8, 0x8D => 3, _ => 4 };
        byte[] element = id > 7 ? new byte[] { (byte)(0x90 | 0x08 | 1), id, (byte)unit } : new byte[] { (byte)((id << 4) | 0x08 | 1), (byte)unit };
        int arraySize = element.Length + unit * count;
        return new byte[] { 0x9A, 9, (byte)arraySize, (byte)(arraySize >> 8) }.Concat(element).ToArray();
    }

    private static int SkipDescriptor(byte[] r, int p)
    {
        for (bool array = true; array; )
        {
            byte flag = r[p++];
            int id = (flag >> 4) & 7;
            if ((flag & 0x80) != 0) { id = 0; for (int i = 0; i < ((flag >> 4) & 7); i++) id |= r[p++] << (8 * i); }
            if ((flag & 0x08) != 0) p += flag & 7;
            array = id == 9;
        }
        return p;
    }
}
