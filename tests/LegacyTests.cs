using System.Net;
using System.Net.Sockets;
using System.Reflection;
using JaltaTec.EvtaVel;
using JaltaTec.EvtaVel.AB.Legacy.Net;
using Stubs;
using Xunit;
using Legacy = JaltaTec.EvtaVel.AB.Legacy;
using Channel = JaltaTec.EvtaVel.AB.Legacy.Net.Channel;

namespace JaltaTec.Tests;

/// <summary>
/// AB Legacy (PCCC): the channel's reads and writes against the PCCC stand-in on each driver, the
/// unsolicited-message listener fed by the sender stand-in, and the address parser. Both start
/// behind their licence checks (the channel at TransactCore, the listener after its constructor).
/// </summary>
public class LegacyTests
{
    private static (Channel, Legacy.Device) Connect(Driver driver, Legacy.Model model, int port)
    {
        Channel channel = BehindTheCheck.Create<Channel>()
            .With("transport", new TcpTransport(44818))
            .With("driver", driver);
        string route = "127.0.0.1:" + port + (driver == Driver.CLX_GW ? ",1,0" : "");
        var device = new Legacy.Device(route, model, 1000, 1000);
        channel.Devices.Add(device);
        return (channel, device);
    }

    private static void Write(Channel channel, Legacy.Device device, string tag, object value)
    {
        var item = new Legacy.Item(tag, tag);
        var result = new Result();
        channel.TransactCore(new EvtaVel.Item[] { item }, new[] { value }, new[] { result }, device);
        Assert.True(result.IsOK);
    }

    private static object Read(Channel channel, Legacy.Device device, string tag)
    {
        var item = new Legacy.Item(tag, tag);
        var result = new Result();
        channel.TransactCore(new EvtaVel.Item[] { item }, null, new[] { result }, device);
        Assert.True(result.IsOK);
        Assert.Equal(Quality.GOOD, item.Quality);
        return item.Values[0];
    }

    [Theory]
    [InlineData(Driver.EIP, Legacy.Model.SLC500)]
    [InlineData(Driver.EIP, Legacy.Model.PLC5)]
    [InlineData(Driver.CSP, Legacy.Model.MicroLogix)]
    [InlineData(Driver.CLX_GW, Legacy.Model.PLC5)]
    public void ReadsAndWritesDataTableAddresses(Driver driver, Legacy.Model model)
    {
        using var plc = new PcccStandIn(0);
        var (channel, device) = Connect(driver, model, plc.Port);
        using var channelOwner = channel;

        Write(channel, device, "N7:3", (short)-1234);
        Assert.Equal((short)-1234, Read(channel, device, "N7:3"));

        Write(channel, device, "N255:1", (short)5);
        Assert.Equal((short)5, Read(channel, device, "N255:1"));

        Write(channel, device, "F8:2", 2.5f);
        Assert.Equal(2.5f, Read(channel, device, "F8:2"));

        Write(channel, device, "B3:1/5", true);
        Assert.Equal(true, Read(channel, device, "B3:1/5"));
        Assert.Equal(false, Read(channel, device, "B3:1/4"));
        Assert.Equal((short)32, Read(channel, device, "B3:1"));
        Write(channel, device, "B3/21", true);
        Assert.Equal((short)32, Read(channel, device, "B3:1"));
        Write(channel, device, "B3:1/5", false);
        Assert.Equal((short)0, Read(channel, device, "B3:1"));

        Write(channel, device, "T4:0", new Legacy.Data.Timer(true, false, true, 100, 42));
        var timer = (Legacy.Data.Timer)Read(channel, device, "T4:0");
        Assert.Equal(new Legacy.Data.Timer(true, false, true, 100, 42), timer);
        Assert.Equal((short)42, Read(channel, device, "T4:0.2"));
        Assert.Equal(true, Read(channel, device, "T4:0/13"));
        Assert.Equal(false, Read(channel, device, "T4:0/14"));
        Write(channel, device, "T4:0.1", (short)250);
        Assert.Equal((short)250, ((Legacy.Data.Timer)Read(channel, device, "T4:0")).Preset);

        Write(channel, device, "L10:1", 123456789);
        Assert.Equal(123456789, Read(channel, device, "L10:1"));
        Write(channel, device, "C5:2", new Legacy.Data.Counter(true, false, true, false, false, false, 10, 7));
        Assert.Equal(new Legacy.Data.Counter(true, false, true, false, false, false, 10, 7), Read(channel, device, "C5:2"));
        Write(channel, device, "R6:0", new Legacy.Data.Control(true, false, true, false, false, false, false, false, 0, 20, 3));
        Assert.Equal((short)20, ((Legacy.Data.Control)Read(channel, device, "R6:0")).LEN);
        Assert.Equal(false, Read(channel, device, "I:1/3"));
    }

