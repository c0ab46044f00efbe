using Microsoft.Win32.SafeHandles;

namespace PadForge.Common.Input;

/// <summary>
/// The byte-level contract the headset protocols are written against: feature, input and
/// output report transfers on one HID device interface, plus its declared report lengths
/// and identification strings.
/// </summary>
internal interface IHidReportChannel : IDisposable
{
    /// <summary>Device-interface path the channel maps to.</summary>
    string Path { get; }

    /// <summary>
    /// True for a handle opened with <c>dwDesiredAccess == 0</c>, on which only the
    /// feature query paths can work.
    /// </summary>
    bool FeatureOnly { get; }

    /// <summary>
    /// Full report sizes from the device capabilities, counting the leading report ID byte. A zero
    /// length makes the concrete channel refuse every transfer of that kind.
    /// </summary>
    int InputReportLength { get; }
    int OutputReportLength { get; }
    int FeatureReportLength { get; }

    /// <summary>
    /// Byte 0 of a report carries its report ID.
    /// </summary>
    bool SetFeature(byte[] report);
    bool GetFeature(byte reportId, byte[] buffer);

    /// <summary>
    /// <see cref="GetFeature"/> with a transferred-byte count: non-positive when the
    /// transfer did not complete. This default cannot know the count and returns zero on
    /// a completed read.
    /// </summary>
    int GetFeatureCounted(byte reportId, byte[] buffer)
        => GetFeature(reportId, buffer) ? 0 : -1;

    /// <summary>
    /// Writes <paramref name="report"/> down the <em>output</em> report path —
    /// <c>WriteFile</c> on the hardware channel.
    /// </summary>
    bool WriteOutput(byte[] report, int timeoutMs = 1000);

    /// <summary>
    /// Writes <paramref name="report"/> as a HID <c>SET_REPORT(Output)</c> transfer. By
    /// default this falls back to <see cref="WriteOutput"/>.
    /// </summary>
    bool SetOutputReport(byte[] report)
        => WriteOutput(report);

    /// <summary>
    /// Reads one input report into the front of <paramref name="buffer"/> and returns the
    /// byte count (0 on a zero-length read or timeout, negative on failure).
    /// </summary>
    int ReadInput(byte[] buffer, int timeoutMs);

    /// <summary>
    /// The device's <c>HidD_GetManufacturerString</c>, or <see langword="null"/> when the
    /// channel cannot answer.
    /// </summary>
    string? ManufacturerString => null;

    /// <summary>The device's <c>HidD_GetProductString</c> (same null contract as <see cref="ManufacturerString"/>).</summary>
    string? ProductString => null;

    /// <summary>
    /// The device's <c>HidD_GetSerialNumberString</c> (same null contract as
    /// <see cref="ManufacturerString"/>).
    /// </summary>
    string? SerialNumber => null;
}
