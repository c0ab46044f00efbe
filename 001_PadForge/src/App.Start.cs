using System.Globalization;
using System.Windows;
using PadForge.Common;
using PadForge.Services;
using Strings = PadForge.Resources.Strings.Strings;

namespace PadForge
{
    public partial class App
    {
        /// <summary>
        /// The start: a give-back run (the process the scheduled give-back task starts) does its
        /// work and exits with no UI; otherwise the interface language is set and the main
        /// window is created, then shown, minimized, or left in the tray as its settings say.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            if (GiveBackRun.IsRun(e.Args))
            {
                Shutdown(GiveBackRun.Run(e.Args));
                return;
            }

            base.OnStartup(e);
            AccessibleNames.Start();
            ShutdownMode = ShutdownMode.OnMainWindowClose;

            // No file keeps a chosen language: the system's, as far as it is built in.
            Strings.ChangeCulture(LanguageCatalog.InterfaceCulture(CultureInfo.CurrentUICulture));

            // HIDMaestro offers no public sweep of a previous run's devices, so OrphanSweepTask
            // stays null and the window shows no start-up overlay.

            var window = new MainWindow();
            MainWindow = window;
            // Started to the tray the window stays hidden; its tray icon shows it.
            if (window.ShouldStartMinimizedToTray)
                return;
            if (window.ShouldStartMinimized)
                window.WindowState = WindowState.Minimized;
            window.Show();
        }

        /// <summary>
        /// Windows is logging off or shutting down: touchpads taken for PadForge go back now, and
        /// the window's close is a real exit rather than a hide to the tray.
        /// </summary>
        protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
        {
            if (MainWindow is PadForge.MainWindow window)
            {
                window.ReleaseTouchpadsForSessionEnd();
                window.PrepareForExit();
            }
            base.OnSessionEnding(e);
        }
    }
}
