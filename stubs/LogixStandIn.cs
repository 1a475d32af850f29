// Stand-in for an Allen-Bradley Logix controller (ControlLogix in slot 0 of backplane port 1, or a Micro800) speaking CIP over EtherNet/IP on 127.0.0.1; it is not the device.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Stubs;

/// <summary>
/// Holds tags in memory and answers RegisterSession, SendRRData (with Unconnected Send),
/// SendUnitData, Forward Open (large and standard), Forward Close, the identity and controller-name
/// requests, Read Tag, Read Tag Fragmented, Write Tag, Write Tag Fragmented and Multiple Service
/// Packet, all computed from its memory.
/// </summary>
public sealed class LogixStandIn : StandIn
{
    public const ushort BOOL = 0xC1, SINT = 0xC2, INT = 0xC3, DINT = 0xC4, LINT = 0xC5, USINT = 0xC6, UINT = 0xC7, UDINT = 0xC8,
        ULINT = 0xC9, REAL = 0xCA, LREAL = 0xCB, DWORD = 0xD3, SHORT_STRING = 0xDA, STRUCT = 0x02A0, STRING_HANDLE = 0x0FCE;

    private sealed class Tag
    {
        public ushort Type;
        public ushort Handle;
        public int ElementSize;
        public byte[] Data;
    }

    private readonly Dictionary<string, Tag> tags = new(StringComparer.OrdinalIgnoreCase);
    private uint nextSession = 0x1000, nextConnection = 0x2000;

    /// <summary>A Micro800 answers no Large Forward Open and no Multiple Service Packet.</summary>
    public bool Micro800 { get; set; }

    public byte MajorRevision { get; set; } = 32;
    public byte MinorRevision { get; set; } = 11;
    public uint SerialNumber { get; set; } = 0x00C0FFEE;
    public string ProductName { get; set; } = "1756-L83E/B";
    public string ControllerName { get; set; } = "StandInController";

    public const int DefaultPort = 44818;


    public LogixStandIn(int port) : base(port) { }

    /// <summary>
    /// Defines (or replaces) a tag: CIP type code, bytes of one element, and the element bytes
    /// back to back. Structures (type STRUCT) carry their structure handle.
    /// </summary>
    public void DefineTag(string name, ushort type, int elementSize, byte[] data, ushort structHandle = 0)
    {
        lock (tags) tags[name] = new Tag { Type = type, Handle = structHandle, ElementSize = elementSize, Data = (byte[])data.Clone() };
    }

    /// <summary>The bytes a tag holds now.</summary>
    public byte[] GetTag(string name)
    {
        lock (tags) return (byte[])tags[name].Data.Clone();
    }

    /// <summary>A Logix STRING element: DINT LEN, 82 characters, 2 pad bytes (88 bytes).</summary>
    public static byte[] LogixString(string text)
    {
        byte[] element = new byte[88];
        BitConverter.GetBytes(text.Length).CopyTo(element, 0);
        Encoding.Latin1.GetBytes(text).CopyTo(element, 4);
        return element;
    }

