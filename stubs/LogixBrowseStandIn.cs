// Stands in for an Allen-Bradley Logix controller answering tag-browse requests over EtherNet/IP (TCP); it is not the device.
// It answers from its own tables: RegisterSession/UnregisterSession, SendRRData with or without Unconnected Send,
// Get_Attributes_All (0x01) on the controller name (class 0x64), identity (class 1) and templates (class 0x6C),
// Get Instance Attribute List (0x55) on the symbol class 0x6B (controller or "Program:X" scope, paged with status 0x06)
// and Read Template (0x4C).
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Stubs;

public class LogixBrowseStandIn : StandIn
{
    /// <summary>One symbol: instance id, type word (low 12 bits type code or template handle, 0x1000 system,
    /// 0x2000/0x4000/0x6000 dimensions, 0x8000 structure), element size and dimensions.</summary>
    public record Symbol(uint Instance, string Name, ushort Type, ushort ElementSize, uint Dim0 = 0, uint Dim1 = 0, uint Dim2 = 0);

    /// <summary>One template member: array length, type word and byte offset in the structure.</summary>
    public record Member(string Name, ushort Info, ushort Type, uint Offset);

    public record Template(string Name, bool StringFamily, Member[] Members);

    private uint nextSession = 0x1000;

    public string ControllerName { get; set; } = "Line3_Press";
    public ushort VendorId { get; set; } = 1;
    public ushort DeviceType { get; set; } = 14;
    public ushort ProductCode { get; set; } = 54;
    public byte MajorRevision { get; set; } = 10;
    public byte MinorRevision { get; set; } = 32;
    public uint Serial { get; set; } = 0x00C0FFEE;
    public string ProductName { get; set; } = "1756-L61/B LOGIX5561 v10";

    /// <summary>Run, RemoteRun, Prog or RemoteProg.</summary>
    public string KeySwitch { get; set; } = "Run";

    /// <summary>Status bits the controller sets beside the key switch bits (bit 8 of the status word).</summary>
    public byte ExtraStatusBits { get; set; } = 0x01;

    /// <summary>Largest reply data the controller sends at once; longer lists and templates are paged.</summary>
    public int MaxReplyData { get; set; } = 120;

    /// <summary>Symbols by scope: "" is the controller scope, "Program:X" a program.</summary>
    public Dictionary<string, List<Symbol>> Symbols { get; } = new Dictionary<string, List<Symbol>>();

    /// <summary>Templates by 12-bit handle.</summary>
    public Dictionary<ushort, Template> Templates { get; } = new Dictionary<ushort, Template>();

    /// <summary>Message Router requests answered, for the tests to count pages.</summary>
    public int Requests { get; private set; }

    public const int DefaultPort = 44818;


    public LogixBrowseStandIn(int port) : base(port)
    {
        Symbols[""] = new List<Symbol>
        {
            new Symbol(1, "Counter", 0x00C4, 4),
            new Symbol(2, "Speeds", 0x20CA, 4, 10),
            new Symbol(3, "Motor1", 0x8101, 16),
            new Symbol(4, "Matrix", 0x40C3, 2, 3, 4),
            new Symbol(6, "Program:MainProgram", 0x1068, 0),
            new Symbol(7, "Map:Local", 0x1069, 0),
            new Symbol(9, "Cube", 0x60C2, 1, 2, 3, 4),
            new Symbol(12, "Program:Safety", 0x1068, 0),
            new Symbol(15, "Running", 0x00C1, 1),
        };
        Symbols["Program:MainProgram"] = new List<Symbol>
        {
            new Symbol(1, "Step", 0x00C4, 4),
            new Symbol(2, "Home", 0x8102, 8),
        };
        Symbols["Program:Safety"] = new List<Symbol>
        {
            new Symbol(1, "Estop", 0x00C1, 1),
        };
        Templates[0x101] = new Template("MOTOR", false, new[]
        {
            new Member("Speed", 0, 0x00CA, 0),
            new Member("Pos", 0, 0x8102, 4),
            new Member("Enabled", 0, 0x00C1, 12),
        });
        Templates[0x102] = new Template("POINT", false, new[]
        {
            new Member("X", 0, 0x00CA, 0),
            new Member("Y", 0, 0x00CA, 4),
        });
    }

