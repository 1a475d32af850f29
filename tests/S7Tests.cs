using System.Globalization;
using JaltaTec.EvtaVel;
using JaltaTec.EvtaVel.SI.S7;
using JaltaTec.EvtaVel.SI.S7.Data;
using Stubs;
using Channel = JaltaTec.EvtaVel.SI.S7.Net.Channel;
using Device = JaltaTec.EvtaVel.SI.S7.Device;
using Group = JaltaTec.EvtaVel.SI.S7.Group;
using Item = JaltaTec.EvtaVel.SI.S7.Item;
using Xunit;

namespace JaltaTec.Tests;

/// <summary>
/// Siemens S7 over ISO-on-TCP against the S7 stand-in, starting behind the channel's licence
/// check (TransactCore), plus simulation and structured values.
/// </summary>
public class S7Tests : IDisposable
{
    private readonly S7StandIn plc = new S7StandIn(0);

    public void Dispose() => plc.Dispose();

    private Channel NewChannel() => BehindTheCheck.Create<Channel>().With("transport", new TcpTransport(102));

    private Device NewDevice(Model model = Model.S7_300, string rackSlot = "0,2") =>
        new Device("127.0.0.1:" + plc.Port + "," + rackSlot, model) { TimeoutTransaction = 2000 };

    private static List<Result> Results(int count) => Enumerable.Range(0, count).Select(_ => new Result()).ToList();

    private static void Read(Channel channel, Device device, params Item[] items) =>
        channel.TransactCore(items, null, Results(items.Length), device);

    private static void Write(Channel channel, Device device, Item item, object value) =>
        channel.TransactCore(new EvtaVel.Item[] { item }, new[] { value }, Results(1), device);

    private byte[] Memory(string tag) => tag[0] switch
    {
        'I' => plc.Inputs,
        'Q' => plc.Outputs,
        'M' => plc.Markers,
        'T' => plc.Timers,
        'C' => plc.Counters,
        'V' => plc.DataBlocks[1],
        _ => plc.DataBlocks[int.Parse(tag[2..tag.IndexOf('.')])],
    };

    [Theory]
    [InlineData("IB3", DataType.Byte, "200", 3, "C8")]
    [InlineData("QW4", DataType.UInt16, "65000", 4, "FDE8")]
    [InlineData("MW2", DataType.Int16, "-2", 2, "FFFE")]
    [InlineData("MD8", DataType.Int32, "-123456", 8, "FFFE1DC0")]
    [InlineData("MD12", DataType.UInt32, "4000000000", 12, "EE6B2800")]
    [InlineData("DB1.DBD4", DataType.Single, "3.5", 4, "40600000")]
    [InlineData("DB1.DBB10", DataType.BCD8, "42", 10, "42")]
    [InlineData("DB1.DBW8", DataType.BCD16, "1234", 8, "1234")]
    [InlineData("DB1.DBD12", DataType.BCD32, "12345678", 12, "12345678")]
    [InlineData("T1", DataType.BCD16, "250", 2, "0250")]
    [InlineData("C3", DataType.UInt16, "7", 6, "0007")]
    [InlineData("DB2.DBB0", DataType.String, "hello", 0, "0A0568656C6C6F")]
    [InlineData("DB2.DBW20", DataType.WString, "hé", 20, "000A0002006800E9")]
    [InlineData("MX5.3", DataType.Int16, "True", 5, "08")]
    public void WritesThenReadsEachAreaAndType(string tag, DataType type, string text, int byteOffset, string expectedHex)
    {
        Channel channel = NewChannel();
        Device device = NewDevice();
        Item item = new Item("x", tag, type) { StringLength = 10 };
        object value = type switch
        {
            DataType.String or DataType.WString => text,
            _ when text == "True" => true,
            DataType.Single => 3.5f,
            _ => Convert.ChangeType(text, item.GetValueType() == typeof(sbyte) && type != DataType.SByte ? typeof(int) : item.GetValueType(), CultureInfo.InvariantCulture),
        };

        Write(channel, device, item, value);
        byte[] expected = Convert.FromHexString(expectedHex.Replace(" ", ""));
        Assert.Equal(expected, Memory(tag)[byteOffset..(byteOffset + expected.Length)]);

        Read(channel, device, item);
        Assert.Equal(Quality.GOOD, item.Quality);
        Assert.Equal(text, Convert.ToString(item.Values[0], CultureInfo.InvariantCulture));
    }

