using JaltaTec.EvtaVel;
using Stubs;
using Xunit;
using Logix = JaltaTec.EvtaVel.AB.Logix;

namespace JaltaTec.Tests;

/// <summary>
/// Reading Logix tags through AB.Logix.Net.Channel from the Logix stand-in, behind the channel's
/// licence check: the channel is made without its checking constructor and the tests call the work
/// Transact and TransactAsync run after their checks (TransactCore, TransactCoreAsync), with the
/// items and results Device.Read hands over.
/// </summary>
public sealed class LogixTests : IDisposable
{
    private readonly LogixStandIn plc = new LogixStandIn(0);
    private readonly Logix.Net.Channel channel;

    public LogixTests()
    {
        channel = BehindTheCheck.Create<Logix.Net.Channel>()
            .With("_label", "Logix")
            .With("transport", new TcpTransport(44818))
            .With("currentTimeout", 500);
    }

    public void Dispose()
    {
        channel.Dispose();
        plc.Dispose();
    }

    private Logix.Device Device(string route = ",1,0", Logix.Model model = Logix.Model.ControlLogix)
    {
        var device = new Logix.Device("127.0.0.1:" + plc.Port + route, model, 1000, 1000);
        channel.Devices.Add(device);
        return device;
    }

    private static List<Result> Results(int count) => Enumerable.Range(0, count).Select(_ => new Result()).ToList();

    private static byte[] Bytes<T>(T[] values, Func<T, byte[]> convert) => values.SelectMany(convert).ToArray();

    private void Read(Logix.Device device, IList<Result> results, params Logix.Item[] items) =>
        channel.TransactCore(items, results, device);

    [Fact]
    public void AtomicTypesAreDiscoveredAndReadInOneMultipleServicePacket()
    {
        plc.DefineTag("B", LogixStandIn.BOOL, 1, new byte[] { 1 });
        plc.DefineTag("S", LogixStandIn.SINT, 1, new byte[] { 0xF6 });
        plc.DefineTag("I", LogixStandIn.INT, 2, BitConverter.GetBytes((short)-1234));
        plc.DefineTag("D", LogixStandIn.DINT, 4, BitConverter.GetBytes(123456789));
        plc.DefineTag("L", LogixStandIn.LINT, 8, BitConverter.GetBytes(-9876543210L));
        plc.DefineTag("R", LogixStandIn.REAL, 4, BitConverter.GetBytes(1.5f));
        plc.DefineTag("LR", LogixStandIn.LREAL, 8, BitConverter.GetBytes(-2.25));
        plc.DefineTag("US", LogixStandIn.USINT, 1, new byte[] { 200 });
        plc.DefineTag("UI", LogixStandIn.UINT, 2, BitConverter.GetBytes((ushort)60000));
        plc.DefineTag("UD", LogixStandIn.UDINT, 4, BitConverter.GetBytes(4000000000u));
        plc.DefineTag("UL", LogixStandIn.ULINT, 8, BitConverter.GetBytes(18000000000000000000ul));
        var items = new[] { "B", "S", "I", "D", "L", "R", "LR", "US", "UI", "UD", "UL" }.Select(n => new Logix.Item(n, n)).ToArray();
        var results = Results(items.Length);

        Read(Device(), results, items);

        Assert.All(results, r => Assert.True(r.IsOK));
        Assert.Equal(new object[] { true, (sbyte)-10, (short)-1234, 123456789, -9876543210L, 1.5f, -2.25, (byte)200, (ushort)60000, 4000000000u, 18000000000000000000ul },
            items.Select(i => i.Values[0]));
        Assert.All(items, i => Assert.Equal(Quality.GOOD, i.Quality));
    }

