/*
 * Shows a window that never takes focus and draws the engine's on-screen keyboard view in one of
 * two forms: one or more canvases of keys, or an eight-petal wheel. Below the keys it shows a row
 * of binding hints. UpdateFromView is the per-frame entry point. It rebuilds the visual tree only
 * when the shape string or the theme changes, then restyles the reused elements in place. After
 * that it refreshes the hint row if its signature changed, applies opacity and scale, and
 * positions the window. Key, wheel and close clicks, and the end of a drag or resize, are not
 * acted on here; they are reported through the three constructor callbacks. The _dragging and
 * _resizing flags hold off automatic placement and scaling while the user moves or resizes the
 * window, and clearing _placed afterwards makes the next frame reposition it.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using PadForge.Common;
using PadForge.Common.Input;
using PadForge.Common.Input.OnScreenKeyboard;
using PadForge.Engine.Common.Mapping;
using PadForge.Engine.Menus;
using PadForge.Resources.Strings;

namespace PadForge.Views;

/// <summary>
/// The on-screen keyboard overlay. It draws the engine's <see cref="OskView"/> as key
/// boards or as a radial wheel, shows the button hints for the pad's family, and posts
/// clicks, moves and resizes back through the callbacks it is given.
/// </summary>
public partial class OnScreenKeyboardWindow : Window
{
// No activation, no focus, and no taskbar button.
private const int GWL_EXSTYLE        = -20;
/// <summary>
/// WS_EX_NOACTIVATE stops a click from making this window the foreground window, and
/// WS_EX_TOOLWINDOW keeps it off the taskbar and out of the Alt+Tab list.
/// </summary>
private const int WS_EX_NOACTIVATE   = 0x08000000;
private const int WS_EX_TOOLWINDOW   = 0x00000080;
/// <summary>
/// The window receives WM_MOUSEACTIVATE when an inactive window is clicked. Returning MA_NOACTIVATE
/// declines activation but still delivers the click.
/// </summary>
private const int WM_MOUSEACTIVATE   = 0x21;
private const int MA_NOACTIVATE      = 3;

/// <summary>
/// The 32-bit style accessors are enough here because only the extended style word is read and
/// written.
/// </summary>
[System.Runtime.InteropServices.DllImport("user32.dll")]
private static extern int GetWindowLong(nint hWnd, int nIndex);

[System.Runtime.InteropServices.DllImport("user32.dll")]
private static extern int SetWindowLong(nint hWnd, int nIndex, int dwNewLong);

// Key geometry: a key is KeyUnit high, with Gap between neighbours.
private const double KeyUnit = 42;
private const double Gap     = 5;
/// <summary>
/// Place keeps the window at least this far from each edge of the work area.
/// </summary>
private const double EdgeMargin = 12;

/// <summary>
/// Board, Row and Index locate the key in the engine's view. Row already includes the board's
/// RowOffset, so it is an absolute row and Restyle subtracts the offset again.
/// </summary>
private sealed class KeyVisual
{
    public int Board, Row, Index;
    public Border Box = null!;
    public TextBlock Label = null!, Corner = null!;
}

/// <summary>
/// BuildBoard fills this list and Build clears it. It stays empty while the wheel is shown.
/// </summary>
private readonly List<KeyVisual> _keys = new();

// The last view drawn; its shape tags every click posted back.
private OskView? _view;

// What is drawn in the wheel.
private Ellipse[]? _petals;                // eight, compass order, index 0 = N
private TextBlock[]? _wheelText;           // thirty-two, petal * 4 + spot
private TextBlock? _wheelCenter;

/// <summary>
/// _post carries key, wheel and close commands. _moved gets the window center in device-independent
/// units when a drag ends. _resized gets the final scale as a percent.
/// </summary>
private readonly Action<OskCommand> _post;
private readonly Action<double, double> _moved;
private readonly Action<int> _resized;

// What the keys were built for: rebuilt when either changes.
private string? _shape;
/// <summary>
/// Comparing this tuple also compares the accent brush object, so a different accent brush instance
/// triggers a full rebuild.
/// </summary>
private (bool Dark, Brush Accent) _theme;
/// <summary>
/// Signature of the hint row currently shown. Setting it to null forces BuildHints to recreate the
/// row.
/// </summary>
private string? _hintsKey;

// The last arguments <see cref="Place"/> positioned the window for; while they are
// unchanged the window is left where it is.
private (int, int, double, double, Rect) _placed;

// Rebuilt only when the theme changes.
private Brush _fill = null!, _stroke = null!, _text = null!, _muted = null!,
              _accent = null!, _accentRight = null!, _latch = null!, _onAccent = null!;

/// <summary>
/// Bounds for the menu's ScalePercent. The resize grip clamps to the same 0.1 to 4 range.
/// </summary>
internal const int MinScalePercent = 10;
internal const int MaxScalePercent = 400;

/// <summary>
/// _grab is the grab point in window coordinates. The resize fields record, at mouse-down, the
/// screen point, the scale and the window width that each later move is measured against.
/// </summary>
private bool _dragging;
private Point _grab;
private bool _resizing;
private Point _resizeStart;
private double _resizeStartScale;
private double _resizeStartWidth;

/// <summary>
/// The three callbacks are stored before InitializeComponent and are only invoked later, from event
/// handlers and EndResize.
/// </summary>
internal OnScreenKeyboardWindow(
    Action<OskCommand> post,
    Action<double, double> moved,
    Action<int> resized)
{
    _post = post;
    _moved = moved;
    _resized = resized;
    InitializeComponent();
    // Placeholder opacity; every UpdateFromView replaces it with the menu's clamped value.
    Opacity = 0.95;
    UiLanguage.KeepLeftToRight(this);

    // The window handle exists only once the window is loaded, so the style change and the hook
    // have to wait until then.
    Loaded += OnLoaded;

    // The grip and the title both start a drag. The move and release handlers sit on the whole
    // window because DragStart captures the mouse to the window.
    Grip.MouseLeftButtonDown += DragStart;
    TitleText.MouseLeftButtonDown += DragStart;
    MouseMove += OnDragMove;
    MouseLeftButtonUp += DragEnd;
    CloseButton.MouseLeftButtonUp += (_, e) =>
    {
        _post(new OskCommand(OskCommandKind.Close, 0, 0, 0, null));
        e.Handled = true; // a click here is not later a click that fires a key
    };

    CloseButton.ToolTip = Strings.Instance.Osk_CloseKeyboard;
    Grip.ToolTip        = Strings.Instance.Osk_Drag;
}

private void OnLoaded(object sender, RoutedEventArgs e)
{
    var hwnd = new WindowInteropHelper(this).Handle;
    var ex = GetWindowLong(hwnd, GWL_EXSTYLE);
    // The flags are ORed into the existing extended style so that styles already set are kept.
    SetWindowLong(hwnd, GWL_EXSTYLE, ex | WS_EX_NOACTIVATE | WS_EX_TOOLWINDOW);

    // FromHwnd can return null; in that case no hook is added and activation falls back to
    // WS_EX_NOACTIVATE alone.
    HwndSource.FromHwnd(hwnd)?.AddHook(WndProc);
}

private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
{
    if (msg == WM_MOUSEACTIVATE)
    {
        // Refuse activation but keep delivering mouse messages to this window, so a
        // click or drag works while the window behind it keeps the focus.
        handled = true;
        return MA_NOACTIVATE;
    }
    // Every other message is left unhandled and passes on to WPF's normal processing.
    return nint.Zero;
}

/// <summary>Hide the rendering.</summary>
public void HideKeyboard()
{
    if (Visibility == Visibility.Visible) Hide();
    // Clearing the view means a click that arrives after hiding is posted with a null shape.
    _view = null;
}

/// <summary>Draw one frame from the engine's view, or hide when it is closed.</summary>
/// <remarks>
/// <c>describe</c> names a bound input that has no controller glyph; it is given the
/// descriptor and the device id of the binding.
/// </remarks>
public void UpdateFromView(OskView? view, MenuDefinitionEntry? menu, Func<string, string?, string?>? describe)
{
    // A missing view, a closed view or a missing menu all hide the window.
    if (view == null || !view.Open || menu == null) { HideKeyboard(); return; }

    var dark   = Wpf.Ui.Appearance.ApplicationThemeManager.GetAppTheme() == Wpf.Ui.Appearance.ApplicationTheme.Dark;
    var accent = Application.Current?.TryFindResource("SystemAccentColorPrimaryBrush") as Brush
              ?? new SolidColorBrush(Color.FromRgb(0xF2, 0x5C, 0x1F));
    var theme = (dark, accent);

    // Build the keyboard only when the shape or the theme changed, and restyle
    // every frame, reusing the same elements.
    var shape = view.Shape + "|" + view.Family + "|" + dark;
    // A rebuild replaces all elements, so brushes are remade first and Build then picks up the new
    // ones.
    if (shape != _shape || !Equals(theme, _theme))
    {
        _theme = theme;
        MakeBrushes(dark, accent);
        Root.Background = new SolidColorBrush(dark
            ? Color.FromArgb(0xEE, 0x1B, 0x1E, 0x24)
            : Color.FromArgb(0xF2, 0xF4, 0xF5, 0xF7));
        Root.BorderBrush = new SolidColorBrush(dark
            ? Color.FromArgb(0x40, 0xFF, 0xFF, 0xFF)
            : Color.FromArgb(0x30, 0x00, 0x00, 0x00));

        var muted = _muted;
        Grip.Foreground      = muted;
        TitleText.Foreground = muted;
        CloseButton.BorderBrush = _stroke;
        CloseButton.Background  = _fill;
        ((TextBlock)CloseButton.Child!).Foreground = _text;

        Build(view);
        _shape = shape;
        // The old hint elements hold the old theme's brushes, so the hint row is forced to rebuild
        // too.
        _hintsKey = null;
    }
    // Click handlers read _view at click time, so each click is tagged with the shape of the frame
    // currently on screen.
    _view = view;

    Restyle(view);
    var title = string.IsNullOrWhiteSpace(menu.Name) ? Strings.Instance.Osk_Title : menu.Name;
    // The layout name is appended only in key styles and only when it is non-empty.
    TitleText.Text = view.Style == OskStyle.Wheel || string.IsNullOrEmpty(view.LayoutName)
        ? title
        : title + "  ·  " + view.LayoutName;
    BuildHints(view, describe);

    // Opacity is clamped to 5–100 percent, so 0 gives 0.05 and 150 gives 1.0.
    Opacity = Math.Clamp(menu.OpacityPercent, 5, 100) / 100.0;
    // While the grip is being dragged, the live scale from ResizeGrip_MouseMove takes priority
    // over the menu's stored scale.
    if (!_resizing)
    {
        var s = Math.Clamp(menu.ScalePercent, MinScalePercent, MaxScalePercent) / 100.0;
        Scale.ScaleX = Scale.ScaleY = s;
    }
    // Show runs before Place, which measures the window through a layout pass and ActualWidth and
    // ActualHeight.
    if (Visibility != Visibility.Visible) Show();

    Place(menu);
}

/// <summary>
/// Builds the theme-dependent brushes. Only the accent is used exactly as supplied and is not
/// frozen here. _accentRight marks focus on the second board of a split, and _latch marks latched
/// keys.
/// </summary>
private void MakeBrushes(bool dark, Brush accent)
{
    _fill        = Frozen(dark ? Color.FromRgb(0x2D, 0x31, 0x38) : Color.FromRgb(0xFF, 0xFF, 0xFF));
    _stroke      = Frozen(dark ? Color.FromRgb(0x14, 0x16, 0x1A) : Color.FromRgb(0xD0, 0xD4, 0xDA));
    _text        = dark ? Brushes.White : Frozen(Color.FromRgb(0x1A, 0x1A, 0x1A));
    _muted       = Frozen(dark ? Color.FromRgb(0x9A, 0xA3, 0xAF) : Color.FromRgb(0x5F, 0x6B, 0x7A));
    _accent      = accent;
    _accentRight = Frozen(Color.FromRgb(0x2B, 0x9F, 0xBA));
    _latch       = Frozen(Color.FromRgb(0xE8, 0xB8, 0x4D));
    _onAccent    = Brushes.White;
}

/// <summary>
/// A frozen brush cannot be changed and can be shared freely between elements.
/// </summary>
private static Brush Frozen(Color c) { var b = new SolidColorBrush(c); b.Freeze(); return b; }

// ----- the keyboard -----
//
// Every key is a Border on a Canvas, KeyUnit high, placed on a grid of KeyUnit + Gap.
// A split view is two boards side by side.
private void Build(OskView view)
{
    // Resetting both key and wheel references means the Restyle path for the other style finds
    // nothing stale.
    _keys.Clear();
    _petals = null;
    _wheelText = null;
    _wheelCenter = null;
    if (view.Style == OskStyle.Wheel)
    {
        KeysHost.Content = BuildWheel();
        return;
    }

    var boards = new StackPanel { Orientation = Orientation.Horizontal };
    // Boards are laid out left to right, and every board after the first is pushed 26 units to the
    // right.
    for (var i = 0; i < view.Boards.Length; i++)
    {
        var canvas = BuildBoard(view.Boards[i], i);
        if (i > 0) canvas.Margin = new Thickness(26, 0, 0, 0);
        boards.Children.Add(canvas);
    }
    KeysHost.Content = boards;
}

private Canvas BuildBoard(OskViewBoard board, int boardIndex)
{
    const double step = KeyUnit + Gap;
    var canvas = new Canvas
    {
        Width = board.MaxW * step - Gap,
        Height = board.Rows.Length * step - Gap,
    };
    for (var row = 0; row < board.Rows.Length; row++)
    {
        for (var index = 0; index < board.Rows[row].Length; index++)
        {
            var key = board.Rows[row][index];
            // Fractional widths are allowed. W = 1.5 gives 63 + 2.5 = 65.5.
            var width = key.W * KeyUnit + (key.W - 1f) * Gap;

            var label = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
                IsHitTestVisible = false,
            };
            var corner = new TextBlock
            {
                FontSize = 10,
                Margin = new Thickness(5, 2, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                IsHitTestVisible = false,
            };
            var content = new Grid();
            content.Children.Add(label);
            content.Children.Add(corner);

            var box = new Border
            {
                Width = width,
                Height = KeyUnit,
                CornerRadius = new CornerRadius(7),
                BorderThickness = new Thickness(1.2),
                Child = content,
                Cursor = Cursors.Hand,
            };
            // Start is measured in key units, so a key's left edge always sits on a grid step.
            Canvas.SetLeft(box, key.Start * step);
            Canvas.SetTop(box, row * step);

            var visual = new KeyVisual
            {
                Board = boardIndex, Row = row + board.RowOffset, Index = index,
                Box = box, Label = label, Corner = corner,
            };
            // The lambda captures this key's visual, so the command carries its absolute board,
            // row and index.
            box.MouseLeftButtonUp += (_, e) =>
            {
                _post(new OskCommand(OskCommandKind.ClickKey, visual.Board, visual.Row, visual.Index, _view?.Shape));
                // Marking the click handled stops it from routing further up to the window's
                // DragEnd handler.
                e.Handled = true;
            };
            canvas.Children.Add(box);
            _keys.Add(visual);
        }
    }
    return canvas;
}

// ----- the wheel -----
//
// Eight petals on a ring of radius 110 around the center (165, 165), each with four
// labels at its W, N, E and S spots, and a center disc that names the current set.
private UIElement BuildWheel()
{
    // The ring is 326 wide at offset 2, so it is centered at (165, 165) like the petals and the
    // hub.
    var canvas = new Canvas { Width = 330, Height = 330 };

    var ring = new Ellipse
    {
        Width = 326,
        Height = 326,
        Stroke = _stroke,
        StrokeThickness = 1,
        Fill = Frozen(Color.FromArgb(0x10, 0x80, 0x80, 0x80)),
    };
    Canvas.SetLeft(ring, 2);
    Canvas.SetTop(ring, 2);
    canvas.Children.Add(ring);

    _petals = new Ellipse[8];
    _wheelText = new TextBlock[32];
    // Offsets from a petal's center, in W, N, E, S order.
    (double X, double Y)[] spots = { (-21, 0), (0, -21), (21, 0), (0, 21) };
    for (var petal = 0; petal < 8; petal++)
    {
        // Petal 0 sits at -90°, which is the top because WPF's y axis points down. The angle grows
        // clockwise in 45° steps: petal 0 is centered at (165, 55) and petal 2 at (275, 165).
        var angle = (petal * 45 - 90) * Math.PI / 180;
        var cx = 165 + 110 * Math.Cos(angle);
        var cy = 165 + 110 * Math.Sin(angle);

        // Each petal is 94 across, so offsetting by 47 centers it on (cx, cy).
        var ellipse = new Ellipse { Width = 94, Height = 94, StrokeThickness = 1.4 };
        Canvas.SetLeft(ellipse, cx - 47);
        Canvas.SetTop(ellipse, cy - 47);
        canvas.Children.Add(ellipse);
        _petals[petal] = ellipse;

        for (var spot = 0; spot < 4; spot++)
        {
            // C# for-loop variables are shared across iterations, so the lambda needs
            // per-iteration copies to post the right petal and spot.
            var petalIndex = petal;
            var spotIndex = spot;
            var text = new TextBlock
            {
                FontSize = 16,
                FontWeight = FontWeights.SemiBold,
                Cursor = Cursors.Hand,
                Background = Brushes.Transparent,
                Padding = new Thickness(3, 0, 3, 0),
            };
            text.MouseLeftButtonUp += (_, e) =>
            {
                _post(new OskCommand(OskCommandKind.ClickWheel, petalIndex, spotIndex, 0, _view?.Shape));
                e.Handled = true;
            };
            // The Tag holds the point the label is centered on each time its text changes. Spot 0
            // of petal 0 is centered at (144, 55).
            text.Tag = (cx + spots[spot].X, cy + spots[spot].Y);
            canvas.Children.Add(text);
            // RestyleWheel uses the same slot index, petal * 4 + spot, to read wheel.Labels and
            // wheel.Specials.
            _wheelText[petal * 4 + spot] = text;
        }
    }

    // A 100-wide hub at 115 is centered on (165, 165).
    var hub = new Ellipse
    {
        Width = 100,
        Height = 100,
        Fill = _fill,
        Stroke = _stroke,
        StrokeThickness = 1,
    };
    Canvas.SetLeft(hub, 115);
    Canvas.SetTop(hub, 115);
    canvas.Children.Add(hub);

    // The center label ignores hit testing, so it never absorbs clicks.
    _wheelCenter = new TextBlock
    {
        FontSize = 18,
        FontWeight = FontWeights.Bold,
        IsHitTestVisible = false,
        Tag = (165d, 165d),
    };
    canvas.Children.Add(_wheelCenter);
    return canvas;
}

// Centers a wheel label on the point stored in its Tag.
private static void Center(TextBlock t)
{
    // Text blocks without a (double, double) tag are left where they are.
    if (t.Tag is not ValueTuple<double, double> at) return;
    // Measuring with unbounded space gives the new text's natural size right away, without waiting
    // for a layout pass.
    t.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
    Canvas.SetLeft(t, at.Item1 - t.DesiredSize.Width / 2);
    Canvas.SetTop(t, at.Item2 - t.DesiredSize.Height / 2);
}

private void Restyle(OskView view)
{
    if (view.Style == OskStyle.Wheel)
    {
        RestyleWheel(view);
        return;
    }

    // Each visual is looked up again in the current view. Any visual whose board, row or index is
    // no longer present is skipped, not restyled.
    foreach (var kv in _keys)
    {
        if (kv.Board >= view.Boards.Length) continue;
        var board = view.Boards[kv.Board];
        var row = kv.Row - board.RowOffset;
        if (row < 0 || row >= board.Rows.Length || kv.Index >= board.Rows[row].Length) continue;

        var key = board.Rows[row][kv.Index];
        var focused = row == board.FocusRow && kv.Index == board.FocusIndex;
        var label = LabelOf(key, view);
        kv.Label.Text = label ?? "";
        var special = key.Kind == OskKeyKind.Special;
        // Special keys with labels of at most two characters, such as arrows, get 16. Longer
        // special names get 11.5, suggestions 13.5, and ordinary keys 17.
        kv.Label.FontSize = special
            ? (label != null && label.Length <= 2 ? 16 : 11.5)
            : key.Kind == OskKeyKind.Suggestion ? 13.5 : 17;
        kv.Label.FontStyle = key.Dead ? FontStyles.Italic : FontStyles.Normal;
        kv.Corner.Text = key.Corner ?? "";

        // Later rules override earlier ones. A suggestion key loses its fill, State 1 outlines the
        // key in the latch colour, State 2 fills it, and focus overrides all of these.
        Brush fill = _fill;
        Brush fore = special ? _muted : _text;
        Brush stroke = _stroke;
        if (key.Kind == OskKeyKind.Suggestion)
        {
            fill = Brushes.Transparent;
            fore = _text;
        }
        if (key.State == 1)
        {
            stroke = _latch;
            fore = _latch;
        }
        if (key.State == 2)
        {
            fill = _latch;
            fore = Frozen(Color.FromRgb(0x1A, 0x1A, 0x1A));
            stroke = _latch;
        }
        if (focused)
        {
            // In a view with more than one board, focus on board 1 uses the second accent so the
            // two focus points can be told apart.
            fill = view.Boards.Length > 1 && kv.Board == 1 ? _accentRight : _accent;
            fore = _onAccent;
            stroke = fill;
        }

        kv.Box.Background = fill;
        kv.Box.BorderBrush = stroke;
        kv.Box.BorderThickness = new Thickness(focused ? 2 : 1.2);
        kv.Label.Foreground = fore;
        kv.Corner.Foreground = focused ? _onAccent : _muted;
        // Disabled keys stay visible and clickable but are dimmed to 35 percent.
        kv.Box.Opacity = key.Enabled ? 1 : 0.35;
    }
}

private void RestyleWheel(OskView view)
{
    var wheel = view.Wheel;
    // Nothing is done unless the view has wheel data and the wheel elements have been built.
    if (wheel == null || _petals == null) return;

    for (var petal = 0; petal < 8; petal++)
    {
        var selected = petal == wheel.Petal;
        // The selected petal is filled with the accent at alpha 85 out of 255 and outlined in the
        // full accent.
        _petals[petal].Fill = selected ? WithAlpha(_accent, 85) : _fill;
        _petals[petal].Stroke = selected ? _accent : _stroke;

        for (var spot = 0; spot < 4; spot++)
        {
            var slot = petal * 4 + spot;
            var text = _wheelText![slot];
            var label = wheel.Labels[slot];
            // A slot with no text but a special action shows that action's name instead.
            if (label == null && wheel.Specials[slot] != OskSpecial.None)
                label = SpecialName(wheel.Specials[slot], view);
            text.Text = label ?? "";
            // Labels longer than two characters shrink to 10.5 so they fit inside the petal.
            text.FontSize = label != null && label.Length > 2 ? 10.5 : 16;

            // The selected petal's labels take the colour of the face button that types them.
            var face = spot switch
            {
                0 => OskInput.West,
                1 => OskInput.North,
                2 => OskInput.East,
                _ => OskInput.South,
            };
            // When a family has no colour for that face button, FaceBrush returns null and the
            // normal text brush is used.
            text.Foreground = selected ? FaceBrush(view.Family, face) ?? _text : _text;
            Center(text);
        }
    }

    // Set 2 shows "123" and set 3 a localized name. Any other set concatenates the non-null labels
    // of slots 0–2, which are petal 0's W, N and E spots: "a", null, "c" gives "ac".
    _wheelCenter!.Text = wheel.Set switch
    {
        2 => "123",
        3 => Strings.Instance.Osk_Wheel_Keys,
        _ => string.Concat(wheel.Labels.Take(3).Where(l => l != null)),
    };
    _wheelCenter.Foreground = _text;
    Center(_wheelCenter);
}

private static Brush WithAlpha(Brush b, byte a)
{
    // A brush that is not a SolidColorBrush falls back to the fixed accent colour before the alpha
    // is applied.
    var c = (b as SolidColorBrush)?.Color ?? Color.FromRgb(0xF2, 0x5C, 0x1F);
    return Frozen(Color.FromArgb(a, c.R, c.G, c.B));
}

private static string? LabelOf(OskViewKey k, OskView view)
{
    // Only special keys get a generated name. If SpecialName has none, the key's own label is
    // used.
    if (k.Kind != OskKeyKind.Special) return k.Label;
    return SpecialName(k.Special, view) ?? k.Label;
}

private static string? SpecialName(OskSpecial s, OskView view)
{
    var t = Strings.Instance;
    return s switch
    {
        OskSpecial.Backspace   => "⌫",
        OskSpecial.Tab         => t.Osk_Key_Tab,
        OskSpecial.CapsLock    => t.Osk_Key_Caps,
        OskSpecial.Enter       => t.Osk_Key_Enter,
        OskSpecial.Shift       => t.Osk_Key_Shift,
        OskSpecial.Ctrl        => t.Osk_Key_Ctrl,
        OskSpecial.Win         => t.Osk_Key_Win,
        OskSpecial.Alt         => t.Osk_Key_Alt,
        OskSpecial.AltGr       => t.Osk_Key_AltGr,
        OskSpecial.Page        => view.Page == 0 ? t.Osk_Key_Symbols : t.Osk_Key_Letters,
        OskSpecial.Space       => t.Osk_Key_Space,
        OskSpecial.Left        => "←",
        OskSpecial.Up          => "↑",
        OskSpecial.Right       => "→",
        OskSpecial.Down        => "↓",
        OskSpecial.Esc         => t.Osk_Key_Esc,
        OskSpecial.Delete      => t.Osk_Key_Del,
        OskSpecial.Home        => t.Osk_Key_Home,
        OskSpecial.End         => t.Osk_Key_End,
        OskSpecial.PageUp      => t.Osk_Key_PgUp,
        OskSpecial.PageDown    => t.Osk_Key_PgDn,
        OskSpecial.Insert      => t.Osk_Key_Ins,
        OskSpecial.PrintScreen => t.Osk_Key_PrtSc,
        OskSpecial.Fn          => "Fn",
        // The layout key names the style it switches to.
        OskSpecial.Layout      => OskEngine.NextStyle(view.Style) switch
        {
            OskStyle.Split => t.Osk_Style_Split,
            OskStyle.Wheel => t.Osk_Style_Wheel,
            _              => t.Osk_Style_Grid,
        },
        _ => null,
    };
}

// ----- the hints row -----
//
// Each hint is the actions that do it and its text. A chord hint shows only when every
// one of its actions is bound, joined by "+"; the others show whichever are bound.
private void BuildHints(OskView view, Func<string, string?, string?>? describe)
{
    // Every style lists its own hints in display order. Each hint is a list of alternative actions
    // plus a flag marking it as a chord.
    var s = Strings.Instance;
    var hints = new List<(KeyboardControlAction[] Actions, string Text, bool Chord)>();
    switch (view.Style)
    {
        case OskStyle.Split:
            hints.Add((new[] { KeyboardControlAction.TypeLeft }, s.Osk_Hint_TypeLeft, false));
            hints.Add((new[] { KeyboardControlAction.TypeRight }, s.Osk_Hint_TypeRight, false));
            hints.Add((new[] { KeyboardControlAction.Backspace }, s.Osk_Hint_Backspace, false));
            hints.Add((new[] { KeyboardControlAction.Space }, s.Osk_Hint_Space, false));
            hints.Add((new[] { KeyboardControlAction.Shift, KeyboardControlAction.ShiftLock }, s.Osk_Hint_Shift, false));
            hints.Add((new[] { KeyboardControlAction.Symbols }, s.Osk_Hint_Symbols, false));
            hints.Add((new[] { KeyboardControlAction.Enter }, s.Osk_Hint_Enter, false));
            hints.Add((new[] { KeyboardControlAction.Close }, s.Osk_Hint_Close, false));
            break;
        case OskStyle.Wheel:
            hints.Add((new[]
            {
                KeyboardControlAction.WheelWest, KeyboardControlAction.WheelNorth,
                KeyboardControlAction.WheelEast, KeyboardControlAction.WheelSouth,
            }, s.Osk_Hint_Type, false));
            hints.Add((new[] { KeyboardControlAction.Backspace }, s.Osk_Hint_Backspace, false));
            hints.Add((new[] { KeyboardControlAction.Space }, s.Osk_Hint_Space, false));
            hints.Add((new[] { KeyboardControlAction.Capitals }, s.Osk_Hint_Capitals, false));
            hints.Add((new[] { KeyboardControlAction.Numbers }, s.Osk_Hint_Numbers, false));
            // This chord hint shows only when Capitals and Numbers are bound to two different
            // inputs.
            hints.Add((new[] { KeyboardControlAction.Capitals, KeyboardControlAction.Numbers }, s.Osk_Hint_Keys, true));
            hints.Add((new[] { KeyboardControlAction.Enter }, s.Osk_Hint_Enter, false));
            hints.Add((new[] { KeyboardControlAction.Close }, s.Osk_Hint_Close, false));
            break;
        default:
            hints.Add((new[] { KeyboardControlAction.Press }, s.Osk_Hint_Type, false));
            hints.Add((new[] { KeyboardControlAction.Backspace }, s.Osk_Hint_Backspace, false));
            hints.Add((new[] { KeyboardControlAction.Space }, s.Osk_Hint_Space, false));
            hints.Add((new[] { KeyboardControlAction.Enter }, s.Osk_Hint_Enter, false));
            hints.Add((new[] { KeyboardControlAction.CursorLeft, KeyboardControlAction.CursorRight }, s.Osk_Hint_Cursor, false));
            hints.Add((new[] { KeyboardControlAction.Shift }, s.Osk_Hint_Shift, false));
            hints.Add((new[] { KeyboardControlAction.Symbols }, s.Osk_Hint_Symbols, false));
            hints.Add((new[]
            {
                KeyboardControlAction.SuggestionPrevious, KeyboardControlAction.SuggestionAccept,
                KeyboardControlAction.SuggestionNext,
            }, s.Osk_Hint_Suggestion, false));
            hints.Add((new[] { KeyboardControlAction.Close }, s.Osk_Hint_Close, false));
            break;
    }
    // The move hint is added for every style.
    hints.Add((new[] { KeyboardControlAction.Move }, s.Osk_Hint_Move, false));

    var bindings = view.Bindings;
    var shown = new List<(KeyboardInput[] Inputs, string Text, bool Chord)>();
    foreach (var hint in hints)
    {
        var inputs = new List<KeyboardInput>();
        foreach (var action in hint.Actions)
        {
            // Unbound or empty actions are skipped, and an input already collected, checked with
            // SameAs, is not added twice. Two actions on the same button therefore produce one
            // glyph.
            if (bindings.TryGetValue(action, out var input) && !input.IsEmpty
                && !inputs.Exists(x => x.SameAs(ref input)))
                inputs.Add(input);
        }
        if (inputs.Count == 0) continue;
        // A chord needs one distinct input per action. If both chord actions are bound to the same
        // button, the count is 1 of 2 and the hint is hidden.
        if (!hint.Chord || inputs.Count >= hint.Actions.Length)
            shown.Add((inputs.ToArray(), hint.Text, hint.Chord));
    }

    // Rebuild the row only when what it would show changed.
    var signature = new StringBuilder();
    // Style, family and theme are part of the signature because glyph text, face colours and the
    // brushes all depend on them.
    signature.Append(view.Style).Append('|').Append(view.Family).Append('|').Append(_theme.Dark);
    foreach (var hint in shown)
    {
        signature.Append('|').Append(hint.Text);
        foreach (var input in hint.Inputs)
        {
            // Both halves of a combined input, each with its device, go into the signature, so
            // rebinding either half rebuilds the row.
            signature.Append('/').Append(input.Descriptor).Append('@').Append(input.DeviceGuid)
                     .Append('+').Append(input.AndDescriptor).Append('@').Append(input.AndDeviceGuid);
        }
    }
    var key = signature.ToString();
    // An unchanged signature keeps the existing elements, so nothing is recreated on an ordinary
    // frame.
    if (key == _hintsKey) return;
    _hintsKey = key;

    Hints.Children.Clear();
    foreach (var hint in shown)
    {
        var row = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 2, 12, 2),
        };
        for (var i = 0; i < hint.Inputs.Length; i++)
        {
            // Chord inputs are joined with "+", while alternatives sit side by side with no
            // separator.
            if (i > 0 && hint.Chord) row.Children.Add(Plus());
            AddInput(row, hint.Inputs[i], view.Family, describe);
        }
        row.Children.Add(new TextBlock
        {
            Text = hint.Text,
            Foreground = _muted,
            FontSize = 12,
            Margin = new Thickness(5, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        });
        Hints.Children.Add(row);
    }
}

private TextBlock Plus() => new()
{
    Text = "+",
    Foreground = _muted,
    FontSize = 11,
    Margin = new Thickness(2, 0, 2, 0),
    VerticalAlignment = VerticalAlignment.Center,
};

/// <summary>
/// An input with a second part is shown as two glyphs joined by "+".
/// </summary>
private void AddInput(StackPanel row, KeyboardInput input, OskFamily family, Func<string, string?, string?>? describe)
{
    row.Children.Add(Glyph(input.Descriptor, input.DeviceGuid, family, describe));
    if (!input.HasAnd) return;
    row.Children.Add(Plus());
    row.Children.Add(Glyph(input.AndDescriptor, input.AndDeviceGuid, family, describe));
}

// A virtual-pad binding becomes the family's button glyph; anything else a named pill.
private Border Glyph(string descriptor, string? deviceGuid, OskFamily family, Func<string, string?, string?>? describe)
{
    // The alias and the two flags come back from StripLegacyPrefix. The alias picks the pad input,
    // and the flags choose the stick arrow.
    var alias = SourceCoercion.StripLegacyPrefix((descriptor ?? "").Trim(), out var negative, out var halfAxis);
    var input = InputOf(alias);
    // Only bindings without a device id count as virtual-pad inputs and get a family glyph. A
    // binding to a specific device goes through describe.
    if (input != OskInput.None && string.IsNullOrEmpty(deviceGuid))
    {
        var suffix = "";
        if ((input == OskInput.LeftStick || input == OskInput.RightStick) && halfAxis)
        {
            // For a half-axis stick binding, X gives ← when negative and → otherwise, and Y gives
            // ↑ when negative and ↓ otherwise. With the default glyphs, "Gamepad LeftStickX" on
            // its negative half shows "LS←".
            suffix = alias.EndsWith("X", StringComparison.Ordinal)
                ? (negative ? "←" : "→")
                : (negative ? "↑" : "↓");
        }
        return Glyph(input, family, suffix);
    }

    // If describe is missing or returns blank, the pill shows the stripped alias.
    var described = describe?.Invoke(descriptor!, deviceGuid);
    return Pill(string.IsNullOrWhiteSpace(described) ? alias : described);
}

/// <summary>
/// Maps a pad alias to its OskInput. The X and Y axes of a stick map to the same stick, and any
/// other alias gives None.
/// </summary>
internal static OskInput InputOf(string alias) => alias switch
{
    "Gamepad ButtonA"       => OskInput.South,
    "Gamepad ButtonB"       => OskInput.East,
    "Gamepad ButtonX"       => OskInput.West,
    "Gamepad ButtonY"       => OskInput.North,
    "Gamepad LeftShoulder"  => OskInput.LeftShoulder,
    "Gamepad RightShoulder" => OskInput.RightShoulder,
    "Gamepad LeftTrigger"   => OskInput.LeftTrigger,
    "Gamepad RightTrigger"  => OskInput.RightTrigger,
    "Gamepad ButtonBack"    => OskInput.View,
    "Gamepad ButtonStart"   => OskInput.Menu,
    "Gamepad LeftStick"     => OskInput.LeftStickClick,
    "Gamepad RightStick"    => OskInput.RightStickClick,
    "Gamepad DPadUp"        => OskInput.DpadUp,
    "Gamepad DPadDown"      => OskInput.DpadDown,
    "Gamepad DPadLeft"      => OskInput.DpadLeft,
    "Gamepad DPadRight"     => OskInput.DpadRight,
    "Gamepad LeftStickX" or "Gamepad LeftStickY"   => OskInput.LeftStick,
    "Gamepad RightStickX" or "Gamepad RightStickY" => OskInput.RightStick,
    _ => OskInput.None,
};

/// <summary>
/// Pill has the same size and shape as Glyph but plain theme colours, for inputs that have no pad
/// glyph.
/// </summary>
private Border Pill(string text) => new()
{
    MinWidth = 22,
    Height = 22,
    Padding = new Thickness(6, 0, 6, 0),
    CornerRadius = new CornerRadius(11),
    Background = _fill,
    BorderBrush = _stroke,
    BorderThickness = new Thickness(1),
    Margin = new Thickness(1, 0, 1, 0),
    Child = new TextBlock
    {
        Text = text,
        FontSize = 11.5,
        FontWeight = FontWeights.SemiBold,
        Foreground = _text,
        HorizontalAlignment = HorizontalAlignment.Center,
        VerticalAlignment = VerticalAlignment.Center,
    },
};

private Border Glyph(OskInput input, OskFamily family, string suffix = "")
{
    var text = GlyphText(input, family) + suffix;
    var face = FaceBrush(family, input);
    // A face button with no suffix gets zero horizontal padding. A single character in a 22-high
    // border with radius 11 and minimum width 22 then draws as a circle.
    var round = suffix.Length == 0
        && input is OskInput.South or OskInput.East or OskInput.West or OskInput.North;
    // Xbox face buttons are drawn filled in their colour; the others colour the letter.
    var filled = face != null && family == OskFamily.Xbox;
    var pad = round ? 0 : 6;
    return new Border
    {
        MinWidth = 22,
        Height = 22,
        Padding = new Thickness(pad, 0, pad, 0),
        CornerRadius = new CornerRadius(11),
        Background = filled ? face : _fill,
        BorderBrush = _stroke,
        BorderThickness = new Thickness(1),
        Margin = new Thickness(1, 0, 1, 0),
        Child = new TextBlock
        {
            Text = text,
            FontSize = 11.5,
            FontWeight = FontWeights.Bold,
            Foreground = filled ? Frozen(Color.FromRgb(0x10, 0x12, 0x14)) : face ?? _text,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        },
    };
}

/// <summary>
/// Each family has its own button text. South, for example, shows a cross, B or A depending on the
/// family, and the d-pad arrows are the same for all families.
/// </summary>
internal static string GlyphText(OskInput input, OskFamily f)
{
    var ps = f == OskFamily.PlayStation;
    var nin = f == OskFamily.Nintendo;
    var gc = f == OskFamily.GameCube;
    return input switch
    {
        OskInput.South           => ps ? "✕" : nin ? "B" : "A",
        OskInput.East            => ps ? "○" : nin ? "A" : gc ? "X" : "B",
        OskInput.West            => ps ? "□" : nin ? "Y" : gc ? "B" : "X",
        OskInput.North           => ps ? "△" : nin ? "X" : "Y",
        OskInput.LeftShoulder    => ps ? "L1" : nin ? "L" : gc ? "ZL" : "LB",
        OskInput.RightShoulder   => ps ? "R1" : nin ? "R" : gc ? "Z" : "RB",
        OskInput.LeftTrigger     => ps ? "L2" : nin ? "ZL" : gc ? "L" : "LT",
        OskInput.RightTrigger    => ps ? "R2" : nin ? "ZR" : gc ? "R" : "RT",
        OskInput.View            => ps ? "Create" : nin ? "−" : "View",
        OskInput.Menu            => ps ? "Options" : nin ? "+" : gc ? "Start" : "Menu",
        OskInput.LeftStickClick  => ps ? "L3" : "LS",
        OskInput.RightStickClick => ps ? "R3" : "RS",
        OskInput.DpadUp          => "↑",
        OskInput.DpadDown        => "↓",
        OskInput.DpadLeft        => "←",
        OskInput.DpadRight       => "→",
        OskInput.LeftStick       => ps ? "L" : "LS",
        OskInput.RightStick      => ps ? "R" : gc ? "C" : "RS",
        OskInput.Dpad            => Strings.Instance.Osk_Input_Dpad,
        _ => "",
    };
}

// The face button colours of each family; Nintendo's are uncoloured.
private static Brush? FaceBrush(OskFamily f, OskInput input)
{
    // This family returns null for every input, so its glyphs use the theme text colour.
    if (f == OskFamily.Nintendo) return null;

    // In this family only South and West are coloured; the other face buttons fall through to
    // null.
    if (f == OskFamily.GameCube)
    {
        return input switch
        {
            OskInput.South => Frozen(Color.FromRgb(0x4B, 0xD0, 0x5F)),
            OskInput.West  => Frozen(Color.FromRgb(0xE8, 0x47, 0x4F)),
            _ => null,
        };
    }

    if (f == OskFamily.PlayStation)
    {
        return input switch
        {
            OskInput.South => Frozen(Color.FromRgb(0x86, 0xAF, 0xFF)),
            OskInput.East  => Frozen(Color.FromRgb(0xFF, 0x73, 0x73)),
            OskInput.West  => Frozen(Color.FromRgb(0xE8, 0x89, 0xC7)),
            OskInput.North => Frozen(Color.FromRgb(0x4F, 0xD1, 0xA5)),
            _ => null,
        };
    }

    // Any family not handled above uses these four face colours.
    return input switch
    {
        OskInput.South => Frozen(Color.FromRgb(0x4B, 0xD0, 0x5F)),
        OskInput.East  => Frozen(Color.FromRgb(0xE8, 0x47, 0x4F)),
        OskInput.West  => Frozen(Color.FromRgb(0x4D, 0x86, 0xE0)),
        OskInput.North => Frozen(Color.FromRgb(0xE8, 0xB8, 0x4D)),
        _ => null,
    };
}

// Centers the window on the menu's position in the work area, shrinking it first if it
// does not fit, and keeps it inside the edges.
private void Place(MenuDefinitionEntry menu)
{
    // While the user drags or resizes, automatic placement is suspended so it cannot fight the
    // pointer.
    if (_dragging || _resizing) return;

    var area = SystemParameters.WorkArea;
    // A layout pass runs first so ActualWidth and ActualHeight reflect the scale just applied.
    UpdateLayout();
    var width = ActualWidth;
    var height = ActualHeight;
    // The window must fit within the work area minus 24. For a 1920×1040 area and a 2000×500
    // window, fit is min(1896/2000, 1016/500) = 0.948. Max(1, …) guards against a zero size.
    var fit = Math.Min((area.Width - 24) / Math.Max(1, width), (area.Height - 24) / Math.Max(1, height));
    if (fit > 0 && fit < 1)
    {
        // Only the live scale shrinks, with a floor of 0.1. The next UpdateFromView sets the scale
        // from the menu again before Place checks the fit again.
        var s = Math.Max(0.1, Scale.ScaleX * fit);
        Scale.ScaleX = Scale.ScaleY = s;
        UpdateLayout();
        width = ActualWidth;
        height = ActualHeight;
    }

    var placed = (menu.PosXPercent, menu.PosYPercent, width, height, area);
    // When the position, size and work area are unchanged, the window stays where it is. That
    // includes where the user last dragged it.
    if (placed == _placed) return;
    _placed = placed;

    // The menu percentages give the window center. PosX 50 in an area 1920 wide starting at 0
    // gives cx = 960, so a 400-wide window gets Left 760.
    var cx = area.Left + area.Width * Math.Clamp(menu.PosXPercent, 0, 100) / 100.0;
    var cy = area.Top + area.Height * Math.Clamp(menu.PosYPercent, 0, 100) / 100.0;
    var minX = area.Left + EdgeMargin;
    var minY = area.Top + EdgeMargin;
    // Left is clamped to [12, 1920 - 12 - 400] in that example. When the window is wider than the
    // area, Max pins it to the left margin.
    Left = Math.Clamp(cx - width / 2, minX, Math.Max(minX, area.Right - EdgeMargin - width));
    Top = Math.Clamp(cy - height / 2, minY, Math.Max(minY, area.Bottom - EdgeMargin - height));
}

/// <summary>
/// PercentOf is the inverse of Place's centering. A center x of 960 in a 1920-wide area starting at
/// 0 gives 50, rounded and clamped to 0–100.
/// </summary>
internal static (int, int) PercentOf(double cx, double cy)
{
    var area = SystemParameters.WorkArea;
    var x = (int)Math.Round(Math.Clamp((cx - area.Left) / Math.Max(1, area.Width) * 100, 0, 100));
    var y = (int)Math.Round(Math.Clamp((cy - area.Top) / Math.Max(1, area.Height) * 100, 0, 100));
    return (x, y);
}

/// <summary>
/// Window center in the same device-independent coordinates that Left and Top use.
/// </summary>
internal (double, double) Center() => (Left + ActualWidth / 2, Top + ActualHeight / 2);

private void DragStart(object sender, MouseButtonEventArgs e)
{
    _dragging = true;
    // The grab point stays fixed relative to the window. Each move shifts the window by the
    // pointer's offset from it, so the grabbed spot stays under the cursor.
    _grab = e.GetPosition(this);
    // Capturing the mouse keeps move and release events coming even when the pointer leaves the
    // window.
    CaptureMouse();
    e.Handled = true;
}

private void OnDragMove(object sender, MouseEventArgs e)
{
    if (!_dragging) return;
    var p = e.GetPosition(this);
    Left += p.X - _grab.X;
    Top += p.Y - _grab.Y;
}

private void DragEnd(object sender, MouseButtonEventArgs e)
{
    if (!_dragging) return;
    _dragging = false;
    ReleaseMouseCapture();
    // Clearing _placed makes the next Place reposition the window, even if the reported center
    // converts back to the same percentages.
    _placed = default;
    var (x, y) = Center();
    _moved(x, y);
}

private void ResizeGrip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
{
    _resizing = true;
    // The start point is kept in screen pixels, because the window's own coordinates scale as it
    // grows.
    _resizeStart = PointToScreen(e.GetPosition(this));
    _resizeStartScale = Scale.ScaleX;
    _resizeStartWidth = ActualWidth;
    ResizeGrip.CaptureMouse();
    e.Handled = true;
}

private void ResizeGrip_MouseMove(object sender, MouseEventArgs e)
{
    if (!_resizing || _resizeStartWidth <= 0) return;
    var p = PointToScreen(e.GetPosition(this));
    var dpi = VisualTreeHelper.GetDpi(this);
    // Screen pixels are converted to device-independent units. Starting from width 400 at scale 1,
    // a 100-pixel drag at 150% DPI adds 66.7, so the scale becomes about 1.167.
    var width = Math.Max(1, _resizeStartWidth + (p.X - _resizeStart.X) / dpi.DpiScaleX);
    // The clamp limits of 0.1 and 4 match MinScalePercent and MaxScalePercent.
    var s = Math.Clamp(_resizeStartScale * width / _resizeStartWidth, 0.1, 4);
    Scale.ScaleX = Scale.ScaleY = s;
}

private void ResizeGrip_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
{
    if (!_resizing) return;
    EndResize();
    // Releasing capture raises LostMouseCapture, which calls EndResize again. The call returns at
    // once because _resizing is already false.
    ResizeGrip.ReleaseMouseCapture();
}

/// <summary>
/// If capture is taken away in the middle of a resize, the resize still ends and is reported.
/// </summary>
private void ResizeGrip_LostMouseCapture(object sender, MouseEventArgs e) => EndResize();

private void EndResize()
{
    if (!_resizing) return;
    _resizing = false;
    _placed = default;
    // The live scale is reported as a rounded percent, so 1.167 becomes 117.
    _resized((int)Math.Round(Scale.ScaleX * 100));
}
}
