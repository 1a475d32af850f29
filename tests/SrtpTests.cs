using JaltaTec.EvtaVel;
using Stubs;
using Xunit;
using GE = JaltaTec.EvtaVel.GE.SRTP;

namespace JaltaTec.Tests;

/// <summary>
/// GE SRTP against the SRTP stand-in. The channel is made without its licence-checking
/// constructor, and the tests call the work that runs after the checks (TransactCore and the
/// query cores).
/// </summary>
public sealed class SrtpTests : IDisposable
{
    readonly SrtpStandIn plc = new SrtpStandIn(0);
    readonly GE.Net.Channel channel = BehindTheCheck.Create<GE.Net.Channel>().With("transport", new TcpTransport(18245));

    GE.Device Device(GE.Model model = GE.Model.PAC_SYSTEMS)
    {
        var device = new GE.Device("127.0.0.1:" + plc.Port + ",1,0", model) { Label = "plc" + model, TimeoutConnect = 1000, TimeoutTransaction = 300 };
        channel.Devices.Add(device);
        return device;
    }

    static GE.Item Item(GE.Device device, string tag, GE.DataType type = GE.DataType.Int16, int elements = 1)
    {
        var group = new GE.Group(false, 1000) { Label = tag };
        device.Groups.Add(group);
        var item = new GE.Item(tag, tag, elements, type);
        group.Items.Add(item);
        return item;
    }

    Result Read(GE.Device device, GE.Item item)
    {
        var result = new Result();
        channel.TransactCore(new List<Item> { item }, null, new List<Result> { result }, device);
        return result;
    }

    void Write(GE.Device device, GE.Item item, object value)
    {
        channel.TransactCore(new List<Item> { item }, new[] { value }, new List<Result> { new Result() }, device);
    }

    public void Dispose()
    {
        channel.Dispose();
        plc.Dispose();
    }

    // Registers: each data type has its own encoding; the bytes are what the PLC holds (little-endian words).
    [Theory]
    [InlineData("%R5", GE.DataType.Int16, (short)-2, 0x08, 8, "FEFF")]
    [InlineData("%AI2", GE.DataType.UInt16, (ushort)40000, 0x0A, 2, "409C")]
    [InlineData("%AQ3", GE.DataType.BCD16, (ushort)1234, 0x0C, 4, "3412")]
    [InlineData("%R10", GE.DataType.Int32, -100000, 0x08, 18, "6079FEFF")]
    [InlineData("%R12", GE.DataType.UInt32, 3000000000u, 0x08, 22, "005ED0B2")]
    [InlineData("%R14", GE.DataType.BCD32, 12345678u, 0x08, 26, "78563412")]
    [InlineData("%R16", GE.DataType.Single, 1.5f, 0x08, 30, "0000C03F")]
    [InlineData("%R20[5]", GE.DataType.String, "HELLO", 0x08, 38, "45484C4C004F")]
    public void WritesAndReadsRegisters(string tag, GE.DataType type, object value, byte segment, int byteOffset, string plcBytes)
    {
        GE.Device device = Device();
        GE.Item item = Item(device, tag, type);

        Write(device, item, value);
        Assert.Equal(plcBytes, Convert.ToHexString(plc.Peek(segment, byteOffset, plcBytes.Length / 2)));

        Assert.True(Read(device, item).IsOK);
        Assert.Equal(value, item.Values[0]);
        Assert.Equal(Quality.GOOD, item.Quality);
    }

    // Bits: a write reads back its coil unit (a byte on Series 90, a word on PACSystems) and changes only its own bits.
    [Theory]
    [InlineData("%M10", GE.Model.SERIES_90, 0x16)]
    [InlineData("%Q20", GE.Model.PAC_SYSTEMS, 0x12)]
    public void WritesAndReadsBits(string tag, GE.Model model, byte segment)
    {
        GE.Device device = Device(model);
        GE.Item item = Item(device, tag, elements: 3);
        plc.Poke(segment, 0, 0xFF, 0xFF, 0xFF, 0xFF);
        int bit = int.Parse(tag.TrimStart('%', 'M', 'Q', 'S', 'A')) - 1;

        Write(device, item, new object[] { false, true, false });

        byte[] now = plc.Peek(segment, 0, 4);
        uint expected = 0xFFFFFFFF & ~(1u << bit) & ~(1u << (bit + 2));
        Assert.Equal(expected, BitConverter.ToUInt32(now));
        Read(device, item);
        Assert.Equal(new object[] { false, true, false }, item.Values);
    }

    [Theory]
    [InlineData("%Z1", ItemEventArgs.ErrorCodes.HW_TAG_NAME_NOT_RECOGNIZABLE)]
    [InlineData("%R0", ItemEventArgs.ErrorCodes.HW_TAG_NAME_INVALID_VALUE)]
    [InlineData("%R1[0]", ItemEventArgs.ErrorCodes.INVALID_STRING_LENGTH)]
    public void InvalidAddressIsRefused(string tag, ItemEventArgs.ErrorCodes code)
    {
        var ex = Assert.Throws<ItemException>(() => new GE.Item("x", tag));
        Assert.Equal((int)code, ex.ErrorCode);
    }

    [Fact]
    public void ReadsControllerInformation()
    {
        plc.ControllerId = "LINE4";
        plc.CpuMinorType = 0x52;
        var info = channel.GetControllerInformationCore(Device());
        Assert.Equal("LINE4", info.SnpId);
        Assert.Equal(3, info.CpuMajorType);
        Assert.Equal(0x52, info.CpuMinorType);
        Assert.Equal("MAIN", info.TaskName);
        Assert.Equal(1024, info.TotProgLen);
    }

