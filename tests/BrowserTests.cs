extern alias DalveRa;

using System.ComponentModel;
using System.Text;
using DalveRa::JaltaTec.DalveRa.AB.Logix.Net;
using Stubs;
using Xunit;
using ActionKind = DalveRa::ActionKind;
using AuthPacketReader = DalveRa::AuthPacketReader;
using BlockRecord = DalveRa::BlockRecord;
using ChannelRequestPacket = DalveRa::ChannelRequestPacket;
using CommandTransport = DalveRa::CommandTransport;
using DeviceConnection = DalveRa::DeviceConnection;
using EntryListReader = DalveRa::EntryListReader;
using FileRecord = DalveRa::FileRecord;
using ImageHeader = DalveRa::ImageHeader;
using ObjectInfoPacket = DalveRa::ObjectInfoPacket;
using RawResponse = DalveRa::RawResponse;
using SkillCastPacket = DalveRa::SkillCastPacket;
using SpecParser = DalveRa::SpecParser;
using StatusPacketReader = DalveRa::StatusPacketReader;
using TargetedActionPacket = DalveRa::TargetedActionPacket;

namespace JaltaTec.Tests;

/// <summary>
/// The Logix tag browser (002): each browse step of LogixDevice.ReadDatabase / DownloadTemplateDefinition,
/// sent through the browser's own packets, transport and readers to the stand-in, as far as each runs before
/// a hidden string (Strings.GetString, whose resource is absent) stops it.
/// </summary>
public class BrowserTests : IDisposable
{
    private readonly LogixBrowseStandIn plc = new LogixBrowseStandIn(0);
    private DeviceConnection session;

    public void Dispose()
    {
        session?.Dispose();
        plc.Dispose();
    }

    private string Route => "127.0.0.1:" + plc.Port + ",1,0";

    private CommandTransport Open(string route, out byte[] path, out byte size)
    {
        SpecParser.ParseEntries(route, out path, out size);
        session = new DeviceConnection(route, 1000, 1000);
        session.Open();
        return new CommandTransport(session);
    }

    private static RawResponse Send(CommandTransport transport, byte[] path, byte size, DalveRa::PatchableWriter packet)
    {
        return transport.SendReceive(7, 233, packet.Length, packet.ToArray(), size, path);
    }

    [Fact]
    public void Constructor_OnThisMachine_IsRefusedByTheLicenceCheck()
    {
        var ex = Assert.Throws<LicenseException>(() => new LogixDevice(Route, 1000, 1000));
        Assert.Contains("internal error", ex.Message);
    }

    [Fact]
    public async Task Download_WithoutAGrantedLicence_IsRefused()
    {
        var device = BehindTheCheck.Create<LogixDevice>().With("connection_path", Route);
        Assert.Throws<LicenseException>(() => device.DownloadDatabase());
        // the async refusal builds its message from a hidden string (Strings 2829)
        await Assert.ThrowsAsync<TypeInitializationException>(() => device.DownloadDatabaseAsync());
        Assert.Equal(0, plc.Requests);
    }

    [Fact]
    public async Task ReadDatabase_StopsAtTheHiddenControllerProgramName()
    {
        CommandTransport transport = Open(Route, out _, out _);
        var device = BehindTheCheck.Create<LogixDevice>()
            .With("connection_path", Route)
            .With("programList", new List<LogixProgram>())
            .With("session", session)
            .With("messageHelper", transport);
        Assert.Throws<TypeInitializationException>(() => device.ReadDatabase());
        await Assert.ThrowsAsync<TypeInitializationException>(() => device.ReadDatabaseAsync(CancellationToken.None));
        Assert.Equal(0, plc.Requests);
    }

    [Theory]
    [InlineData(",1,0")]
    [InlineData("")]
    public void ControllerName_IsReadThroughUnconnectedSendOrDirectly(string routeTail)
    {
        string route = "127.0.0.1:" + plc.Port + routeTail;
        CommandTransport transport = Open(route, out byte[] path, out byte size);
        var reply = new StatusPacketReader(Send(transport, path, size, new TargetedActionPacket(ActionKind.GET_ATTRIBUTE_SINGLE, 0x0064, 0x0001, 0x0000)));
        Assert.True(reply.IsSendAnsweredPositive);
        ushort length = BitConverter.ToUInt16(reply.ReturnData, 4);
        Assert.Equal(plc.ControllerName, Encoding.UTF8.GetString(reply.ReturnData, 6, length));
    }

    [Fact]
    public async Task ControllerName_IsReadAsync()
    {
        SpecParser.ParseEntries(Route, out byte[] path, out byte size);
        session = new DeviceConnection(Route, 1000, 1000);
        await session.OpenAsync(CancellationToken.None);
        var packet = new TargetedActionPacket(ActionKind.GET_ATTRIBUTE_SINGLE, 0x0064, 0x0001, 0x0000);
        var reply = new StatusPacketReader(await new CommandTransport(session).SendReceiveAsync(7, 233, packet.Length, packet.ToArray(), size, path, CancellationToken.None));
        Assert.Equal(plc.ControllerName, Encoding.UTF8.GetString(reply.ReturnData, 6, BitConverter.ToUInt16(reply.ReturnData, 4)));
    }

