using System.ComponentModel;
using JaltaTec.EvtaVel;
using Xunit;
using Logix = JaltaTec.EvtaVel.AB.Logix;
using Legacy = JaltaTec.EvtaVel.AB.Legacy;
using GE = JaltaTec.EvtaVel.GE.SRTP;
using MB = JaltaTec.EvtaVel.MB.Client;
using S7 = JaltaTec.EvtaVel.SI.S7;

namespace JaltaTec.Tests;

/// <summary>
/// The object model ASCommIot → Channel → Device → Group → Item, behind the channels' licence
/// check, and simulated devices (Device.Simulate) answering reads and writes.
/// </summary>
public class ObjectModelTests
{
    private static Logix.Net.Channel LogixChannel(string label) =>
        BehindTheCheck.Create<Logix.Net.Channel>().With("_label", label).With("transport", new TcpTransport(44818)).With("currentConnectionSize", 500);

    /// <summary>A simulated Logix device in a channel, with one group holding the given items.</summary>
    private static Logix.Group SimulatedGroup(params Logix.Item[] items)
    {
        var device = new Logix.Device("127.0.0.1,1,0") { Simulate = true };
        LogixChannel("Sim").Devices.Add(device);
        var group = new Logix.Group(false, 500);
        device.Groups.Add(group);
        foreach (var item in items) group.Items.Add(item);
        return group;
    }

    private static Logix.Item SimItem(string label, Logix.TagType type, SimulationType sim, int elements = 1) =>
        new Logix.Item(label, label, elements, type) { SimType = sim };

    [Fact]
    public void ChannelsAreAddedRemovedAndLabelsStayUnique()
    {
        using var root = new ASCommIot();
        var a = LogixChannel("A");
        var b = BehindTheCheck.Create<JaltaTec.EvtaVel.MB.Client.Net.Channel>().With("_label", "B");
        root.Channels.Add(a);
        root.Channels.Add(b);
        Assert.Same(root, a.Parent);

        Assert.Throws<ChannelException>(() => root.Channels.Add(LogixChannel("A")));
        Assert.Equal(2, root.Channels.Count);

        root.Channels.Remove(a);
        Assert.Same(b, Assert.Single(root.Channels));
        Assert.True(a.IsDisposed);
    }

    [Fact]
    public void GetChannelTypesListsTheFiveChannels()
    {
        Type[] types = ASCommIot.GetChannelTypes();
        Assert.Equal(new[]
        {
            typeof(JaltaTec.EvtaVel.AB.Legacy.Net.Channel), typeof(Logix.Net.Channel), typeof(JaltaTec.EvtaVel.GE.SRTP.Net.Channel),
            typeof(JaltaTec.EvtaVel.MB.Client.Net.Channel), typeof(JaltaTec.EvtaVel.SI.S7.Net.Channel),
        }, types.Select(t => t.UnderlyingSystemType));
        Assert.All(types, t => Assert.True(t.IsSubclassOf(typeof(Channel))));
        // The display names are hidden strings: only their tokens are seen here.
        Assert.Equal("#13134", types[1].Name);
    }

    [Fact]
    public void AChannelTakesOnlyItsOwnDeviceTypeAndUniqueLabels()
    {
        var channel = LogixChannel("L");
        Assert.Throws<ArgumentException>(() => channel.Devices.Add(new JaltaTec.EvtaVel.AB.Legacy.Device()));

        channel.Devices.Add(new Logix.Device { Label = "D" });
        var dex = Assert.Throws<DeviceException>(() => channel.Devices.Add(new Logix.Device { Label = "D" }));
        Assert.Equal(DeviceEventArgs.ErrorCodes.ERROR_DUPLICATE_LABEL, dex.ErrorCode);
        Assert.Single(channel.Devices);
    }

    [Theory]
    [InlineData(Logix.TagType.BOOL)]
    [InlineData(Logix.TagType.SINT)]
    [InlineData(Logix.TagType.INT)]
    [InlineData(Logix.TagType.DINT)]
    [InlineData(Logix.TagType.LINT)]
    [InlineData(Logix.TagType.REAL)]
    [InlineData(Logix.TagType.STRING)]
    public void ARampCountsUpFromZeroOnEachRead(Logix.TagType type)
    {
        var item = SimItem("R", type, SimulationType.RAMP, 2);

        using var group = SimulatedGroup(item);
        item.Read();
        object first = item.Values[0];
        item.Read();

        if (type == Logix.TagType.BOOL) Assert.Equal(!(bool)first, item.Values[0]);
        else Assert.Equal(Convert.ToDouble(first) + 1, Convert.ToDouble(item.Values[0]));
        Assert.Equal(Quality.GOOD, item.Quality);
    }

