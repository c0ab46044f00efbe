using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Reads a LampArray's HID descriptors and checks that the reports we build for it match the
/// device's own parser.
///
/// <para>
/// Each call opens its own query-only handle and closes it again before returning, so the engine
/// can hold the device afterwards.
/// </para>
/// </summary>
internal sealed class LampArrayDescriptors : ILampArrayDescriptors
{
    /// <summary>
    /// Output in the HIDP_REPORT_TYPE enumeration; the feature report type comes from
    /// SonyHeadsetHid.
    /// </summary>
    private const int HidP_Output = 1;

    /// <summary>
    /// The HID Lighting and Illumination usage page. The three usages below are read from the
    /// attributes collection on this page.
    /// </summary>
    private const ushort LightingUsagePage = 0x59;
    private const ushort LampCountUsage = 0x03;
    private const ushort LampArrayKindUsage = 0x07;
    private const ushort MinUpdateIntervalUsage = 0x08;

    private readonly Func<string, SafeFileHandle?> _open;

    [DllImport("hid.dll", EntryPoint = "HidP_SetUsageValueArray")]
    private static extern uint HidP_SetUsageValueArray(
        int reportType, ushort usagePage, ushort linkCollection, ushort usage,
        byte[] usageValue, ushort usageValueByteLength, IntPtr preparsedData,
        [In, Out] byte[] report, uint reportLength);

    [DllImport("hid.dll", EntryPoint = "HidP_SetData")]
    private static extern uint HidP_SetData(
        int reportType, [In] HIDP_DATA[] dataList, ref uint dataLength, IntPtr preparsedData,
        [In, Out] byte[] report, uint reportLength);

    [DllImport("hid.dll", EntryPoint = "HidP_InitializeReportForID")]
    private static extern uint HidP_InitializeReportForID(
        int reportType, byte reportId, IntPtr preparsedData,
        [In, Out] byte[] report, uint reportLength);

    [DllImport("hid.dll", EntryPoint = "HidP_SetUsageValue")]
    private static extern uint HidP_SetUsageValue(
        int reportType, ushort usagePage, ushort linkCollection, ushort usage, uint usageValue,
        IntPtr preparsedData, [In, Out] byte[] report, uint reportLength);

    /// <summary>
    /// One entry of the data list passed to <c>HidP_SetData</c>.
    /// </summary>
    private struct HIDP_DATA
    {
        /// <summary>
        /// Field order and sizes follow the native HIDP_DATA. Reserved keeps RawValue at offset 4,
        /// so it must not be reordered or dropped.
        /// </summary>
        public ushort DataIndex;
        public ushort Reserved;
        public uint RawValue;
    }

    /// <summary>Opens devices with real <c>CreateFileW</c> and <c>dwDesiredAccess</c> 0, the documented
    /// "query information about a device" request.</summary>
    public LampArrayDescriptors() : this(null) { }

    /// <summary>
    /// The opener is a seam so a test can run without anything attached.
    /// </summary>
    internal LampArrayDescriptors(Func<string, SafeFileHandle?>? open)
    {
        // A null opener means the real CreateFileW open.
        _open = open ?? OpenCollection;
    }

    public LampArrayLayout? Read(string path, out string? rejection)
    {
        rejection = null;

        using var handle = OpenQueryOnly(path);
        if (handle == null)
            return null;

        var preparsed = IntPtr.Zero;
        try
        {
            if (!SonyHeadsetHid.HidD_GetPreparsedData(handle, out preparsed))
                return null;
            if (SonyHeadsetHid.HidP_GetCaps(preparsed, out var caps) != SonyHeadsetHid.HIDP_STATUS_SUCCESS)
                return null;

            var fields = new List<LampValueCap>();
            Add(fields, SonyHeadsetHid.GetValueCaps(SonyHeadsetHid.HidP_Feature, preparsed,
                caps.NumberFeatureValueCaps), output: false);
            Add(fields, SonyHeadsetHid.GetValueCaps(HidP_Output, preparsed, caps.NumberOutputValueCaps),
                output: true);

            var layout = LampArrayProtocol.CheckShape(fields, caps.FeatureReportByteLength, out rejection);
            if (layout == null)
            {
                // Adds the device's own fields to the reason CheckShape gave, so a refused device
                // can be diagnosed from the message alone.
                rejection += ". Its lighting fields: " + LampArrayProtocol.DescribeCaps(fields);
                return null;
            }

            // Our reports are tested against the parser built from the device's own collection.
            var parserEngine = preparsed;
            LampArrayProtocol.ParserBuild parse = (reportId, link, values) =>
                Build(parserEngine, layout.FeatureLength, reportId, link, values);
            rejection = LampArrayProtocol.CrossCheck(layout, parse);
            if (rejection != null)
                return null;

            var described = LampArrayProtocol.CheckDescriptions(layout, parse);
            var multi = LampArrayProtocol.CheckMulti(layout, fields, (reportId, link, set) =>
                BuildFields(parserEngine, layout.FeatureLength, reportId, link, set));

            // If CheckMulti fails, the id and link are zeroed so the layout no longer offers a
            // multi-update report the parser refused.
            return layout with
            {
                DescribesLamps = described,
                MultiId = multi ? layout.MultiId : (byte)0,
                MultiLink = multi ? layout.MultiLink : (ushort)0,
            };
        }
        catch
        {
            // Any exception ends as a null layout with no reason, even one thrown after CheckShape
            // had set a reason.
            rejection = null;
            return null;
        }
        finally
        {
            if (preparsed != IntPtr.Zero)
                SonyHeadsetHid.HidD_FreePreparsedData(preparsed);
        }
    }

