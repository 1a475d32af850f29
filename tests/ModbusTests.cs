using JaltaTec.EvtaVel;
using JaltaTec.EvtaVel.MB.Client;
using Stubs;
using Xunit;
using Channel = JaltaTec.EvtaVel.MB.Client.Net.Channel;
using Device = JaltaTec.EvtaVel.MB.Client.Device;
using Group = JaltaTec.EvtaVel.MB.Client.Group;
using Item = JaltaTec.EvtaVel.MB.Client.Item;

namespace JaltaTec.Tests;

/// <summary>
/// Modbus TCP client against the Modbus stand-in, started behind the channel's licence check: the channel is made
/// bare and TransactCore, the work Transact does after the check, is called.
/// </summary>
public class ModbusTests
{
    private static Channel NewChannel() => BehindTheCheck.Create<Channel>().With("transport", new TcpTransport(502));

    private static Device NewDevice(ModbusStandIn server) => new Device("127.0.0.1:" + server.Port + ",1", 1000, 1000);

    private static void Read(Channel channel, Item item, Device device) =>
        channel.TransactCore(new List<JaltaTec.EvtaVel.Item> { item }, null, new List<Result> { new Result() }, device);

    private static void Write(Channel channel, Item item, object value, Device device) =>
        channel.TransactCore(new List<JaltaTec.EvtaVel.Item> { item }, new object[] { value }, new List<Result> { new Result() }, device);

    [Fact]
    public void CoilIsWrittenAndReadBack()
    {
        using var server = new ModbusStandIn(0);
        Channel channel = NewChannel();
        Device device = NewDevice(server);
        var item = new Item("coil", "3", 2, TagType.COIL, DataType.Int16);

        Write(channel, item, new object[] { true, false }, device);
        Assert.True(server.Coils[2]);
        server.Coils[3] = true;
        Read(channel, item, device);

        Assert.Equal(new object[] { true, true }, item.Values);
        Assert.Equal(Quality.GOOD, item.Quality);
    }

    [Fact]
    public void AReadAfterThePlcDroppedTheConnectionConnectsAgain()
    {
        using var server = new ModbusStandIn(0);
        Channel channel = NewChannel();
        Device device = NewDevice(server);
        var item = new Item("hr", "1", 1, TagType.HOLDING_REGISTER, DataType.Int16);
        Read(channel, item, device);

        server.DropClients();
        server.HoldingRegisters[0] = 7;
        Thread.Sleep(100);
        Read(channel, item, device);

        Assert.Equal(Quality.GOOD, item.Quality);
        Assert.Equal(new object[] { (short)7 }, item.Values);
    }