    [Fact]
    public void VMemoryIsDb1OnTheS7200AndRefusedByTagLookupElsewhere()
    {
        plc.DataBlocks[1][100] = 0x01;
        plc.DataBlocks[1][101] = 0x02;
        Channel channel = NewChannel();
        Item item = new Item("v", "VW100", DataType.Int16);

        Read(channel, NewDevice(Model.S7_200), item);
        Assert.Equal((short)0x0102, item.Values[0]);

        Item refused = new Item("v", "VW100", DataType.Int16);
        var results = Results(1);
        var ex = Assert.Throws<DeviceException>(() => channel.TransactCore(new EvtaVel.Item[] { refused }, null, results, NewDevice(Model.S7_300)));
        Assert.Equal(DeviceEventArgs.ErrorCodes.ERROR_READ_ONE_OR_MORE_ITEMS, ex.ErrorCode);
        Assert.Equal((int)ItemEventArgs.ErrorCodes.HW_TAG_NAME_NOT_RECOGNIZABLE, results[0].EvArgs.ErrorCode);
        Assert.Equal(Quality.BAD, refused.Quality);
    }

    [Fact]
    public void ManyItemsAndLongItemsAreBatchedAndSplitByPduSize()
    {
        for (int i = 0; i < 1000; i++) plc.DataBlocks[1][i] = (byte)(i * 7);
        plc.Markers[40] = 0x55;
        Channel channel = NewChannel();
        Device device = NewDevice();
        // 30 single bytes (more than one request holds), a 1000-byte range (more than one PDU),
        // a copied item and one that is not optimized.
        var items = Enumerable.Range(0, 30).Select(i => new Item("b" + i, "DB1.DBB" + (i * 3), DataType.Byte)).ToList();
        items.Add(new Item("long", "DB1.DBB0", 1000, DataType.Byte));
        items.Add(new Item(new Item("m", "MB40", DataType.Byte)));
        items.Add(new Item("alone", "MB40", DataType.Byte) { OptimizeReads = false });

        Read(channel, device, items.ToArray());

        for (int i = 0; i < 30; i++) Assert.Equal((byte)(i * 21), items[i].Values[0]);
        Assert.Equal(Enumerable.Range(0, 1000).Select(i => (object)(byte)(i * 7)), items[30].Values);
        Assert.Equal((byte)0x55, items[31].Values[0]);
        Assert.Equal((byte)0x55, items[32].Values[0]);
    }

    [Fact]
    public void TimerStructureIsEncodedAndDecodedByTheItem()
    {
        Channel channel = NewChannel();
        Device device = NewDevice();
        Item item = new Item("t", "DB1.DBB20", DataType.Structure) { StructureLength = 5 };

        Write(channel, device, item, new TIMER { Status = true, Value = 123456 });
        Assert.Equal(new byte[] { 0x02, 0x00, 0x01, 0xE2, 0x40 }, plc.DataBlocks[1][20..25]);

        Read(channel, device, item);
        TIMER timer = new TIMER();
        item.GetStructuredValues(timer);
        Assert.True(timer.Status);
        Assert.Equal(123456, timer.Value);
    }