    /// <summary>
    /// Parses the given attributes report with the device's own parser and checks that its lamp
    /// count, kind and minimum update interval agree with <paramref name="parsed"/>. Null when the
    /// device can't be opened or parsed, so a caller doesn't mistake that for evidence about the layout.
    /// </summary>
    public bool? AttributesAgree(
        string path, LampArrayLayout layout, byte[] report, LampArrayAttributes parsed)
    {
        // Missing arguments give false, not null, because null is kept for a device that can't be
        // opened or parsed.
        if (layout == null || report == null)
            return false;

        using var handle = OpenQueryOnly(path);
        if (handle == null)
            return null;

        var preparsed = IntPtr.Zero;
        try
        {
            if (!SonyHeadsetHid.HidD_GetPreparsedData(handle, out preparsed))
                return null;

            // HidP_GetUsageValue needs a buffer of exactly the feature length. A shorter report is
            // zero-padded and a longer one is cut. With FeatureLength 64, a 10-byte report gets 54
            // trailing zeros. A report of the right length is read in place.
            var bytes = report;
            if (bytes.Length != layout.FeatureLength)
            {
                bytes = new byte[layout.FeatureLength];
                Array.Copy(report, bytes, Math.Min(report.Length, bytes.Length));
            }

            var count = Value(preparsed, layout.AttributesLink,
                LampCountUsage, bytes);
            var kind = Value(preparsed, layout.AttributesLink,
                LampArrayKindUsage, bytes);
            var interval = Value(preparsed, layout.AttributesLink,
                MinUpdateIntervalUsage, bytes);

            // A usage the parser can't read gives null, which never equals a value, so the result
            // is false rather than null.
            return count == (uint)parsed.LampCount
                && kind == parsed.Kind
                && interval == parsed.MinUpdateIntervalUs;
        }
        catch
        {
            return null;
        }
        finally
        {
            if (preparsed != IntPtr.Zero)
                SonyHeadsetHid.HidD_FreePreparsedData(preparsed);
        }
    }

    /// <summary>
    /// The product string the device reports, or null if it reports nothing.
    /// </summary>
    public string? ProductName(string path)
    {
        using var handle = OpenQueryOnly(path);
        if (handle == null)
            return null;

        try
        {
            var text = VendorHidRuntime.ReadProductString(handle);
            // A whitespace-only product string counts as no name.
            return string.IsNullOrWhiteSpace(text) ? null : text;
        }
        catch
        {
            return null;
        }
    }

    private SafeFileHandle? OpenQueryOnly(string path)
    {
        if (string.IsNullOrEmpty(path))
            return null;

        // No handle at all while real HID access is refused.
        if (RealHidAccess.Refused)
            return null;

        var handle = _open(path);
        // The opener may return null or an invalid handle. An invalid one is disposed here so it
        // doesn't leak.
        if (handle is { IsInvalid: false })
            return handle;

        handle?.Dispose();
        return null;
    }

