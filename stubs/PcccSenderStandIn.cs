// Stand-in for a PLC that sends unsolicited PCCC writes (MSG instructions) to a listener on 127.0.0.1; it is not the device.
// It connects to 127.0.0.1:<port>, sends the three writes the listener accepts and prints each reply:
//   PLC-2 unprotected write (0x08) of two words at byte offset 16,
//   PLC-5 typed write (0x0F 0x67) of N7:0 = 100, -2,
//   SLC typed write (0x0F 0xAA) of F8:0 = 3.5, -1.25.
// Over EtherNet/IP (default) the first two go in Send RR Data and the third in a connected message
// (Forward Open, Send Unit Data, Forward Close); over CSP all three go in Execute PCCC frames.
using System.Net.Sockets;

namespace Stubs;

public sealed class PcccSenderStandIn : IDisposable
{
    private static readonly byte[] RequestorId = { 0x07, 0x4D, 0x00, 0x21, 0x43, 0x65, 0x87 };
    private readonly TcpClient client;
    private readonly NetworkStream stream;
    private ushort tns = 0x0100;

    public PcccSenderStandIn(int port) : this(port.ToString(), "eip")
    {
    }

    public PcccSenderStandIn(string port, string protocol)
    {
        Port = int.Parse(port);
        client = new TcpClient("127.0.0.1", Port) { ReceiveTimeout = 2000 };
        stream = client.GetStream();
        if (protocol.Equals("csp", StringComparison.OrdinalIgnoreCase)) SendCsp(); else SendEip();
    }

    public int Port { get; }

    /// <summary>EtherNet/IP's port; CSP's is 2222.</summary>
    public const int DefaultPort = 44818;

    /// <summary>Each reply frame, in the order sent.</summary>
    public List<byte[]> Replies { get; } = new();

    public void Dispose() => client.Dispose();

    public static byte[] Plc2Write(ushort tns) =>
        new byte[] { 0x08, 0, (byte)tns, (byte)(tns >> 8), 16, 0, 0x34, 0x12, 0x42, 0x00 };

    public static byte[] Plc5TypedWrite(ushort tns) =>
        new byte[] { 0x0F, 0, (byte)tns, (byte)(tns >> 8), 0x67, 0, 0, 2, 0, 0x07, 0, 7, 0, 0x9A, 9, 6, 0, 0x49, 2 }
            .Concat(BitConverter.GetBytes((short)100)).Concat(BitConverter.GetBytes((short)-2)).ToArray();

    public static byte[] SlcTypedWrite(ushort tns) =>
        new byte[] { 0x0F, 0, (byte)tns, (byte)(tns >> 8), 0xAA, 8, 8, 0x8A, 0, 0 }
            .Concat(BitConverter.GetBytes(3.5f)).Concat(BitConverter.GetBytes(-1.25f)).ToArray();

    private byte[] Exchange(byte[] frame, int headerLength, Func<byte[], int> bodyLength)
    {
        stream.Write(frame, 0, frame.Length);
        byte[] header = Read(headerLength);
        byte[] reply = header.Concat(Read(bodyLength(header))).ToArray();
        Replies.Add(reply);
        Console.WriteLine("reply: " + BitConverter.ToString(reply));
        return reply;
    }

    private byte[] Read(int count)
    {
        byte[] buffer = new byte[count];
        for (int read = 0; read < count; )
        {
            int n = stream.Read(buffer, read, count - read);
            if (n <= 0) throw new IOException("connection closed");
            read += n;
        }
        return buffer;
    }

    // ---------------- EtherNet/IP ----------------