    [Fact]
    public async Task SineAndRandomReadsGiveValuesOfTheTagTypeWithQualityAndTimestamp()
    {
        var sine = SimItem("S", Logix.TagType.DINT, SimulationType.SINE);
        var random = SimItem("X", Logix.TagType.REAL, SimulationType.RANDOM, 3);
        using var group = SimulatedGroup(sine, random);
        var changed = new List<int>();
        random.DataChanged += (s, e) => changed.AddRange(e.DataChangedIndexList);
        DateTime before = DateTime.Now;

        sine.Read();
        await random.ReadAsync();

        Assert.IsType<int>(sine.Values[0]);
        Assert.InRange((int)sine.Values[0], 0, int.MaxValue);
        Assert.All(random.Values, v => Assert.InRange((float)v, 0f, 1f));
        Assert.Equal(new[] { 0, 1, 2 }, changed);
        Assert.Equal(Quality.GOOD, random.Quality);
        Assert.True(random.Timestamp >= before);
    }

    [Fact]
    public async Task UserItemsReturnWhatWasWritten()
    {
        var item = SimItem("U", Logix.TagType.INT, SimulationType.USER, 2);
        var other = SimItem("V", Logix.TagType.STRING, SimulationType.USER);
        using var group = SimulatedGroup(item, other);

        item.Write(new object[] { 7, 8 });
        await other.WriteAsync("text");
        item.Read();
        await other.ReadAsync();

        Assert.Equal(new object[] { (short)7, (short)8 }, item.Values);
        Assert.Equal("text", other.Values[0]);
    }

    [Theory]
    [InlineData("Logix")]
    [InlineData("Legacy")]
    [InlineData("SRTP")]
    [InlineData("Modbus")]
    [InlineData("S7")]
    public void AUserItemReportsOnlyTheElementsAWriteChangesAndAFirstZeroReadsGood(string family)
    {
        (Device device, Group group, Item item) = family switch
        {
            "Logix" => ((Device)new Logix.Device("127.0.0.1,1,0"), (Group)new Logix.Group(false, 500), (Item)SimItem("U", Logix.TagType.INT, SimulationType.USER, 2)),
            "Legacy" => (new Legacy.Device("127.0.0.1"), new Legacy.Group(false, 500), new Legacy.Item("N7:0", "N7:0", 2)),
            "SRTP" => (new GE.Device("127.0.0.1,1,0", GE.Model.PAC_SYSTEMS), new GE.Group(false, 500), new GE.Item("%R1", "%R1", 2, GE.DataType.Int16)),
            "Modbus" => (new MB.Device("127.0.0.1,1"), new MB.Group(false, 500), new MB.Item("r", "40001", 2, MB.TagType.HOLDING_REGISTER, MB.DataType.Int16)),
            _ => (new S7.Device("127.0.0.1,0,2", S7.Model.S7_300), new S7.Group(false, 500), new S7.Item("w", "MW0", 2, S7.DataType.Int16)),
        };
        device.Simulate = true;
        device.Groups.Add(group);
        group.Items.Add(item);
        using var scan = group;
        item.Read();
        var changed = new List<int[]>();
        item.DataChanged += (s, e) => changed.Add(e.DataChangedIndexList.ToArray());

        foreach (var values in new[] { new object[] { (short)0, (short)0 }, new object[] { (short)0, (short)0 }, new object[] { (short)0, (short)5 } })
        {
            item.Write(values);
            item.Read();
        }
        item.Write((short)7);
        item.Read();

        Assert.Equal(new object[] { (short)7, (short)5 }, item.Values);
        Assert.Equal(Quality.GOOD, item.Quality);
        Assert.Equal(new[] { new[] { 0, 1 }, new[] { 1 }, new[] { 0 } }, changed);
    }

    [Fact]
    public void ASimulatedLogixDeviceRoundTripsWithItsGroupAndItem()
    {
        var device = new Logix.Device("127.0.0.1,1,0") { Simulate = true, Label = "D" };
        var group = new Logix.Group(false, 500) { Label = "G" };
        device.Groups.Add(group);
        group.Items.Add(new Logix.Item("Lvl", "Tank_Lvl", 1, Logix.TagType.REAL) { SimType = SimulationType.RAMP });
        var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(Logix.Device),
            new[] { typeof(Logix.Group), typeof(Logix.Item), typeof(Logix.Model), typeof(Logix.TagType), typeof(SimulationType) });
        using var stream = new MemoryStream();

        serializer.WriteObject(stream, device);
        stream.Position = 0;
        var copy = (Logix.Device)serializer.ReadObject(stream);

