using System;
using System.IO.Pipes;
using System.Threading;
using PadForge.Common;

namespace PadForge.Services;

/// <summary>
/// What the background run started by a <see cref="GiveBackTask"/> does.
///
/// It keeps trying for a while, and each answer is final on its own:
/// <list type="bullet">
/// <item><description><b>Done</b>: the touchpad is no longer hidden, or the package
///     binding is gone, and the task is deleted.</description></item>
/// <item><description><b>It needs another go</b>: the run tries again after a pause.</description></item>
/// <item><description><b>Nothing here ever answers</b>: on the last try, and only when HidHide
///     is not installed, the task is deleted as well.</description></item>
/// </list>
/// If an app holds the task, the run steps down (<see cref="GiveBackTask.AnAppHolds"/>).
/// </summary>
internal static class GiveBackRun
{
    internal const string TouchpadSwitch = "--give-back-touchpad";
    internal const string PackageSwitch = "--give-back-package";

    /// <summary>Pause between two tries.</summary>
    internal const int TryEveryMs = 5000;

    /// <summary>How long to keep tasking at it: 24 tries × 5s ≈ two minutes.</summary>
    internal const int Tries = 24;

    /// <summary>
    /// The run never lives past this length; the watchdog ends the process when it is reached.
    /// </summary>
    internal const int RunLimitMs = 240_000;

    internal static bool IsRun(string[] args)
    {
        // A run is exactly: switch, the id to work on (touchpad instance id or binding id), then
        // the task name.
        return args is { Length: 3 }
            && (args[0] == TouchpadSwitch || args[0] == PackageSwitch);
    }

    // The body is written against the seams so a test can hand it every answer.
    internal static int Run(string[] args, Seams seams = null)
    {
        // Only a real run arrives without seams; a test passing its own skips the off-limits guard
        // and the watchdog, which would end the test process.
        if (seams == null)
        {
            if (GiveBackTask.OffLimitsForTest)
                return 1;

            // The watchdog limits the body itself, so it is started first.
            StartWatchdog(args[2]);

            seams = new Seams();
        }

        string what = args[1];
        string task = args[2];

        try
        {
            Func<string, Attempt> attempt = args[0] == TouchpadSwitch
                ? seams.TakeHideOff
                : seams.RemovePackages;

            // Only one run works on a task at a time; a run that does not get its turn
            // stands down instead of going on.
            using (var turn = seams.OneAtATime(task))
            {
                // Another process holds the turn; stepping down counts as success, not failure.
                if (turn == null)
                    return 0;

                for (int i = 0; i < Tries; i++)
                {
                    // Checked on every try because the app may take over, or the task may be
                    // deleted, during the pause.
                    if (seams.AppHolds(task) || !seams.TaskStands(task))
                        return 0;
                    if (seams.UpdateInProgress())
                        return 1; // he works around an update, never in front of one

                    Attempt result = attempt(what);
                    // NothingAnswers ends the run only on the final try and only without HidHide
                    // installed; otherwise it is retried like TryAgain.
                    if (result == Attempt.Done
                        || (result == Attempt.NothingAnswers
                            && i == Tries - 1
                            && !seams.HidHideInstalled()))
                    {
                        // Nothing is left to do: remove the task from the scheduler.
                        if (!seams.AppHolds(task))
                            seams.DeleteTask(task);
                        return 0;
                    }

                    // No pause after the last try, so the run ends right away.
                    if (i + 1 < Tries)
                        seams.Wait(TryEveryMs, task);
                }

                // Out of tries: yielding to an app counts as success, anything else as failure.
                return seams.AppHolds(task) ? 0 : 1;
            }
        }
        catch
        {
            // A throw is judged like running out of tries.
            return seams.AppHolds(task) ? 0 : 1;
        }
    }

    internal static void WaitUnlessAnAppHolds(int ms, string task)
    {
        // Ends early the moment an app holds the task.
        for (int waited = 0; waited < ms && !GiveBackTask.AnAppHolds(task); waited += 100)
            Thread.Sleep(Math.Min(100, ms - waited));
    }