    protected override void Serve(TcpClient client)
    {
        var connections = new Dictionary<uint, uint>();   // O->T id -> T->O id
        var serials = new Dictionary<ushort, uint>();     // connection serial -> O->T id
        int connectionSize = 500;
        try
        {
            using NetworkStream stream = client.GetStream();
            byte[] header = new byte[24];
            while (!disposed && ReadExactly(stream, header, 0, 24))
            {
                ushort command = BitConverter.ToUInt16(header, 0);
                byte[] body = new byte[BitConverter.ToUInt16(header, 2)];
                if (!ReadExactly(stream, body, 0, body.Length)) return;
                var reply = new List<byte>();
                uint status = 0;
                switch (command)
                {
                    case 0x65: // RegisterSession
                        BitConverter.GetBytes(nextSession++).CopyTo(header, 4);
                        reply.AddRange(body);
                        break;
                    case 0x66: // UnregisterSession
                        return;
                    case 0x6F: // SendRRData: null address, unconnected data
                    {
                        byte[] message = CpfItem(body, 0xB2);
                        byte[] answer = Unconnected(message, connections, serials, ref connectionSize);
                        reply.AddRange(new byte[6]);
                        reply.AddRange(Cpf(new byte[0], 0x00, answer, 0xB2));
                        break;
                    }
                    case 0x70: // SendUnitData: connected address, connected data
                    {
                        uint id = BitConverter.ToUInt32(CpfItem(body, 0xA1), 0);
                        byte[] data = CpfItem(body, 0xB1);
                        if (!connections.TryGetValue(id, out uint toId))
                        {
                            status = 0x64; // invalid session/connection
                            break;
                        }
                        byte[] answer = Message(data[2..], connectionSize);
                        reply.AddRange(new byte[6]);
                        reply.AddRange(Cpf(BitConverter.GetBytes(toId), 0xA1, [.. data[..2], .. answer], 0xB1));
                        break;
                    }
                    default:
                        status = 0x01; // unsupported command
                        break;
                }
                BitConverter.GetBytes((ushort)reply.Count).CopyTo(header, 2);
                BitConverter.GetBytes(status).CopyTo(header, 8);
                stream.Write([.. header, .. reply]);
            }
        }
        catch (Exception) { }
        finally { client.Close(); }
    }

    // The data of the first common-packet-format item of the given type.
    private static byte[] CpfItem(byte[] body, ushort type)
    {
        int count = BitConverter.ToUInt16(body, 6), p = 8;
        for (int i = 0; i < count; i++)
        {
            ushort t = BitConverter.ToUInt16(body, p), len = BitConverter.ToUInt16(body, p + 2);
            if (t == type) return body[(p + 4)..(p + 4 + len)];
            p += 4 + len;
        }
        throw new InvalidDataException("no item " + type);
    }

    private static byte[] Cpf(byte[] address, ushort addressType, byte[] data, ushort dataType)
    {
        var b = new List<byte>();
        b.AddRange(BitConverter.GetBytes((ushort)2));
        b.AddRange(BitConverter.GetBytes(addressType));
        b.AddRange(BitConverter.GetBytes((ushort)address.Length));
        b.AddRange(address);
        b.AddRange(BitConverter.GetBytes(dataType));
        b.AddRange(BitConverter.GetBytes((ushort)data.Length));
        b.AddRange(data);
        return b.ToArray();
    }

    private static byte[] Status(byte service, byte general, ushort? extended = null, byte[] data = null)
    {
        var b = new List<byte> { (byte)(service | 0x80), 0, general, (byte)(extended.HasValue ? 1 : 0) };
        if (extended.HasValue) b.AddRange(BitConverter.GetBytes(extended.Value));
        if (data != null) b.AddRange(data);
        return b.ToArray();
    }

    // Error of a route that leads nowhere here: the controller sits on port 1, slot 0.
    private static ushort? RouteError(byte[] route)
    {
        if (route.Length < 2) return null;
        if (route[0] != 1) return 0x0311;          // port not available
        if (route[1] != 0) return 0x0312;          // link address not valid
        return null;
    }

