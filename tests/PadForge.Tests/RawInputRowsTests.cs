using System.Buffers.Binary;
using PadForge.Common.ConfigImport;
using PadForge.Common.Input;
using PadForge.Common.Input.Touchpads;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Services;
using static PadForge.Services.VendorUsbDriverInstaller;

namespace PadForge.Tests;

/// <summary>
/// The keyboards and mice Windows' Raw Input lists, each a row of the engine's device list, fed
/// the RAWINPUT messages its reader receives; the all-mice row reads every mouse.
/// </summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class RawInputRowsTests : IDisposable
{
    private const string KeyboardPath = @"\\?\HID#VID_046D&PID_C33C&MI_00#7&1a2b3c&0&0000#{884b96c3-56ef-11d1-bc8c-00a0c91405dd}";
    private const string MousePath = @"\\?\HID#VID_06CB&PID_CD40&Col01#7&1&0000#{378de44c-56ef-11d1-bc8c-00a0c91405dd}";
    private readonly SettingsTestFolder _settings = new();

    public void Dispose() => _settings.Dispose();

    /// <summary>A RAWINPUT: its header (type, size, device handle, wParam) and the device's block.</summary>
    private static byte[] Input(uint type, nint device, byte[] block)
    {
        int header = 8 + 2 * IntPtr.Size;
        var input = new byte[header + block.Length];
        BinaryPrimitives.WriteUInt32LittleEndian(input, type);
        BinaryPrimitives.WriteUInt32LittleEndian(input.AsSpan(4), (uint)input.Length);
        BinaryPrimitives.WriteInt64LittleEndian(input.AsSpan(8), device);
        block.CopyTo(input, header);
        return input;
    }

    /// <summary>RAWKEYBOARD: MakeCode, Flags, Reserved, VKey, Message, ExtraInformation.</summary>
    private static byte[] Key(ushort make, ushort flags, ushort vk)
    {
        var block = new byte[16];
        BinaryPrimitives.WriteUInt16LittleEndian(block, make);
        BinaryPrimitives.WriteUInt16LittleEndian(block.AsSpan(2), flags);
        BinaryPrimitives.WriteUInt16LittleEndian(block.AsSpan(6), vk);
        return block;
    }

    /// <summary>RAWMOUSE: usFlags, padding, usButtonFlags, usButtonData, ulRawButtons, lLastX, lLastY, extra.</summary>
    private static byte[] Move(ushort buttonFlags, short wheel, int dx, int dy, ushort flags = 0)
    {
        var block = new byte[24];
        BinaryPrimitives.WriteUInt16LittleEndian(block, flags);
        BinaryPrimitives.WriteUInt16LittleEndian(block.AsSpan(4), buttonFlags);
        BinaryPrimitives.WriteInt16LittleEndian(block.AsSpan(6), wheel);
        BinaryPrimitives.WriteInt32LittleEndian(block.AsSpan(12), dx);
        BinaryPrimitives.WriteInt32LittleEndian(block.AsSpan(16), dy);
        return block;
    }

    [Fact]
    public void EachListedKeyboardAndMouseIsARowOfItsOwn_TheAllMiceRowReadsEveryMouse_AndTheRowsReachTheTakeoverAndTheTouchpad()
    {
        var listed = new List<RawInputReader.Entry> { new(1, KeyboardPath, "Test keyboard", false), new(2, MousePath, "Test mouse", true) };
        var reader = new RawInputReader();
        using var discovery = new DeviceDiscovery();
        using var engine = new InputManager(discovery)
        {
            SweepsCommonRows = true, FindWinUsbKeyboards = () => null, FindTakenTouchpads = () => new(),
            RawInput = reader, FindRawInputDevices = () => listed,
        };
        engine.Poll();
        var keyboard = Assert.IsType<RawInputKeyboardDevice>(discovery.Find(SdlKeyboardWrapper.BuildGuid(KeyboardPath)));
        var mouse = Assert.IsType<RawInputMouseDevice>(discovery.Find(SdlKeyboardWrapper.BuildGuid(MousePath)));
        // The importer's all-mice id names the all-mice row.
        var allMice = Assert.IsType<RawInputMouseDevice>(discovery.Find(Guid.Parse(ImportBuilder.AllMiceGuid)));
        Assert.Equal(((ushort)0x046D, (ushort)0xC33C), (keyboard.VendorId, keyboard.ProductId));

        // Right Ctrl (E0 prefix) goes down; the mouse presses its left button, moves and scrolls a notch.
        reader.Dispatch(Input(1, 1, Key(0x1D, 0x02, 0x11)));
        reader.Dispatch(Input(0, 2, Move(0x0001 | 0x0400, 120, 5, -3)));
        // A move in absolute coordinates gives no speed.
        reader.Dispatch(Input(0, 2, Move(0, 0, 30000, 30000, flags: 1)));
        engine.Poll();
        var keys = engine.GetDeviceState(keyboard.InstanceGuid)!;
        Assert.True(keys.Buttons[0xA3] && keys.Buttons[0x11]);
        Assert.False(keys.Buttons[0xA2]);
        foreach (var row in new[] { mouse, allMice })
        {
            var state = engine.GetDeviceState(row.InstanceGuid)!;
            Assert.True(state.Buttons[0]);
            Assert.Equal((5, -3), (state.MouseRawDX, state.MouseRawDY));
            Assert.True(state.Axis[2] > PadForge.Common.Input.WinUsbKeyboards.WinUsbMouseDevice.AxisCenter);
        }

        // Released: the key and the button go up, in the row and in the all-mice row.
        reader.Dispatch(Input(1, 1, Key(0x1D, 0x03, 0x11)));
        reader.Dispatch(Input(0, 2, Move(0x0002, 0, 0, 0)));
        engine.Poll();
        Assert.False(engine.GetDeviceState(keyboard.InstanceGuid)!.Buttons[0x11]);
        Assert.False(engine.GetDeviceState(allMice.InstanceGuid)!.Buttons[0]);

        // The keyboard's HID path is what the Devices page's takeover offer reads.
        var ud = SettingsManager.FindDeviceByInstanceGuid(keyboard.InstanceGuid)!;
        const string node = @"USB\VID_046D&PID_C33C&MI_00\7&1A2B3C&0&0000";
        var offer = WinUsbKeyboardBinding.QueryOffer(ud.DevicePath, [new UsbNode(node, "HidUsb", 0x046D, 0xC33C, 0, null!)], p => p == KeyboardPath ? node : null);
        Assert.Equal(node, offer?.Bind is null ? null : offer.NodeId);

        // Hidden and kept by a slot, the mouse is a taken touchpad: its Raw Input row makes way for the touchpad's row.
        var mouseDevice = SettingsManager.FindDeviceByInstanceGuid(mouse.InstanceGuid)!;
        Assert.Equal(((int)SdlDeviceType.Mouse, MousePath), (mouseDevice.CapType, mouseDevice.DevicePath));
        mouseDevice.HidHideEnabled = true;
        SettingsManager.UserSettings.Items.Add(new UserSetting { InstanceGuid = mouse.InstanceGuid, MapTo = 0 });
        engine.FindTakenTouchpads = () => TakenTouchpads.Find(p => p == MousePath ? "mouse node" : null, _ => "touchpad node", _ => "touchpad path");
        engine.CaptureTouchpad = path => { engine.Touchpads.CaptureForTest(path); return true; };
        engine.RefreshDevices();
        engine.Poll();
        Assert.IsType<TouchpadMouseDevice>(discovery.Find(mouse.InstanceGuid));
        Assert.False(mouse.IsAttached);

        // The keyboard is unplugged: its row closes and is fed no more.
        listed.RemoveAt(0);
        engine.RefreshDevices();
        engine.Poll();
        Assert.Null(discovery.Find(keyboard.InstanceGuid));
        Assert.False(reader.Feeds(1, keyboard));
    }
}
