using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Services;

namespace PadForge.Tests;

/// <summary>
/// The game mod receiver: DSX-style instructions arriving over UDP on loopback become the
/// effects a slot holds, and every datagram is answered with the Sony pads on the slots.
/// </summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class GameModServerTests : IDisposable
{
    private static readonly byte[] RightFeedbackBlock = { 0x21, 0xF8, 0x03, 0x00, 0xDA, 0xB6, 0x2D, 0, 0, 0, 0 };

    public GameModServerTests()
    {
        SettingsManager.Clear();
        GameModEffects.ResetForTest();
        GameModStatusDevices.ResetForTest();
        GameModServer.OffLimitsForTest = true;
        GameModPortFiles.OffLimitsForTest = true;
    }

    public void Dispose()
    {
        UserEffectsDispatcher.SlotBatteryPercentProvider = null;
        GameModEffects.ResetForTest();
        GameModStatusDevices.ResetForTest();
        SettingsManager.Clear();
    }

    /// <summary>A Sony pad online on a created slot, numbered in the slots' display order.</summary>
    private static UserDevice Pad(int slot, ushort productId, string path)
    {
        var device = new UserDevice
        {
            InstanceGuid = Guid.NewGuid(),
            VendorId = 0x054C,
            ProdId = productId,
            DevicePath = path,
            SerialNumber = "pad" + slot,
            IsOnline = true,
        };
        SettingsManager.UserDevices.Items.Add(device);
        SettingsManager.UserSettings.Items.Add(new UserSetting { InstanceGuid = device.InstanceGuid, MapTo = slot });
        SettingsManager.SlotCreated[slot] = true;
        SettingsManager.SlotOrders.Place(slot, VirtualControllerType.Xbox);
        return device;
    }

    private static int FreeLoopbackPort()
    {
        using var probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        probe.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)probe.LocalEndPoint!).Port;
    }

    private static JsonElement Exchange(UdpClient client, int port, string datagram)
    {
        client.Send(Encoding.UTF8.GetBytes(datagram), new IPEndPoint(IPAddress.Loopback, port));
        IPEndPoint? from = null;
        byte[] reply = client.Receive(ref from);
        return JsonDocument.Parse(reply).RootElement.Clone();
    }

    [Fact]
    public void A_dsx_instruction_over_udp_becomes_the_slots_trigger_effect_and_lightbar_and_is_answered()
    {
        // Slot 4 is shown first, so the mod's controller 0 is slot 4 and controller 1 is slot 1.
        Pad(4, 0x05C4, @"\\?\HID#{00001124-0000-1000-8000-00805f9b34fb}_VID&0002054c_PID&05c4#a&1&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}");
        Pad(1, 0x0CE6, @"\\?\HID#VID_054C&PID_0CE6&MI_03#7&1&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}");
        UserEffectsDispatcher.SlotBatteryPercentProvider = (slot, _) => slot == 1 ? 55 : null;

        int port = FreeLoopbackPort();
        using var server = new GameModServer();
        Assert.True(server.Start(port, standIn: false));
        Assert.Equal(GameModServer.ServerState.Listening, server.State);

        using var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        client.Client.ReceiveTimeout = 5000;
        JsonElement reply = Exchange(client, port,
            "{\"instructions\":[" +
            "{\"type\":1,\"parameters\":[1,2,21,3,6]}," +
            "{\"type\":2,\"parameters\":[1,255,64,0]}]}");

        // The reply answers for controller 1, the DualSense on slot 1, and lists both pads.
        Assert.True(reply.GetProperty("isControllerConnected").GetBoolean());
        Assert.Equal(55, reply.GetProperty("BatteryLevel").GetInt32());
        JsonElement devices = reply.GetProperty("Devices");
        Assert.Equal(2, devices.GetArrayLength());
        Assert.Equal(0, devices[0].GetProperty("Index").GetInt32());
        Assert.Equal(2, devices[0].GetProperty("DeviceType").GetInt32());
        Assert.Equal(1, devices[0].GetProperty("ConnectionType").GetInt32());
        Assert.False(devices[0].GetProperty("IsSupportAT").GetBoolean());
        Assert.Equal(100, devices[0].GetProperty("BatteryLevel").GetInt32());
        Assert.Equal("pad1", devices[1].GetProperty("MacAddress").GetString());
        Assert.Equal(0, devices[1].GetProperty("DeviceType").GetInt32());
        Assert.Equal(0, devices[1].GetProperty("ConnectionType").GetInt32());
        Assert.True(devices[1].GetProperty("IsSupportAT").GetBoolean());

        // The effects land on slot 1 after the reply went out.
        Assert.True(SpinWait.SpinUntil(() => GameModEffects.ForSlot(1)?.Lightbar != null, 5000));
        GameModEffects.Hold hold = GameModEffects.ForSlot(1);
        Assert.Equal(new byte[] { 255, 64, 0 }, hold.Lightbar);
        Assert.Equal(RightFeedbackBlock, hold.RightTrigger);
        Assert.Null(hold.LeftTrigger);
        Assert.Null(GameModEffects.ForSlot(4));
        Assert.Equal(1, server.SenderCountForTest);

        // Stopping the receiver takes back everything its senders held.
        server.Stop();
        Assert.Null(GameModEffects.ForSlot(1));
        Assert.False(GameModEffects.AnyHeld);
        Assert.Equal(0, server.SenderCountForTest);
    }

    [Fact]
    public void A_datagram_that_is_no_instruction_list_is_answered_but_holds_no_sender_and_the_well_known_port_stays_off_limits()
    {
        Pad(0, 0x0CE6, "");
        int port = FreeLoopbackPort();
        using var server = new GameModServer();
        Assert.True(server.Start(port, standIn: false));

        using var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        client.Client.ReceiveTimeout = 5000;
        JsonElement reply = Exchange(client, port, "hello");
        Assert.True(reply.GetProperty("isControllerConnected").GetBoolean());
        Assert.Equal(1, reply.GetProperty("Devices").GetArrayLength());

        // Datagrams are handled one after another, so once a second game's light has landed the
        // first datagram is long done: only the second game holds a sender.
        using var game = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        game.Client.ReceiveTimeout = 5000;
        Exchange(game, port, "{\"instructions\":[{\"type\":2,\"parameters\":[0,1,2,3]}]}");
        Assert.True(SpinWait.SpinUntil(() => GameModEffects.AnyHeld, 5000));
        Assert.Equal(1, server.SenderCountForTest);

        using var other = new GameModServer();
        Assert.False(other.Start(GameModServer.DefaultPort, standIn: false));
        Assert.Equal(GameModServer.ServerState.PortInUse, other.State);
    }

    [Fact]
    public void Effects_belong_to_their_sender_until_it_leaves_and_a_reset_clears_them_whoever_sent_them()
    {
        var a = GameModSender.Identify(1, 0, 0);
        var b = GameModSender.Identify(2, 0, 0);
        var notified = new List<int>();
        GameModEffects.OrderedSlotsOverrideForTest = () => [7, 2];
        GameModEffects.NotifiedForTest = notified.Add;
        void Apply(GameModSender sender, GameModProtocol.InstructionType type, params int[] p) =>
            GameModEffects.Apply(new GameModProtocol.Instruction(type, p), sender);

        // A negative controller number lights every controller; slots are told through the order.
        Apply(a, GameModProtocol.InstructionType.SetLightbar, -1, 0, 0, 255);
        Assert.All(Enumerable.Range(0, GameModEffects.Controllers), i => Assert.NotNull(GameModEffects.ForController(i)));
        Assert.Equal([7, 2], notified);
        Assert.Equal(new byte[] { 0, 0, 255 }, GameModEffects.ForSlot(2).Lightbar);

        // The same light from another sender only moves its ownership, and tells nobody.
        notified.Clear();
        Apply(b, GameModProtocol.InstructionType.SetLightbar, 0, 0, 0, 255);
        Assert.Empty(notified);
        Assert.Same(b, GameModEffects.ForController(0).Owners[(int)GameModEffects.Part.Lightbar]);
        Apply(b, GameModProtocol.InstructionType.SetTrigger, 0, 1, 21, 3, 6);
        // A controller past the protocol's sixteen is ignored.
        Apply(b, GameModProtocol.InstructionType.SetLightbar, 16, 9, 9, 9);

        // The sender that leaves takes only what it still owns.
        GameModEffects.ReleaseSender(a);
        Assert.Null(GameModEffects.ForController(1));
        Assert.Null(GameModEffects.ForController(15));
        GameModEffects.Hold kept = GameModEffects.ForController(0);
        Assert.Equal(new byte[] { 0, 0, 255 }, kept.Lightbar);
        Assert.NotNull(kept.LeftTrigger);

        // A reset clears the controller whoever drives it.
        Apply(a, GameModProtocol.InstructionType.ResetAllEffects, 0);
        Assert.Null(GameModEffects.ForController(0));
        Assert.False(GameModEffects.AnyHeld);
    }

    [Fact]
    public void Instructions_out_of_range_change_nothing_and_the_two_player_light_revisions_share_one_part()
    {
        var sender = GameModSender.Identify(1, 0, 0);
        void Apply(GameModProtocol.InstructionType type, params int[] p) =>
            GameModEffects.Apply(new GameModProtocol.Instruction(type, p), sender);

        Apply(GameModProtocol.InstructionType.SetTrigger, 0, 3, 21, 3, 6);   // no such side
        Apply(GameModProtocol.InstructionType.SetTrigger, 0, 1, 99, 3, 6);   // no such mode
        Apply(GameModProtocol.InstructionType.SetTrigger, 0, 1, 21, 3, 9);   // strength out of range
        Apply(GameModProtocol.InstructionType.NotSupported, 0, 1, 2);
        Apply(GameModProtocol.InstructionType.SetLightbar);                   // no controller number
        // A zero threshold is no stop, so it creates nothing.
        Apply(GameModProtocol.InstructionType.SetTriggerThreshold, 0, 2, 0);
        Assert.False(GameModEffects.AnyHeld);

        Apply(GameModProtocol.InstructionType.SetPlayerLights, 0, 1, 0, 0, 0, 0);
        Assert.Equal((byte)0b00001, GameModEffects.ForController(0).PlayerLights);
        Apply(GameModProtocol.InstructionType.SetPlayerLightsNewRevision, 0, 2);
        Assert.Equal((byte)0b10101, GameModEffects.ForController(0).PlayerLights);
        Apply(GameModProtocol.InstructionType.SetPlayerLightsNewRevision, 0, 6);   // no such player
        Assert.Equal((byte)0b10101, GameModEffects.ForController(0).PlayerLights);

        // Thresholds saturate, and a zero threshold clears the stop and its owner.
        Apply(GameModProtocol.InstructionType.SetTriggerThreshold, 0, 1, 300);
        Assert.Equal(255, GameModEffects.ForController(0).LeftThreshold);
        Apply(GameModProtocol.InstructionType.SetTriggerThreshold, 0, 1, 0);
        Assert.Null(GameModEffects.ForController(0).Owners[(int)GameModEffects.Part.LeftThreshold]);
        Assert.False(GameModEffects.ForController(0).HasThresholds);
    }

    [Fact]
    public void A_threshold_releases_a_trigger_below_its_point_on_the_layouts_first_two_trigger_axes()
    {
        Assert.Equal(0, GameModEffects.ApplyThreshold(128 * 257 - 1, 128));
        Assert.Equal(128 * 257, GameModEffects.ApplyThreshold(128 * 257, 128));
        Assert.Equal(5, GameModEffects.ApplyThreshold(5, 0));

        short[] axes = { 100, 0, 300, 400, short.MaxValue, 0 };
        var raw = new RawHidState { Axes = axes };
        var layout = new CustomControllerLayout([4, 1, 5]);
        short[] scratch = null!;
        RawHidState corrected = GameModEffects.ApplyRawThresholds(raw, layout, 200, 200, ref scratch);
        // In axis order: axis 1 takes the left point and sits mid-range, under it; axis 4 takes the
        // right point and is fully pulled; axis 5 is a third trigger and is left alone.
        Assert.Equal(new short[] { 100, short.MinValue, 300, 400, short.MaxValue, 0 }, corrected.Axes);
        Assert.Same(scratch, corrected.Axes);
        Assert.Equal(new short[] { 100, 0, 300, 400, short.MaxValue, 0 }, axes);

        // No points, or a layout with no trigger, leave the state as it was.
        Assert.Same(axes, GameModEffects.ApplyRawThresholds(raw, layout, 0, 0, ref scratch).Axes);
        Assert.Same(axes, GameModEffects.ApplyRawThresholds(raw, new CustomControllerLayout([]), 200, 0, ref scratch).Axes);
    }

    [Fact]
    public void Port_files_write_the_legacy_file_always_and_the_per_user_file_only_when_it_exists_or_the_port_is_not_the_default()
    {
        string folder = Directory.CreateTempSubdirectory("padforge-gamemods-").FullName;
        try
        {
            string legacy = Path.Combine(folder, "legacy", "DualSenseX_PortNumber.txt");
            string current = Path.Combine(folder, "DSX", "DSX_UDP_PortNumber.txt");

            GameModPortFiles.WriteTo(legacy, current, GameModServer.DefaultPort);
            Assert.Equal("6969", File.ReadAllText(legacy));
            Assert.False(File.Exists(current));

            GameModPortFiles.WriteTo(legacy, current, 7000);
            Assert.Equal("7000", File.ReadAllText(legacy));
            Assert.Equal("7000", File.ReadAllText(current));

            // An existing per-user file is kept in step with the default port too; unreadable
            // content is overwritten.
            File.WriteAllText(legacy, "not a port");
            GameModPortFiles.WriteTo(legacy, current, GameModServer.DefaultPort);
            Assert.Equal("6969", File.ReadAllText(legacy));
            Assert.Equal("6969", File.ReadAllText(current));
        }
        finally
        {
            Directory.Delete(folder, recursive: true);
        }
    }
}
