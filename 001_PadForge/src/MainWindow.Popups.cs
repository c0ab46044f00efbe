using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;
using PadForge.Common.Input;
using PadForge.Controls;
using PadForge.Engine;
using Strings = PadForge.Resources.Strings.Strings;

namespace PadForge;

/// <summary>
/// The controller-type popup (add a slot or retype one) and the chrome shared with the profile
/// switcher popup.
/// </summary>
public partial class MainWindow : FluentWindow
{
    // Window-level mouse press that closes the open profile switcher popup.
    private MouseButtonEventHandler? _profilePopupDismissHandler;

    /// <summary>The tag of the navigation item selected after the last controller-section rebuild.</summary>
    private string SelectedNavKey { get; set; } = "";

    /// <summary>
    /// Opens the controller-type popup at the anchor. With a slot (<paramref name="padIndex"/>
    /// 0 or more) its rows retype that slot; with -1 they add a slot of the chosen type.
    /// Clicking the same trigger again while the popup is open closes it.
    /// </summary>
    private void ShowControllerTypePopup(UIElement anchor, PlacementMode placement, int padIndex = -1, string? label = null)
    {
        if (_controllerTypePopup != null && _controllerTypePopup.IsOpen)
        {
            _controllerTypePopup.IsOpen = false;
            _controllerTypePopup = null;
            return;
        }
        // The press that dismissed the popup from this anchor must not open it again at once.
        if (ReferenceEquals(_popupClosedAnchor, anchor) && (DateTime.UtcNow - _popupClosedAt).TotalMilliseconds < 300)
            return;

        var popup = new Popup
        {
            StaysOpen = false,
            Placement = placement,
            PlacementTarget = anchor,
            AllowsTransparency = true
        };
        popup.Closed += (_, _) =>
        {
            _popupClosedAt = DateTime.UtcNow;
            _popupClosedAnchor = anchor;
            if (ReferenceEquals(_controllerTypePopup, popup))
                _controllerTypePopup = null;
        };
        _controllerTypePopup = popup;

        var grid = BuildPopupChrome(out var border);
        var stack = new StackPanel { MinWidth = 200 };
        if (!string.IsNullOrEmpty(label))
        {
            var header = new System.Windows.Controls.TextBlock
            {
                Text = label,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(8, 4, 8, 6)
            };
            header.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "TextFillColorSecondaryBrush");
            stack.Children.Add(header);
        }

        if (padIndex >= 0 && padIndex < _viewModel.Pads.Count)
            AddRetypeButtons(stack, popup, padIndex);
        else
            AddNewSlotButtons(stack, popup);