    private static byte[] Eip(ushort command, uint session, byte[] body)
    {
        var f = new List<byte>();
        f.AddRange(BitConverter.GetBytes(command));
        f.AddRange(BitConverter.GetBytes((ushort)body.Length));
        f.AddRange(BitConverter.GetBytes(session));
        f.AddRange(new byte[4]);
        f.AddRange(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
        f.AddRange(new byte[4]);
        f.AddRange(body);
        return f.ToArray();
    }

    private static byte[] Cpf(ushort addressType, byte[] address, ushort dataType, byte[] data)
    {
        var f = new List<byte>(new byte[6]);
        f.AddRange(BitConverter.GetBytes((ushort)2));
        f.AddRange(BitConverter.GetBytes(addressType));
        f.AddRange(BitConverter.GetBytes((ushort)address.Length));
        f.AddRange(address);
        f.AddRange(BitConverter.GetBytes(dataType));
        f.AddRange(BitConverter.GetBytes((ushort)data.Length));
        f.AddRange(data);
        return f.ToArray();
    }

    private static byte[] ExecutePccc(byte[] pccc) =>
        new byte[] { 0x4B, 0x02, 0x20, 0x67, 0x24, 0x01 }.Concat(RequestorId).Concat(pccc).ToArray();

    private void SendEip()
    {
        Func<byte[], int> eipLength = h => BitConverter.ToUInt16(h, 2);
        byte[] registered = Exchange(Eip(0x65, 0, new byte[] { 1, 0, 0, 0 }), 24, eipLength);
        uint session = BitConverter.ToUInt32(registered, 4);

        Exchange(Eip(0x6F, session, Cpf(0, Array.Empty<byte>(), 0xB2, ExecutePccc(Plc2Write(tns++)))), 24, eipLength);
        Exchange(Eip(0x6F, session, Cpf(0, Array.Empty<byte>(), 0xB2, ExecutePccc(Plc5TypedWrite(tns++)))), 24, eipLength);

        // Forward Open: O->T id 0 (the listener picks one), T->O id, serial 0x1234, vendor 0x004D, originator serial
        byte[] forwardOpen = new byte[] { 0x54, 0x02, 0x20, 0x06, 0x24, 0x01, 0x0A, 0x0E }
            .Concat(BitConverter.GetBytes(0u)).Concat(BitConverter.GetBytes(0x00C0FFEEu))
            .Concat(BitConverter.GetBytes((ushort)0x1234)).Concat(BitConverter.GetBytes((ushort)0x004D)).Concat(BitConverter.GetBytes(0x87654321u))
            .Concat(new byte[] { 1, 0, 0, 0 }).Concat(BitConverter.GetBytes(2000000u)).Concat(BitConverter.GetBytes((ushort)0x43F4))
            .Concat(BitConverter.GetBytes(2000000u)).Concat(BitConverter.GetBytes((ushort)0x43F4))
            .Concat(new byte[] { 0xA3, 0x02, 0x20, 0x02, 0x24, 0x01 }).ToArray();
        byte[] opened = Exchange(Eip(0x6F, session, Cpf(0, Array.Empty<byte>(), 0xB2, forwardOpen)), 24, eipLength);
        uint otConnectionId = BitConverter.ToUInt32(opened, 44);

        byte[] connected = BitConverter.GetBytes((ushort)1).Concat(ExecutePccc(SlcTypedWrite(tns++))).ToArray();
        Exchange(Eip(0x70, session, Cpf(0xA1, BitConverter.GetBytes(otConnectionId), 0xB1, connected)), 24, eipLength);

        byte[] forwardClose = new byte[] { 0x4E, 0x02, 0x20, 0x06, 0x24, 0x01, 0x0A, 0x0E }
            .Concat(BitConverter.GetBytes((ushort)0x1234)).Concat(BitConverter.GetBytes((ushort)0x004D)).Concat(BitConverter.GetBytes(0x87654321u))
            .Concat(new byte[] { 0x02, 0x00, 0x20, 0x02, 0x24, 0x01 }).ToArray();
        Exchange(Eip(0x6F, session, Cpf(0, Array.Empty<byte>(), 0xB2, forwardClose)), 24, eipLength);
    }

    // ---------------- CSP ----------------

    private static byte[] Csp(byte function, uint session, byte[] body)
    {
        byte[] f = new byte[28 + body.Length];
        f[0] = 1;
        f[1] = function;
        f[2] = (byte)(body.Length >> 8); f[3] = (byte)body.Length;
        f[4] = (byte)(session >> 24); f[5] = (byte)(session >> 16); f[6] = (byte)(session >> 8); f[7] = (byte)session;
        for (int i = 0; i < 16; i++) f[12 + i] = (byte)(i + 1);
        body.CopyTo(f, 28);
        return f;
    }

    private void SendCsp()
    {
        Func<byte[], int> cspLength = h => (h[2] << 8) | h[3];
        byte[] registered = Exchange(Csp(1, 0, Array.Empty<byte>()), 28, cspLength);
        uint session = (uint)((registered[4] << 24) | (registered[5] << 16) | (registered[6] << 8) | registered[7]);
        byte[] prefix = { 0x00, 0x05, 0x00, 0x00 };
        foreach (byte[] pccc in new[] { Plc2Write(tns++), Plc5TypedWrite(tns++), SlcTypedWrite(tns++) })
            Exchange(Csp(7, session, prefix.Concat(pccc).ToArray()), 28, cspLength);
        stream.Write(Csp(2, session, Array.Empty<byte>()));
    }
}
