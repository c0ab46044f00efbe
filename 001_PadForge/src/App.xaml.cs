using System.Windows;

namespace PadForge
{
    /// <summary>
    /// The program's start.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>Stops every virtual controller's output at once (set by MainWindow for the panic hotkey).</summary>
        public static Action? PanicQuiesce { get; set; }

        /// <summary>The start-up sweep of devices left by a previous run; MainWindow covers the UI until it ends.</summary>
        public static Task? OrphanSweepTask { get; set; }
    }
}
