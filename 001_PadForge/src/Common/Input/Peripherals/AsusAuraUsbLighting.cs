namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Of the ASUS Aura USB family (declared nowhere; README, Peripheral lighting) only the helpers the
/// present families call around a request and its answer: clearing what is waiting, awaiting the
/// answer, and reading it as hidapi hands it over.
/// </summary>
internal static class AsusAuraUsbLighting
{
    /// <summary>At most this many waiting reports are read away by one <see cref="Clear"/>.</summary>
    internal const int ClearLimit = 64;

    /// <summary>Reads away the input reports already waiting, so the next read answers the next request.</summary>
    internal static void Clear(IHidReportChannel io, byte[] buffer)
    {
        for (int i = 0; i < ClearLimit && io.ReadInput(buffer, 0) > 0; i++) { }
    }

    /// <summary>Waits up to <paramref name="timeoutMs"/> for the device's answer; false when none came.</summary>
    internal static bool Await(IHidReportChannel io, byte[] buffer, int timeoutMs) => io.ReadInput(buffer, timeoutMs) > 0;

    /// <summary>
    /// A read report as hidapi hands it over: a leading zero report id is dropped (the rest moves
    /// one byte forward, the length kept); a numbered report is kept as it is.
    /// </summary>
    internal static byte[] AsHidapiRead(byte[] report)
    {
        if (report is not { Length: > 0 } || report[0] != 0) return report;
        var read = new byte[report.Length];
        report.AsSpan(1).CopyTo(read);
        return read;
    }
}
