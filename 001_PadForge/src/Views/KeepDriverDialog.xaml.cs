using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using Wpf.Ui.Controls;

namespace PadForge.Views
{
    /// <summary>
    /// Modal keep-or-give-back prompt shown after an emulated/mapped device's
    /// virtual driver comes up, so a misbehaving driver can be rolled back
    /// before it is committed. The driver is only kept when the user
    /// confirms with Keep before the countdown runs out; closing the prompt
    /// any other way, or letting the timeout pass, gives it back.
    /// <paramref name="mouse"/> / <paramref name="touchpad"/> select the
    /// title and message wording.
    /// </summary>
    public partial class KeepDriverDialog : FluentWindow
    {
        private readonly DispatcherTimer _timer;
        private readonly int _seconds;
        private long _deadline;     // Stopwatch timestamp of the timeout, set at arm time
        private int _remaining;
        private bool _kept;

        private KeepDriverDialog(string deviceName, int seconds, bool mouse, bool touchpad)
        {
            InitializeComponent();
            // DragMove throws when the left button is no longer down, so the exception is
            // swallowed rather than crashing the prompt.
            MouseLeftButtonDown += (_, __) => { try { DragMove(); } catch { } };
            Title = touchpad ? PadForge.Resources.Strings.Strings.Instance.Devices_TouchpadKeepTitle
                : mouse ? PadForge.Resources.Strings.Strings.Instance.Devices_DriverKeepTitle_Mouse
                : PadForge.Resources.Strings.Strings.Instance.Devices_DriverKeepTitle;
            TitleText.Text = Title;
            MessageText.Text = string.Format(touchpad
                    ? PadForge.Resources.Strings.Strings.Instance.Devices_TouchpadKeepMessage_Format
                    : mouse ? PadForge.Resources.Strings.Strings.Instance.Devices_DriverKeepMessage_Mouse_Format
                            : PadForge.Resources.Strings.Strings.Instance.Devices_DriverKeepMessage_Format,
                deviceName);
            // Clamp so a 0 would not close the prompt the instant it was shown.
            _seconds = System.Math.Max(1, seconds);
            _remaining = _seconds;
            ShowRemaining();
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
            _timer.Tick += (_, _) =>
            {
                // Reading the clock instead of decrementing per tick keeps late or merged ticks
                // from stretching the countdown.
                _remaining = RemainingAt(_deadline, Stopwatch.GetTimestamp());
                // Closing here leaves _kept false, so a timeout gives the driver back.
                if (_remaining <= 0) { _timer.Stop(); Close(); return; }
                ShowRemaining();
            };
            Loaded += (_, _) =>
            {
                // Default focus on the give-back button so an Enter keypress reverts rather than keeping.
                GiveBackButton.Focus();
                // The deadline is set only once the window is loaded, so the full time counts from
                // when the prompt is visible. Until then _deadline is 0 and RemainingAt reports 0.
                _deadline = Stopwatch.GetTimestamp() + _seconds * Stopwatch.Frequency;
                _timer.Start();
            };
            // This stops the timer however the window closes, so no Tick fires after the window
            // has closed.
            Closed += (_, _) => _timer.Stop();
        }

        /// <summary>
        /// Show the prompt and return true when the driver is kept, false when it
        /// is given back. <paramref name="mouse"/> / <paramref name="touchpad"/>
        /// select the wording; <paramref name="touchpad"/> takes precedence.
        /// </summary>
        public static bool Show(Window owner, string deviceName, int seconds,
            bool mouse = false, bool touchpad = false)
        {
            var dlg = new KeepDriverDialog(deviceName, seconds, mouse, touchpad);
            // CenterOwner needs an owner, so without one the prompt centres on the screen.
            if (owner is not null)
                dlg.Owner = owner;
            else
                dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            dlg.ShowDialog();
            // Only the Keep path sets this. Cancel, the window close button and the timeout all
            // return false.
            return dlg._kept;
        }

        /// <summary>
        /// Seconds left until <paramref name="deadline"/> on the <see cref="Stopwatch"/>
        /// clock, rounded UP, floored at 0.
        /// </summary>
        internal static int RemainingAt(long deadline, long now)
        {
            if (now >= deadline)
                return 0;
            // Rounding up shows 1 until the deadline itself. For example, 2.3 s left displays 3.
            return (int)System.Math.Ceiling((double)(deadline - now) / Stopwatch.Frequency);
        }

        private void ShowRemaining()
        {
            CountdownText.Text = string.Format(PadForge.Resources.Strings.Strings.Instance.Devices_DriverKeepCountdown_Format,
                _remaining);
        }

        private void KeepButton_Click(object sender, RoutedEventArgs e)
        {
            // Never "keep" past the deadline, even if the 250 ms Tick hasn't fired yet.
            if (RemainingAt(_deadline, Stopwatch.GetTimestamp()) <= 0)
                return;

            _timer.Stop();
            _kept = true;
            // Setting DialogResult ends ShowDialog and closes the window.
            DialogResult = true;
        }
    }
}
