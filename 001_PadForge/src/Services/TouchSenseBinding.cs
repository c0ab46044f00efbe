using System;
using System.Collections.Generic;
using Nefarius.Utilities.DeviceManagement.PnP;
using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;
using static PadForge.Common.Input.SonyHeadsetHid;

namespace PadForge.Services;

/// <summary>
/// Finds the TouchSense mice whose device interfaces are currently claimed by the
/// vendor USB driver, and checks whether a device declares a buzz output.
/// </summary>
internal static class TouchSenseBinding
{
    /// <summary>
    /// HIDP_REPORT_TYPE value for Output reports, passed to GetValueCaps.
    /// </summary>
    private const int HidP_Output = 1;

    internal static List<TouchSenseMouse> FindBound()
    {
        // Null means the bound set could not be read; an empty list means nothing qualifies.
        if (RealTouchSenseAccess.Refused)
            return null;
        var active = VendorUsbDriverInstaller.ActiveInterfacePaths(VendorUsbDriverInstaller.InterfaceGuid);
        return active == null ? null : BoundMice(active);
    }

    /// <summary>
    /// Maps claimed device-interface paths to TouchSense mice, keeping only paths that
    /// parse to a whole USB device whose VID/PID is a TouchSense mouse.
    /// </summary>
    internal static List<TouchSenseMouse> BoundMice(IEnumerable<string> interfacePaths)
    {
        var mice = new List<TouchSenseMouse>();
        // Unlike FindBound, null input yields an empty list, not null.
        if (interfacePaths == null)
            return mice;
        foreach (var p in interfacePaths)
        {
            // Paths are not deduplicated, so each qualifying path adds one entry.
            if (TryParseBoundPath(p, out var v, out var d) && TouchSenseProtocol.IsMouse(v, d))
                mice.Add(new TouchSenseMouse(p, v, d));
        }
        return mice;
    }

