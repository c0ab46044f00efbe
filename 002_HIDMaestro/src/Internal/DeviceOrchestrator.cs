using System.Diagnostics;

namespace HIDMaestro.Internal;

/// <summary>
/// Creates, tracks and removes the virtual devices of this process. This part carries its
/// diagnostic log: one line a step, written only while diagnostics are enabled.
/// </summary>
internal static partial class DeviceOrchestrator
{
    private static volatile bool s_diagEnabled;

    /// <summary>Whether diagnostic lines are written. Callers test it before building a costly line.</summary>
    internal static bool DiagEnabled
    {
        get => s_diagEnabled;
        set => s_diagEnabled = value;
    }

    /// <summary>Writes one diagnostic line to the trace listeners, when diagnostics are enabled.</summary>
    internal static void LogDiag(string message)
    {
        if (!s_diagEnabled) return;
        Trace.WriteLine("HIDMaestro: " + message);
    }
}
