using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace PadForge.Services;

/// <summary>
/// The Task Scheduler task that gives a taken device back when the app is not there to do it: registered
/// before a keyboard or mouse is bound, it starts a <see cref="GiveBackRun"/> every minute. While the app
/// that registered it runs, the app holds the task and each run steps down; once the app is gone (ended,
/// crashed, logged off), the next run gives the device back. Keeping the device deletes the task.
/// </summary>
internal static class GiveBackTask
{
    /// <summary>Set by tests: no task is registered, deleted or run.</summary>
    internal static bool OffLimitsForTest;

    private const string Folder = @"PadForge\";

    // The holds this process has taken, by task name. A hold is a named mutex, so it ends with the process.
    private static readonly Dictionary<string, Mutex> s_holds = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The task name for a bind id.</summary>
    internal static string NameFor(string bindId) => Folder + "GiveBack " + Hash(bindId);

    /// <summary>The pipe whose first instance is a run's turn at a task.</summary>
    internal static string RunPipeName(string task) => "PadForge.GiveBack.Run." + Hash(task);

    private static string HoldName(string task) => @"Local\PadForge.GiveBack.Hold." + Hash(task);

    private static string Hash(string text) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes((text ?? string.Empty).ToUpperInvariant())), 0, 8);

    /// <summary>Whether an app holds the task (it is running and gives the device back itself).</summary>
    internal static bool AnAppHolds(string task)
    {
        if (Mutex.TryOpenExisting(HoldName(task), out Mutex hold))
        {
            hold.Dispose();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Registers the give-back task for a keyboard or mouse bind and holds it for this app. False when the task
    /// could not be registered; the bind must not go ahead then.
    /// </summary>
    internal static bool RegisterKeyboard(string bindId, Action<string> log) => Register(GiveBackRun.PackageSwitch, bindId, log);

    /// <summary>
    /// Registers the give-back task for a touchpad taken for PadForge, by the instance id of its node, and
    /// holds it for this app; its run takes the touchpad's hide off and restarts the node. False when the
    /// task could not be registered; the touchpad must not be taken then.
    /// </summary>
    internal static bool RegisterTouchpad(string instanceId, Action<string> log) => Register(GiveBackRun.TouchpadSwitch, instanceId, log);

    private static bool Register(string runSwitch, string bindId, Action<string> log)
    {
        if (OffLimitsForTest || string.IsNullOrEmpty(bindId)) return false;
        string task = NameFor(bindId);
        Hold(task);

        string exe = Environment.ProcessPath;
        string run = $"\\\"{exe}\\\" {runSwitch} \\\"{bindId}\\\" \\\"{task}\\\"";
        int code = Schtasks($"/Create /F /TN \"{task}\" /SC MINUTE /MO 1 /RL HIGHEST /TR \"{run}\"");
        if (code != 0)
        {
            log?.Invoke($"give-back task {task} could not be registered ({code})");
            Release(task);
            return false;
        }
        log?.Invoke($"give-back task {task} registered for {bindId}");
        return true;
    }

    /// <summary>Deletes the give-back task of a bind id and lets go of this app's hold.</summary>
    internal static void Delete(string bindId, Action<string> log)
    {
        if (string.IsNullOrEmpty(bindId)) return;
        string task = NameFor(bindId);
        DeleteByName(task);
        log?.Invoke($"give-back task {task} deleted");
    }

    /// <summary>Deletes a task by its name.</summary>
    internal static void DeleteByName(string task)
    {
        if (OffLimitsForTest || string.IsNullOrEmpty(task)) return;
        Schtasks($"/Delete /F /TN \"{task}\"");
        Release(task);
    }

    /// <summary>Whether the task is still registered.</summary>
    internal static bool Stands(string task) =>
        !OffLimitsForTest && !string.IsNullOrEmpty(task) && Schtasks($"/Query /TN \"{task}\"") == 0;

    private static void Hold(string task)
    {
        lock (s_holds)
        {
            if (!s_holds.ContainsKey(task))
                s_holds[task] = new Mutex(false, HoldName(task));
        }
    }

    private static void Release(string task)
    {
        lock (s_holds)
        {
            if (s_holds.Remove(task, out Mutex hold))
                hold.Dispose();
        }
    }

    private static int Schtasks(string arguments)
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo("schtasks.exe", arguments)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            if (process == null) return -1;
            process.StandardOutput.ReadToEnd();
            process.StandardError.ReadToEnd();
            return process.WaitForExit(30_000) ? process.ExitCode : -1;
        }
        catch
        {
            return -1;
        }
    }
}
