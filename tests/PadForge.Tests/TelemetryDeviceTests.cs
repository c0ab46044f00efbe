/*
 * Feeds game telemetry into GameTelemetryDevice, either over loopback UDP to a port picked free or
 * directly through InjectUdp, and checks the axes and buttons the row reports, its listen status
 * and the packets it forwards. The runtime's static settings shape each row through
 * FromCurrentSettings, and the constructor and Dispose reset them so every test starts and ends on
 * defaults. OutGauge builds the packets. WaitForState polls the row, because a UDP packet is read
 * on another thread.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using HIDMaestro.Device;
using PadForge.Common.Input;
using PadForge.Common.Input.Telemetry;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Services;

namespace PadForge.Tests;

/// <summary>The game telemetry row: packets in, axes and buttons out. The runtime's settings are process-wide, so these run in one class.</summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class TelemetryDeviceTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so this reset runs before every test and Dispose
    /// runs after it.
    /// </summary>
    public TelemetryDeviceTests() => GameTelemetryRuntime.ResetForTest();

    public void Dispose() => GameTelemetryRuntime.ResetForTest();

    /// <summary>
    /// Binding port 0 makes the system pick a free port, which is released again when the probe is
    /// disposed, so the port is only likely to still be free when the row binds it.
    /// </summary>
    private static int FreeUdpPort()
    {
        using var probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        probe.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)probe.LocalEndPoint!).Port;
    }

    /// <summary>An OutGauge packet: gear byte (0 reverse, 1 neutral, 2 first), speed m/s, rpm, pedals.</summary>
    private static byte[] OutGauge(byte gearByte, float speedMs, float rpm, float throttle, float brake)
    {
        // 96 bytes with a four-character tag at offset 4, the gear byte at 10 and little-endian
        // floats at 12, 16, 48 and 52; every other byte stays zero.
        var p = new byte[96];
        Encoding.ASCII.GetBytes("XRG1").CopyTo(p, 4);
        p[10] = gearByte;
        BinaryPrimitives.WriteSingleLittleEndian(p.AsSpan(12), speedMs);
        BinaryPrimitives.WriteSingleLittleEndian(p.AsSpan(16), rpm);
        BinaryPrimitives.WriteSingleLittleEndian(p.AsSpan(48), throttle);
        BinaryPrimitives.WriteSingleLittleEndian(p.AsSpan(52), brake);
        return p;
    }

    private static CustomInputState WaitForState(GameTelemetryDevice row, Func<CustomInputState, bool> ready)
    {
        // After five seconds the latest state is returned even if it is not ready, so the asserts
        // that follow fail on real values instead of hanging.
        var until = DateTime.UtcNow.AddSeconds(5);
        while (true)
        {
            var state = row.GetCurrentState();
            Assert.NotNull(state);
            if (ready(state) || DateTime.UtcNow > until)
                return state;
            Thread.Sleep(10);
        }
    }

    [Fact]
    public void OutGaugePacketOverUdpBecomesTheRowsAxesAndButtons()
    {
        int port = FreeUdpPort();
        GameTelemetryRuntime.Port = port;
        GameTelemetryRuntime.BindAddress = IPAddress.Loopback;
        GameTelemetryRuntime.Format = GameTelemetryFormat.OutGauge;
        GameTelemetryRuntime.Enabled = true;

        using var row = GameTelemetryDevice.FromCurrentSettings();
        Assert.True(row.Open());
        Assert.Equal(TelemetryListenState.Listening, row.Status.State);
        Assert.Equal(port, row.BoundPort);

        using var game = new UdpClient();
        // Third gear at 50 m/s (180 km/h of the default 300), 6000 rpm, half throttle, a quarter brake.
        game.Send(OutGauge(4, 50f, 6000f, 0.5f, 0.25f), new IPEndPoint(IPAddress.Loopback, port));

        // Waits for the speed axis to leave zero, which happens only once the packet has been
        // read.
        var state = WaitForState(row, s => s.Axis[0] != 0);
        // 180 of 300 is 0.6, and 0.6 × 65535 gives 39321; likewise 0.5 rounds to 32768 and 0.25
        // rounds to 16384.
        Assert.Equal(39321, state.Axis[0]);                 // speed 0.6
        Assert.Equal(65535, state.Axis[1]);                 // rpm against its own learned peak
        Assert.Equal(32768, state.Axis[2]);                 // throttle
        Assert.Equal(16384, state.Axis[3]);                 // brake
        Assert.Equal(32768, state.Axis[6]);                 // no steering: centre
        Assert.True(state.Buttons[0]);                      // driving (not reported: counts as driving)
        Assert.False(state.Buttons[1] || state.Buttons[2]);
        // The gear buttons sit one place above the gear byte: byte 4 lights button 5, and byte 2
        // lights button 3 in the silence test.
        Assert.True(state.Buttons[5]);                      // gear 3
        Assert.Equal(TelemetrySource.OutGauge, row.Status.Source);
        Assert.Equal("127.0.0.1", row.Status.Peer);
    }

    [Fact]
    public void AGameTelemetryMacroFiresOnceItsChannelOnTheEnginesTelemetryRowPassesItsThreshold()
    {
        int port = FreeUdpPort();
        GameTelemetryRuntime.Port = port;
        GameTelemetryRuntime.BindAddress = IPAddress.Loopback;
        GameTelemetryRuntime.Format = GameTelemetryFormat.OutGauge;
        GameTelemetryRuntime.Enabled = true;
        using var settings = new SettingsTestFolder();
        StandInHost.Install();
        var pressed = new List<ushort>();
        var sink = InputManager.KeyboardOutputSink;
        // Replaces the keyboard output with a collector that keeps the first item of each batch
        // entry whose third item is zero; the original sink is restored in the finally block.
        InputManager.KeyboardOutputSink = batch => { lock (pressed) pressed.AddRange(batch.Where(k => k.Item3 == 0).Select(k => k.Item1)); };
        try
        {
            using var discovery = new DeviceDiscovery(new DeviceCollection());
            using var engine = new InputManager(discovery) { SweepsCommonRows = true, FindWinUsbKeyboards = () => null };
            SettingsManager.SlotCreated[0] = true;
            // The speed (the row's first axis) past half its range presses A.
            SettingsManager.Macros.Add(new MacroData
            {
                TriggerSource = MacroTriggerSource.GameTelemetry,
                TriggerInputs = ":50:Axis 0",
                Actions = [new ActionData { Type = MacroActionType.KeyPress, KeyCode = 0x41 }],
            });
            using var game = new UdpClient();
            // Sends the same packet every 10 ms for up to a second, polling the engine after each
            // send, and reports whether key 0x41 ever came through.
            bool PressesAt(float speedMs)
            {
                for (var until = DateTime.UtcNow.AddSeconds(1); DateTime.UtcNow < until; Thread.Sleep(10))
                {
                    game.Send(OutGauge(4, speedMs, 3000f, 0.5f, 0f), new IPEndPoint(IPAddress.Loopback, port));
                    engine.Poll();
                    lock (pressed) if (pressed.Contains(0x41)) return true;
                }
                return false;
            }
            // 30 m/s is 0.36 of the range and stays under the 50 threshold, while 50 m/s is 0.6
            // and must press.
            Assert.False(PressesAt(30f));   // 108 km/h of the default 300
            Assert.True(PressesAt(50f));
        }
        finally
        {
            InputManager.KeyboardOutputSink = sink;
            StandInHost.Uninstall();
        }
    }

    [Fact]
    public void UserDefinedBinaryFormatDecodesAPacketIntoItsVariableAxis()
    {
        GameTelemetryRuntime.Formats =
        [
            new CustomTelemetryFormat
            {
                Name = "Rally",
                Kind = CustomTelemetryKind.Binary,
                Length = 16,
                BigEndian = true,
                Fields =
                [
                    new CustomTelemetryField { Target = CustomTelemetryTarget.Speed, Type = CustomTelemetryType.U16, Offset = 0, Scale = 0.1 },
                    new CustomTelemetryField { Target = CustomTelemetryTarget.Gear, Type = CustomTelemetryType.S8, Offset = 2 },
                    new CustomTelemetryField { Target = CustomTelemetryTarget.Variable, Name = "Boost", Type = CustomTelemetryType.F32, Offset = 4, Min = 0, Max = 2 },
                    new CustomTelemetryField { Target = CustomTelemetryTarget.Driving, Type = CustomTelemetryType.U8, Offset = 8 },
                ],
            },
        ];
        GameTelemetryRuntime.Format = GameTelemetryFormat.Custom;
        // The name is matched regardless of case: the format is named "Rally", and the status
        // reports it back that way.
        GameTelemetryRuntime.CustomFormatName = "rally";

        using var row = GameTelemetryDevice.FromCurrentSettings();
        row.AttachForTest();
        // The row has eight axes, and the last one is the format's single variable field, which
        // AxisName reports at index 7 under that field's name.
        Assert.Equal(8, row.NumAxes);
        Assert.Equal("Boost", GameTelemetryDevice.AxisName(7, GameTelemetryRuntime.Variables));

        var packet = new byte[16];
        // With a scale of 0.1, the U16 value 1500 reads as 150, which is half of the 300 range.
        BinaryPrimitives.WriteUInt16BigEndian(packet, 1500);        // 150.0 km/h
        packet[2] = unchecked((byte)-1);                            // reverse
        // 1.5 on the field's 0-to-2 range is 0.75, and 0.75 × 65535 rounds down to 49151.
        BinaryPrimitives.WriteSingleBigEndian(packet.AsSpan(4), 1.5f);
        packet[8] = 0;                                              // parked
        row.InjectUdp(packet, "127.0.0.1");

        var state = row.GetCurrentState()!;
        Assert.Equal(GameTelemetryDevice.Unipolar(150f / 300f), state.Axis[0]);
        Assert.Equal(49151, state.Axis[7]);                         // 1.5 of 0..2
        Assert.False(state.Buttons[0]);                             // reports not driving
        Assert.True(state.Buttons[1]);                              // reverse
        Assert.Equal("Rally", row.Status.CustomName);

        // A packet of another length is not this format's: the frame stays as it was.
        row.InjectUdp(new byte[15], "127.0.0.1");
        Assert.Equal(49151, row.GetCurrentState()!.Axis[7]);
    }

    [Fact]
    public void ARowWhoseFeedFallsSilentRestsAndForgetsItsSource()
    {
        // The row reads time from this local, so the test steps past the silence window without
        // sleeping.
        long now = 1000;
        var reader = new TelemetryReader(GameTelemetryFormat.OutGauge, null, [], 0);
        using var row = new GameTelemetryDevice(GameTelemetryRuntime.DefaultPort, reader, [], 0, now: () => now);
        row.AttachForTest();

        // Gear byte 2 is first gear, and full throttle gives 65535 on axis 2.
        row.InjectUdp(OutGauge(2, 20f, 3000f, 1f, 0f), "127.0.0.1");
        var live = row.GetCurrentState()!;
        Assert.Equal(65535, live.Axis[2]);
        Assert.True(live.Buttons[3]);                               // first gear
        int version = row.StatusVersion;

        // One millisecond past SilenceMs is enough: the next state read returns the rest frame,
        // and the status drops its source and bumps its version.
        now += GameTelemetryDevice.SilenceMs + 1;
        var rest = row.GetCurrentState()!;
        Assert.Equal(0, rest.Axis[2]);
        Assert.Equal(32768, rest.Axis[6]);
        Assert.DoesNotContain(true, rest.Buttons.Take(GameTelemetryDevice.ButtonCount));
        Assert.Equal(TelemetrySource.None, row.Status.Source);
        Assert.True(row.StatusVersion > version);
        Assert.False(GameTelemetryRuntime.Live);
    }

    [Fact]
    public void ATakenPortLeavesTheRowAttachedAndARetryBindsItOnceFree()
    {
        // ExclusiveAddressUse stops the row from sharing this socket's port, so the row's first
        // bind must fail.
        var holder = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { ExclusiveAddressUse = true };
        holder.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        int port = ((IPEndPoint)holder.LocalEndPoint!).Port;
        GameTelemetryRuntime.Port = port;
        GameTelemetryRuntime.BindAddress = IPAddress.Loopback;
        GameTelemetryRuntime.Format = GameTelemetryFormat.Forza;

        using var row = GameTelemetryDevice.FromCurrentSettings();
        // Open still succeeds with the port taken: the row stays attached and reports PortInUse.
        Assert.True(row.Open());
        Assert.True(row.IsAttached);
        Assert.Equal(TelemetryListenState.PortInUse, row.Status.State);
        Assert.False(PadForge.Engine.Common.TelemetryHub.IsYielded(port));   // handed back on the failure

        holder.Dispose();
        // With the holder disposed the port is free, so the retry binds and the row starts
        // listening.
        Assert.True(row.RetryBind());
        Assert.Equal(TelemetryListenState.Listening, row.Status.State);
        Assert.False(row.RetryBind());                              // a listening port is never rebound
        // Two attempts are counted, the failed bind in Open and the retry that succeeded; the
        // refused second retry adds none.
        Assert.Equal(2, row.BindAttempts);

        row.Dispose();
        // Disposing the row also leaves the port un-yielded.
        Assert.False(PadForge.Engine.Common.TelemetryHub.IsYielded(port));
    }

    [Fact]
    public void EveryPacketIsForwardedToTheForwardPortEvenOnesTheReaderRejects()
    {
        // Binding port 0 lets the system pick this receiver's port, which then becomes the forward
        // target.
        using var other = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        int forwardPort = ((IPEndPoint)other.Client.LocalEndPoint!).Port;
        GameTelemetryRuntime.ForwardPort = forwardPort;
        GameTelemetryRuntime.Port = FreeUdpPort();
        GameTelemetryRuntime.BindAddress = IPAddress.Loopback;
        GameTelemetryRuntime.Format = GameTelemetryFormat.OutGauge;

        using var row = GameTelemetryDevice.FromCurrentSettings();
        Assert.True(row.Open());
        Assert.Equal(forwardPort, row.Status.ForwardPort);

        // Three bytes are not an OutGauge packet, yet the row still forwards them unchanged to the
        // forward port.
        row.InjectUdp([1, 2, 3], "127.0.0.1");
        // Receive gives up after five seconds instead of blocking the test forever.
        other.Client.ReceiveTimeout = 5000;
        var from = new IPEndPoint(IPAddress.Any, 0);
        Assert.Equal(new byte[] { 1, 2, 3 }, other.Receive(ref from));
        Assert.Equal(0, row.GetCurrentState()!.Axis[0]);            // not an OutGauge packet
    }
}