    /// <summary>
    /// Parses a device-interface path of the shape
    /// <c>\\?\&lt;enumerator&gt;#&lt;device&gt;#&lt;instance&gt;#...</c> into its VID/PID,
    /// accepting only a USB instance without an interface number. Anything else yields
    /// false with both IDs zero.
    /// </summary>
    internal static bool TryParseBoundPath(string path, out ushort vendorId, out ushort productId)
    {
        vendorId = 0; productId = 0;
        if (string.IsNullOrEmpty(path) || !path.StartsWith(@"\\?\", StringComparison.Ordinal))
            return false;
        var parts = path.Substring(4).Split('#');
        if (parts.Length < 3)
            return false;
        // A negative interface number means the path is the whole device, not one interface of a
        // composite device.
        if (VendorUsbDriverInstaller.TryParseUsbInstanceId(parts[0] + "\\" + parts[1] + "\\" + parts[2],
                out vendorId, out productId, out var mi) && mi < 0)
            return true;
        // The parser may have filled the IDs before the interface check failed, so they are reset
        // to keep the zero-on-false rule.
        vendorId = 0; productId = 0;
        return false;
    }

    /// <summary>
    /// <b>true</b> only when a live HID mouse collection of <paramref name="node"/>
    /// declares a buzz in its Output caps. Read failures (exclusive holder, no device)
    /// are a false.
    /// </summary>
    internal static bool NodeDeclaresBuzz(VendorUsbDriverInstaller.UsbNode node)
    {
        if (RealHidAccess.Refused)
            return false;
        try
        {
            return NodeDeclaresBuzz(node, HidCollectionRuntime.Enumerate(), ParentOf, ReadOutputCaps);
        }
        catch { return false; }
    }

    /// <summary>
    /// Testable core: a collection counts only when it is this node's mouse collection
    /// (matching VID/PID, Generic Desktop / Mouse) whose parent instance is the node,
    /// and its Output caps declare a buzz. Reader and parent lookup are injectable.
    /// </summary>
    internal static bool NodeDeclaresBuzz(VendorUsbDriverInstaller.UsbNode node,
        IReadOnlyList<HidCollectionInfo> collections, Func<string, string> parentOf,
        OutputCapsReader readCaps)
    {
        if (collections == null || parentOf == null || readCaps == null || string.IsNullOrEmpty(node.InstanceId))
            return false;
        foreach (var c in collections)
        {
            if (c == null || c.VendorId != node.Vid || c.ProductId != node.Pid
                || c.UsagePage != 1 || c.Usage != 2)
                continue; // not this node's Sony TSM mouse collection
            // Each collection has its own try, so one throwing sibling does not end the scan. Only
            // the parent check tells apart two mice with the same VID/PID.
            try
            {
                // The collection's parent decides membership.
                if (!string.Equals(parentOf(c.Path), node.InstanceId, StringComparison.OrdinalIgnoreCase))
                    continue;
                // The first matching collection that declares a buzz decides; the rest are not
                // read.
                if (readCaps(c.Path, out var buttons, out var values)
                    && TouchSenseProtocol.MouseCollectionDeclaresBuzz(c.UsagePage, c.Usage,
                        c.OutputReportLength, c.FeatureReportLength, buttons, values))
                    return true;
            }
            catch { /* unreadable sibling: cannot declare */ }
        }
        return false;
    }

    /// <summary>The parent instance ID of a HID interface path, PnP-mediated.</summary>
    internal static string ParentOf(string hidPath)
    {
        try
        {
            var id = PnPDevice.GetInstanceIdFromInterfaceId(hidPath);
            // A null result never equals the node's non-empty InstanceId, so the collection is
            // skipped.
            return string.IsNullOrEmpty(id) ? null
                : PnPDevice.GetDeviceByInstanceId(id).GetProperty<string>(DevicePropertyKey.Device_Parent);
        }
        catch { return null; }
    }

    /// <summary>Reads the Output button-cap count and Output value caps of a HID path.</summary>
    internal delegate bool OutputCapsReader(string path, out int buttons, out List<TouchSenseValueCap> values);

    /// <summary>
    /// Read-only preparsed-data read: the Output report's button-cap count plus every
    /// Output value cap. False when the device cannot be opened, its caps cannot be
    /// read, or fewer value caps come back than HIDP_CAPS announces.
    /// </summary>
    internal static bool ReadOutputCaps(string path, out int buttons, out List<TouchSenseValueCap> values)
    {
        buttons = 0;
        values = new List<TouchSenseValueCap>();
        if (RealHidAccess.Refused)
            return false;
        // Access 0 opens for query only, which is enough for preparsed data. Share mode 3 allows
        // read and write sharing, and creation mode 3 is OPEN_EXISTING.
        using (var h = CreateFile(path, 0, 3, System.IntPtr.Zero, 3, 0, System.IntPtr.Zero))
        {
            if (h.IsInvalid)
                return false;
            IntPtr pp = System.IntPtr.Zero;
            try
            {
                // A failed preparsed-data or caps read, or a count mismatch, is a
                // miss; there is no fallback path.
                if (!HidD_GetPreparsedData(h, out pp))
                    return false;
                // Anything but HIDP_STATUS_SUCCESS is a miss.
                if (HidP_GetCaps(pp, out var rc) != 0x110000u)
                    return false;
                buttons = rc.NumberOutputButtonCaps;
                foreach (var cap in GetValueCaps(HidP_Output, pp, rc.NumberOutputValueCaps))
                    values.Add(new TouchSenseValueCap(cap.ReportID, cap.UsagePage,
                        cap.IsRange ? (ushort)0 : cap.UsageMin, cap.BitSize, cap.ReportCount));
                // On a count mismatch, buttons and the partial values list are still set even
                // though false is returned.
                return values.Count == rc.NumberOutputValueCaps;
            }
            finally
            {
                if (pp != System.IntPtr.Zero) HidD_FreePreparsedData(pp);
            }
        }
    }
}