    /// <summary>
    /// Builds a feature report through the device's own parser, setting each usage's value in the
    /// given link collection. Null if the parser refuses any of it.
    /// </summary>
    private static byte[]? Build(
        IntPtr preparsed, int length, byte reportId,
        ushort link, IReadOnlyList<(ushort usage, uint value)> values)
    {
        var report = new byte[length];
        // This sets the report ID and every control to its initial value first, so the setters
        // only change the usages they are given.
        if (HidP_InitializeReportForID(
                SonyHeadsetHid.HidP_Feature, reportId, preparsed, report, (uint)report.Length)
            != SonyHeadsetHid.HIDP_STATUS_SUCCESS)
            return null;

        // The first usage the parser refuses discards the whole report.
        foreach (var (usage, value) in values)
        {
            if (HidP_SetUsageValue(
                    SonyHeadsetHid.HidP_Feature, LightingUsagePage, link, usage, value,
                    preparsed, report, (uint)report.Length)
                != SonyHeadsetHid.HIDP_STATUS_SUCCESS)
                return null;
        }

        return report;
    }

    /// <summary>
    /// <see cref="Build"/> with one value per field: an array of values, a raw write by data index,
    /// or the ordinary usage setter.
    /// </summary>
    private static byte[]? BuildFields(
        IntPtr preparsed, int length, byte reportId,
        ushort link, IReadOnlyList<LampArrayProtocol.ParserField> fields)
    {
        var report = new byte[length];
        if (HidP_InitializeReportForID(
                SonyHeadsetHid.HidP_Feature, reportId, preparsed, report, (uint)report.Length)
            != SonyHeadsetHid.HIDP_STATUS_SUCCESS)
            return null;

        foreach (var field in fields)
        {
            uint status;
            // An array takes precedence over a data index, and a data index over the usage setter.
            // A negative DataIndex means there is none.
            if (field.Array != null)
            {
                status = HidP_SetUsageValueArray(
                    SonyHeadsetHid.HidP_Feature, LightingUsagePage, link, field.Usage,
                    field.Array, (ushort)field.Array.Length,
                    preparsed, report, (uint)report.Length);
            }
            else if (field.DataIndex >= 0)
            {
                var data = new HIDP_DATA[] { new() { DataIndex = (ushort)field.DataIndex, RawValue = field.Value } };
                // In and out: the number of entries to set, written back by HidP_SetData.
                var count = 1u;
                status = HidP_SetData(
                    SonyHeadsetHid.HidP_Feature, data, ref count, preparsed, report, (uint)report.Length);
            }
            else
                status = HidP_SetUsageValue(
                    SonyHeadsetHid.HidP_Feature, LightingUsagePage, link, field.Usage,
                    field.Value, preparsed, report, (uint)report.Length);

            if (status != SonyHeadsetHid.HIDP_STATUS_SUCCESS)
                return null;
        }
        return report;
    }

    private static uint? Value(IntPtr preparsed, ushort link, ushort usage, byte[] report)
    {
        return SonyHeadsetHid.HidP_GetUsageValue(
                SonyHeadsetHid.HidP_Feature, LightingUsagePage, link, usage,
                out var value, preparsed, report, (uint)report.Length)
            == SonyHeadsetHid.HIDP_STATUS_SUCCESS
            ? value
            : null;
    }

    /// <summary>
    /// Real <c>CreateFileW</c> with <c>dwDesiredAccess</c> 0, the documented "query
    /// information about a device" request, which opens without touching the hardware.
    /// </summary>
    private static SafeFileHandle OpenCollection(string path)
    {
        // Access 0 with read and write sharing, so this open doesn't block other handles to the
        // device.
        return SonyHeadsetHid.CreateFile(path, 0u,
            SonyHeadsetHid.FILE_SHARE_READ | SonyHeadsetHid.FILE_SHARE_WRITE,
            IntPtr.Zero, SonyHeadsetHid.OPEN_EXISTING, 0u, IntPtr.Zero);
    }

    /// <summary>
    /// Folds one report's worth of descriptor caps into the flat field list the protocol speaks.
    /// </summary>
    private static void Add(List<LampValueCap> fields,
        SonyHeadsetHid.HIDP_VALUE_CAPS[] caps, bool output)
    {
        foreach (var cap in caps)
        {
            // A single usage is stored as a range of one, so every entry has both ends. DataIndex
            // is the first index of the range.
            fields.Add(new LampValueCap(
                output,
                cap.ReportID,
                cap.LinkCollection,
                cap.LinkUsagePage,
                cap.LinkUsage,
                cap.UsagePage,
                cap.UsageMin,
                cap.IsRange ? cap.UsageMax : cap.UsageMin,
                cap.BitSize,
                cap.ReportCount)
            {
                DataIndex = cap.DataIndexMin,
            });
        }
    }
}
