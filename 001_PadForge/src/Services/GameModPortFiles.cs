using System.Globalization;
using System.IO;
using PadForge.Common.Input;

namespace PadForge.Services;

/// <summary>
/// The port files a game reads to find the bridge: the legacy fixed path and the per-user DSX file.
/// Nothing is written while the real DSX is running.
/// </summary>
internal static class GameModPortFiles
{
    /// <summary>
    /// This fixed path is always a write target, whatever the port.
    /// </summary>
    internal const string LegacyPath = "C:\\Temp\\DualSenseX\\DualSenseX_PortNumber.txt";

    /// <summary>
    /// When set, Write does nothing at all. WriteTo can still be called directly with other paths.
    /// </summary>
    internal static bool OffLimitsForTest;

    internal static string CurrentPath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DSX",
            "DSX_UDP_PortNumber.txt");

    internal static void Write(int port)
    {
        if (OffLimitsForTest) return;
        try
        {
            // Nothing is written while a DSX process other than this one is running.
            if (RealDsxRunning()) return;
            WriteTo(LegacyPath, CurrentPath, port);
        }
        catch
        {
        }
    }

    /// <summary>
    /// The legacy file is always written; the per-user file is only created for a non-default port,
    /// but an existing one is kept in step.
    /// </summary>
    internal static void WriteTo(string legacyPath, string currentPath, int port)
    {
        WriteOne(legacyPath, port, createWhenMissing: true);
        // With no per-user file, port 6969 writes only the legacy file. An existing per-user file
        // is updated for any port.
        WriteOne(currentPath, port, createWhenMissing: port != 6969);
    }

    private static void WriteOne(string path, int port, bool createWhenMissing)
    {
        // An IO or access failure on one file does not stop the other file from being written.
        try
        {
            if (File.Exists(path))
            {
                // A file that already holds the same number is left as is. Unreadable content is
                // overwritten.
                if (int.TryParse(File.ReadAllText(path).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture,
                        out var existing) && existing == port)
                    return;
            }
            else if (!createWhenMissing)
            {
                return;
            }

            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            File.WriteAllText(path, port.ToString(CultureInfo.InvariantCulture));
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }

    private static bool RealDsxRunning()
    {
        var processes = RunningProcessList.Read();
        // With no process list, DSX is treated as not running and the files are written.
        if (processes is null) return false;
        // The DsxStandIn process id is excluded, so only another process named DSX counts.
        uint self = (uint)DsxStandIn.ProcessId;
        foreach (var entry in processes)
            if (entry.Id != self && string.Equals(entry.Name, "DSX", StringComparison.OrdinalIgnoreCase))
                return true;
        return false;
    }
}