    protected override void Serve(TcpClient client)
    {
        try
        {
            using NetworkStream stream = client.GetStream();
            byte[] header = new byte[24];
            while (ReadExactly(stream, header, 0, 24))
            {
                byte[] data = new byte[BitConverter.ToUInt16(header, 2)];
                if (!ReadExactly(stream, data, 0, data.Length))
                    break;
                ushort command = BitConverter.ToUInt16(header, 0);
                byte[] reply;
                if (command == 0x65)
                {
                    BitConverter.GetBytes(nextSession++).CopyTo(header, 4);
                    reply = data;
                }
                else if (command == 0x6F)
                    reply = SendRRData(data);
                else if (command == 0x66)
                    break;
                else
                {
                    BitConverter.GetBytes(1u).CopyTo(header, 8);    // invalid or unsupported command
                    reply = Array.Empty<byte>();
                }
                byte[] frame = new byte[24 + reply.Length];
                header.CopyTo(frame, 0);
                BitConverter.GetBytes((ushort)reply.Length).CopyTo(frame, 2);
                reply.CopyTo(frame, 24);
                stream.Write(frame);
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            client.Dispose();
        }
    }

    /// <summary>Takes the Message Router request out of the unconnected data item (unwrapping an
    /// Unconnected Send) and answers it in the same item layout.</summary>
    private byte[] SendRRData(byte[] data)
    {
        int index = 8;
        byte[] request = null;
        for (int i = 0; i < BitConverter.ToUInt16(data, 6); ++i)
        {
            ushort type = BitConverter.ToUInt16(data, index);
            int length = BitConverter.ToUInt16(data, index + 2);
            if (type == 0xB2)
                request = data.AsSpan(index + 4, length).ToArray();
            index += 4 + length;
        }
        if (request != null && request.Length >= 10 && request[0] == 0x52 && request[1] == 0x02 && request[2] == 0x20 && request[3] == 0x06)
            request = request.AsSpan(10, BitConverter.ToUInt16(request, 8)).ToArray();
        byte[] answer = request == null ? new byte[] { 0x80, 0, 0x04, 0 } : Answer(request);
        byte[] reply = new byte[16 + answer.Length];
        data.AsSpan(0, 6).CopyTo(reply);
        reply[6] = 2;
        reply[12] = 0xB2;
        BitConverter.GetBytes((ushort)answer.Length).CopyTo(reply, 14);
        answer.CopyTo(reply, 16);
        return reply;
    }

    private byte[] Answer(byte[] request)
    {
        Requests++;
        byte service = request[0];
        int pathEnd = 2 + request[1] * 2;
        string scope = "";
        int cls = -1, instance = -1;
        for (int i = 2; i < pathEnd;)
        {
            switch (request[i])
            {
                case 0x91:
                    scope = Encoding.ASCII.GetString(request, i + 2, request[i + 1]);
                    i += 2 + request[i + 1] + (request[i + 1] & 1);
                    break;
                case 0x20: cls = request[i + 1]; i += 2; break;
                case 0x21: cls = BitConverter.ToUInt16(request, i + 2); i += 4; break;
                case 0x24: instance = request[i + 1]; i += 2; break;
                case 0x25: instance = BitConverter.ToUInt16(request, i + 2); i += 4; break;
                default: return Reply(service, 0x04);    // path segment error
            }
        }

        if (service == 0x01 && cls == 0x64 && instance == 1)
        {
            byte[] name = Encoding.UTF8.GetBytes(ControllerName);
            return Reply(service, 0, BitConverter.GetBytes((ushort)name.Length).Concat(name).ToArray());
        }
        if (service == 0x01 && cls == 0x01 && instance == 1)
            return Reply(service, 0, Identity());
        if (service == 0x01 && cls == 0x6C && Templates.TryGetValue((ushort)instance, out Template template))
            return Reply(service, 0, TemplateAttributes(template));
        if (service == 0x4C && cls == 0x6C && Templates.TryGetValue((ushort)instance, out template))
            return ReadTemplate(template, BitConverter.ToUInt32(request, pathEnd), BitConverter.ToUInt16(request, pathEnd + 4));
        if (service == 0x55 && cls == 0x6B && Symbols.TryGetValue(scope, out List<Symbol> symbols))
            return SymbolList(symbols, (uint)instance);
        if (cls == 0x6C || cls == 0x6B || cls == 0x64 || cls == 0x01)
            return Reply(service, 0x05);    // object or scope unknown
        return Reply(service, 0x08);        // service not supported
    }

    private static byte[] Reply(byte service, byte status, byte[] data = null)
    {
        return new byte[] { (byte)(service | 0x80), 0, status, 0 }.Concat(data ?? Array.Empty<byte>()).ToArray();
    }

    private byte[] Identity()
    {
        bool run = KeySwitch == "Run" || KeySwitch == "RemoteRun";
        bool remote = KeySwitch.StartsWith("Remote");
        byte statusHigh = (byte)((remote ? 0x30 : run ? 0x10 : 0x20) | ExtraStatusBits);
        byte[] name = Encoding.ASCII.GetBytes(ProductName);
        var data = new List<byte>();
        data.AddRange(BitConverter.GetBytes(VendorId));
        data.AddRange(BitConverter.GetBytes(DeviceType));
        data.AddRange(BitConverter.GetBytes(ProductCode));
        data.Add(MajorRevision);
        data.Add(MinorRevision);
        data.Add(run ? (byte)0x60 : (byte)0x70);
        data.Add(statusHigh);
        data.AddRange(BitConverter.GetBytes(Serial));
        data.Add((byte)name.Length);
        data.AddRange(name);
        return data.ToArray();
    }

    /// <summary>Symbols from the given instance on, as many as fit in one reply; status 0x06 when more follow.</summary>
    private byte[] SymbolList(List<Symbol> symbols, uint start)
    {
        var data = new List<byte>();
        byte status = 0;
        foreach (Symbol symbol in symbols.Where(s => s.Instance >= start).OrderBy(s => s.Instance))
        {
            byte[] name = Encoding.ASCII.GetBytes(symbol.Name);
            if (data.Count > 0 && data.Count + 22 + name.Length > MaxReplyData)
            {
                status = 0x06;
                break;
            }
            data.AddRange(BitConverter.GetBytes(symbol.Instance));
            data.AddRange(BitConverter.GetBytes(symbol.Type));
            data.AddRange(BitConverter.GetBytes(symbol.ElementSize));
            data.AddRange(BitConverter.GetBytes(symbol.Dim0));
            data.AddRange(BitConverter.GetBytes(symbol.Dim1));
            data.AddRange(BitConverter.GetBytes(symbol.Dim2));
            data.AddRange(BitConverter.GetBytes((ushort)name.Length));
            data.AddRange(name);
        }
        return Reply(0x55, status, data.ToArray());
    }

    /// <summary>The template definition: each member's array length, type word and offset, then the
    /// template name and each member name, NUL-terminated, padded to whole 32-bit words.</summary>
    private static byte[] Definition(Template template)
    {
        var body = new List<byte>();
        foreach (Member member in template.Members)
        {
            body.AddRange(BitConverter.GetBytes(member.Info));
            body.AddRange(BitConverter.GetBytes(member.Type));
            body.AddRange(BitConverter.GetBytes(member.Offset));
        }
        foreach (string name in template.Members.Select(m => m.Name).Prepend(template.Name))
        {
            body.AddRange(Encoding.ASCII.GetBytes(name));
            body.Add(0);
        }
        while (body.Count % 4 != 0)
            body.Add(0);
        return body.ToArray();
    }

    /// <summary>Template attributes: structure size, member count, handle, definition size in 32-bit
    /// words (counting a five-word header), and the flags byte (bit 0: string family).</summary>
    private static byte[] TemplateAttributes(Template template)
    {
        byte[] data = new byte[15];
        uint size = template.Members.Length == 0 ? 0 : template.Members.Max(m => m.Offset) + 4;
        BitConverter.GetBytes((ushort)size).CopyTo(data, 0);
        BitConverter.GetBytes((ushort)template.Members.Length).CopyTo(data, 2);
        BitConverter.GetBytes((ushort)(Definition(template).Length / 4 + 5)).CopyTo(data, 6);
        data[14] = (byte)(template.StringFamily ? 1 : 0);
        return data;
    }

    private byte[] ReadTemplate(Template template, uint offset, ushort count)
    {
        byte[] definition = Definition(template);
        if (offset > definition.Length)
            return Reply(0x4C, 0x05);
        int length = Math.Min(Math.Min(count, MaxReplyData), definition.Length - (int)offset);
        bool more = offset + length < definition.Length;
        return Reply(0x4C, more ? (byte)0x06 : (byte)0, definition.AsSpan((int)offset, length).ToArray());
    }
}