    /// <summary>
    /// ST addresses are recognised through a hidden string (TagAddress2.FileTypeCode), so the
    /// string job is tested from the channel's ST element codec on.
    /// </summary>
    [Theory]
    [InlineData(Legacy.Model.SLC500)]
    [InlineData(Legacy.Model.PLC5)]
    public void StringElementsRoundTrip(Legacy.Model model)
    {
        byte[] data = Channel.EncodeValues(typeof(string), new object[] { "HELLO PLC", "" }, 2, model);
        Assert.Equal(168, data.Length);
        Assert.Equal(9, BitConverter.ToInt16(data, 0));
        Assert.Equal(new object[] { "HELLO PLC", "" }, Channel.DecodeValues(typeof(string), data, 2, 0, model));
    }

    [Fact]
    public void PlcErrorStatusIsTheItemsError()
    {
        using var plc = new PcccStandIn(0);
        var (channel, device) = Connect(Driver.EIP, Legacy.Model.SLC500, plc.Port);
        using var channelOwner = channel;
        var missing = new Legacy.Item("N99:0", "N99:0");
        var good = new Legacy.Item("N7:0", "N7:0");
        var results = new[] { new Result(), new Result() };

        var ex = Assert.Throws<DeviceException>(() => channel.TransactCore(new EvtaVel.Item[] { missing, good }, null, results, device));

        Assert.Equal(DeviceEventArgs.ErrorCodes.ERROR_READ_ONE_OR_MORE_ITEMS, ex.ErrorCode);
        Assert.Equal(ItemEventArgs.Categories.AB_PCCC, results[0].EvArgs.Category);
        Assert.Equal(0xF006, results[0].EvArgs.ErrorCode);
        Assert.Equal(Quality.BAD, missing.Quality);
        Assert.True(results[1].IsOK);
    }

    /// <summary>An SLC item's size is one byte: 64 floats (256 bytes) are refused, not written with a wrapped size.</summary>
    [Fact]
    public void SlcItemOver255BytesIsRefusedNotReportedWritten()
    {
        using var plc = new PcccStandIn(0);
        var (channel, device) = Connect(Driver.EIP, Legacy.Model.SLC500, plc.Port);
        using var channelOwner = channel;
        var item = new Legacy.Item("F8:0", "F8:0", 64);
        var result = new Result();

        Assert.Throws<DeviceException>(() => channel.TransactCore(new EvtaVel.Item[] { item }, new object[] { Enumerable.Repeat(1.5f, 64).ToArray() }, new[] { result }, device));

        Assert.Equal((int)ItemEventArgs.ErrorCodes.DATA_BOUNDRY_EXCEEDED, result.EvArgs.ErrorCode);
        Assert.Equal(0f, Read(channel, device, "F8:0"));
    }

    [Fact]
    public void BadAddressIsRefusedByTheParser()
    {
        var ex = Assert.Throws<ItemException>(() => new Legacy.Item("bad", "B3:0/-1"));
        Assert.Equal((int)ItemEventArgs.ErrorCodes.HW_TAG_NAME_INVALID_VALUE, ex.ErrorCode);

        using var plc = new PcccStandIn(0);
        var (channel, device) = Connect(Driver.EIP, Legacy.Model.SLC500, plc.Port);
        using var channelOwner = channel;
        var unknown = new Legacy.Item("X7:0", "X7:0");
        var result = new Result();
        Assert.Throws<DeviceException>(() => channel.TransactCore(new EvtaVel.Item[] { unknown }, null, new[] { result }, device));
        Assert.Equal((int)ItemEventArgs.ErrorCodes.HW_TAG_NAME_NOT_RECOGNIZABLE, result.EvArgs.ErrorCode);
    }

