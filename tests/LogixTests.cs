using JaltaTec.EvtaVel;
using JaltaTec.EvtaVel.AB.Logix.Data;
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
            .With("currentConnectionSize", 500);
    }

    public void Dispose()
    {
        channel.Dispose();
        plc.Dispose();
    }

    private Logix.Device Device(string route = ",1,0", Logix.Model model = Logix.Model.ControlLogix)
    {
        var device = new Logix.Device("127.0.0.1:" + plc.Port + route, model, 1000, 1000) { Label = "PLC" + channel.Devices.Count };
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
    public async Task TheAsyncReadAndWriteValidateTheLicenceAgainAndStopThere()
    {
        // RegisterSessionAsync calls ValidateLicense on every call, as written, so behind Transact's
        // own checks the asynchronous read still ends at the licence.
        plc.DefineTag("D", LogixStandIn.DINT, 4, BitConverter.GetBytes(77));
        var item = new Logix.Item("D", "D");
        var results = Results(1);

        Logix.Device device = Device();
        await Assert.ThrowsAsync<System.ComponentModel.LicenseException>(() => channel.TransactCoreAsync(new[] { item }, results, device));

        Assert.False(results[0].IsOK);
        Assert.Equal(Quality.BAD, item.Quality);
        Assert.Equal(1, channel.Errors);

        var writeResults = Results(1);
        await Assert.ThrowsAsync<System.ComponentModel.LicenseException>(() => channel.TransactCoreAsync(new[] { item }, new object[] { 1 }, writeResults, device));
        Assert.False(writeResults[0].IsOK);
        Assert.Equal(77, BitConverter.ToInt32(plc.GetTag("D")));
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

    [Fact]
    public void ALongTimeoutStillClosesTheConnectionOnARouteChange()
    {
        // The route change's Forward Close names the connection the Forward Open made (serial, vendor,
        // originator serial), or the controller refuses it; it sends 8500 ms as tick 6 (64 ms) and 132 ticks.
        plc.DefineTag("D", LogixStandIn.DINT, 4, BitConverter.GetBytes(3));
        Logix.Device first = Device(), second = Device("");
        first.TimeoutTransaction = second.TimeoutTransaction = 8500;
        var item = new Logix.Item("D", "D");
        var results = Results(1);

        Read(first, Results(1), new Logix.Item("D", "D"));
        Read(second, results, item);

        Assert.True(results[0].IsOK);
        Assert.Equal(3, item.Values[0]);
    }

    [Fact]
    public void ARefusedForwardCloseGivesTheControllersGeneralAndExtendedStatus()
    {
        plc.DefineTag("D", LogixStandIn.DINT, 4, BitConverter.GetBytes(3));
        Read(Device(), Results(1), new Logix.Item("D", "D"));
        // Serials are drawn below 0xFFFF, so the stand-in holds no connection with this one.
        channel.With("sequenceId", ushort.MaxValue);

        var ex = Assert.Throws<DeviceException>(() => Read(Device(""), Results(1), new Logix.Item("D", "D")));

        // General status 01 with extended status 0107: connection not found.
        Assert.Equal(DeviceEventArgs.Categories.AB_CIP, ex.Category);
        Assert.Equal(0x01070101, (int)ex.ErrorCode);
    }

    [Fact]
    public void ARoutePartThatIsNotANumberIsARouteFormatError()
    {
        plc.DefineTag("D", LogixStandIn.DINT, 4, BitConverter.GetBytes(5));
        var item = new Logix.Item("D", "D");
        var results = Results(1);

        var ex = Assert.Throws<DeviceException>(() => Read(Device(",1,0,A,3,1,0"), results, item));

        Assert.Equal(DeviceEventArgs.ErrorCodes.ERROR_INVALID_ROUTEPATH_FORMAT, ex.ErrorCode);
        Assert.False(results[0].IsOK);
        Assert.Equal(Quality.BAD, item.Quality);
    }

    [Theory]
    [InlineData(",1", typeof(ChannelException))]      // ControlLogix routes have an odd number of parts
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

    private void Write(Logix.Device device, IList<Result> results, Logix.Item[] items, params object[] values) =>
        channel.TransactCore(items, values, results, device);

    /// <summary>A user structure for the UDT with handle 0x1234: DINT, REAL, INT, LINT (24 bytes; the LINT at 16 on
    /// the stand-in's firmware 32, which aligns 64-bit members on 8 bytes).</summary>
    public class Recipe : PDT
    {
        public Recipe() : base(0x1234) { }
        public int Count;
        public float Rate;
        public short Mode;
        public long Total;
    }

    [Fact]
    public void WrittenAtomicsArraysBitsStringsAndStructuresReadBack()
    {
        plc.DefineTag("D", LogixStandIn.DINT, 4, new byte[4]);
        plc.DefineTag("Arr", LogixStandIn.REAL, 4, new byte[4 * 4]);
        plc.DefineTag("Word", LogixStandIn.INT, 2, BitConverter.GetBytes((short)0x00F0));
        plc.DefineTag("Flags", LogixStandIn.DWORD, 4, new byte[8]);
        plc.DefineTag("Text", LogixStandIn.STRUCT, 88, LogixStandIn.LogixString("old"), LogixStandIn.STRING_HANDLE);
        plc.DefineTag("Udt", LogixStandIn.STRUCT, 24, new byte[24], 0x1234);
        Logix.Device device = Device();
        Logix.Item[] items =
        {
            new Logix.Item("D", "D"),
            new Logix.Item("Arr", "Arr", 4),
            new Logix.Item("Bits", "Word.3", 2),
            new Logix.Item("Flags", "Flags[30]", 4, Logix.TagType.DWORD),
            new Logix.Item("Text", "Text", 1, Logix.TagType.STRING),
            new Logix.Item("Udt", "Udt"),
        };
        var results = Results(items.Length);

        Write(device, results, items, -42, new object[] { 1.5f, 2.5f, 3.5f, 4.5f }, new object[] { true, false }, new object[] { true, true, false, true }, "Hello, Logix",
            new Recipe { Count = 7, Rate = 0.25f, Mode = -3, Total = -5_000_000_000 });
        Read(device, results, items);

        Assert.All(results, r => Assert.True(r.IsOK));
        Assert.Equal(-42, items[0].Values[0]);
        Assert.Equal(new object[] { 1.5f, 2.5f, 3.5f, 4.5f }, items[1].Values);
        // Bit 3 set and bit 4 cleared in 0x00F0; the other bits of the word are kept.
        Assert.Equal(new object[] { true, false }, items[2].Values);
        Assert.Equal((short)0x00E8, BitConverter.ToInt16(plc.GetTag("Word")));
        Assert.Equal(new object[] { true, true, false, true }, items[3].Values);
        Assert.Equal(Bytes(new[] { 0xC0000000u, 2u }, BitConverter.GetBytes), plc.GetTag("Flags"));
        Assert.Equal("Hello, Logix", items[4].Values[0]);
        var recipe = new Recipe();
        items[5].GetStructuredValues(recipe);
        Assert.Equal((7, 0.25f, (short)-3, -5_000_000_000), (recipe.Count, recipe.Rate, recipe.Mode, recipe.Total));
    }

    [Fact]
    public void LargeTagsAreReadAndWrittenInFragments()
    {
        int[] values = Enumerable.Range(1, 300).Select(i => i * 1000).ToArray();
        plc.DefineTag("Big", LogixStandIn.DINT, 4, new byte[values.Length * 4]);
        var big = new Logix.Item("Big", "Big", values.Length);
        var results = Results(1);
        Logix.Device device = Device();

        Write(device, results, new[] { big }, values);
        Assert.Equal(Bytes(values, BitConverter.GetBytes), plc.GetTag("Big"));
        plc.DefineTag("Big", LogixStandIn.DINT, 4, Bytes(values.Reverse().ToArray(), BitConverter.GetBytes));
        Read(device, results, big);

        Assert.True(results[0].IsOK);
        Assert.Equal(values.Reverse().Cast<object>(), big.Values);
    }

    [Fact]
    public void AMicro800IsReadWithoutMultipleServicePacketsAndKeepsShortStrings()
    {
        plc.Micro800 = true;
        plc.DefineTag("Count", LogixStandIn.DINT, 4, BitConverter.GetBytes(31));
        plc.DefineTag("Name", LogixStandIn.SHORT_STRING, 13, [12, .. System.Text.Encoding.ASCII.GetBytes("Micro800 tag")]);
        Logix.Device device = Device("", Logix.Model.Micro800);
        var count = new Logix.Item("Count", "Count");
        var name = new Logix.Item("Name", "Name", 1, Logix.TagType.STRING);
        var results = Results(2);

        Read(device, results, count, name);
        Assert.Equal(new object[] { 31, "Micro800 tag" }, new[] { count.Values[0], name.Values[0] });

        Write(device, Results(1), new[] { name }, "Short one!!!");
        Read(device, results, count, name);
        Assert.Equal("Short one!!!", name.Values[0]);
    }

    [Fact]
    public void SystemTagsGiveCpuInfoAndTheControllerName()
    {
        var cpuInfo = new Logix.Item("Cpu", "@@@CPU_INFO@@@");
        var name = new Logix.Item("Name", "@@@CONTROLLER_NAME@@@");
        var results = Results(2);

        Read(Device(), results, cpuInfo, name);

        Assert.All(results, r => Assert.True(r.IsOK));
        var cpu = new CPU_INFO();
        cpuInfo.GetStructuredValues(cpu);
        Assert.Equal(200, ((byte[])cpuInfo.Values[0]).Length);
        Assert.Equal((1, 32, 11, 0x00C0FFEEu), (cpu.VendorId, cpu.MajorFirmwareVersion, cpu.MinorFirmwareVersion, (uint)(cpu.SerialNumberHigh << 16 | cpu.SerialNumberLow)));
        Assert.Equal("1756-L83E/B", (char)cpu.ProductNameFirstChar + System.Text.Encoding.ASCII.GetString(cpu.ProductName, 0, cpu.ProductNameLength - 1));
        Assert.Equal("Stand", System.Text.Encoding.ASCII.GetString((byte[])name.Values[0]));
    }

    [Fact]
    public void AWrongValueTypeAndAMissingTagFailTheirWrites()
    {
        plc.DefineTag("D", LogixStandIn.DINT, 4, BitConverter.GetBytes(9));
        var wrongValue = new Logix.Item("D", "D");
        var missing = new Logix.Item("Nope", "Nope", 1, Logix.TagType.DINT);
        var results = Results(2);

        var ex = Assert.Throws<DeviceException>(() => Write(Device(), results, new[] { wrongValue, missing }, "not a number", 5));

        Assert.Equal(DeviceEventArgs.ErrorCodes.ERROR_WRITE_ONE_OR_MORE_ITEMS, ex.ErrorCode);
        Assert.False(results[0].IsOK);
        Assert.False(results[1].IsOK);
        Assert.Equal(9, BitConverter.ToInt32(plc.GetTag("D")));
    }
}