        Assert.True(copy.Simulate);
        Assert.Equal("G", copy.Groups[0].Label);
        var item = (Logix.Item)copy.Groups[0].Items[0];
        Assert.Equal(("Lvl", "Tank_Lvl", Logix.TagType.REAL, SimulationType.RAMP), (item.Label, item.HWTagName, item.HWTagType, item.SimType));
    }

    [Fact]
    public void GroupRefreshReadsEveryActiveItemAndMarksTheInactiveOnes()
    {
        var a = SimItem("A", Logix.TagType.DINT, SimulationType.RAMP);
        var b = SimItem("B", Logix.TagType.SINT, SimulationType.RAMP);
        var off = SimItem("C", Logix.TagType.DINT, SimulationType.RAMP);
        off.Active = false;
        using var group = SimulatedGroup(a, b, off);

        group.Refresh();
        group.Refresh();

        Assert.Equal(2, a.Values[0]);
        Assert.Equal((sbyte)2, b.Values[0]);
        Assert.Equal(Quality.INACTIVE, off.Quality);
    }

    [Fact]
    public void AnActiveGroupScansAtItsUpdateRateAndRaisesDataChanged()
    {
        var item = SimItem("A", Logix.TagType.DINT, SimulationType.RAMP);
        var group = SimulatedGroup(item);
        using var twice = new CountdownEvent(2);
        item.DataChanged += (s, e) => { if (!twice.IsSet) twice.Signal(); };

        group.UpdateRate = 20;
        group.Active = true;
        try
        {
            Assert.True(twice.Wait(TimeSpan.FromSeconds(5)));
        }
        finally
        {
            group.Dispose();
        }
    }

    [Fact]
    public void SimulatorErrorsReachTheItemErrorEventAndTheCaller()
    {
        var auto = SimItem("A", Logix.TagType.AUTO, SimulationType.SINE);
        var sine = SimItem("S", Logix.TagType.DINT, SimulationType.SINE);
        using var group = SimulatedGroup(auto, sine);
        var errors = new List<int>();
        auto.Error += (s, e) => errors.Add(e.ErrorCode);
        sine.Error += (s, e) => errors.Add(e.ErrorCode);

        var read = Assert.Throws<ItemException>(() => auto.Read());
        var write = Assert.Throws<ItemException>(() => sine.Write(1));

        Assert.Equal((int)ItemEventArgs.ErrorCodes.HW_TAG_TYPE_AUTO, read.ErrorCode);
        Assert.Equal((int)ItemEventArgs.ErrorCodes.WRITE_SIMTYPE_NOT_SUPPORTED, write.ErrorCode);
        Assert.Equal(new[] { read.ErrorCode, write.ErrorCode }, errors);
        Assert.Equal(Quality.BAD, auto.Quality);
    }

    [Fact]
    public void ADisposedChannelDisposesItsDevicesAndRefusesTransactions()
    {
        var channel = LogixChannel("L");
        var device = new Logix.Device("127.0.0.1,1,0");
        channel.Devices.Add(device);
        var group = new Logix.Group(false, 500);
        device.Groups.Add(group);
        var item = SimItem("A", Logix.TagType.DINT, SimulationType.USER);
        group.Items.Add(item);

        channel.Dispose();

        Assert.True(device.IsDisposed);
        Assert.Empty(channel.Devices);
        Assert.Throws<ObjectDisposedException>(() => item.Read());
    }

    [Fact]
    public void AGroupDisposedAtOnceEndsItsScanThread()
    {
        var scanThread = typeof(Group).GetField("_theScanner", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        for (int i = 0; i < 50; i++)
        {
            var group = new Logix.Group(true, 10);
            group.Dispose();
            Assert.False(((Thread)scanThread.GetValue(group)).IsAlive);
        }
    }

    [Fact]
    public void ADeviceFailureIsCountedOnTheDeviceAndRaisedByItsErrorEvent()
    {
        using var plc = new Stubs.LogixStandIn(0);
        var channel = LogixChannel("L");
        // No module in slot 5 of the stand-in's rack: the Forward Open is refused by the device.
        var device = new Logix.Device("127.0.0.1:" + plc.Port + ",1,5", Logix.Model.ControlLogix, 1000, 1000);
        channel.Devices.Add(device);
        var raised = new List<DeviceEventArgs>();
        device.Error += (s, e) => raised.Add(e);

        var item = SimItem("A", Logix.TagType.DINT, SimulationType.USER);
        var result = new Result();
        Assert.Throws<DeviceException>(() => channel.TransactCore(new[] { item }, new[] { result }, device));
        channel.Dispose();

        Assert.False(result.IsOK);
        Assert.Equal(Quality.BAD, item.Quality);
        Assert.Equal(1, device.Errors);
        Assert.NotEmpty(raised);
        Assert.Equal(0, channel.Errors);
    }

    [Theory]
    [InlineData(typeof(Logix.Net.Channel))]
    [InlineData(typeof(JaltaTec.EvtaVel.AB.Legacy.Net.Channel))]
    public void ChannelConstructorsRefuseWithoutALicence(Type channelType)
    {
        var ex = Assert.Throws<System.Reflection.TargetInvocationException>(() => Activator.CreateInstance(channelType));
        Assert.IsType<LicenseException>(ex.InnerException);
    }
}
