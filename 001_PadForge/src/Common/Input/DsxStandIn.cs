using System.Diagnostics;
using System.IO;

namespace PadForge.Common.Input;

/// <summary>
/// The DSX presence that makes DualSense Y stand down while the game mod receiver holds its
/// port: a process named DSX, started and stopped with the receiver. The process does nothing:
/// it is a copy of the system's <c>find</c> program reading an input that this program holds open
/// and never writes, so it also ends when this program does.
/// </summary>
internal static class DsxStandIn
{
    private static readonly object s_lock = new();
    private static Process? s_process;

    /// <summary>The stand-in's process id, 0 while it is not running.</summary>
    internal static int ProcessId
    {
        get
        {
            lock (s_lock)
                return Running() ? s_process!.Id : 0;
        }
    }

    /// <summary>Starts the presence; does nothing when it is already running. A failure leaves it
    /// stopped and the receiver running without it.</summary>
    internal static void Start()
    {
        lock (s_lock)
        {
            if (Running())
                return;
            s_process?.Dispose();
            s_process = null;
            try
            {
                // find needs a string to look for; it then reads its input until that ends.
                var info = new ProcessStartInfo(Image(), "\"DSX\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardInput = true,
                };
                s_process = Process.Start(info);
            }
            catch (Exception)
            {
                s_process = null;
            }
        }
    }

    /// <summary>Ends the presence, if it is running.</summary>
    internal static void Stop()
    {
        lock (s_lock)
        {
            if (s_process == null)
                return;
            try
            {
                if (!s_process.HasExited)
                    s_process.Kill();
            }
            catch (Exception)
            {
                // Already gone, or no longer ours to end.
            }
            s_process.Dispose();
            s_process = null;
        }
    }

    private static bool Running()
    {
        try { return s_process != null && !s_process.HasExited; }
        catch (Exception) { return false; }
    }

    /// <summary>DSX.exe in this user's PadForge folder, copied from the system's find program the
    /// first time it is needed.</summary>
    private static string Image()
    {
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "PadForge", "DsxStandIn");
        string image = Path.Combine(folder, "DSX.exe");
        if (!File.Exists(image))
        {
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(Environment.SystemDirectory, "find.exe"), image);
        }
        return image;
    }
}
