using PadForge.Common;
using PadForge.Common.Input;
using PadForge.Common.Input.Falcon;
using PadForge.Common.Input.Touchpads;
using PadForge.Engine;
using PadForge.Engine.Common.ForceDimension;
using PadForge.Engine.Data;
using PadForge.Services;
using PadForge.ViewModels;

namespace PadForge.Tests;

/// <summary>
/// Input rows joined to the engine's device list and to the settings that turn them on: a Falcon
/// the SDK finds becomes a row while the Falcon setting is on, and a touchpad taken for PadForge
/// becomes the mouse row it feeds while a slot keeps it.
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
        FalconSweep.ListNodes = PadForge.Services.VendorUsbDriverInstaller.ListPresentUsbNodes;
        _settings.Dispose();
    }

    /// <summary>An SDK with Falcons, serial 4321 on, their first button held; one may be held by another program.</summary>
    private sealed class OneFalcon(int count = 1, int busy = -1) : IFalconLink
    {
        public int Opens, Closes;
        public int DeviceCount() => count;
        public int Open(int index) { if (index == busy) return -1; Interlocked.Increment(ref Opens); return index; }
        public int GetSerialNumber(int id, out ushort serial) { serial = (ushort)(4321 + id); return 0; }
        public int GetPosition(int id, ref double x, ref double y, ref double z) { Thread.Sleep(1); return 0; }
        public int SetForce(int id, double fx, double fy, double fz) => 0;
        public int EnableForce(int id, bool on) => 0;
        public int SetGravityCompensation(int id, bool on) => 0;
        public int SetMaxForce(int id, double newtons) => 0;
        public int SetStandardGravity(int id, double gravity) => 0;
        public uint ButtonMask(int id) => 1;
        public double ComFrequency(int id) => 1.0;
        public int Close(int id) { Interlocked.Increment(ref Closes); return 0; }
        public string LastErrorText() => "device busy";
    }

    private static void MapButtonToA(int slot, Guid row)
    {
        SettingsManager.SlotCreated[slot] = true;
        SettingsManager.SlotMappingSets[slot] = new MappingSet
        {
            Rows = { new MappingRow { Target = nameof(PadSetting.ButtonA), Sources = { new MappingSource { Descriptor = "Button 0" } } } },
        };
        var setting = new UserSetting { InstanceGuid = row, MapTo = slot };
        setting.SetPadSetting(new PadSetting());
        SettingsManager.UserSettings.Items.Add(setting);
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

        // The status names the drivers of the Falcon's USB nodes: one on FTDI's, one no driver claims.
        FalconSweep.ListNodes = () =>
        [
            new(@"USB\VID_0403&PID_CB48\FA1", "FTDIBUS", 0x0403, 0xCB48, -1, null!),
            new(@"USB\VID_0403&PID_CB48\FA2", null!, 0x0403, 0xCB48, -1, null!),
            new(@"USB\VID_0403&PID_6001\A1", "FTDIBUS", 0x0403, 0x6001, -1, null!),
        ];
        settings.NovintFalconEnabled = true;
        engine.Poll();
        var falcon = Assert.Single(discovery.Devices.OfType<FalconDevice>());
        Assert.Equal((ushort)4321, falcon.Serial);
        Assert.Equal("mem/dhd64.dll", FalconRuntime.Status.LibraryPath);
        Assert.Equal(new[] { "FTDIBUS", "" }, FalconRuntime.Status.NodeDrivers);
        Assert.True(FalconRuntime.Status.HasDriverlessNode);

        // Mapped to a slot: its first button presses A and the slot's pad setting reaches it.
        MapButtonToA(Slot, falcon.InstanceGuid);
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

    [Fact]
    public void WithoutItsLibrary_TheFalconStatusStillNamesItsNodesDrivers_AndTheDriverInstallSaysWhyItCannotBind()
    {
        FalconRuntime.UseLoaderForTest(picked => null);
        using var discovery = new DeviceDiscovery(new DeviceCollection());
        using var engine = new InputManager(discovery) { SweepsCommonRows = true, FindWinUsbKeyboards = () => null };
        FalconSweep.ListNodes = () => [new(@"USB\VID_0403&PID_CB48\FA1", "FTDIBUS", 0x0403, 0xCB48, -1, null!)];
        FalconRuntime.Enabled = true;
        engine.Poll();
        Assert.Equal("load", FalconRuntime.Status.LibraryReason);
        Assert.Equal(new[] { "FTDIBUS" }, FalconRuntime.Status.NodeDrivers);

        // The install lists the nodes afresh: on another driver, none plugged in, one no driver claims.
        var onAnother = Assert.Throws<DriverCheckException>(() => DriverInstaller.InstallFalconDriver("gone.inf"));
        Assert.Equal((DriverCheckFailure.FalconOnAnotherDriver, "FTDIBUS"), (onAnother.Failure, onAnother.Detail));
        FalconSweep.ListNodes = () => [];
        Assert.Equal(DriverCheckFailure.FalconNotPluggedIn, Assert.Throws<DriverCheckException>(() => DriverInstaller.InstallFalconDriver("gone.inf")).Failure);
        FalconSweep.ListNodes = () => [new(@"USB\VID_0403&PID_CB48\FA2", null!, 0x0403, 0xCB48, -1, null!)];
        Assert.Equal(DriverCheckFailure.FalconDriverPackageMissing, Assert.Throws<DriverCheckException>(() => DriverInstaller.InstallFalconDriver("gone.inf")).Failure);
    }

    [Fact]
    public void AChangedPick_MovesTheFalconsOntoTheNewLibrary_AndAPickThatDoesNotLoadLeavesThemWhereTheyAre()
    {
        string oldPath = Path.GetFullPath("sdk-old/dhd64.dll"), newPath = Path.GetFullPath("sdk-new/dhd64.dll");
        var oldLink = new OneFalcon(count: 2, busy: 1);
        var newLink = new OneFalcon();
        FalconRuntime.UseLoaderForTest(picked =>
            picked == null ? new FalconLibrary(oldLink, oldPath, "3.16.0.0")
            : picked == newPath ? new FalconLibrary(newLink, newPath, "3.17.0.0")
            : null);
        using var discovery = new DeviceDiscovery(new DeviceCollection());
        using var engine = new InputManager(discovery) { SweepsCommonRows = true, FindWinUsbKeyboards = () => null };
        FalconRuntime.Enabled = true;

        // The second device is held by another program: counted in use, with the SDK's reason.
        engine.Poll();
        var first = Assert.Single(discovery.Devices.OfType<FalconDevice>());
        Assert.Equal(1, FalconRuntime.Status.InUse);
        Assert.Equal("device busy", FalconRuntime.Status.OpenError);

        // The old library's row is closed before the new library opens the device again.
        FalconRuntime.PickedLibrary = newPath;
        engine.Poll();
        Assert.Equal(1, oldLink.Closes);
        Assert.False(first.IsAttached);
        var moved = Assert.Single(discovery.Devices.OfType<FalconDevice>());
        Assert.Equal(1, newLink.Opens);
        Assert.Equal(newPath, FalconRuntime.Status.LibraryPath);
        Assert.Equal("3.17.0.0", FalconRuntime.Status.SdkVersion);
        Assert.Equal(0, FalconRuntime.Status.InUse);

        // A pick that does not load keeps the library in use and its row, and the status says so.
        FalconRuntime.PickedLibrary = Path.GetFullPath("sdk-gone/dhd64.dll");
        engine.Poll();
        Assert.True(FalconRuntime.Status.PickNotLoaded);
        Assert.Same(moved, Assert.Single(discovery.Devices.OfType<FalconDevice>()));
        Assert.Equal(newPath, FalconRuntime.Status.LibraryPath);
        Assert.Equal(0, newLink.Closes);
    }

    [Fact]
    public void ATouchpadTakenForPadForge_BecomesTheMouseRowASlotReads_AndIsReleasedWhenGivenBack()
    {
        const string mousePath = @"\\?\hid#vid_06cb&pid_cd40&col01#7&1&0000#{378de44c-56ef-11d1-bc8c-00a0c91405dd}";
        const string touchpadPath = @"\\?\hid#vid_06cb&pid_cd40&col02#7&1&0001#{4d1e55b2-f16f-11cf-88cb-001111000030}";
        const string mouseNode = @"HID\VID_06CB&PID_CD40&COL01\7&1&0000", touchpadNode = @"HID\VID_06CB&PID_CD40&COL02\7&1&0001";
        var mouse = new UserDevice
        {
            InstanceGuid = Guid.NewGuid(), InstanceName = "Precision touchpad", DevicePath = mousePath,
            CapType = (int)SdlDeviceType.Mouse, VendorId = 0x06CB, ProdId = 0xCD40, HidHideEnabled = true,
        };
        SettingsManager.UserDevices.Items.Add(mouse);
        // The mouse node and the touchpad node are the two collections of one device.
        TouchpadNodes.TreeReader tree = _ => ("HID\\parent", [(mouseNode, [TouchpadNodes.MouseHardwareId]), (touchpadNode, [TouchpadNodes.TouchpadHardwareId])]);
        using var discovery = new DeviceDiscovery(new DeviceCollection());
        using var engine = new InputManager(discovery) { SweepsCommonRows = true, FindWinUsbKeyboards = () => null };
        engine.FindTakenTouchpads = () => TakenTouchpads.Find(p => p == mousePath ? mouseNode : null,
            node => TouchpadNodes.TouchpadOf(node, tree), node => node == touchpadNode ? touchpadPath : null);
        engine.CaptureTouchpad = path => { engine.Touchpads.CaptureForTest(path); return true; };

        // Taken but no slot keeps it: no row.
        engine.Poll();
        Assert.Null(discovery.Find(mouse.InstanceGuid));

        // Assigned to a slot (the device list is refreshed after an assignment).
        MapButtonToA(Slot, mouse.InstanceGuid);
        engine.RefreshDevices();
        engine.Poll();
        var row = Assert.IsType<TouchpadMouseDevice>(discovery.Find(mouse.InstanceGuid));
        Assert.Equal(touchpadPath, row.TouchpadPath);
        Assert.Equal(mousePath, row.DevicePath);

        // The pad's left button presses A.
        engine.Touchpads.Feed(touchpadPath, [], 0b1);
        engine.Poll();
        Assert.Equal(Gamepad.A, engine.GetOutputState(Slot).Buttons);

        // Given back to Windows: the row closes and the touchpad is no longer read.
        mouse.HidHideEnabled = false;
        engine.RefreshDevices();
        engine.Poll();
        Assert.Null(discovery.Find(mouse.InstanceGuid));
        Assert.False(engine.Touchpads.ConsumeCapturedPointer(touchpadPath, out _, out _, out _, out _));
    }
}