    private byte[] Unconnected(byte[] m, Dictionary<uint, uint> connections, Dictionary<ushort, uint> serials, ref int connectionSize)
    {
        byte service = m[0];
        int pathEnd = 2 + m[1] * 2;
        bool connectionManager = m[1] == 2 && m[2] == 0x20 && m[3] == 0x06;
        if (connectionManager && service == 0x52) // Unconnected Send
        {
            int len = BitConverter.ToUInt16(m, pathEnd + 2);
            byte[] inner = m[(pathEnd + 4)..(pathEnd + 4 + len)];
            int r = pathEnd + 4 + len + (len & 1);
            byte[] route = m[(r + 2)..(r + 2 + m[r] * 2)];
            ushort? error = RouteError(route);
            return error.HasValue ? Status(0x52, 0x01, error) : Message(inner, 500);
        }
        if (connectionManager && (service == 0x54 || service == 0x5B)) // Forward Open
        {
            if (service == 0x5B && Micro800) return Status(service, 0x08);
            byte[] d = m[pathEnd..];
            bool large = service == 0x5B;
            int psize = large ? 4 : 2, p = 22 + 4 + psize + 4 + psize;   // trigger; path size and path follow
            int size = large ? (int)(BitConverter.ToUInt32(d, 26) & 0xFFFF) : BitConverter.ToUInt16(d, 26) & 0x1FF;
            byte[] route = d[(p + 2)..(p + 2 + d[p + 1] * 2)];
            ushort? error = RouteError(route);
            if (error.HasValue) return Status(service, 0x01, error);
            uint toId = BitConverter.ToUInt32(d, 6);
            uint otId = nextConnection++;
            connections[otId] = toId;
            serials[BitConverter.ToUInt16(d, 10)] = otId;
            connectionSize = size;
            var b = new List<byte>();
            b.AddRange(BitConverter.GetBytes(otId));
            b.AddRange(BitConverter.GetBytes(toId));
            b.AddRange(d[10..18]);                                   // serial, vendor, originator serial
            b.AddRange(d[22..26]);                                   // O->T RPI as API
            b.AddRange(d[(26 + psize)..(30 + psize)]);               // T->O RPI as API
            b.AddRange(new byte[] { 0, 0 });
            return Status(service, 0, null, b.ToArray());
        }
        if (connectionManager && service == 0x4E) // Forward Close
        {
            byte[] d = m[pathEnd..];
            ushort serial = BitConverter.ToUInt16(d, 2);
            if (!serials.Remove(serial, out uint otId)) return Status(service, 0x01, 0x0107, [.. d[2..10], 0, 0]); // connection not found
            connections.Remove(otId);
            return Status(service, 0, null, [.. d[2..10], 0, 0]);
        }
        return Message(m, 500);
    }

    // A message to the controller itself (unconnected or over a connection).
    private byte[] Message(byte[] m, int connectionSize)
    {
        byte service = m[0];
        byte[] path = m[2..(2 + m[1] * 2)];
        byte[] data = m[(2 + m[1] * 2)..];
        if (service == 0x01 && path.SequenceEqual(new byte[] { 0x20, 0x01, 0x24, 0x01 })) // identity
        {
            var b = new List<byte>();
            b.AddRange(BitConverter.GetBytes((ushort)1));        // vendor
            b.AddRange(BitConverter.GetBytes((ushort)0x0E));     // device type: programmable logic controller
            b.AddRange(BitConverter.GetBytes((ushort)0xA6));     // product code
            b.Add(MajorRevision);
            b.Add(MinorRevision);
            b.AddRange(BitConverter.GetBytes((ushort)0x3060));
            b.AddRange(BitConverter.GetBytes(SerialNumber));
            b.Add((byte)ProductName.Length);
            b.AddRange(Encoding.ASCII.GetBytes(ProductName));
            return Status(service, 0, null, b.ToArray());
        }
        if (service == 0x01 && path.SequenceEqual(new byte[] { 0x20, 0x64, 0x24, 0x01 })) // controller: instance, name
        {
            return Status(service, 0, null, [1, 0, (byte)ControllerName.Length, .. Encoding.ASCII.GetBytes(ControllerName)]);
        }
        if (service == 0x0A && path.SequenceEqual(new byte[] { 0x20, 0x02, 0x24, 0x01 })) // Multiple Service Packet
        {
            if (Micro800) return Status(service, 0x08);
            int count = BitConverter.ToUInt16(data, 0);
            var replies = new List<byte[]>();
            for (int i = 0; i < count; i++)
            {
                int start = BitConverter.ToUInt16(data, 2 + i * 2);
                int end = i + 1 < count ? BitConverter.ToUInt16(data, 4 + i * 2) : data.Length;
                replies.Add(Message(data[start..end], connectionSize));
            }
            var b = new List<byte>();
            b.AddRange(BitConverter.GetBytes((ushort)count));
            int offset = 2 + count * 2;
            foreach (byte[] r in replies) { b.AddRange(BitConverter.GetBytes((ushort)offset)); offset += r.Length; }
            foreach (byte[] r in replies) b.AddRange(r);
            return Status(service, (byte)(replies.All(r => r[2] == 0) ? 0 : 0x1E), null, b.ToArray());
        }
        if (service == 0x4C || service == 0x52 || service == 0x4D || service == 0x53)
            return TagService(service, path, data, connectionSize);
        return Status(service, 0x08); // service not supported
    }

