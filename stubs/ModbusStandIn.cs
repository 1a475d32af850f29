// Stands in for a Modbus TCP server (slave) for the MB.Client channel; it is not the device, only a plain server on 127.0.0.1.
// Own tables: coils, discrete inputs, holding and input registers, files of records; answers FC1-7, 11, 12, 15-17, 20, 21, 24.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Stubs;

public sealed class ModbusStandIn : StandIn
{
    public const int DefaultPort = 502;
    public const int TableSize = 1000;

    private readonly object gate = new object();
    private readonly List<byte> eventLog = new List<byte>();
    private ushort eventCount;
    private ushort messageCount;

    public bool[] Coils { get; } = new bool[TableSize];
    public bool[] DiscreteInputs { get; } = new bool[TableSize];
    public ushort[] HoldingRegisters { get; } = new ushort[TableSize];
    public ushort[] InputRegisters { get; } = new ushort[TableSize];
    /// <summary>File records for FC20/21: files 1 to 4, each TableSize records of one register.</summary>
    public ushort[][] Files { get; } = Enumerable.Range(0, 4).Select(_ => new ushort[TableSize]).ToArray();
    /// <summary>FC7 answer.</summary>
    public byte ExceptionStatus { get; set; }
    /// <summary>When set, every reply carries a transaction id one higher than the request's.</summary>
    public bool WrongTransactionId { get; set; }

    public ModbusStandIn(int port) : base(port) { }

    protected override void Serve(TcpClient client)
    {
        try
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                byte[] header = new byte[7];
                while (!disposed)
                {
                    if (!ReadExactly(stream, header, 0, 7)) return;
                    int length = header[4] << 8 | header[5];
                    if (length < 2) return;
                    byte[] pdu = new byte[length - 1];
                    if (!ReadExactly(stream, pdu, 0, pdu.Length)) return;
                    byte[] reply;
                    lock (gate) reply = Answer(pdu);
                    int tid = (header[0] << 8 | header[1]) + (WrongTransactionId ? 1 : 0);
                    byte[] frame = new byte[7 + reply.Length];
                    frame[0] = (byte)(tid >> 8);
                    frame[1] = (byte)tid;
                    frame[4] = (byte)((reply.Length + 1) >> 8);
                    frame[5] = (byte)(reply.Length + 1);
                    frame[6] = header[6];
                    Buffer.BlockCopy(reply, 0, frame, 7, reply.Length);
                    stream.Write(frame, 0, frame.Length);
                }
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
        catch (SocketException) { }
    }

    private static int Word(byte[] b, int at) => b[at] << 8 | b[at + 1];

    private static byte[] Exception(byte fc, byte code) => new byte[] { (byte)(fc | 0x80), code };

    /// <summary>Works one request PDU on the tables and returns the reply PDU.</summary>
    private byte[] Answer(byte[] pdu)
    {
        byte fc = pdu[0];
        messageCount++;
        eventLog.Insert(0, 0x40);
        if (eventLog.Count > 64) eventLog.RemoveAt(64);
        try
        {
            byte[] reply = AnswerFunction(fc, pdu);
            if (reply[0] == fc && fc != 11 && fc != 12) eventCount++;
            return reply;
        }
        catch (IndexOutOfRangeException)
        {
            return Exception(fc, 3);
        }
    }

