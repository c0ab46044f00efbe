using System.Collections.Generic;

namespace HIDMaestro.Internal;

// The device model's field groups, held together as one record.
public sealed class DeviceModelGroups
{
    public ProtocolSpec? Protocol { get; set; }
    public StateBlockSpec? StateBlock { get; set; }
    public List<InputReportSpec>? InputReports { get; set; }
    public List<LiveFeatureReportSpec>? LiveFeatureReports { get; set; }
    /// <summary>
    /// An empty list still counts as present. The record is empty only when all four groups are
    /// null.
    /// </summary>
    public bool IsEmpty => Protocol == null && StateBlock == null
        && InputReports == null && LiveFeatureReports == null;
}
