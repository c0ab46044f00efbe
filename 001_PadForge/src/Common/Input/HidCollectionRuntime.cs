using System.Globalization;
using System.Runtime.InteropServices;

namespace PadForge.Common.Input;

/// <summary>
/// The walk over the machine's HID device interfaces that produces the present collections.
/// </summary>
internal static class HidCollectionRuntime
{
    private const uint CmGetDeviceInterfaceListPresent = 0;
    private const uint CrSuccess = 0;
    private const uint CrBufferSmall = 0x1A;

    [DllImport("cfgmgr32.dll", EntryPoint = "CM_Get_Device_Interface_List_SizeW", CharSet = CharSet.Unicode)]
    private static extern uint CM_Get_Device_Interface_List_Size(out uint length, ref Guid interfaceClass, string? deviceId, uint flags);

    [DllImport("cfgmgr32.dll", EntryPoint = "CM_Get_Device_Interface_ListW", CharSet = CharSet.Unicode)]
    private static extern uint CM_Get_Device_Interface_List(ref Guid interfaceClass, string? deviceId, char[] buffer, uint length, uint flags);

    /// <summary>Every present HID collection that answers; empty where the walk cannot be made.</summary>
    internal static IReadOnlyList<HidCollectionInfo> Enumerate()
    {
        if (RealHidAccess.Refused || !OperatingSystem.IsWindows()) return Array.Empty<HidCollectionInfo>();
        try { return Walk(InterfacePaths(), Read); }
        catch (Exception) { return Array.Empty<HidCollectionInfo>(); }
    }

    /// <summary>Reads each path; a path that does not answer is left out, and a path is listed once.</summary>
    internal static IReadOnlyList<HidCollectionInfo> Walk(IEnumerable<string> paths, Func<string, HidCollectionInfo?> read)
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var found = new List<HidCollectionInfo>();
        foreach (var path in paths)
        {
            if (string.IsNullOrEmpty(path) || !seen.Add(path)) continue;
            HidCollectionInfo? info;
            try { info = read(path); }
            catch (Exception) { info = null; }
            if (info != null) found.Add(info);
        }
        return found;
    }

    /// <summary>The USB interface number a path names (<c>&amp;mi_XX</c>), or -1.</summary>
    internal static int InterfaceOf(string path)
    {
        var at = path.IndexOf("&mi_", StringComparison.OrdinalIgnoreCase);
        return at >= 0 && at + 6 <= path.Length
            && int.TryParse(path.AsSpan(at + 4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var mi)
            ? mi : -1;
    }

    /// <summary>
    /// Windows opens the system keyboards and mice (generic desktop page, usages 6 and 2)
    /// exclusively for itself.
    /// </summary>
    internal static bool HeldByWindows(ushort usagePage, ushort usage) => usagePage == 0x01 && (usage == 0x02 || usage == 0x06);

    private static List<string> InterfacePaths()
    {
        SonyHeadsetHid.HidD_GetHidGuid(out var hid);
        for (var tries = 0; tries < 3; tries++)
        {
            if (CM_Get_Device_Interface_List_Size(out var length, ref hid, null, CmGetDeviceInterfaceListPresent) != CrSuccess)
                return [];
            var buffer = new char[length];
            var result = CM_Get_Device_Interface_List(ref hid, null, buffer, length, CmGetDeviceInterfaceListPresent);
            // A device that arrives between the two calls makes the list longer; ask again.
            if (result == CrBufferSmall) continue;
            if (result != CrSuccess) return [];
            return new string(buffer).Split('\0', StringSplitOptions.RemoveEmptyEntries).ToList();
        }
        return [];
    }

    private static HidCollectionInfo? Read(string path)
    {
        // Access 0 asks nothing of the device and is granted even where Windows holds it.
        using var handle = SonyHeadsetHid.CreateFile(path, 0, 3, IntPtr.Zero, 3, 0, IntPtr.Zero);
        if (handle.IsInvalid) return null;
        var attributes = new SonyHeadsetHid.HIDD_ATTRIBUTES { Size = Marshal.SizeOf<SonyHeadsetHid.HIDD_ATTRIBUTES>() };
        if (!SonyHeadsetHid.HidD_GetAttributes(handle, ref attributes)) return null;
        if (!SonyHeadsetHid.HidD_GetPreparsedData(handle, out var preparsed)) return null;
        try
        {
            if (SonyHeadsetHid.HidP_GetCaps(preparsed, out var caps) != 0x00110000) return null; // HIDP_STATUS_SUCCESS
            return new HidCollectionInfo
            {
                Path = path,
                VendorId = attributes.VendorID,
                ProductId = attributes.ProductID,
                UsagePage = caps.UsagePage,
                Usage = caps.Usage,
                InterfaceNumber = InterfaceOf(path),
                InputReportLength = caps.InputReportByteLength,
                OutputReportLength = caps.OutputReportByteLength,
                FeatureReportLength = caps.FeatureReportByteLength,
                WindowsHolds = HeldByWindows(caps.UsagePage, caps.Usage),
            };
        }
        finally { SonyHeadsetHid.HidD_FreePreparsedData(preparsed); }
    }
}
