using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using PadForge.Common;
using PadForge.Services;
using Strings = PadForge.Resources.Strings.Strings;

namespace PadForge
{
    public partial class App
    {
        /// <summary>Held while this process runs: a second launch finds it taken.</summary>
        private static Mutex? s_singleInstance;

        private readonly UnexpectedErrorReports _errors = new();

        /// <summary>
        /// The start: a give-back run (the process the scheduled give-back task starts) does its
        /// work and exits with no UI; a second launch says PadForge is already running and exits;
        /// otherwise the error reports and the interface language are set up and the main window
        /// is created, then shown, minimized, or left in the tray as its settings say.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            if (GiveBackRun.IsRun(e.Args))
            {
                Shutdown(GiveBackRun.Run(e.Args));
                return;
            }

            base.OnStartup(e);
            // The system's language, as far as it is built in; the main window's settings load
            // switches to the stored language when one is chosen.
            Strings.ChangeCulture(LanguageCatalog.InterfaceCulture(CultureInfo.CurrentUICulture));

            // One PadForge a session: a second one would build a second engine, tray icon and
            // game-mod listener.
            s_singleInstance = new Mutex(true, @"Local\PadForge.SingleInstance", out bool first);
            if (!first)
            {
                MessageBox.Show(Strings.Instance.App_AlreadyRunning, Strings.Instance.Common_PadForge,
                    MessageBoxButton.OK, MessageBoxImage.Information);
                Shutdown();
                return;
            }
            DispatcherUnhandledException += OnUnexpectedError;
            AppDomain.CurrentDomain.UnhandledException += OnFatalError;

            AccessibleNames.Start();
            UiLanguage.Start();
            ShutdownMode = ShutdownMode.OnMainWindowClose;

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
        /// An exception a UI handler let through: the program keeps running and says so, one
        /// message at a time (<see cref="UnexpectedErrorReports"/>); each is written to the
        /// diagnostics log.
        /// </summary>
        private void OnUnexpectedError(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            Trace.WriteLine("Unexpected error: " + e.Exception, "PadForge");
            if (_errors.Admit(e.Exception, DateTime.UtcNow) is not { } text)
                return;
            try
            {
                MessageBox.Show(text, Strings.Instance.App_Error, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                _errors.Closed(DateTime.UtcNow);
            }
        }

        /// <summary>An exception off the UI thread, which ends the process: it is said before it does.</summary>
        private static void OnFatalError(object sender, UnhandledExceptionEventArgs e)
        {
            Trace.WriteLine("Fatal error: " + e.ExceptionObject, "PadForge");
            MessageBox.Show(e.ExceptionObject is Exception ex ? UnexpectedErrorReports.Describe(ex) : e.ExceptionObject?.ToString(),
                Strings.Instance.App_FatalError, MessageBoxButton.OK, MessageBoxImage.Error);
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
