using System;
using System.Globalization;
using System.Runtime.InteropServices;
using PadForge.Engine;

namespace PadForge.Common.Input;

/// <summary>
/// What a controller's IDs and SDL path say about its link: the Nintendo IDs that mean Bluetooth,
/// and the XInput slot behind an SDL XInput path; and the drop of a Bluetooth link.
/// </summary>
internal static class BluetoothLinkHelper
{
    /// <summary>
    /// Test-only. When armed, no Bluetooth device is opened. Never set by production code.
    /// </summary>
    internal static bool OffLimitsForTest;

    private const ushort NintendoVid = 0x057E;

    /// <summary>The path SDL gives a controller it reads through XInput: the prefix and the slot.</summary>
    private const string XInputPathPrefix = "XInput#";

    /// <summary>
    /// A left or right Joy-Con, which reach a PC only over Bluetooth, or the pair SDL joins from
    /// the two.
    /// </summary>
    internal static bool IsJoyConPair(ushort vendorId, ushort productId)
        => vendorId == NintendoVid && productId is 0x2006 or 0x2007 or 0x2008;

    /// <summary>
    /// A Switch 2 controller: the left and right Joy-Con 2, the Pro Controller 2 and the GameCube
    /// controller.
    /// </summary>
    internal static bool IsSwitch2(ushort vendorId, ushort productId)
        => vendorId == NintendoVid && productId is 0x2066 or 0x2067 or 0x2069 or 0x2073;

    /// <summary>
    /// The XInput slot of an SDL XInput path such as "XInput#2"; false for any other path.
    /// </summary>
    internal static bool TryParseXInputSlot(string path, out uint slot)
    {
        slot = 0;
        return path != null
            && path.StartsWith(XInputPathPrefix, StringComparison.OrdinalIgnoreCase)
            && uint.TryParse(path.AsSpan(XInputPathPrefix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out slot);
    }

    /// <summary>IOCTL_BTH_DISCONNECT_DEVICE: a Bluetooth radio drops the link to the address it is given.</summary>
    private const uint IoctlBthDisconnectDevice = 0x41000C;

    [StructLayout(LayoutKind.Sequential)]
    private struct BluetoothFindRadioParams { public int Size; }

    [DllImport("bthprops.cpl", SetLastError = true)]
    private static extern nint BluetoothFindFirstRadio(ref BluetoothFindRadioParams search, out nint radio);

    [DllImport("bthprops.cpl", SetLastError = true)]
    private static extern bool BluetoothFindNextRadio(nint find, out nint radio);

    [DllImport("bthprops.cpl")]
    private static extern bool BluetoothFindRadioClose(nint find);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool DeviceIoControl(nint device, uint code, ref ulong address, int size, nint output, int outputSize, out int returned, nint overlapped);

    [DllImport("kernel32.dll")]
    private static extern bool CloseHandle(nint handle);

    /// <summary>
    /// Drops the Bluetooth link of the pad behind <paramref name="device"/>'s path, asking each of
    /// the computer's radios; false when the pad has no Bluetooth address (a wired pad) or no
    /// radio dropped it.
    /// </summary>
    internal static bool Disconnect(SdlDeviceWrapper device)
    {
        if (!OperatingSystem.IsWindows() || OffLimitsForTest) return false;
        var (address, _) = BluetoothFirmwareService.AddressOf(device.SdlDevicePath, device.VendorId, device.ProductId);
        if (address == 0) return false;
        var search = new BluetoothFindRadioParams { Size = Marshal.SizeOf<BluetoothFindRadioParams>() };
        nint find = BluetoothFindFirstRadio(ref search, out var radio);
        if (find == 0) return false;
        bool dropped = false;
        do
        {
            dropped |= DeviceIoControl(radio, IoctlBthDisconnectDevice, ref address, sizeof(ulong), 0, 0, out _, 0);
            CloseHandle(radio);
        } while (!dropped && BluetoothFindNextRadio(find, out radio));
        BluetoothFindRadioClose(find);
        if (!dropped) SdlDiagLog.WriteLine($"Bluetooth: no radio dropped {device.Name}");
        return dropped;
    }
}