    [Fact]
    public void ArraysBitsOfIntegersAndBoolArraysAreRead()
    {
        plc.DefineTag("Arr", LogixStandIn.DINT, 4, Bytes(new[] { 10, 20, 30, 40, 50 }, BitConverter.GetBytes));
        plc.DefineTag("Word", LogixStandIn.DINT, 4, BitConverter.GetBytes(0b1010_1000));
        plc.DefineTag("Flags", LogixStandIn.DWORD, 4, Bytes(new[] { 0u, 0b1010u << 4, 1u }, BitConverter.GetBytes));
        var array = new Logix.Item("Arr", "Arr", 5);
        var tail = new Logix.Item("Tail", "Arr[3]", 2, Logix.TagType.DINT);
        var bits = new Logix.Item("Bits", "Word.3", 3);
        var flags = new Logix.Item("Flags", "Flags[36]", 30, Logix.TagType.DWORD);
        var results = Results(4);

        Read(Device(), results, array, tail, bits, flags);

        Assert.All(results, r => Assert.True(r.IsOK));
        Assert.Equal(new object[] { 10, 20, 30, 40, 50 }, array.Values);
        Assert.Equal(new object[] { 40, 50 }, tail.Values);
        Assert.Equal(new object[] { true, false, true }, bits.Values);
        // Flags[36] is bit 4 of the second DWORD; the 30 bits run into the third.
        bool[] expected = Enumerable.Range(36, 30).Select(b => b is 37 or 39 or 64).ToArray();
        Assert.Equal(expected.Cast<object>(), flags.Values);
    }

    [Fact]
    public void StringsAreReadWithTheirLength()
    {
        plc.DefineTag("Text", LogixStandIn.STRUCT, 88, [.. LogixStandIn.LogixString("Hello"), .. LogixStandIn.LogixString("World!")], LogixStandIn.STRING_HANDLE);
        var text = new Logix.Item("Text", "Text", 2, Logix.TagType.STRING);
        var results = Results(1);

        Read(Device(), results, text);

        Assert.True(results[0].IsOK);
        Assert.Equal(new object[] { "Hello", "World!" }, text.Values);
    }

    [Fact]
    public async Task TheAsyncReadValidatesTheLicenceAgainAndStopsThere()
    {
        // RegisterSessionAsync (and ConnectToDeviceAsync) call ValidateLicense on every call, as
        // written, so behind Transact's own checks the asynchronous read still ends at the licence.
        plc.DefineTag("D", LogixStandIn.DINT, 4, BitConverter.GetBytes(77));
        var item = new Logix.Item("D", "D");
        var results = Results(1);

        await Assert.ThrowsAsync<System.ComponentModel.LicenseException>(() => channel.TransactCoreAsync(new[] { item }, results, Device()));

        Assert.False(results[0].IsOK);
        Assert.Equal(Quality.BAD, item.Quality);
        Assert.Equal(1, channel.Errors);
    }

    [Fact]
    public void AnUnknownTagFailsOnlyItsItem()
    {
        plc.DefineTag("D", LogixStandIn.DINT, 4, BitConverter.GetBytes(5));
        var good = new Logix.Item("D", "D");
        var discovered = new Logix.Item("Missing", "Missing");
        var typed = new Logix.Item("Typed", "AlsoMissing", 1, Logix.TagType.DINT);
        var results = Results(3);

        var ex = Assert.Throws<DeviceException>(() => Read(Device(), results, good, discovered, typed));

        Assert.Equal(DeviceEventArgs.ErrorCodes.ERROR_READ_ONE_OR_MORE_ITEMS, ex.ErrorCode);
        Assert.True(results[0].IsOK);
        Assert.Equal(5, good.Values[0]);
        Assert.False(results[1].IsOK);
        Assert.False(results[2].IsOK);
        Assert.Equal(Quality.BAD, discovered.Quality);
        Assert.Equal(Quality.BAD, typed.Quality);
    }

    [Theory]
    [InlineData(",1", typeof(ChannelException))]      // ControlLogix routes have an odd number of parts
    [InlineData(",1,5", typeof(DeviceException))]     // no module in slot 5: Forward Open refused
    [InlineData(":x", typeof(DeviceException))]       // port not a number
    public void ABadRoutePathFailsEveryItem(string route, Type expected)
    {
        plc.DefineTag("D", LogixStandIn.DINT, 4, BitConverter.GetBytes(5));
        var item = new Logix.Item("D", "D");
        var results = Results(1);
        Logix.Device device = Device(route);

        Assert.Throws(expected, () => Read(device, results, item));

        Assert.False(results[0].IsOK);
        Assert.Equal(Quality.BAD, item.Quality);
    }
}