    [Theory]
    [InlineData(typeof(COUNTER), "100005", "True,5")]
    [InlineData(typeof(IEC_SCOUNTER), "21FF05", "True,False,False,False,False,True,-1,5")]
    [InlineData(typeof(IEC_USCOUNTER), "02FF05", "False,True,False,False,False,False,255,5")]
    [InlineData(typeof(IEC_COUNTER), "240000030007", "False,False,True,False,False,True,3,7")]
    [InlineData(typeof(IEC_UCOUNTER), "08000003FFFF", "False,False,False,True,False,False,3,65535")]
    [InlineData(typeof(IEC_DCOUNTER), "1000000000010000FFFFFFFF", "False,False,False,False,True,False,65536,-1")]
    [InlineData(typeof(IEC_UDCOUNTER), "0000000000000001FFFFFFFF", "False,False,False,False,False,False,1,4294967295")]
    [InlineData(typeof(IEC_TIMER), "00000064000003E8000001F406000000", "100,1000,500,False,True,True")]
    public void PredefinedStructuresAreDecodedFromTheirPlcLayout(Type type, string hex, string expected)
    {
        byte[] bytes = Convert.FromHexString(hex);
        bytes.CopyTo(plc.DataBlocks[2], 200);
        PDT value = (PDT)Activator.CreateInstance(type);
        Item item = new Item("s", "DB2.DBB200", DataType.Structure) { StructureLength = value.GetStructureLength() };

        Read(NewChannel(), NewDevice(), item);
        item.GetStructuredValues(value);

        Assert.Equal(bytes.Length, value.GetStructureLength());
        Assert.Equal(expected, string.Join(",", type.GetFields().Select(f => Convert.ToString(f.GetValue(value), CultureInfo.InvariantCulture))));
    }

    public class Recipe : UDT
    {
        public bool Run;
        public bool Done;
        public short Step;
        public double Target;
        public float[] Rates = new float[2];
    }