    private byte[] AnswerFunction(byte fc, byte[] pdu)
    {
        switch (fc)
        {
            case 1:
            case 2:
                {
                    bool[] table = fc == 1 ? Coils : DiscreteInputs;
                    int start = Word(pdu, 1), qty = Word(pdu, 3);
                    if (qty < 1 || qty > 2000) return Exception(fc, 3);
                    if (start + qty > table.Length) return Exception(fc, 2);
                    byte[] reply = new byte[2 + (qty + 7) / 8];
                    reply[0] = fc;
                    reply[1] = (byte)((qty + 7) / 8);
                    for (int i = 0; i < qty; i++)
                        if (table[start + i]) reply[2 + i / 8] |= (byte)(1 << (i % 8));
                    return reply;
                }
            case 3:
            case 4:
                {
                    ushort[] table = fc == 3 ? HoldingRegisters : InputRegisters;
                    int start = Word(pdu, 1), qty = Word(pdu, 3);
                    if (qty < 1 || qty > 125) return Exception(fc, 3);
                    if (start + qty > table.Length) return Exception(fc, 2);
                    return Registers(fc, table, start, qty);
                }
            case 5:
                {
                    int address = Word(pdu, 1), value = Word(pdu, 3);
                    if (value != 0xFF00 && value != 0x0000) return Exception(fc, 3);
                    if (address >= Coils.Length) return Exception(fc, 2);
                    Coils[address] = value == 0xFF00;
                    return pdu.Take(5).ToArray();
                }
            case 6:
                {
                    int address = Word(pdu, 1);
                    if (address >= HoldingRegisters.Length) return Exception(fc, 2);
                    HoldingRegisters[address] = (ushort)Word(pdu, 3);
                    return pdu.Take(5).ToArray();
                }
            case 7:
                return new byte[] { fc, ExceptionStatus };
            case 11:
                return new byte[] { fc, 0, 0, (byte)(eventCount >> 8), (byte)eventCount };
            case 12:
                {
                    byte[] reply = new byte[8 + eventLog.Count];
                    reply[0] = fc;
                    reply[1] = (byte)(6 + eventLog.Count);
                    reply[4] = (byte)(eventCount >> 8);
                    reply[5] = (byte)eventCount;
                    reply[6] = (byte)(messageCount >> 8);
                    reply[7] = (byte)messageCount;
                    eventLog.CopyTo(reply, 8);
                    return reply;
                }
            case 15:
                {
                    int start = Word(pdu, 1), qty = Word(pdu, 3);
                    if (qty < 1 || qty > 1968 || pdu[5] != (qty + 7) / 8) return Exception(fc, 3);
                    if (start + qty > Coils.Length) return Exception(fc, 2);
                    for (int i = 0; i < qty; i++)
                        Coils[start + i] = (pdu[6 + i / 8] & (1 << (i % 8))) != 0;
                    return pdu.Take(5).ToArray();
                }
            case 16:
                {
                    int start = Word(pdu, 1), qty = Word(pdu, 3);
                    if (qty < 1 || qty > 123 || pdu[5] != qty * 2) return Exception(fc, 3);
                    if (start + qty > HoldingRegisters.Length) return Exception(fc, 2);
                    for (int i = 0; i < qty; i++)
                        HoldingRegisters[start + i] = (ushort)Word(pdu, 6 + 2 * i);
                    return pdu.Take(5).ToArray();
                }
            case 17:
                {
                    byte[] id = Encoding.ASCII.GetBytes("ModbusStandIn");
                    byte[] reply = new byte[4 + id.Length];
                    reply[0] = fc;
                    reply[1] = (byte)(2 + id.Length);
                    reply[2] = 1;
                    reply[3] = 0xFF;
                    id.CopyTo(reply, 4);
                    return reply;
                }
            case 20:
                {
                    var data = new List<byte> { fc, 0 };
                    for (int at = 2; at < 2 + pdu[1]; at += 7)
                    {
                        int file = Word(pdu, at + 1), record = Word(pdu, at + 3), count = Word(pdu, at + 5);
                        if (pdu[at] != 6) return Exception(fc, 3);
                        if (file < 1 || file > Files.Length || record + count > TableSize) return Exception(fc, 2);
                        data.Add((byte)(1 + 2 * count));
                        data.Add(6);
                        for (int i = 0; i < count; i++)
                        {
                            data.Add((byte)(Files[file - 1][record + i] >> 8));
                            data.Add((byte)Files[file - 1][record + i]);
                        }
                    }
                    data[1] = (byte)(data.Count - 2);
                    return data.ToArray();
                }
            case 21:
                {
                    for (int at = 2; at < 2 + pdu[1];)
                    {
                        int file = Word(pdu, at + 1), record = Word(pdu, at + 3), count = Word(pdu, at + 5);
                        if (pdu[at] != 6) return Exception(fc, 3);
                        if (file < 1 || file > Files.Length || record + count > TableSize) return Exception(fc, 2);
                        for (int i = 0; i < count; i++)
                            Files[file - 1][record + i] = (ushort)Word(pdu, at + 7 + 2 * i);
                        at += 7 + 2 * count;
                    }
                    return pdu;
                }
            case 24:
                {
                    int pointer = Word(pdu, 1);
                    if (pointer >= HoldingRegisters.Length) return Exception(fc, 2);
                    int count = HoldingRegisters[pointer];
                    if (count > 31) return Exception(fc, 3);
                    if (pointer + 1 + count > HoldingRegisters.Length) return Exception(fc, 2);
                    byte[] regs = Registers(fc, HoldingRegisters, pointer + 1, count);
                    byte[] reply = new byte[5 + 2 * count];
                    reply[0] = fc;
                    reply[1] = (byte)((2 + 2 * count) >> 8);
                    reply[2] = (byte)(2 + 2 * count);
                    reply[3] = (byte)(count >> 8);
                    reply[4] = (byte)count;
                    Buffer.BlockCopy(regs, 2, reply, 5, 2 * count);
                    return reply;
                }
            default:
                return Exception(fc, 1);
        }
    }

    private static byte[] Registers(byte fc, ushort[] table, int start, int qty)
    {
        byte[] reply = new byte[2 + 2 * qty];
        reply[0] = fc;
        reply[1] = (byte)(2 * qty);
        for (int i = 0; i < qty; i++)
        {
            reply[2 + 2 * i] = (byte)(table[start + i] >> 8);
            reply[3 + 2 * i] = (byte)table[start + i];
        }
        return reply;
    }
}