    [Theory]
    [InlineData(AddressType.MODICON_5_DIGIT, "40011")]
    [InlineData(AddressType.MODICON_6_DIGIT, "400011")]
    [InlineData(AddressType.ZERO_BASED, "10")]
    [InlineData(AddressType.ONE_BASED, "11")]
    public void HoldingRegisterIsWrittenAndReadBackInEachAddressType(AddressType addressType, string address)
    {
        using var server = new ModbusStandIn(0);
        Channel channel = NewChannel();
        Device device = NewDevice(server);
        device.AddressType = addressType;
        var item = new Item("hr", address, 1, TagType.HOLDING_REGISTER, DataType.Int16);

        Write(channel, item, (short)-1234, device);
        Assert.Equal(unchecked((ushort)-1234), server.HoldingRegisters[10]);
        server.HoldingRegisters[10] = 4321;
        Read(channel, item, device);

        Assert.Equal((short)4321, item.Values[0]);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void FloatTakesTwoRegistersHighWordFirstUnlessSwapped(bool swap)
    {
        using var server = new ModbusStandIn(0);
        Channel channel = NewChannel();
        Device device = NewDevice(server);
        device.WordSwapFloat = swap;
        var item = new Item("float", "21", 1, TagType.HOLDING_REGISTER, DataType.Single);
        uint bits = (uint)BitConverter.SingleToInt32Bits(1.2345f);

        Write(channel, item, 1.2345f, device);
        ushort high = (ushort)(bits >> 16), low = (ushort)bits;
        Assert.Equal(swap ? new ushort[] { low, high } : new ushort[] { high, low }, server.HoldingRegisters[20..22]);
        Read(channel, item, device);

        Assert.Equal(1.2345f, item.Values[0]);
    }

    [Fact]
    public void StringTakesTwoCharactersPerRegisterAcrossBlocks()
    {
        using var server = new ModbusStandIn(0);
        Channel channel = NewChannel();
        Device device = NewDevice(server);
        device.MaxDataBytesWrite = 2;
        device.MaxDataBytesRead = 4;
        var item = new Item("text", "31[5]", 1, TagType.HOLDING_REGISTER, DataType.String);

        Write(channel, item, "HELLO", device);
        Assert.Equal(new ushort[] { 0x4845, 0x4C4C, 0x4F00 }, server.HoldingRegisters[30..33]);
        server.HoldingRegisters[31] = 0x4C00;
        Read(channel, item, device);

        Assert.Equal("HEL", item.Values[0]);
    }

    [Fact]
    public async Task SmallestBlockLimitsStillCarryOneElementPerRequest()
    {
        using var server = new ModbusStandIn(0);
        Channel channel = NewChannel();
        Device device = NewDevice(server);
        device.MaxDataBytesRead = 1;
        device.MaxDataBytesWrite = 1;
        var record = new Item("r", "1:5", 2, TagType.FILE_RECORD, DataType.UInt16);
        var hr = new Item("hr", "41", 2, TagType.HOLDING_REGISTER, DataType.UInt16);
        server.Files[0][5] = 7;
        server.Files[0][6] = 8;

        // A block of no element would repeat its request forever.
        await Task.Run(() => Read(channel, record, device)).WaitAsync(TimeSpan.FromSeconds(10));
        Write(channel, hr, new object[] { (ushort)1, (ushort)2 }, device);

        Assert.Equal(new object[] { (ushort)7, (ushort)8 }, record.Values);
        Assert.Equal(new ushort[] { 1, 2 }, server.HoldingRegisters[40..42]);
    }

    [Fact]
    public void InputRegistersAreReadAsInt32HighWordFirst()
    {
        using var server = new ModbusStandIn(0);
        server.InputRegisters[5] = 1;
        server.InputRegisters[6] = 2;
        var item = new Item("ir", "6", 1, TagType.INPUT_REGISTER, DataType.Int32);

        Read(NewChannel(), item, NewDevice(server));

        Assert.Equal(0x00010002, item.Values[0]);
    }

    [Fact]
    public void ReadPastTheTableIsReportedAsModbusException2()
    {
        using var server = new ModbusStandIn(0);
        var item = new Item("past", "1000", 2, TagType.HOLDING_REGISTER, DataType.Int16);
        var results = new List<Result> { new Result() };

        var ex = Assert.Throws<DeviceException>(() => NewChannel().TransactCore(new List<JaltaTec.EvtaVel.Item> { item }, null, results, NewDevice(server)));

        Assert.Equal(DeviceEventArgs.ErrorCodes.ERROR_READ_ONE_OR_MORE_ITEMS, ex.ErrorCode);
        Assert.Equal(ItemEventArgs.Categories.MODBUS, results[0].EvArgs.Category);
        Assert.Equal(2, results[0].EvArgs.ErrorCode);
        Assert.Equal(Quality.BAD, item.Quality);
    }

    [Fact]
    public void ReplyWithAnotherTransactionIdIsRejectedAfterTheRetries()
    {
        using var server = new ModbusStandIn(0);
        server.WrongTransactionId = true;
        Device device = NewDevice(server);
        device.Retries = 2;
        var item = new Item("hr", "1", 1, TagType.HOLDING_REGISTER, DataType.Int16);
        var results = new List<Result> { new Result() };

        var ex = Assert.Throws<ChannelException>(() => NewChannel().TransactCore(new List<JaltaTec.EvtaVel.Item> { item }, null, results, device));

        Assert.Equal(ChannelEventArgs.ErrorCodes.ERROR_TRANSACTION_ID, ex.ErrorCode);
        Assert.False(results[0].IsOK);
        Assert.Equal(Quality.BAD, item.Quality);

        // the request was sent once and retried twice: the server's event counter (FC11) says 3
        server.WrongTransactionId = false;
        var counter = new Item("events", "", 2, TagType.COMM_EVENT_COUNTER, DataType.Int16);
        Read(NewChannel(), counter, device);
        Assert.Equal(new object[] { (ushort)0, (ushort)3 }, counter.Values);
    }

    [Fact]
    public void SimulationRampsTogglesAndKeepsWrittenValues()
    {
        var device = new Device("127.0.0.1,1") { Simulate = true };
        var group = new Group(false, 1000);
        device.Groups.Add(group);
        var ramp = new Item("ramp", "40001", 1, TagType.HOLDING_REGISTER, DataType.Int16) { SimType = SimulationType.RAMP };
        var coil = new Item("coil", "00001", 1, TagType.COIL, DataType.Int16) { SimType = SimulationType.RAMP };
        var user = new Item("user", "40003", 1, TagType.HOLDING_REGISTER, DataType.Single);
        group.Items.Add(ramp);
        group.Items.Add(coil);
        group.Items.Add(user);

        user.Write(2.5f);
        group.Refresh();
        group.Refresh();

        Assert.Equal((short)2, ramp.Values[0]);
        Assert.Equal(false, coil.Values[0]);
        Assert.Equal(2.5f, user.Values[0]);
        Assert.Equal(Quality.GOOD, user.Quality);
    }
}
