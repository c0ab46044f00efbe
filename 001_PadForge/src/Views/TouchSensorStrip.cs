using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using PadForge.Engine;
using PadForge.Models2D;
using PadForge.Resources.Strings;
using PadForge.ViewModels;

namespace PadForge.Views;

/// <summary>
/// The four capacitive touch sensors (stick and grip touch), as small capsules.
///
/// Two jobs: show which sensors the emulated pad reports (lit = on, the same
/// reading <see cref="PadViewModel.LeftStickTouch"/> and friends return), and
/// raise <see cref="ControllerElementRecordRequested"/> when a capsule is clicked.
///
/// <see cref="Visibility"/> follows the <see cref="DataContext"/>: on a pad
/// without any of these sensors the strip is collapsed rather than empty.
/// </summary>
public sealed class TouchSensorStrip : UserControl
{
    /// <summary>Sensor roles, in display order.</summary>
    internal static readonly string[] Roles =
    {
        "LeftStickTouch",
        "RightStickTouch",
        "LeftGripTouch",
        "RightGripTouch",
    };

    /// <summary>Raised with the role when a capsule is clicked.</summary>
    public event EventHandler<string> ControllerElementRecordRequested;

    // Frozen on purpose: these brushes are shared and never animated.
    private static SolidColorBrush Frozen(byte a, byte r, byte g, byte b)
    {
        SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(a, r, g, b));
        brush.Freeze();
        return brush;
    }

    // A touched sensor.
    private static readonly Brush LitBrush = Frozen(0xFF, 0xFF, 0x6B, 0x2C);

    // The input-source flash amber - a different colour, shown instead of the lit state.
    private static readonly Brush FlashBrush = Frozen(0xFF, 0xFF, 0xA5, 0x00);
    /// <summary>
    /// The rest fill alpha 0x30 is 48/255, about 19% opacity, and the edge at 0x60 is 96/255, about
    /// 38%, so an idle capsule stays faint.
    /// </summary>
    private static readonly Brush RestBrush = Frozen(0x30, 0x88, 0x88, 0x88);
    private static readonly Brush EdgeBrush = Frozen(0x60, 0x88, 0x88, 0x88);

    // Border on hover and while flashing.
    private static readonly Brush HoverBrush = Frozen(0xFF, 0xFF, 0xA2, 0x4D);

    private readonly StackPanel _panel = new() { Orientation = Orientation.Horizontal };
    /// <summary>
    /// Keyed by role and holding only the capsules built for the current pad, so Paint and
    /// UpdateFlash treat a missing key as "not shown here".
    /// </summary>
    private readonly Dictionary<string, Border> _capsules = new(StringComparer.Ordinal);
    private readonly HashSet<string> _hovered = new(StringComparer.Ordinal);

    private PadViewModel _vm;
    private string _flashRole;
    private bool _flashOn;
    private DispatcherTimer _flashTimer;

    public TouchSensorStrip()
    {
        Content = _panel;
        Visibility = Visibility.Collapsed;
        AutomationProperties.SetAutomationId(this, "TouchSensorStrip");

        // A DataContext change after load re-attaches the subscription.
        DataContextChanged += (_, _) =>
        {
            // Before the first load, Loaded performs the attach, so nothing is subscribed while
            // the strip is not loaded.
            if (IsLoaded)
                Attach(DataContext as PadViewModel);
        };
        Loaded += (_, _) => Attach(DataContext as PadViewModel);
        // Detaching also rebuilds with no view model, which empties and collapses the strip.
        Unloaded += (_, _) => Attach(null);

        // Chip labels resolve in code; a culture switch rebuilds them.
        Strings.CultureChanged += OnCultureChanged;
    }

    private void OnCultureChanged()
    {
        if (!Dispatcher.CheckAccess())
        {
            // Re-runs itself on the UI thread, since the capsules can only be touched there.
            Dispatcher.BeginInvoke(OnCultureChanged);
            return;
        }

        // Without a view model there are no capsules, so there is nothing to relabel.
        if (_vm != null)
            Rebuild();
    }

    /// <summary>
    /// Which sensors this pad shows: none unless the output is a DualSense
    /// with a profile that maps the role.
    /// </summary>
    internal static IReadOnlyList<string> RolesFor(VirtualControllerType type, string profileId)
    {
        var result = new List<string>(Roles.Length);
        // Non-DualSense output or no profile yields an empty list; otherwise the result keeps
        // Roles order.
        if (type != VirtualControllerType.DualSense || string.IsNullOrEmpty(profileId))
            return result;

        foreach (var role in Roles)
        {
            // A role is shown only when the profile's preview map has an index for it.
            if (NintendoPreviewMap.IndexOf(profileId, role) >= 0)
                result.Add(role);
        }

        return result;
    }

    /// <summary>
    /// The sensor a recording target belongs to (a raw target is translated
    /// through the profile), or null for any other target.
    /// </summary>
    internal static string RoleOf(string recordingTarget, string profileId)
    {
        if (string.IsNullOrEmpty(recordingTarget))
            return null;

        // Raw targets go through the profile's preview map; any other target is taken as a role
        // name directly. Either way only one of the four Roles survives: "LeftGripTouch" returns
        // itself, anything outside Roles returns null.
        var role = recordingTarget.StartsWith("Raw", StringComparison.Ordinal)
            ? NintendoPreviewMap.ToPreview(recordingTarget, profileId)
            : recordingTarget;

        return Array.IndexOf(Roles, role) < 0 ? null : role;
    }

    /// <summary>Chip caption for a role; an unrecognised role is shown verbatim, never blanked.</summary>
    internal static string LabelOf(string role)
    {
        Strings strings = Strings.Instance;
        return role switch
        {
            "LeftStickTouch" => strings.Mapping_CapSenseLeftStickTouch,
            "RightStickTouch" => strings.Mapping_CapSenseRightStickTouch,
            "LeftGripTouch" => strings.Mapping_CapSenseLeftGripTouch,
            "RightGripTouch" => strings.Mapping_CapSenseRightGripTouch,
            _ => role,
        };
    }

    private bool IsOn(string role) => _vm != null && role switch
    {
        "LeftStickTouch" => _vm.LeftStickTouch,
        "RightStickTouch" => _vm.RightStickTouch,
        "LeftGripTouch" => _vm.LeftGripTouch,
        "RightGripTouch" => _vm.RightGripTouch,
        _ => false,
    };

    private void Attach(PadViewModel vm)
    {
        // Unsubscribing before subscribing means a repeated attach of the same view model, as with
        // DataContextChanged then Loaded, never leaves two handlers.
        if (_vm != null)
            _vm.PropertyChanged -= OnVmPropertyChanged;

        _vm = vm;

        if (_vm != null)
            _vm.PropertyChanged += OnVmPropertyChanged;

        Rebuild();
    }

    // Engine updates can arrive on a background thread; marshal to the UI thread
    // rather than tripping WPF's cross-thread exception.
    private void OnVmPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (!Dispatcher.CheckAccess())
        {
            // The event args are captured and the handler re-runs on the UI thread, where it reads
            // _vm afresh.
            Dispatcher.BeginInvoke(() => OnVmPropertyChanged(sender, e));
            return;
        }

        switch (e.PropertyName)
        {
            // Output type and profile decide which sensors are shown; a null or
            // empty name means everything may have changed.
            case nameof(PadViewModel.OutputType):
            case nameof(PadViewModel.ProfileId):
            case null:
            case "":
                Rebuild();
                return;

            // A recording aimed at a sensor makes its capsule pulse.
            case nameof(PadViewModel.CurrentRecordingTarget):
                UpdateFlash(_vm?.CurrentRecordingTarget);
                return;

            // These property names equal the Roles strings, so e.PropertyName doubles as the role
            // passed to Paint.
            case nameof(PadViewModel.LeftStickTouch):
            case nameof(PadViewModel.RightStickTouch):
            case nameof(PadViewModel.LeftGripTouch):
            case nameof(PadViewModel.RightGripTouch):
                Paint(e.PropertyName);
                return;
        }
    }

    private void Rebuild()
    {
        // Stopping the pulse first keeps the timer from painting a capsule that is about to be
        // discarded.
        StopFlash();
        _panel.Children.Clear();
        _capsules.Clear();
        // New capsules have seen no MouseEnter, so the old hover state goes with the old capsules.
        _hovered.Clear();

        IReadOnlyList<string> roles = _vm != null
            ? RolesFor(_vm.OutputType, _vm.ProfileId)
            : Array.Empty<string>();

        foreach (var role in roles)
        {
            string caption = LabelOf(role);
            var label = new TextBlock
            {
                Text = caption,
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // Theme brush, so the label follows the light and dark themes.
            label.SetResourceReference(TextBlock.ForegroundProperty, "TextFillColorPrimaryBrush");

            var border = new Border
            {
                Child = label,
                CornerRadius = new CornerRadius(10),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(9, 2, 9, 3),
                Margin = new Thickness(3, 0, 3, 0),
                Cursor = Cursors.Hand,
                ToolTip = caption,
            };
            AutomationProperties.SetAutomationId(border, "TouchSensor_" + role);
            AutomationProperties.SetName(border, caption);

            border.MouseEnter += (_, _) => { _hovered.Add(role); Paint(role); };
            border.MouseLeave += (_, _) => { _hovered.Remove(role); Paint(role); };
            border.MouseLeftButtonDown += (_, e) =>
            {
                ControllerElementRecordRequested?.Invoke(this, role);
                // Handled, so the click does not also reach the strip's ancestors.
                e.Handled = true;
            };

            // Registered before Paint, which ignores roles missing from _capsules.
            _capsules[role] = border;
            _panel.Children.Add(border);
            Paint(role);
        }

        Visibility = _capsules.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        // StopFlash cleared _flashRole, so this restarts the pulse if the recording still targets
        // a shown sensor.
        UpdateFlash(_vm?.CurrentRecordingTarget);
    }

    private void Paint(string role)
    {
        if (!_capsules.TryGetValue(role, out Border border))
            return;

        // The pulse wins over the lit state; during the off half the fill falls back to lit or
        // rest.
        bool flashing = _flashRole == role && _flashOn;
        border.Background = flashing ? FlashBrush : IsOn(role) ? LitBrush : RestBrush;
        // The flash role keeps the hover border through both halves, so only the fill blinks.
        border.BorderBrush = _hovered.Contains(role) || _flashRole == role ? HoverBrush : EdgeBrush;
    }

    private void UpdateFlash(string recordingTarget)
    {
        string role = _vm == null ? null : RoleOf(recordingTarget, _vm.ProfileId);
        // Same role as now: the running timer is kept so its phase is not reset. This also covers
        // null to null.
        if (role == _flashRole)
            return;

        StopFlash();
        // A target whose sensor has no capsule on this pad does not flash.
        if (role == null || !_capsules.ContainsKey(role))
            return;

        _flashRole = role;
        _flashOn = true;
        // Each tick toggles the fill, so one on-off cycle takes 800 ms.
        _flashTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(400) };
        _flashTimer.Tick += (_, _) =>
        {
            _flashOn = !_flashOn;
            Paint(_flashRole);
        };
        _flashTimer.Start();
        Paint(role);
    }

    private void StopFlash()
    {
        if (_flashTimer != null)
        {
            // Stopped before the role is cleared, so no tick can run with _flashRole null.
            _flashTimer.Stop();
            _flashTimer = null;
        }

        var previous = _flashRole;
        _flashRole = null;
        _flashOn = false;
        if (previous != null)
            Paint(previous);
    }
}