    [Fact]
    public void UserStructureWithDoublesRoundTripsBigEndian()
    {
        Channel channel = NewChannel();
        Device device = NewDevice();
        Item item = new Item("r", "DB2.DBB100", DataType.Structure) { StructureLength = 20 };

        Write(channel, device, item, new Recipe { Done = true, Step = 3, Target = 1.5, Rates = new[] { 2f, -1f } });
        // bools packed in byte 0, Step at 2, Target (8 bytes, big-endian) at 4, Rates at 12
        Assert.Equal(Convert.FromHexString("020000033FF800000000000040000000BF800000"), plc.DataBlocks[2][100..120]);

        Read(channel, device, item);
        Recipe recipe = new Recipe();
        item.GetStructuredValues(recipe);
        Assert.False(recipe.Run);
        Assert.True(recipe.Done);
        Assert.Equal(3, recipe.Step);
        Assert.Equal(1.5, recipe.Target);
        Assert.Equal(new[] { 2f, -1f }, recipe.Rates);

        // a saved and loaded item keeps its structure length
        var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(Item), new[] { typeof(DataType), typeof(SimulationType) });
        using var stream = new MemoryStream();
        serializer.WriteObject(stream, item);
        stream.Position = 0;
        Assert.Equal(20, ((Item)serializer.ReadObject(stream)).StructureLength);
    }

    [Fact]
    public void ArrayOfUserStructuresChecksEachElementsLength()
    {
        Channel channel = NewChannel();
        Item item = new Item("r", "DB2.DBB100", 2, DataType.Structure) { StructureLength = 16 };
        Read(channel, NewDevice(), item);

        // Each Recipe lays out 20 bytes, but each row read holds 16.
        Assert.Throws<ArgumentException>(() => item.GetStructuredValues(new object[] { new Recipe(), new Recipe() }));
    }

    [Fact]
    public void MissingDataBlockIsReportedAsTheS7AddressError()
    {
        Channel channel = NewChannel();
        Item missing = new Item("m", "DB9.DBW0", DataType.Int16);
        Item present = new Item("p", "MW0", DataType.Int16);
        var results = Results(2);

        var ex = Assert.Throws<DeviceException>(() => channel.TransactCore(new EvtaVel.Item[] { missing, present }, null, results, NewDevice()));

        Assert.Equal(DeviceEventArgs.ErrorCodes.ERROR_READ_ONE_OR_MORE_ITEMS, ex.ErrorCode);
        Assert.Contains("PLC does not recognize as valid", results[0].EvArgs.Message);
        _ = missing.Values; // a failed item stays BAD when its values are read
        Assert.Equal(Quality.BAD, missing.Quality);
        Assert.True(results[1].IsOK);
        Assert.Equal(Quality.GOOD, present.Quality);
    }

    [Fact]
    public void ErrorInTheReplyHeaderIsAnS7DeviceError()
    {
        plc.Protected = true;
        Device device = NewDevice();
        Item item = new Item("m", "MW0", DataType.Int16);
        var results = Results(1);

        var ex = Assert.Throws<DeviceException>(() => NewChannel().TransactCore(new EvtaVel.Item[] { item }, null, results, device));

        Assert.Equal(DeviceEventArgs.Categories.SI_S7, ex.Category);
        Assert.Equal(0x8104, (int)ex.ErrorCode);
        Assert.Equal(1, device.Errors);
        Assert.Contains("Password protection prevented access", results[0].EvArgs.Message);
        Assert.Equal(Quality.BAD, item.Quality);
    }

    [Fact]
    public void ConnectRefusedByCotpIsAnIsoConnectError()
    {
        Item item = new Item("m", "MW0", DataType.Int16);
        var results = Results(1);

        var ex = Assert.Throws<ChannelException>(() => NewChannel().TransactCore(new EvtaVel.Item[] { item }, null, results, NewDevice(rackSlot: "3,2")));

        Assert.Equal(ChannelEventArgs.ErrorCodes.ISO_CONNECT_ERROR, ex.ErrorCode);
        _ = item.Values;
        Assert.Equal(Quality.BAD, item.Quality);
        Assert.False(results[0].IsOK);
    }

    [Fact]
    public void ReplyWithAnotherProtocolIdIsRejected()
    {
        plc.ProtocolId = 0x33;
        Item item = new Item("m", "MW0", DataType.Int16);

        var ex = Assert.Throws<ChannelException>(() => Read(NewChannel(), NewDevice(), item));

        Assert.Equal(ChannelEventArgs.ErrorCodes.S7COMM_PROTOCOL_ID_NOT_SUPPORTED, ex.ErrorCode);
    }

    [Fact]
    public void SimulationRampsTogglesAndKeepsWrittenValues()
    {
        Device device = new Device("127.0.0.1,0,2", Model.S7_300) { Simulate = true };
        Group group = new Group(false, 1000);
        device.Groups.Add(group);
        Item ramp = new Item("ramp", "MW0", DataType.Int16) { SimType = SimulationType.RAMP };
        Item bit = new Item("bit", "M0.0", DataType.Int16) { SimType = SimulationType.RAMP };
        Item user = new Item("user", "DB1.DBD0", DataType.Single);
        group.Items.Add(ramp);
        group.Items.Add(bit);
        group.Items.Add(user);

        user.Write(2.5f);
        group.Refresh();
        group.Refresh();

        Assert.Equal((short)2, ramp.Values[0]);
        Assert.Equal(false, bit.Values[0]);
        Assert.Equal(2.5f, user.Values[0]);
        Assert.Equal(Quality.GOOD, user.Quality);
    }

    [Fact]
    public void SimulationReportsEachItemsErrorInItsOwnResult()
    {
        Device device = new Device("127.0.0.1,0,2", Model.S7_300) { Simulate = true };
        Item good = new Item("good", "MW0", DataType.Int16);
        Item bad = new Item("bad", "VW0", DataType.Int16);
        Item good2 = new Item("good2", "MW2", DataType.Int16);
        var results = Results(3);

        Assert.Throws<DeviceException>(() => device.SimWrite(new EvtaVel.Item[] { good, bad, good2 }, new object[] { (short)1, (short)2, (short)3 }, results));

        Assert.True(results[0].IsOK);
        Assert.False(results[1].IsOK);
        Assert.True(results[2].IsOK);
        Assert.Equal((short)3, good2.Values[0]);
    }
}
