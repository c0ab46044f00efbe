using System.Runtime.InteropServices;
using static PadForge.Common.Input.SonyHeadsetHid;

namespace PadForge.Common.Input;

/// <summary>
/// The SetupAPI steps shared by the keyboards found as HID collections: the device path of an
/// enumerated interface, with its device node, and the container id that groups one keyboard's
/// collections.
/// </summary>
internal static class AnalogKeyboardHidRuntime
{
    /// <summary>DEVPKEY_Device_ContainerId.</summary>
    private static readonly DEVPROPKEY ContainerIdKey = new()
    {
        fmtid = new Guid(0x8c7ed206, 0x3f8a, 0x4827, 0xb3, 0xab, 0xae, 0x9e, 0x1f, 0xae, 0xfc, 0x6c),
        pid = 2,
    };

    private const uint DEVPROP_TYPE_GUID = 0x0000000D;
    private const int CR_SUCCESS = 0;

    [StructLayout(LayoutKind.Sequential)]
    private struct DEVPROPKEY
    {
        public Guid fmtid;
        public uint pid;
    }

    [DllImport("cfgmgr32.dll", EntryPoint = "CM_Get_DevNode_PropertyW", CharSet = CharSet.Unicode)]
    private static extern int CM_Get_DevNode_Property(uint devInst, in DEVPROPKEY propertyKey,
        out uint propertyType, out Guid buffer, ref uint bufferSize, uint flags);

    /// <summary>
    /// The device path of an enumerated interface, and its device node in
    /// <paramref name="devData"/>; empty when the detail cannot be read.
    /// </summary>
    public static string GetInterfacePath(IntPtr devInfo, ref SP_DEVICE_INTERFACE_DATA data, out SP_DEVINFO_DATA devData)
    {
        devData = new SP_DEVINFO_DATA { cbSize = Marshal.SizeOf<SP_DEVINFO_DATA>() };
        SetupDiGetDeviceInterfaceDetail(devInfo, ref data, IntPtr.Zero, 0, out int required, ref devData);
        if (required <= 0)
            return string.Empty;

        IntPtr detail = Marshal.AllocHGlobal(required);
        try
        {
            // SP_DEVICE_INTERFACE_DETAIL_DATA_W: cbSize is 8 on 64-bit and 6 on 32-bit, the path
            // follows at offset 4.
            Marshal.WriteInt32(detail, IntPtr.Size == 8 ? 8 : 6);
            if (!SetupDiGetDeviceInterfaceDetail(devInfo, ref data, detail, required, out _, ref devData))
                return string.Empty;
            return Marshal.PtrToStringUni(detail + 4) ?? string.Empty;
        }
        finally
        {
            Marshal.FreeHGlobal(detail);
        }
    }

    /// <summary>The container id of a device node, lowercase without braces; empty when it has none.</summary>
    public static string ContainerId(SP_DEVINFO_DATA devData)
    {
        try
        {
            uint size = (uint)Marshal.SizeOf<Guid>();
            if (CM_Get_DevNode_Property(devData.DevInst, in ContainerIdKey, out uint type, out Guid container,
                    ref size, 0) != CR_SUCCESS || type != DEVPROP_TYPE_GUID)
                return string.Empty;
            return container.ToString("D");
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }
}
