using System.Diagnostics;

namespace PadForge.Engine;

/// <summary>The engine's diagnostics log: one time-stamped line a message, to the trace listeners.</summary>
public static class SdlDiagLog
{
    public static void WriteLine(string message) =>
        Trace.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {message}", "PadForge");
}
