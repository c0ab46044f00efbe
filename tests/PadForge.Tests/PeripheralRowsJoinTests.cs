using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;
using PadForge.Engine;

namespace PadForge.Tests;

/// <summary>
/// The peripheral units the lighting backends list, joined to the engine's device list: each unit
/// the executor lists is a row the engine lists, under the identity its family and key give, and
/// the row goes when the unit goes.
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
}