    [Fact]
    public void SimulatedDeviceAnswersReadsAndWrites()
    {
        var channel = BehindTheCheck.Create<Channel>();
        var device = new Legacy.Device("127.0.0.1") { Simulate = true };
        channel.Devices.Add(device);
        var group = new Legacy.Group(false, 500);
        device.Groups.Add(group);
        var user = new Legacy.Item("N7:0", "N7:0");
        var ramp = new Legacy.Item("F8:0", "F8:0") { SimType = SimulationType.RAMP };
        var timer = new Legacy.Item("T4:0", "T4:0") { SimType = SimulationType.RANDOM };
        group.Items.Add(user);
        group.Items.Add(ramp);
        group.Items.Add(timer);

        user.Write((short)77);
        user.Read();
        ramp.Read();
        ramp.Read();
        timer.Read();

        Assert.Equal((short)77, user.Values[0]);
        Assert.Equal(2f, ramp.Values[0]);
        Assert.IsType<Legacy.Data.Timer>(timer.Values[0]);
        Assert.Throws<ItemException>(() => ramp.Write(1f));
    }

    // ---------------- the unsolicited-message listener ----------------

    private static UnsolicitedMessage OpenListener(UnsolicitedMessage.Protocol protocol, List<string> errors, out int port)
    {
        UnsolicitedMessage listener = BehindTheCheck.Create<UnsolicitedMessage>()
            .With("_PortLock", new object())
            .With("_abListLock", new object())
            .With("_RemoteConnectionCountLock", new object())
            .With("_sessionSequence", new SequenceGenerator())
            .With("_msgProtocol", protocol);
        typeof(UnsolicitedMessage).GetMethod("Init", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(listener, null);
        listener.WriteReceived += (s, e) => { };
        listener.Error += (s, e) => { lock (errors) errors.Add(e.Message); };
        listener.OpenPort(new IPEndPoint(IPAddress.Loopback, 0));
        var tcp = (TcpListener)typeof(UnsolicitedMessage).GetField("_TcpListener", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(listener);
        port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        return listener;
    }

    private static byte[] Tail(byte[] reply, int count) => reply.Skip(reply.Length - count).ToArray();

    /// <summary>
    /// The three writes are answered (cmd | 0x40, STS 0, TNS) and reach the write event, which the
    /// unlicensed listener turns into its licence error.
    /// </summary>
    [Theory]
    [InlineData(UnsolicitedMessage.Protocol.EIP)]
    [InlineData(UnsolicitedMessage.Protocol.CSP)]
    public void ListenerRepliesToTheThreeWrites(UnsolicitedMessage.Protocol protocol)
    {
        var errors = new List<string>();
        UnsolicitedMessage listener = OpenListener(protocol, errors, out int port);
        try
        {
            using var sender = new PcccSenderStandIn(port.ToString(), protocol.ToString());
            List<byte[]> r = sender.Replies;
            if (protocol == UnsolicitedMessage.Protocol.EIP)
            {
                Assert.Equal(new byte[] { 0x48, 0, 0x00, 0x01 }, Tail(r[1], 4));
                Assert.Equal(new byte[] { 0x4F, 0, 0x01, 0x01 }, Tail(r[2], 4));
                Assert.Equal(new byte[] { 0xD4, 0, 0, 0 }, r[3].Skip(40).Take(4).ToArray());
                Assert.Equal(0x00C0FFEEu, BitConverter.ToUInt32(r[4], 36));
                Assert.Equal(new byte[] { 0xCB, 0, 0, 0, 0x07, 0x4D, 0x00, 0x21, 0x43, 0x65, 0x87, 0x4F, 0, 0x02, 0x01 }, Tail(r[4], 15));
                Assert.Equal(new byte[] { 0xCE, 0, 0, 0, 0x34, 0x12, 0x4D, 0x00, 0x21, 0x43, 0x65, 0x87 }, r[5].Skip(40).Take(12).ToArray());
            }
            else
            {
                Assert.Equal(new byte[] { 0x48, 0, 0x00, 0x01 }, Tail(r[1], 4));
                Assert.Equal(new byte[] { 0x4F, 0, 0x01, 0x01 }, Tail(r[2], 4));
                Assert.Equal(new byte[] { 0x4F, 0, 0x02, 0x01 }, Tail(r[3], 4));
                Assert.Equal(new byte[] { 0, 8 }, r[3].Skip(2).Take(2).ToArray());
            }

            // A header split over two TCP segments (EIP ListServices, CSP Register) is answered as one,
            // and the closed connections leave the listener's count.
            sender.Dispose();
            using (var split = new TcpClient("127.0.0.1", port) { NoDelay = true, ReceiveTimeout = 5000 })
            {
                byte[] header = new byte[protocol == UnsolicitedMessage.Protocol.EIP ? 24 : 28];
                header[0] = (byte)(protocol == UnsolicitedMessage.Protocol.EIP ? 0x04 : 0x01);
                header[1] = (byte)(protocol == UnsolicitedMessage.Protocol.EIP ? 0x00 : 0x01);
                NetworkStream stream = split.GetStream();
                stream.Write(header, 0, 10);
                Thread.Sleep(200);
                stream.Write(header, 10, header.Length - 10);
                Assert.True(stream.Read(new byte[256], 0, 256) > 0);
            }
            FieldInfo count = typeof(UnsolicitedMessage).GetField("_remoteConnectionCount", BindingFlags.Instance | BindingFlags.NonPublic);
            for (int wait = 0; wait < 50 && (int)count.GetValue(listener) != 0; wait++)
                Thread.Sleep(100);
            Assert.Equal(0, (int)count.GetValue(listener));
            lock (errors) Assert.Equal(Enumerable.Repeat("Failed to bootstrap license.", 3), errors);
        }
        finally
        {
            listener.ClosePort();
        }
    }

    [Fact]
    public void ListenerDecodesTheThreeWrites()
    {
        var plc2 = new LegacyRequest(PcccSenderStandIn.Plc2Write(1));
        Assert.Equal(16, plc2.ByteOffset);
        Assert.Equal(new short[] { 0x1234, 0x42 }, plc2.Data);

        byte[] typed5 = PcccSenderStandIn.Plc5TypedWrite(2);
        var write5 = new DataResponse(typed5);
        var address = new DataAddressInfo(write5.Payload);
        var element = new ElementInfo(write5.Payload, address.DFSize);
        Assert.Equal("N", PcccTypeResolver.GetFileCode(address.FileType));
        Assert.Equal((7, 0, 2, 4, 2), (address.FileType, address.FileElement, (int)write5.RecordCount, element.SubElementType, element.SESize));
        Assert.Equal(new byte[] { 100, 0, 0xFE, 0xFF }, write5.Payload.Skip(address.DFSize + element.DescriptorSize).ToArray());

        var slc = new TypedWriteRequest(PcccSenderStandIn.SlcTypedWrite(3));
        Assert.Equal((8, (byte)0x8A, 0, 0), (slc.FileNumber, slc.FileTypeCode, slc.Element, slc.SubElement));
        Assert.Equal(typeof(float), PcccTypeResolver.GetSlcSystemType(slc.FileTypeCode));
        Assert.Equal(2, slc.Data.Length / PcccTypeResolver.GetSlcElementSize(slc.FileTypeCode));
        var args = new UnsolicitedMessageReceivedEventArgs("", "", slc.GetAddress(), 2, PcccTypeResolver.GetSlcFileType(slc.FileTypeCode),
            typeof(float), DateTime.Now, UnsolicitedMessage.MessageType.PCCC_SLC_TYPED_WRITE, slc.Data.SelectMany(BitConverter.GetBytes).ToArray());
        Assert.Equal(new[] { 3.5f, -1.25f }, args.GetValues().Cast<float>());
    }

    [Fact]
    public void ListenerAnswersAnUnsupportedCommandWithItsErrorStatus()
    {
        var errors = new List<string>();
        UnsolicitedMessage listener = OpenListener(UnsolicitedMessage.Protocol.EIP, errors, out int port);
        try
        {
            using var client = new TcpClient("127.0.0.1", port);
            var connection = new ClientConnection(client, System.Text.Encoding.ASCII);
            Assert.Equal(new byte[] { 0x46, 0x10, 0x34, 0x12 }, listener.DecodeRequest(new byte[] { 0x06, 0, 0x34, 0x12, 0x03 }, connection).GetBytes());
            Assert.Equal(new byte[] { 0x4F, 0x10, 0x35, 0x12 }, listener.DecodeRequest(new byte[] { 0x0F, 0, 0x35, 0x12, 0xA2, 2, 7, 0x89, 0, 0 }, connection).GetBytes());
            lock (errors) Assert.Single(errors);
        }
        finally
        {
            listener.ClosePort();
        }
    }
}
