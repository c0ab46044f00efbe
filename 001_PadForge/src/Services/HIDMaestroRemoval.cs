/*
 * Provides removal of the HIDMAESTRO driver: it checks the driver store for the package, previews
 * or runs the uninstall, logs the resulting report, and turns it into a status message. Preview
 * and Run build the options from one flag, then call the matching replaceable delegate when it is
 * set and the library otherwise. Run invokes the caller's stop callback before removal starts. Log
 * and StatusLine only read the report they are given.
 */
using System;
using System.IO;
using System.Linq;
using HIDMaestro;
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Resources;
using Strings = PadForge.Resources.Strings;

namespace PadForge.Services;

internal static class HIDMaestroRemoval
{
    /// <summary>
    /// When set, replaces the library preview call; RunSeam is separate, so each path can be
    /// swapped independently.
    /// </summary>
    internal static Func<HMUninstallOptions, HMUninstallReport>? PreviewSeam;
    internal static Func<HMUninstallOptions, HMUninstallReport>? RunSeam;

    /// <summary>Whether the HIDMAESTRO driver package is present in the system driver store.</summary>
    internal static bool IsDriverInstalled()
    {
        // Any exception from the folder lookup or enumeration makes the check report the package
        // as absent.
        try
        {
            string repository = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.System),
                "DriverStore", "FileRepository");
            // The existence check comes first; at least one subfolder whose name starts with
            // "hidmaestro.inf_" must match.
            return Directory.Exists(repository) &&
                Directory.EnumerateDirectories(repository, "hidmaestro.inf_*").Any();
        }
        catch
        {
            return false;
        }
    }

    internal static HMUninstallReport Preview(bool includeUsbip)
    {
        var options = new HMUninstallOptions { IncludeUsbip = includeUsbip };
        return PreviewSeam is { } seam
            ? seam(options)
            : HMUninstall.Preview(options);
    }

    internal static HMUninstallReport Run(bool includeUsbip, Action? stopEngine)
    {
        // The callback runs before removal begins; a null callback is skipped.
        stopEngine?.Invoke();
        var options = new HMUninstallOptions { IncludeUsbip = includeUsbip };
        return RunSeam is { } seam
            ? seam(options)
            : HMaestroVirtualController.RemoveHIDMaestro(options);
    }

    internal static void Log(HMUninstallReport? report)
    {
        // A null report writes nothing.
        if (report is null) return;

        SdlDiagLog.WriteLine(
            $"HIDMAESTRO removal {(report.IsPreview ? "preview" : "run")}: {report.Status}, {report.Entries.Count} item(s)");
        foreach (HMRunningProgram program in report.RunningPrograms)
            SdlDiagLog.WriteLine($"HIDMAESTRO removal blocked by {program}");
        foreach (HMUninstallEntry entry in report.Entries)
            SdlDiagLog.WriteLine($"HIDMAESTRO removal {entry}");
    }

    /// <summary>
    /// Any status not listed gets the failure text; Blocked lists short program names, such as
    /// "a.exe, b.exe".
    /// </summary>
    internal static string StatusLine(HMUninstallReport report) => report.Status switch
    {
        HMUninstallStatus.Removed => Strings.Strings.Instance.Status_HIDMaestroRemoved,
        HMUninstallStatus.RestartRequired => Strings.Strings.Instance.Status_HIDMaestroRemovedRestart,
        HMUninstallStatus.Blocked => string.Format(Strings.Strings.Instance.Status_HIDMaestroRemovalBlocked_Format,
            string.Join(", ", report.RunningPrograms.Select(p => ProgramName(p)))),
        _ => Strings.Strings.Instance.Status_HIDMaestroRemovalFailed,
    };

    internal static string ProgramName(HMRunningProgram program, bool fullPath = false)
    {
        // With an image path, only the file name is returned unless fullPath is set; otherwise the
        // process id is shown, or "?" when it is zero or negative.
        if (!string.IsNullOrEmpty(program.ImagePath))
            return fullPath ? program.ImagePath : Path.GetFileName(program.ImagePath);
        return string.Format(Strings.Strings.Instance.HIDMaestroUninstall_Process_Format,
            program.ProcessId > 0 ? program.ProcessId.ToString(System.Globalization.CultureInfo.CurrentCulture) : "?");
    }
}
