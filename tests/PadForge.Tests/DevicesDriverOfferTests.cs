/*
 * These tests check which driver offer the Devices page shows for the selected row. The static Pnp
 * machine is swapped for one whose node list and interface paths come from two lists that each
 * test fills. A test adds a UserDevice to the settings, selects a row with the same guid, then
 * reads DevicesViewModel.DriverOffer. Dispose must run after each test: it puts the saved machine
 * back, clears the keyboard takeovers and removes the settings folder, so no later test sees this
 * state.
 */
using PadForge.Common.Input;
using PadForge.Common.Input.WinUsbKeyboards;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.ViewModels;
using static PadForge.Services.VendorUsbDriverInstaller;

namespace PadForge.Tests;

/// <summary>
/// The Devices page's driver offer for the selected row, read from a device tree held in memory in
/// place of PnP.
/// </summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class DevicesDriverOfferTests : IDisposable
{
    /// <summary>
    /// PathOf turns these instance ids into interface paths, and the tests list them as nodes.
    /// </summary>
    private const string Keyboard = @"USB\VID_046D&PID_C33C&MI_00\7&1A2B3C&0&0000";
    private const string TouchSense = @"USB\VID_046D&PID_C030\5&2B&0&1";

    /// <summary>
    /// Field initializers run before the constructor body, so this holds the machine as it was
    /// before the constructor replaces it.
    /// </summary>
    private readonly Pnp _real = Machine;
    private readonly SettingsTestFolder _settings = new();
    private readonly List<UsbNode> _nodes = new();
    private readonly List<string> _interfaces = new();
    private readonly DevicesViewModel _devices = new();

    /// <summary>
    /// Each call copies the lists, so after a test changes them the view model sees the change at
    /// its next read.
    /// </summary>
    public DevicesDriverOfferTests() =>
        Machine = new Pnp { ListNodes = () => _nodes.ToList(), InterfacePaths = _ => _interfaces.ToList() };

    public void Dispose()
    {
        Machine = _real;
        KeyboardTakeovers.Apply(null!);
        _settings.Dispose();
    }

    /// <summary>
    /// For example, TouchSense becomes \\?\USB#VID_046D&amp;PID_C030#5&amp;2B&amp;0&amp;1# followed
    /// by InterfaceGuid in braces: each backslash turns into '#', then the guid is appended.
    /// </summary>
    private static string PathOf(string instanceId) =>
        @"\\?\" + instanceId.Replace('\\', '#') + "#" + InterfaceGuid.ToString("B");

    private void Select(string devicePath, SdlDeviceType type, ushort vid, ushort pid)
    {
        var ud = new UserDevice { InstanceGuid = Guid.NewGuid(), DevicePath = devicePath, CapType = (int)type, VendorId = vid, ProdId = pid };
        // UserDevices is shared settings state, so adding to it goes through its SyncRoot.
        lock (SettingsManager.UserDevices.SyncRoot)
            SettingsManager.UserDevices.Items.Add(ud);
        // The row carries only the guid, so the offer has to come from the UserDevice added above.
        _devices.SelectedDevice = new DeviceRowViewModel { InstanceGuid = ud.InstanceGuid };
    }

    [Fact]
    public void A_keyboard_bound_to_WinUSB_is_offered_its_give_back_and_a_bound_TouchSense_mouse_as_its_own_kind()
    {
        // Both nodes report the WINUSB service, and each has an interface path listed below, so
        // both count as bound.
        _nodes.Add(new UsbNode(Keyboard, "WINUSB", 0x046D, 0xC33C, 0, null!));
        _nodes.Add(new UsbNode(TouchSense, "WINUSB", 0x046D, 0xC030, -1, null!));
        _interfaces.Add(PathOf(Keyboard));
        _interfaces.Add(PathOf(TouchSense));

        Select(PathOf(Keyboard), SdlDeviceType.Keyboard, 0x046D, 0xC33C);
        var offer = Assert.IsType<OptInOffer>(_devices.DriverOffer);
        // A bound keyboard is offered a restore of its own node, with no bind target.
        Assert.Equal((OptInKind.Keyboard, true, Keyboard), (offer.Kind, offer.Restore, offer.NodeId));
        Assert.Null(offer.Bind);
        Assert.True(_devices.DriverRestoreCommand.CanExecute(null));

        Select(PathOf(TouchSense), SdlDeviceType.Mouse, 0x046D, 0xC030);
        // This node shares the keyboard's vendor id but has another product id, and it is selected
        // as a mouse, so it gets its own kind.
        Assert.Equal(OptInKind.TouchSenseMouse, _devices.DriverOffer?.Kind);

        // A device on WinUSB without PadForge's interface is not ours to give back.
        _interfaces.Clear();
        // Clearing the list raises nothing, so the offer is refreshed by hand.
        _devices.RefreshDriverOffer();
        Assert.Null(_devices.DriverOffer);
    }

    [Fact]
    public void A_taken_over_mouse_that_is_unplugged_keeps_its_give_back_and_a_pad_gets_no_offer()
    {
        // A gamepad on a plain HID path is offered nothing.
        Select(@"\\?\hid#vid_1234&pid_5678#1", SdlDeviceType.Gamepad, 0x1234, 0x5678);
        Assert.Null(_devices.DriverOffer);

        // The keyboard's node is not in the node list, so this mouse row stands for a device that
        // is unplugged.
        Select(PathOf(Keyboard), SdlDeviceType.Mouse, 0x046D, 0xC33C);
        // RowId ties the takeover record to the selected row, and NodeId names the node to
        // restore.
        KeyboardTakeovers.Apply(new[]
        {
            new KeyboardTakeoverEntry { NodeId = Keyboard, BindId = @"USB\VID_046D&PID_C33C&MI_00", RowId = _devices.SelectedDevice!.InstanceGuid.ToString(), Kind = KeyboardTakeoverEntry.MouseKind },
        });
        _devices.RefreshDriverOffer();
        // With no node present, the offer comes from the takeover record alone.
        Assert.Equal((OptInKind.Mouse, true, Keyboard), (_devices.DriverOffer?.Kind, _devices.DriverOffer?.Restore, _devices.DriverOffer?.NodeId));

        // Once Windows has it back on its own driver, nothing is left to give back.
        _nodes.Add(new UsbNode(Keyboard, "HidUsb", 0x046D, 0xC33C, 0, null!));
        _devices.RefreshDriverOffer();
        Assert.Null(_devices.DriverOffer);
    }
}