    // The tag a symbolic path names, and the element its index segment points at.
    private Tag Find(byte[] path, out int index)
    {
        var names = new List<string>();
        index = 0;
        int indexes = 0;
        for (int p = 0; p < path.Length;)
        {
            switch (path[p])
            {
                case 0x91: names.Add(Encoding.ASCII.GetString(path, p + 2, path[p + 1])); p += 2 + path[p + 1] + (path[p + 1] & 1); break;
                case 0x28: index = path[p + 1]; indexes++; p += 2; break;
                case 0x29: index = BitConverter.ToUInt16(path, p + 2); indexes++; p += 4; break;
                case 0x2A: index = BitConverter.ToInt32(path, p + 2); indexes++; p += 6; break;
                default: return null;
            }
        }
        if (indexes > 1) return null;
        lock (tags) return tags.TryGetValue(string.Join(".", names), out Tag tag) ? tag : null;
    }

    private byte[] TagService(byte service, byte[] path, byte[] data, int connectionSize)
    {
        Tag tag = Find(path, out int index);
        if (tag == null) return Status(service, 0x04); // path segment error: no such tag
        byte[] typeBytes = tag.Type == STRUCT ? [.. BitConverter.GetBytes(tag.Type), .. BitConverter.GetBytes(tag.Handle)] : BitConverter.GetBytes(tag.Type);
        int elements = BitConverter.ToUInt16(data, 0);
        int start = index * tag.ElementSize, length = elements * tag.ElementSize;
        if (service == 0x4D || service == 0x53)
        {
            ushort type = BitConverter.ToUInt16(data, 0);
            if (type != tag.Type) return Status(service, 0xFF, 0x2107);      // type mismatch
            int skip = type == STRUCT ? 4 : 2;
            elements = BitConverter.ToUInt16(data, skip);
            start = index * tag.ElementSize;
            length = elements * tag.ElementSize;
            int offset = service == 0x53 ? BitConverter.ToInt32(data, skip + 2) : 0;
            byte[] values = data[(skip + 2 + (service == 0x53 ? 4 : 0))..];
            if (start + length > tag.Data.Length || offset + values.Length > length) return Status(service, 0xFF, 0x2105);
            lock (tags) values.CopyTo(tag.Data, start + offset);
            return Status(service, 0);
        }
        if (start + length > tag.Data.Length) return Status(service, 0xFF, 0x2105); // beyond the end of the object
        int from = service == 0x52 ? BitConverter.ToInt32(data, 2) : 0;
        if (from > length) return Status(service, 0xFF, 0x2105);
        int room = Math.Max(connectionSize - 8 - typeBytes.Length, 4) & ~3;
        int take = Math.Min(length - from, room);
        byte[] slice;
        lock (tags) slice = tag.Data[(start + from)..(start + from + take)];
        return Status(service, (byte)(from + take < length ? 0x06 : 0), null, [.. typeBytes, .. slice]);
    }
}
