using System;
using System.Diagnostics;
using System.IO;

namespace PadForge.Services;

/// <summary>
/// The Settings page's diagnostics logging switch: while it is on, the trace lines PadForge
/// writes (SdlDiagLog) also go to a log file in the logs folder.
/// </summary>
internal static class DiagnosticsLogControl
{
    private static readonly object s_lock = new();
    private static TextWriterTraceListener? s_listener;

    /// <summary>The folder the diagnostics log is written to.</summary>
    internal static string LogFolder { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PadForge", "Logs");

    /// <summary>The log file's path.</summary>
    internal static string LogPath => Path.Combine(LogFolder, "PadForge.log");

    /// <summary>Whether the log file is being written.</summary>
    internal static bool IsLogging { get { lock (s_lock) return s_listener != null; } }

    /// <summary>Starts or stops writing the log file as <paramref name="enabled"/> says.</summary>
    internal static void Apply(bool enabled)
    {
        lock (s_lock)
        {
            if (enabled == (s_listener != null)) return;
            if (enabled)
            {
                Directory.CreateDirectory(LogFolder);
                var writer = new StreamWriter(LogPath, append: true) { AutoFlush = true };
                s_listener = new TextWriterTraceListener(writer, "PadForgeDiagnostics");
                Trace.Listeners.Add(s_listener);
            }
            else
            {
                Trace.Listeners.Remove(s_listener!);
                s_listener!.Dispose();
                s_listener = null;
            }
        }
    }
}