    [Fact]
    public void ReadsCpuStatus()
    {
        plc.Running = false;
        var status = channel.GetCpuStatusCore(Device());
        Assert.False(status.RunSwitchOn);
        Assert.False(status.OutputsEnabled);
        Assert.Equal(2, status.CurrentPlcMode);
        Assert.Equal(10, status.ScanTime);
    }

    [Fact]
    public void ReadsTimeOfDay()
    {
        plc.ClockOffset = new DateTime(2031, 7, 9, 13, 45, 0) - DateTime.Now;
        var tod = channel.GetTimeOfDayCore(Device());
        Assert.Equal((31, 7, 9, 13, 45), (tod.Year, tod.Month, tod.Day, tod.Hour, tod.Minute));
    }

    // A read past the PLC's memory is answered with its status; the item carries it under GE_SRTP
    // and the device raises it, and the transaction ends in a DeviceException.
    [Fact]
    public void PlcStatusErrorIsReportedPerItem()
    {
        GE.Device device = Device();
        GE.Item bad = Item(device, "%AI64", GE.DataType.Int32);
        GE.Item good = Item(device, "%R1");
        DeviceEventArgs raised = null;
        device.Error += (s, e) => raised = e;
        var results = new List<Result> { new Result(), new Result() };

        var ex = Assert.Throws<DeviceException>(() => channel.TransactCore(new List<Item> { bad, good }, null, results, device));

        Assert.Equal(DeviceEventArgs.ErrorCodes.ERROR_READ_ONE_OR_MORE_ITEMS, ex.ErrorCode);
        Assert.Equal(ItemEventArgs.Categories.GE_SRTP, results[0].EvArgs.Category);
        Assert.Equal(SrtpStandIn.MajorServiceError << 8 | SrtpStandIn.MinorOutOfRange, results[0].EvArgs.ErrorCode);
        Assert.Equal(DeviceEventArgs.Categories.GE_SRTP, raised.Category);
        Assert.Equal(Quality.BAD, bad.Quality);
        Assert.True(results[1].IsOK);
    }

    [Fact]
    public void SessionWithoutAnswerTimesOut()
    {
        plc.Mute = true;
        GE.Device device = Device();
        GE.Item item = Item(device, "%R1");
        var ex = Assert.Throws<ChannelException>(() => Read(device, item));
        Assert.Equal(ChannelEventArgs.ErrorCodes.GE_SRTP_SESSION_RESPONSE_TIMEOUT, ex.ErrorCode);
        Assert.Equal(Quality.BAD, item.Quality);
    }

    [Fact]
    public void ReplyWithOtherSequenceIsSequenceError()
    {
        plc.SequenceSkew = 1;
        GE.Device device = Device();
        GE.Item item = Item(device, "%R1");
        ChannelEventArgs raised = null;
        channel.Error += (s, e) => raised = e;

        Assert.Throws<DeviceException>(() => Read(device, item));
        Assert.Equal((int)ChannelEventArgs.ErrorCodes.SEQUENCE_ERROR, raised.ErrorCode);
        Assert.Equal(1, channel.Errors);
    }

    [Theory]
    [InlineData("127.0.0.1,1,0,4", "STR_INVALID_ASCOMM_ROUTING_PATH_DETAIL_4")]
    [InlineData("127.0.0.1,16,0", "STR_INVALID_ASCOMM_ROUTING_PATH_DETAIL_1")]
    [InlineData("127.0.0.1,1,x", "STR_INVALID_ASCOMM_ROUTING_PATH_DETAIL_3")]
    public void MalformedRoutePathIsRefusedWithTheDeviceMessage(string routePath, string message)
    {
        var ex = Assert.Throws<ArgumentOutOfRangeException>(() => new GE.Device(routePath));
        Assert.Contains(GE.Properties.Resources.ResourceManager.GetString(message), ex.Message);
    }

    [Fact]
    public void UnlicensedTransactionIsRefused()
    {
        GE.Device device = Device();
        GE.Item item = Item(device, "%R1");
        var results = new List<Result> { new Result() };
        Assert.Throws<System.ComponentModel.LicenseException>(() => channel.Transact(new List<Item> { item }, results, device));
        Assert.False(results[0].IsOK);
        Assert.Equal(Quality.BAD, item.Quality);
    }

    // Simulation: a written value is read back; RAMP steps a register and toggles a bit on each group scan.
    [Fact]
    public void SimulationWritesAndScans()
    {
        GE.Device device = Device();
        device.Simulate = true;
        GE.Item user = Item(device, "%R1", GE.DataType.Single);
        user.Write(2.5);
        user.Read();
        Assert.Equal(2.5f, user.Values[0]);
        Assert.Equal(Quality.GOOD, user.Quality);

        var group = new GE.Group(true, 20) { Label = "scan" };
        device.Groups.Add(group);
        var ramp = new GE.Item("ramp", "%R2") { SimType = SimulationType.RAMP };
        var bit = new GE.Item("bit", "%M1") { SimType = SimulationType.RAMP };
        group.Items.Add(ramp);
        group.Items.Add(bit);
        SpinWait.SpinUntil(() => Convert.ToInt16(ramp.Values[0]) >= 2, 3000);
        group.Active = false;
        Assert.True(Convert.ToInt16(ramp.Values[0]) >= 2);
        Assert.IsType<bool>(bit.Values[0]);
        Assert.Equal(Quality.GOOD, bit.Quality);
    }
}
