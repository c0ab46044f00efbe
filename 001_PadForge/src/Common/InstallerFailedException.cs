using System.Text.Json;

namespace PadForge.Common
{
    /// <summary>
    /// An installer failed with an exit code, did not finish in time,
    /// or could not be tracked.
    /// </summary>
    public sealed class InstallerFailedException : System.Exception
    {
        /// <summary>
        /// Exit code, or <c>0</c> on the two paths that never had one:
        /// a watchdog timeout, and an installer the system launched on its
        /// own without handing back a process to follow.
        /// </summary>
        public int ExitCode { get; }

        /// <summary>
        /// The installer did not finish in time, so it has no exit code.
        /// </summary>
        public bool TimedOut { get; }

        /// <summary>
        /// The launch never returned a process PadForge could follow,
        /// so its exit code never reached PadForge.
        /// </summary>
        public bool NotTracked { get; }

        /// <summary>
        /// PadForge never heard how the installer ended: it either timed out
        /// or was not tracked.
        /// </summary>
        public bool OutcomeUnknown
        {
            get { return TimedOut || NotTracked; }
        }

        /// <summary>
        /// The user cancelled the installation.
        ///
        /// 1602 is Windows' user-cancelled installation code. Only a known
        /// exit code counts.
        /// </summary>
        public bool UserCanceled
        {
            // Timeout and untracked runs leave ExitCode at 0. This guard keeps the answer tied to
            // an exit code that actually arrived.
            get { return !OutcomeUnknown && ExitCode == 1602; }
        }

        /// <summary>
        /// An exit code of 0 passed here looks the same in ExitCode as a missing one. Use
        /// OutcomeUnknown to tell them apart.
        /// </summary>
        public InstallerFailedException(int exitCode)
            : base($"The installer exited with code {exitCode}.")
        {
            ExitCode = exitCode;
        }

        /// <summary>
        /// The parameterless form always means a timeout: TimedOut is true and ExitCode stays 0.
        /// </summary>
        public InstallerFailedException()
            : base("The installer did not finish in time.")
        {
            TimedOut = true;
        }

        /// <summary>
        /// Private, so it is reached only through Untracked. TimedOut stays false and ExitCode
        /// stays 0.
        /// </summary>
        private InstallerFailedException(string message, bool notTracked)
            : base(message)
        {
            NotTracked = notTracked;
        }

        /// <summary>
        /// For an installer Windows started without a process to follow,
        /// so its exit code never arrived.
        /// </summary>
        public static InstallerFailedException Untracked()
        {
            return new InstallerFailedException(
                "Windows started the installer without a process to follow.",
                notTracked: true);
        }

        /// <summary>
        /// The run ended and no exit code came back: untracked when
        /// <paramref name="notTracked"/> is set, otherwise timed out.
        /// </summary>
        internal static InstallerFailedException NoExitCode(bool notTracked)
        {
            // Every instance sets at most one of TimedOut and NotTracked, so OutcomeUnknown never
            // reflects both at once.
            return notTracked
                ? Untracked()
                : new InstallerFailedException();
        }
    }
}
