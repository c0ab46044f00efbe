using PadForge.Common.Input;
using PadForge.Common.Input.Falcon;
using PadForge.Engine;
using PadForge.Engine.Common.ForceDimension;
using PadForge.Engine.Data;
using PadForge.ViewModels;

namespace PadForge.Tests;

/// <summary>
/// Input rows joined to the engine's device list and to the settings that turn them on: a Falcon
/// the SDK finds becomes a row while the Falcon setting is on.
/// </summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class InputRowsJoinTests : IDisposable
{
    private const int Slot = 2;
    private readonly SettingsTestFolder _settings = new();

    public void Dispose()
    {
        FalconRuntime.Enabled = false;
        FalconRuntime.PickedLibrary = null;
        FalconRuntime.UseLoaderForTest(null!);
        _settings.Dispose();
    }

    /// <summary>An SDK with one Falcon, serial 4321, its first button held.</summary>
    private sealed class OneFalcon : IFalconLink
    {
        public int Opens, Closes;
        public int DeviceCount() => 1;
        public int Open(int index) { Interlocked.Increment(ref Opens); return index; }
        public int GetSerialNumber(int id, out ushort serial) { serial = 4321; return 0; }
        public int GetPosition(int id, ref double x, ref double y, ref double z) { Thread.Sleep(1); return 0; }
        public int SetForce(int id, double fx, double fy, double fz) => 0;
        public int EnableForce(int id, bool on) => 0;
        public int SetGravityCompensation(int id, bool on) => 0;
        public int SetMaxForce(int id, double newtons) => 0;
        public int SetStandardGravity(int id, double gravity) => 0;
        public uint ButtonMask(int id) => 1;
        public double ComFrequency(int id) => 1.0;
        public int Close(int id) { Interlocked.Increment(ref Closes); return 0; }
        public string LastErrorText() => "";
    }

    [Fact]
    public void TheFalconSetting_OpensAFalconRowTheEngineMaps_AndClosesItWhenTurnedOff()
    {
        var link = new OneFalcon();
        FalconRuntime.UseLoaderForTest(picked => new FalconLibrary(link, "mem/dhd64.dll", "3.17.0.0"));
        using var discovery = new DeviceDiscovery(new DeviceCollection());
        using var engine = new InputManager(discovery) { SweepsCommonRows = true, FindWinUsbKeyboards = () => null };
        var settings = new SettingsViewModel();

        engine.Poll();
        Assert.Empty(discovery.Devices.OfType<FalconDevice>());
        Assert.Equal(0, link.Opens);

        settings.NovintFalconEnabled = true;
        engine.Poll();
        var falcon = Assert.Single(discovery.Devices.OfType<FalconDevice>());
        Assert.Equal((ushort)4321, falcon.Serial);
        Assert.Equal("mem/dhd64.dll", FalconRuntime.Status.LibraryPath);

        // Mapped to a slot: its first button presses A and the slot's pad setting reaches it.
        SettingsManager.SlotCreated[Slot] = true;
        SettingsManager.SlotMappingSets[Slot] = new MappingSet
        {
            Rows = { new MappingRow { Target = nameof(PadSetting.ButtonA), Sources = { new MappingSource { Descriptor = "Button 0" } } } },
        };
        var setting = new UserSetting { InstanceGuid = falcon.InstanceGuid, MapTo = Slot };
        setting.SetPadSetting(new PadSetting());
        SettingsManager.UserSettings.Items.Add(setting);
        Assert.True(SpinWait.SpinUntil(() => { engine.Poll(); return (engine.GetOutputState(Slot).Buttons & Gamepad.A) != 0; }, 5000));
        Assert.True(falcon.Handoff.Assigned);
        Assert.Equal(1, link.Opens);

        settings.NovintFalconEnabled = false;
        engine.Poll();
        Assert.Empty(discovery.Devices.OfType<FalconDevice>());
        Assert.False(falcon.IsAttached);
        Assert.Equal(1, link.Closes);
        Assert.Same(FalconSweepStatus.None, FalconRuntime.Status);
    }
}