        border.Child = stack;
        popup.Child = grid;
        ApplyPopupChromeColors();
        PadForge.Common.KeyboardPopup.Wire(popup, anchor, grid);
        popup.IsOpen = true;
    }

    /// <summary>
    /// The rows of the add popup: one per controller type, each creating a slot of its type.
    /// MIDI needs the MIDI service, VR needs SteamVR and a free VR place.
    /// </summary>
    private void AddNewSlotButtons(StackPanel stack, Popup popup)
    {
        var str = Strings.Instance;
        var litColor = Color.FromRgb(0xFF, 0xF3, 0xE8);
        bool free = HasAnyControllerTypeCapacity();
        bool midiAvailable = _viewModel.Settings.IsMidiAvailable;
        bool vrUsable = HMaestroVRController.IsAvailable();
        bool vrFree = SettingsManager.CanSlotTakeType(VirtualControllerType.VR, t => _viewModel.Pads[t].OutputType, -1);

        void Add(VirtualControllerType type, string name, string caption, bool enabled, string key) =>
            AddRetypeButton(stack, popup, -1, null, litColor, type, isOn => CreateRetypeIcon(type, isOn),
                name, caption, free && enabled, key);

        Add(VirtualControllerType.Xbox, str.ControllerType_Xbox, str.ControllerType_Xbox, true, "Xbox");
        Add(VirtualControllerType.DualShock4, str.ControllerType_PlayStation, str.ControllerType_PlayStation, true, "PlayStation");
        Add(VirtualControllerType.SwitchPro, str.ControllerType_Nintendo, str.ControllerType_Nintendo, true, "Nintendo");
        Add(VirtualControllerType.Xbox360, str.ControllerType_Extended, str.ControllerType_Extended, true, "Extended");
        Add(VirtualControllerType.KeyboardMouse, str.ControllerType_KeyboardMouse, str.ControllerType_KeyboardMouse, true, "KeyboardMouse");
        Add(VirtualControllerType.MidiGamepad, str.ControllerType_MIDI,
            midiAvailable ? str.ControllerType_MIDI : str.Main_MIDI_NotRunning, midiAvailable, "Midi");
        Add(VirtualControllerType.VR, str.ControllerType_VR,
            !vrUsable ? str.Main_VR_RequiresSteamVR
                : !vrFree ? string.Format(str.Main_VR_Max_Format, 1)
                : str.ControllerType_VR,
            vrUsable && vrFree, "Vr");
    }

    /// <summary>
    /// Adds one controller-type row to the popup. The row of the slot's current type is lit; a
    /// disabled row shows <paramref name="caption"/> (why it can't be picked) as its tooltip.
    /// A click retypes slot <paramref name="padIndex"/>, or with -1 adds a slot of the type.
    /// </summary>
    private void AddRetypeButton(StackPanel stack, Popup popup, int padIndex, VirtualControllerType? currentType,
        Color litColor, VirtualControllerType type, Func<bool, UIElement> icon, string name, string caption,
        bool enabled, string automationKey)
    {
        bool isOn = currentType == type;

        var iconHost = new Border
        {
            Width = 20,
            Height = 16,
            Margin = new Thickness(0, 0, 10, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Child = icon(isOn)
        };
        var text = new System.Windows.Controls.TextBlock { Text = name, VerticalAlignment = VerticalAlignment.Center };
        if (isOn)
            text.Foreground = new SolidColorBrush(litColor);
        else
            text.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "TextFillColorPrimaryBrush");

        var content = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        content.Children.Add(iconHost);
        content.Children.Add(text);

        var btn = new System.Windows.Controls.Button
        {
            Content = content,
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(8, 6, 8, 6),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left,
            Cursor = Cursors.Hand,
            IsEnabled = enabled,
            ToolTip = caption
        };
        if (isOn)
            btn.SetResourceReference(BackgroundProperty, "EmberSegGradient");
        ToolTipService.SetShowOnDisabled(btn, true);
        AutomationProperties.SetAutomationId(btn, "ControllerType_" + automationKey);
        AutomationProperties.SetName(btn, name);

        btn.Click += (_, _) =>
        {
            popup.IsOpen = false;
            if (padIndex >= 0)
            {
                _inputService!.ChangeSlotType(padIndex, type);
                return;
            }
            int slot = _inputService!.CreateSlot(type);
            if (slot < 0) return;
            _viewModel.Devices.RefreshSlotButtons();
            _inputService.RefreshDeviceList();
            RebuildControllerSection();
            NavigateToSlot(slot);
        };
        stack.Children.Add(btn);
    }

    /// <summary>
    /// The icon of a controller type, as the sidebar chips draw it: the pad outlines for the
    /// gamepad types, a glyph for keyboard + mouse, MIDI and VR. Lit icons take the lit ink.
    /// </summary>
    private UIElement CreateRetypeIcon(VirtualControllerType type, bool isOn)
    {
        string? path = type switch
        {
            VirtualControllerType.Xbox => XboxSvgPath,
            VirtualControllerType.DualShock4 or VirtualControllerType.DualSense => DS4SvgPath,
            VirtualControllerType.SwitchPro => SwitchSvgPath,
            VirtualControllerType.Xbox360 => ExtendedSvgPath,
            _ => null
        };
        FrameworkElement element;
        if (path != null)
        {
            var shape = new System.Windows.Shapes.Path { Data = Geometry.Parse(path), Stretch = Stretch.Uniform };
            if (isOn)
                shape.Fill = new SolidColorBrush(Color.FromRgb(0xFF, 0xF3, 0xE8));
            else
                shape.SetResourceReference(System.Windows.Shapes.Shape.FillProperty, "TextFillColorSecondaryBrush");
            element = shape;
        }
        else
        {
            var glyph = new GlyphText
            {
                Text = type switch
                {
                    VirtualControllerType.KeyboardMouse => "\uE961",
                    VirtualControllerType.VR => "\uF119",
                    _ => "\uE8D6" // MIDI
                },
                FontFamily = new FontFamily("Segoe MDL2 Assets"),
                FontSize = 14,
            };
            if (isOn)
                glyph.SetValue(System.Windows.Controls.TextBlock.ForegroundProperty, new SolidColorBrush(Color.FromRgb(0xFF, 0xF3, 0xE8)));
            else
                glyph.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "TextFillColorSecondaryBrush");
            element = glyph;
        }
        // Forced LTR so the pad outlines aren't mirrored in right-to-left locales.
        element.FlowDirection = FlowDirection.LeftToRight;
        return element;
    }

    /// <summary>Whether a slot is free, so a controller of some type can be added.</summary>
    private static bool HasAnyControllerTypeCapacity() => SettingsManager.SlotCreated.Any(created => !created);

    /// <summary>
    /// The grid of a popup: a shadow border behind an opaque, rounded border that takes the
    /// content. <see cref="ApplyPopupChromeColors"/> gives both the theme's background.
    /// </summary>
    private static Grid BuildPopupChrome(out Border border)
    {
        var grid = new Grid { Margin = new Thickness(10) };
        var shadowBorder = new Border { CornerRadius = new CornerRadius(6) };
        shadowBorder.Effect = new DropShadowEffect { BlurRadius = 8, Opacity = 0.3, ShadowDepth = 2 };
        grid.Children.Add(shadowBorder);
        border = new Border
        {
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(6),
            BorderThickness = new Thickness(1)
        };
        border.SetResourceReference(Border.BorderBrushProperty, "ControlStrokeColorDefaultBrush");
        grid.Children.Add(border);
        return grid;
    }

    /// <summary>
    /// Paints the open popups' chrome (the shadow border and the content border) with the
    /// theme's application background, opaque, so nothing behind the popup shows through.
    /// </summary>
    private void ApplyPopupChromeColors()
    {
        var color = TryFindResource("ApplicationBackgroundColor") is Color c
            ? c
            : ApplicationThemeManager.GetAppTheme() == ApplicationTheme.Light
                ? Color.FromRgb(0xF9, 0xF9, 0xF9)
                : Color.FromRgb(0x20, 0x20, 0x20);
        var brush = new SolidColorBrush(Color.FromRgb(color.R, color.G, color.B));
        brush.Freeze();
        foreach (var popup in new[] { _profileSwitcherPopup, _controllerTypePopup })
        {
            if (popup == null) continue;
            if (popup.Child is not Grid grid)
            {
                // Called while the popup is still being built: painted once it opens.
                popup.Opened += PaintOnOpen;
                continue;
            }
            foreach (var border in grid.Children.OfType<Border>())
                border.Background = brush;
        }

        void PaintOnOpen(object? sender, EventArgs e)
        {
            ((Popup)sender!).Opened -= PaintOnOpen;
            ApplyPopupChromeColors();
        }
    }

    private void OnProfileSwitcherPopupClosed(object? sender, EventArgs e)
    {
        // The close time lets the click that dismissed the popup not reopen it.
        _profilePopupClosedAt = DateTime.UtcNow;
        if (ReferenceEquals(_profileSwitcherPopup, sender))
            _profileSwitcherPopup = null;
    }

    private void OnProfilePopupLifecycleClosed(object? sender, EventArgs e)
    {
        if (_profilePopupDismissHandler != null)
        {
            PreviewMouseDown -= _profilePopupDismissHandler;
            _profilePopupDismissHandler = null;
        }
    }

    private void OnProfilePopupThemeChanged(ApplicationTheme currentApplicationTheme, Color systemAccent)
    {
        ApplyPopupChromeColors();
    }

    private void OnProfilePopupThemeUnsubscribe(object? sender, EventArgs e)
    {
        ApplicationThemeManager.Changed -= OnProfilePopupThemeChanged;
    }
}