    [Theory]
    [InlineData("Run", KeySwitchPos.Run)]
    [InlineData("RemoteRun", KeySwitchPos.RemoteRun)]
    [InlineData("Prog", KeySwitchPos.Prog)]
    [InlineData("RemoteProg", KeySwitchPos.RemoteProg)]
    public void Identity_GivesTheKeySwitch(string keySwitch, KeySwitchPos expected)
    {
        plc.KeySwitch = keySwitch;
        CommandTransport transport = Open(Route, out byte[] path, out byte size);
        byte[] data = new StatusPacketReader(Send(transport, path, size, new TargetedActionPacket(ActionKind.GET_ATTRIBUTE_SINGLE, 0x0001, 0x0001, 0x0000))).ReturnData;

        // the fields ReadDatabase fills from the same offsets
        var device = BehindTheCheck.Create<LogixDevice>()
            .With("keySwtPos", data[12])
            .With("keySwtStat", data[13])
            .With("productName", Encoding.UTF8.GetString(data, 19, data[18]));

        Assert.Equal(expected, device.KeySwitchPosition);
    }

    /// <summary>ReadDatabase's symbol loop: pages asked from the last instance + 1 while the status is 0x06.</summary>
    private List<FileRecord> ReadSymbols(CommandTransport transport, byte[] path, byte size, string program)
    {
        var records = new List<FileRecord>();
        ushort instance = 0;
        EntryListReader reply;
        do
        {
            var packet = program == null ? new ObjectInfoPacket(instance) : new ObjectInfoPacket(instance, program);
            reply = new EntryListReader(Send(transport, path, size, packet), new Dictionary<ushort, BlockRecord>());
            Assert.True(reply.IsSendAnsweredPositive || reply.IsMoreData);
            foreach (FileRecord tag in reply.Entries)
            {
                records.Add(tag);
                instance = (ushort)(tag.Index + 1);
            }
        }
        while (reply.GeneralStatusCode == 0x06);
        return records;
    }

    [Fact]
    public void SymbolList_IsReadPageByPage_ThenPerProgram()
    {
        CommandTransport transport = Open(Route, out byte[] path, out byte size);
        List<FileRecord> tags = ReadSymbols(transport, path, size, null);

        Assert.True(plc.Requests > 1);
        Assert.Equal(plc.Symbols[""].Select(s => s.Name), tags.Select(t => t.Text));
        Assert.Equal(new[] { "Program:MainProgram", "Program:Safety" }, tags.Where(t => t.HasExtendedFlag && t.TypeCode == 104).Select(t => t.Text));
        FileRecord motor = tags.Single(t => t.Text == "Motor1");
        Assert.True(motor.IsFlagged);
        Assert.Equal(0x101, motor.TypeCode);
        FileRecord matrix = tags.Single(t => t.Text == "Matrix");
        Assert.True(matrix.IsKindTwo);
        Assert.Equal((3u, 4u), (matrix.offset, matrix.size));
        FileRecord cube = tags.Single(t => t.Text == "Cube");
        Assert.True(cube.IsKindThree);
        Assert.Equal((2u, 3u, 4u), (cube.position, cube.offset, cube.size));

        Assert.Equal(new[] { "Step", "Home" }, ReadSymbols(transport, path, size, "Program:MainProgram").Select(t => t.Text));
    }

    [Fact]
    public void Template_IsReadInChunks_UntilTheHiddenNameSeparatorStopsIt()
    {
        plc.MaxReplyData = 16;
        CommandTransport transport = Open(Route, out byte[] path, out byte size);
        var reply = new StatusPacketReader(Send(transport, path, size, new SkillCastPacket(0x101)));
        Assert.True(reply.IsSendAnsweredPositive);
        var header = new ImageHeader(reply.ReturnData);
        Assert.Equal(3, header.MinorVersion);

        // DownloadTemplateDefinition's loop
        byte[] fieldDef = new byte[header.DataOffset];
        ushort index = 0;
        AuthPacketReader chunk;
        int chunks = 0;
        do
        {
            chunk = new AuthPacketReader(Send(transport, path, size, new ChannelRequestPacket(0x101, (ushort)(fieldDef.Length - index), index)));
            Assert.True(chunk.IsSendAnsweredPositive || chunk.IsMoreData);
            Buffer.BlockCopy(chunk.ReturnData, 4, fieldDef, index, chunk.ReturnData.Length - 4);
            index += (ushort)(chunk.ReturnData.Length - 4);
            chunks++;
        }
        while (chunk.IsMoreData);

        Assert.True(chunks > 1);
        Assert.Equal(fieldDef.Length, index);
        Assert.Equal(0x8102, BitConverter.ToUInt16(fieldDef, 8 + 2));
        Assert.Equal("MOTOR\0Speed\0Pos\0Enabled\0", Encoding.ASCII.GetString(fieldDef, 3 * 8, 24));
        Assert.Throws<TypeInitializationException>(() => new BlockRecord(fieldDef, header.MinorVersion, 0x8101, header.IsPacked));
    }
}
