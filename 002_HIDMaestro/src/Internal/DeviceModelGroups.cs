/*
 * Holds the device model's four optional field groups and checks the reports they describe against
 * a controller profile's HID report map. CheckFits gets or builds that map once, then passes each
 * input report and each live feature report through a local check of its report id, numbering and
 * byte length. The first mismatch throws a ProfileDefectException whose path names the offending
 * entry and field.
 */
using System.Collections.Generic;

namespace HIDMaestro.Internal;

// The device model's field groups, held together as one record.
internal sealed class DeviceModelGroups
{
    public ProtocolSpec? Protocol { get; set; }
    public StateBlockSpec? StateBlock { get; set; }
    public List<InputReportSpec>? InputReports { get; set; }
    public List<LiveFeatureReportSpec>? LiveFeatureReports { get; set; }
    /// <summary>
    /// An empty list still counts as present; only groups left null make IsEmpty true.
    /// </summary>
    public bool IsEmpty => Protocol == null && StateBlock == null
        && InputReports == null && LiveFeatureReports == null;

    /// <summary>
    /// Checks the reports these groups build against <paramref name="p"/>'s HID descriptor: each
    /// input report and live feature report is one the descriptor declares, numbered exactly when
    /// the descriptor numbers its reports, at the length it declares.
    /// </summary>
    public void CheckFits(ControllerProfile p)
    {
        HidReportMap map = p.GetOrBuildReportMap();
        void Fits(HidReportKind kind, string at, string? reportId, int size)
        {
            // -1 stands for no report id given, because 0 is rejected as an id.
            int id = -1;
            if (reportId is not null)
            {
                if (!ModelText.TryParseHex(reportId, out uint v) || v is 0 or > 0xFF)
                    throw new ProfileDefectException(at + ".reportId", $"\"{reportId}\" is not a report id from 0x01 to 0xFF.");
                id = (int)v;
            }
            // Example: the descriptor uses report ids but reportId is null, so id stays -1 and
            // true != false throws "is missing".
            if (map.UsesReportIds != id >= 0)
                throw new ProfileDefectException(at + ".reportId", map.UsesReportIds
                    ? "is missing: the HID descriptor numbers its reports."
                    : $"0x{id:X2}: the HID descriptor declares no report IDs.");
            // When there are no report ids, id is -1 here, so the lookup uses id 0.
            HidReportLayout? declared = map.Find(kind, (byte)Math.Max(id, 0));
            if (declared is null)
                throw new ProfileDefectException(at + ".reportId",
                    $"0x{Math.Max(id, 0):X2} is no {kind.ToString().ToLowerInvariant()} report the HID descriptor declares.");
            // The size must equal the declared frame length exactly.
            if (declared.FrameBytes != size)
                throw new ProfileDefectException(at + ".size",
                    $"{size}: the HID descriptor declares this report at {declared.FrameBytes} bytes.");
        }
        // A null list counts as zero entries, but a null entry inside a list throws.
        for (int i = 0; i < (InputReports?.Count ?? 0); i++)
        {
            InputReportSpec r = InputReports![i] ?? throw new ProfileDefectException($"$.inputReports[{i}]", "is null.");
            Fits(HidReportKind.Input, $"$.inputReports[{i}]", r.ReportId, r.Size);
        }
        for (int i = 0; i < (LiveFeatureReports?.Count ?? 0); i++)
        {
            LiveFeatureReportSpec r = LiveFeatureReports![i] ?? throw new ProfileDefectException($"$.liveFeatureReports[{i}]", "is null.");
            Fits(HidReportKind.Feature, $"$.liveFeatureReports[{i}]", r.ReportId, r.Size);
        }
    }
}