    private static Func<string, Attempt> NewHideTaker()
    {
        // Captured by the closure, so an owed restart survives between tries of one run.
        bool restartOwed = false;

        return id => TakeHideOffNow(
            id, ref restartOwed,
            node => Engine.Touchpads.TouchpadCapture.RestartForWindows(node).GetAwaiter().GetResult());
    }

    /// <summary>
    /// Withdraws the touchpad's blacklisting once. The restart it may
    /// trigger is remembered across tries in <paramref name="restartOwed"/>: a try that
    /// withdraws but whose restart does not answer is tried once more rather than read as
    /// a job done.
    /// </summary>
    internal static Attempt TakeHideOffNow(
        string instanceId, ref bool restartOwed, Func<string, bool> restart)
    {
        if (!HidHideController.TryProbe(out int probe))
        {
            // Only a probe result of 2 reads as nothing answering; every other failure is retried.
            return probe != 2
                ? Attempt.TryAgain
                : Attempt.NothingAnswers;
        }

        if (!HidHideController.RemoveFromBlacklist(new[] { instanceId }, out var withdrawn))
            return Attempt.TryAgain;
        // OR keeps a restart owed from an earlier try even when this try withdrew nothing.
        restartOwed |= withdrawn.Count > 0;

        if (restartOwed && !restart(instanceId))
            return Attempt.TryAgain;

        // Cleared only once the restart has answered.
        restartOwed = false;
        return Attempt.Done;
    }

    /// <summary>
    /// Withdraws the package bindings for the given binding id.
    /// </summary>
    private static Attempt RemovePackagesNow(string bindId)
    {
        return VendorUsbDriverInstaller.RemovePackagesBinding(bindId, _ => { }, null)
            ? Attempt.Done
            : Attempt.TryAgain;
    }

    // What one try came away with.
    internal enum Attempt { Done, TryAgain, NothingAnswers }

    // The turn is a first pipe instance: it belongs to the process holding it, so it is
    // released when that process ends, and a second run fails to create it and steps down.
    internal static IDisposable TakeTheTurn(string task)
    {
        try
        {
            return new NamedPipeServerStream(
                GiveBackTask.RunPipeName(task),
                PipeDirection.Out, 1,
                PipeTransmissionMode.Byte,
                PipeOptions.FirstPipeInstance);
        }
        catch
        {
            // Creation fails while another process holds the first instance; null means no turn.
            return null;
        }
    }

    private static void StartWatchdog(string task)
    {
        new Thread(() =>
        {
            // Background thread, so it never keeps a finished run alive; on timeout it ends the
            // process with the same exit rule.
            Thread.Sleep(RunLimitMs);
            Environment.Exit(GiveBackTask.AnAppHolds(task) ? 0 : 1);
        }) { IsBackground = true }.Start();
    }

    // What is between the run and the machine: the work above is written against these
    // so a test can hand it every moment of it.
    internal sealed class Seams
    {
        public Func<string, bool> AppHolds = GiveBackTask.AnAppHolds;
        public Func<string, bool> TaskStands = GiveBackTask.Stands;
        public Func<bool> UpdateInProgress = () => UpdateService.IsUpdateInProgress(Environment.ProcessPath);
        /// <summary>
        /// Each Seams builds a fresh taker, so no owed restart leaks between runs.
        /// </summary>
        public Func<string, GiveBackRun.Attempt> TakeHideOff = GiveBackRun.NewHideTaker();
        public Func<string, GiveBackRun.Attempt> RemovePackages = GiveBackRun.RemovePackagesNow;
        public Action<string> DeleteTask = GiveBackTask.DeleteByName;
        public Func<bool> HidHideInstalled = () => DriverInstaller.TryGetHidHideStatus(out _);
        public Action<int, string> Wait = GiveBackRun.WaitUnlessAnAppHolds;
        public Func<string, IDisposable> OneAtATime = GiveBackRun.TakeTheTurn;
    }
}
