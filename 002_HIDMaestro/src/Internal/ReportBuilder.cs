namespace HIDMaestro.Internal;

/// <summary>
/// The input report a profile's controller is built into: the descriptor's first input report,
/// at the length its frames go out with (the report id byte included).
/// </summary>
internal sealed class ReportBuilder
{
    public ReportBuilder(HidReportMap map)
    {
        foreach (HidReportLayout report in map.Reports)
        {
            if (report.Kind != HidReportKind.Input) continue;
            InputReportByteSize = report.FrameBytes;
            return;
        }
    }

    /// <summary>The report's length in bytes, its id byte included; 0 when the descriptor declares no input report.</summary>
    public int InputReportByteSize { get; }
}
