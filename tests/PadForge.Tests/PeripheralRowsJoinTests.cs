using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;
using PadForge.Engine;

namespace PadForge.Tests;

/// <summary>
/// The peripheral units the lighting backends list, joined to the engine's device list: each unit
/// the executor lists is a row the engine lists, under the identity its family and key give, and
/// the row goes when the unit goes; a TouchSense mouse bound to WinUSB is a mouse row over the
/// channel the TouchSense backend buzzes through.
/// </summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class PeripheralRowsJoinTests : IDisposable
{
    private readonly SettingsTestFolder _settings = new();

    public void Dispose() => _settings.Dispose();

    /// <summary>A backend whose readings the test reports.</summary>
    private sealed class ReportedBackend(OutputFamily family) : IDirectUnitBackend
    {
        public OutputFamily Family { get; } = family;
        public DirectBackendSnapshot Snapshot { get; private set; } = DirectBackendSnapshot.NotScanned;
        public event Action? SnapshotChanged;
        public event Action? RescanRequested { add { } remove { } }
        public void Report(params DirectUnit[] units) { Snapshot = new DirectBackendSnapshot(units); SnapshotChanged?.Invoke(); }
        public void Start() { }
        public void Stop() { }
        public void Rescan(IReadOnlyList<HidCollectionInfo> present) { }
        public void SignalStop() { }
        public void ReleaseClaimedNow(long deadline) { }
        public void Dispose() { }
    }

    [Fact]
    public void AUnitTheExecutorLists_IsARowTheEngineLists_RenamedInPlace_AndGoesWhenTheUnitGoes()
    {
        var backend = new ReportedBackend(OutputFamily.HidLightingUnit);
        using var executor = new PeripheralExecutor(() => new IDirectUnitBackend[] { backend }, () => Array.Empty<HidCollectionInfo>(), () => 0);
        executor.Start();
        using var discovery = new DeviceDiscovery(new DeviceCollection());
        using var engine = new InputManager(discovery) { SweepsCommonRows = true, FindWinUsbKeyboards = () => null, Peripherals = executor };

        var keyboard = new DirectUnit(OutputFamily.HidLightingUnit, "hid#kbd", Guid.Empty, 0x1532, 0x0241) { Name = "Keyboard" };
        var mouse = new DirectUnit(OutputFamily.HidLightingUnit, "hid#mouse", Guid.Empty, 0x1532, 0x0099);
        backend.Report(keyboard, mouse);
        engine.Poll();
        var rows = discovery.Devices.OfType<PeripheralUnitRow>().ToArray();
        Assert.Equal(2, rows.Length);
        var row = Assert.Single(rows, r => r.Key == "hid#kbd");
        Assert.Equal(PeripheralUnitRow.IdentityFor(OutputFamily.HidLightingUnit, "hid#kbd"), row.InstanceGuid);
        Assert.Equal("Keyboard", row.Name);
        Assert.Equal("Device 1532:0099", Assert.Single(rows, r => r.Key == "hid#mouse").Name);

        // A new name for the same unit keeps its row.
        backend.Report(keyboard with { Name = "Keyboard 2" }, mouse);
        engine.Poll();
        Assert.Same(row, discovery.Find(row.InstanceGuid));
        Assert.Equal("Keyboard 2", row.Name);

        // The keyboard is unplugged: its row closes, the mouse's stays.
        backend.Report(mouse);
        engine.Poll();
        Assert.Null(discovery.Find(row.InstanceGuid));
        Assert.False(row.IsAttached);
        Assert.Equal("hid#mouse", Assert.Single(discovery.Devices.OfType<PeripheralUnitRow>()).Key);

        // The backends stop: no unit, no row.
        executor.Stop();
        engine.Poll();
        Assert.Empty(discovery.Devices.OfType<PeripheralUnitRow>());
    }

    /// <summary>A TouchSense channel in memory: a read waits a moment and reads nothing while it is open.</summary>
    private sealed class MemoryTouchSense(string path) : ITouchSenseChannel, IWinUsbChannel
    {
        private readonly ManualResetEventSlim _closed = new();
        public string Path => path;
        public bool ReadsPointer => true;
        public bool IsOpen => !_closed.IsSet;
        public bool Send(byte[] frame) => IsOpen;
        public bool TryRead(Span<byte> report, out int length) { length = 0; return !_closed.Wait(10); }
        public void Dispose() => _closed.Set();
    }

    [Fact]
    public void ATouchSenseMouseBoundToWinUsb_IsAMouseRowOverTheChannelTheBackendFinds_AndClosesWhenGivenBack()
    {
        const string path = @"\\?\USB#VID_046D&PID_C030#5&1&0&1#{guid}";
        var mouse = new TouchSenseMouse(path, TouchSenseProtocol.LogitechVid, TouchSenseProtocol.IFeelMousePid);
        var bound = new List<TouchSenseMouse> { mouse };
        var channels = new TouchSenseChannels();
        var opened = new List<MemoryTouchSense>();
        using var discovery = new DeviceDiscovery(new DeviceCollection());
        using var engine = new InputManager(discovery)
        {
            SweepsCommonRows = true, FindWinUsbKeyboards = () => null, TouchSenseChannels = channels,
            FindTouchSenseMice = () => bound,
            OpenTouchSense = p => { var c = new MemoryTouchSense(p); opened.Add(c); return c; },
        };

        engine.Poll();
        var row = Assert.IsType<TouchSenseMouseDevice>(discovery.Find(TouchSenseMouseDevice.IdentityFor(path)));
        var channel = Assert.Single(opened);
        Assert.Same(channel, row.Channel);
        // The backend's lookup (TouchSenseChannels.Find) hands the buzz the row's channel.
        Assert.Same(channel, channels.Find(path));

        // Looked for again after a refresh: the row and its channel stay.
        engine.RefreshDevices();
        engine.Poll();
        Assert.Same(row, discovery.Find(row.InstanceGuid));
        Assert.Single(opened);

        // Given back to Windows: the row closes, its channel is closed and no longer found.
        bound.Clear();
        engine.RefreshDevices();
        engine.Poll();
        Assert.Null(discovery.Find(row.InstanceGuid));
        Assert.True(SpinWait.SpinUntil(() => !channel.IsOpen, 5000));
        Assert.Null(channels.Find(path));
    }
}
