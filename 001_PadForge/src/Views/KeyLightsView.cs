using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using PadForge.Common;
using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;
using PadForge.Controls;
using PadForge.Resources.Strings;
using PadForge.ViewModels;
using Wpf.Ui.Appearance;

namespace PadForge.Views;

/// <summary>
/// The per-key lighting picture of a keyboard-style device.
///
/// A map that carries positions is drawn where the device puts its lights; one that does
/// not is laid out on the keyboard layout that fits it best. Lights without a key position
/// sit below as chips.
///
/// Clicking a light toggles it; dragging a rectangle over the picture adds the lights under
/// it to the selection. While picking by pressing, a physical key press picks the light of
/// that key.
/// </summary>
sealed class KeyLightsView : UserControl
{
    const double TargetWidth = 720;
    const double KeyUnit = 32;
    const double KeyGap = 3;
    const double ChipHeight = 26;
    const double ChipGap = 6;           // between chips in a line
    const double ChipMinWidth = 56;
    const double LegendSize = 10;
    const int WM_KEYDOWN = 0x0100;
    const int WM_KEYUP = 0x0101;
    const int WM_SYSKEYDOWN = 0x0104;
    const int WM_SYSKEYUP = 0x0105;
    const int VK_TAB = 0x09;
    const int VK_SNAPSHOT = 0x2C;

    public static readonly DependencyProperty SourceProperty =
        DependencyProperty.Register(nameof(Source), typeof(object), typeof(KeyLightsView),
            new PropertyMetadata(null, (d, e) => ((KeyLightsView)d).Attach(e.NewValue as IKeyLightsSource)));

    /// <summary>An <see cref="IKeyLightsSource"/> — a physical device or a profile.</summary>
    public object Source
    {
        get => GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    /// <summary>One drawn light, kept so a refresh and a drag do not have to walk the tree.</summary>
    sealed class LightVisual
    {
        public int Index;
        public ClickBorder Border;
        public TextBlock Text;
        public TextBlock Order;
        public Rect Box;        // in canvas units
        public string Name;     // the light's full name, for the tooltip
    }

    readonly Canvas _canvas;
    readonly Border _frame;
    readonly Rectangle _band;
    readonly List<LightVisual> _visuals = new();
    IKeyLightsSource _card;         // the device or profile being lit
    LightMap _builtMap;
    Point? _dragFrom;
    bool _dragging;
    bool _stale;                    // the map changed while we were not on screen
    int _focusIndex = -1;           // which light took the keys, to give it back after a rebuild

    // The keys picked by pressing and still held, keyed by scan code so the key-up finds them.
    readonly List<(int Scan, ushort Usage)> _held = new();

    public KeyLightsView()
    {
        _canvas = new Canvas
        {
            Background = Brushes.Transparent,
            FlowDirection = FlowDirection.LeftToRight
        };
        _canvas.SetResourceReference(TextElement.FontFamilyProperty, "TelemetryFontFamily");

        // The drag rectangle.
        _band = new Rectangle
        {
            StrokeThickness = 1,
            StrokeDashArray = new DoubleCollection { 3, 2 },
            Visibility = Visibility.Collapsed,
            IsHitTestVisible = false
        };
        _band.SetResourceReference(Shape.StrokeProperty, "EmberBrush");
        Panel.SetZIndex(_band, 1);

        // Tab enters the picture once, and arrow keys stay among the lights.
        KeyboardNavigation.SetTabNavigation(_canvas, KeyboardNavigationMode.Once);
        KeyboardNavigation.SetDirectionalNavigation(_canvas, KeyboardNavigationMode.Contained);

        _frame = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(6),
            BorderBrush = Brushes.Transparent,
            HorizontalAlignment = HorizontalAlignment.Left,
            Child = new Viewbox
            {
                // Shrinks to fit, keeping the aspect ratio; never grows past its natural size.
                Stretch = Stretch.Uniform,
                StretchDirection = StretchDirection.DownOnly,
                Child = _canvas
            }
        };
        Content = _frame;

        _canvas.PreviewMouseLeftButtonDown += OnCanvasDown;
        // Stops a press on empty canvas from bubbling up to the containers.
        _canvas.MouseLeftButtonDown += (_, e) => e.Handled = true;
        _canvas.PreviewMouseMove += OnCanvasMove;
        _canvas.PreviewMouseLeftButtonUp += OnCanvasUp;
        // Capture can be taken away by other windows. Clearing the drag here keeps a stale band
        // from lingering.
        _canvas.LostMouseCapture += (_, _) => EndDrag();

        PreviewKeyDown += OnPreviewKeyDown;
        PreviewKeyUp += OnPreviewKeyUp;
        IsKeyboardFocusWithinChanged += (_, _) =>
        {
            // Keys held for the picture are forgotten when focus leaves.
            if (!IsKeyboardFocusWithin) _held.Clear();
            SyncFrame();
        };
        IsVisibleChanged += (_, _) => { if (IsVisible && IsLoaded && _stale) Rebuild(); };

        Loaded += (_, _) =>
        {
            // Loaded can fire more than once, so the handler is removed before it is added.
            InputLanguageManager.Current.InputLanguageChanged -= OnInputLanguageChanged;
            InputLanguageManager.Current.InputLanguageChanged += OnInputLanguageChanged;
            ApplicationThemeManager.Changed -= OnThemeChanged;
            ApplicationThemeManager.Changed += OnThemeChanged;
            Strings.CultureChanged -= OnCultureChanged;
            Strings.CultureChanged += OnCultureChanged;
            Listen(true);
            Rebuild();
        };
        Unloaded += (_, _) =>
        {
            InputLanguageManager.Current.InputLanguageChanged -= OnInputLanguageChanged;
            ApplicationThemeManager.Changed -= OnThemeChanged;
            Strings.CultureChanged -= OnCultureChanged;
            Listen(false);
        };
    }

    void Attach(IKeyLightsSource source)
    {
        // Setting the same source again keeps the held keys and the current picture.
        if (ReferenceEquals(_card, source)) return;
        Listen(false);
        _card = source;
        _held.Clear();          // whatever was down is no longer ours to release
        // When not loaded, Loaded subscribes later. Unloaded undoes it, so the pair stays
        // balanced.
        if (IsLoaded) Listen(true);

        SyncFrame();
        Rebuild();
    }

    void Listen(bool on)
    {
        if (_card == null) return;
        // Removing first means a repeated Listen(true) never subscribes twice.
        _card.LightsChanged -= OnLightsChanged;
        _card.PropertyChanged -= OnCardPropertyChanged;
        if (!on) return;
        _card.LightsChanged += OnLightsChanged;
        _card.PropertyChanged += OnCardPropertyChanged;
    }

    void OnLightsChanged()
    {
        // Map changes can be raised off the UI thread.
        if (!Dispatcher.CheckAccess()) { Dispatcher.BeginInvoke(OnLightsChanged); return; }
        // A new map instance needs a new layout. The same map only needs restyling.
        if (_card == null || !ReferenceEquals(_card.Map, _builtMap)) Rebuild();
        else Refresh();
    }

    void OnCardPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(IKeyLightsSource.PickByPressing)) return;

        _held.Clear();
        SyncFrame();
        // Deferred to Input priority so focus moves after the current input has been dispatched.
        if (_card.PickByPressing && !IsKeyboardFocusWithin)
            Dispatcher.BeginInvoke(FocusPicture, System.Windows.Threading.DispatcherPriority.Input);
    }

    void OnInputLanguageChanged(object sender, InputLanguageEventArgs e) => Rebuild();
    void OnThemeChanged(ApplicationTheme theme, Color accent) => Dispatcher.BeginInvoke(Refresh);
    void OnCultureChanged() => Dispatcher.BeginInvoke(Rebuild);

    // The border marks a picture that picks by pressing and has the keyboard.
    void SyncFrame()
    {
        if (_card?.PickByPressing == true && IsKeyboardFocusWithin)
            _frame.SetResourceReference(Border.BorderBrushProperty, "EmberBrush");
        else
            _frame.BorderBrush = Brushes.Transparent;
    }

    void FocusPicture()
    {
        if (_visuals.Count == 0) return;
        (_visuals.FirstOrDefault(v => v.Index == _focusIndex) ?? _visuals[0]).Border.Focus();
    }

    // ------------------------------------------------------------------ build

    /// <summary>Builds the picture afresh.</summary>
    void Rebuild()
    {
        if (!Dispatcher.CheckAccess()) { Dispatcher.BeginInvoke(Rebuild); return; }

        // Nothing is built while hidden. IsVisibleChanged rebuilds once it is shown again.
        if (!IsVisible) { _stale = true; return; }   // built when it is next shown
        _stale = false;

        // Read before the children are cleared, since removing the focused light takes focus out
        // of the picture.
        bool hadFocus = IsKeyboardFocusWithin;
        _canvas.Children.Clear();
        // Clearing the children removes the band too, so it is put back first, under ZIndex 1.
        _canvas.Children.Add(_band);        // it lives here, or the keys would cover it
        _visuals.Clear();

        _builtMap = _card?.Map;
        var map = _builtMap;
        // An empty map leaves an empty, zero-sized canvas.
        if (map == null || map.Lights.Count == 0) { _canvas.Width = _canvas.Height = 0; return; }

        var layout = KbmHidKeyMap.UiLayout();
        var placed = map.Positioned ? PlaceByPosition(map) : PlaceByLayout(map);

        double width = 0, bottom = 0;
        foreach (var (index, rect) in placed)
        {
            AddLight(index, map.Lights[index], map.EdgeNumberOf(index), rect, false, layout);
            width = Math.Max(width, rect.Right);
            bottom = Math.Max(bottom, rect.Bottom);
        }

        // The lights that did not take a key position sit together below as chips.
        var placedSet = new HashSet<int>(placed.Select(p => p.Index));
        double chipX = 0;
        // Chips start 12 below the placed keys, or at the top when none were placed.
        double chipY = placed.Count > 0 ? bottom + 12 : 0;
        // Measured with the same font resource the canvas text uses, so chip widths fit their
        // legends.
        var metrics = new Typeface((FontFamily)FindResource("TelemetryFontFamily"),
            FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
        double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;

        for (int i = 0; i < map.Lights.Count; i++)
        {
            if (placedSet.Contains(i)) continue;

            string legend = _card.LegendOf(i) ?? Legend(map.Lights[i], layout, map.EdgeNumberOf(i));
            // Legend width plus 20 of padding, at least 56. A 30-wide legend gets 56; a 50-wide
            // one gets 70.
            double w = Math.Max(ChipMinWidth, new FormattedText(legend, CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight, metrics, LegendSize, Brushes.Black, pixelsPerDip)
                .WidthIncludingTrailingWhitespace + 20);

            // Wraps only after the first chip in a line, so a chip wider than TargetWidth sits
            // alone instead of opening empty lines.
            if (chipX > 0 && chipX + w > TargetWidth) { chipX = 0; chipY += KeyUnit; }

            var rect = new Rect(chipX, chipY, w, ChipHeight);
            AddLight(i, map.Lights[i], map.EdgeNumberOf(i), rect, true, layout);

            chipX += w + ChipGap;
            width = Math.Max(width, rect.Right);
            bottom = Math.Max(bottom, rect.Bottom);
        }

        _canvas.Width = width;
        _canvas.Height = bottom;
        Refresh();

        if (hadFocus) FocusPicture();
    }

    /// <summary>
    /// A map that carries positions: each light is drawn where the device puts it, scaled
    /// so the whole picture spans TargetWidth.
    /// </summary>
    internal static List<(int Index, Rect Box)> PlaceByPosition(LightMap map)
    {
        var lights = map.Lights;

        // The pitch is read off the keys themselves rather than assumed to be 1.0: lights
        // without sizes reuse it as a fallback.
        double pitch = KeyPitch(lights);
        var actual = new Rect[lights.Count];
        for (int i = 0; i < lights.Count; i++)
        {
            var l = lights[i];
            // A light without a size is treated as a pitch-sized square centred on its point, so
            // it counts toward the bounds.
            actual[i] = l.Width > 0 && l.Height > 0
                ? new Rect(l.X, l.Y, l.Width, l.Height)
                : new Rect(l.X - pitch / 2, l.Y - pitch / 2, pitch, pitch);
        }

        // Needs at least one light. Rebuild never calls this with an empty map.
        var all = actual[0];
        foreach (var r in actual) all.Union(r);

        // The whole fills TargetWidth, whatever the device's own units are.
        double scale = TargetWidth / Math.Max(all.Width, pitch);
        // With pitch 1 and scale 30, a sizeless key is drawn 27 wide.
        double keySize = pitch * scale * 0.9;                       // a gap between the keys
        double markerSize = Math.Max(6, keySize * 0.35);            // lights that are not keys are smaller

        var placed = new List<(int, Rect)>(lights.Count);
        for (int i = 0; i < lights.Count; i++)
        {
            var l = lights[i];
            var at = actual[i];

            if (l.Width > 0 && l.Height > 0)
            {
                placed.Add((i, new Rect(
                    (at.X - all.X) * scale,
                    (at.Y - all.Y) * scale,
                    Math.Max(1, at.Width * scale - 3),
                    Math.Max(1, at.Height * scale - 3))));
                continue;
            }

            double size = l.Kind is LightKind.Key or LightKind.Backlight ? keySize : markerSize;
            double left = (l.X - all.X) * scale;
            double top = (l.Y - all.Y) * scale;
            placed.Add((i, new Rect(left - size / 2, top - size / 2, size, size)));
        }
        return placed;
    }

    /// <summary>The typical spacing between neighbouring keys.</summary>
    internal static double KeyPitch(IReadOnlyList<LightInfo> lights)
    {
        var centres = lights.Where(l => l.Kind is LightKind.Key or LightKind.Backlight)
            .Select(Centre).ToList();
        // With fewer than two keys there is no neighbour to measure, so the pitch is a tenth of
        // the horizontal span, at least 1. A span of 200 gives 20. The list must not be empty, or
        // Max and Min throw.
        if (centres.Count < 2)
            return Math.Max(1, (lights.Max(l => Centre(l).X) - lights.Min(l => Centre(l).X)) / 10);

        // The median of each key's distance to its nearest neighbour.
        var nearest = new List<double>(centres.Count);
        for (int i = 0; i < centres.Count; i++)
        {
            double best = double.MaxValue;
            for (int j = 0; j < centres.Count; j++)
            {
                if (i == j) continue;
                double d = (centres[i] - centres[j]).Length;
                // A zero distance is skipped, so lights stacked on the same point do not drive the
                // pitch to 0.
                if (d > 0 && d < best) best = d;
            }
            if (best < double.MaxValue) nearest.Add(best);
        }
        // Every key sits on the same point.
        if (nearest.Count == 0) return 1;

        nearest.Sort();
        // For an even count this takes the upper middle: [1, 1, 2, 5] gives 2.
        return Math.Max(1, nearest[nearest.Count / 2]);
    }

    static Point Centre(LightInfo l) =>
        l.Width > 0 && l.Height > 0 ? new Point(l.X + l.Width / 2, l.Y + l.Height / 2) : new Point(l.X, l.Y);

    /// <summary>
    /// A map without positions: the lights take the keys of the keyboard layout that fits
    /// them best, matched by HID usage.
    /// </summary>
    internal static List<(int Index, Rect Box)> PlaceByLayout(LightMap map)
    {
        var placed = new List<(int, Rect)>();
        var best = LightPlacement.BestLayout(map);
        if (best == null) return placed;

        var usages = new HashSet<ushort>();
        foreach (var k in best)
        {
            // Page 7 is the keyboard page; the id is the HID usage itself.
            if (k.Page != 7 || !usages.Add(k.Id)) continue;

            foreach (int i in map.IndexesOf(k.Id))
                placed.Add((i, new Rect(k.X * KeyUnit, k.Y * KeyUnit, k.W * KeyUnit - KeyGap, k.H * KeyUnit - KeyGap)));
        }
        return placed;
    }

    void AddLight(int index, LightInfo light, int edgeNumber, Rect box, bool chip, nint layout)
    {
        bool key = chip || light.Kind is LightKind.Key or LightKind.Backlight;
        string legend = _card.LegendOf(index) ?? Legend(light, layout, edgeNumber);

        // Only keys and chips show their legend.
        var label = new TextBlock
        {
            Text = key ? legend : string.Empty,
            FontSize = LegendSize,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
            IsHitTestVisible = false
        };

        // The light's place in the order, shown in the corner when it has one.
        var order = new TextBlock
        {
            FontSize = 8,
            Margin = new Thickness(3, 1, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            IsHitTestVisible = false,
            Visibility = Visibility.Collapsed
        };

        var content = new Grid { Children = { label, order } };

        var border = new ClickBorder
        {
            Width = box.Width,
            Height = box.Height,
            CornerRadius = new CornerRadius(key ? (chip ? 6 : 4) : box.Width / 2),
            Cursor = Cursors.Hand,
            IsChecked = false,
            Child = content
        };
        border.Click += (_, e) =>
        {
            _card?.Toggle(index);
            e.Handled = true;
        };
        border.GotKeyboardFocus += (_, _) => _focusIndex = index;

        Canvas.SetLeft(border, box.X);
        Canvas.SetTop(border, box.Y);
        _canvas.Children.Add(border);

        _visuals.Add(new LightVisual { Index = index, Border = border, Text = label, Order = order, Box = box, Name = LightName(light, legend, layout) });
    }

    /// <summary>Restyles every light for the current selection, colours and order.</summary>
    void Refresh()
    {
        if (_card == null) return;
        var selection = _card.Selection;
        var strings = Strings.Instance;

        foreach (var v in _visuals)
        {
            // A light without its own colour shows the base layer's, dimmed.
            int? own = _card.OwnColorOf(v.Index);
            int? layer = own == null ? _card.BaseColorOf(v.Index) : null;
            bool selected = selection.Contains(v.Index);

            string where;
            if (own is int rgb)
            {
                v.Border.Background = Solid(rgb, 255);
                // Luma uses the BT.601 weights. Pure red scores 76 and gets white text; yellow
                // scores 226 and gets black.
                Brush fore = Luma(rgb) > 140 ? Brushes.Black : Brushes.White;
                v.Text.Foreground = v.Order.Foreground = fore;
                where = string.Format(CultureInfo.CurrentCulture, strings.Pad_Lighting_KeyColors_LightColor_Format, v.Name, Hex(rgb));
            }
            else if (layer is int under)
            {
                // Alpha 102 is 40 %, dimming the base-layer colour against a light's own colour.
                v.Border.Background = Solid(under, 102);
                v.Text.SetResourceReference(TextBlock.ForegroundProperty, "TextFillColorPrimaryBrush");
                v.Order.SetResourceReference(TextBlock.ForegroundProperty, "TextFillColorPrimaryBrush");
                where = string.Format(CultureInfo.CurrentCulture, strings.Pad_Lighting_KeyColors_LightBaseLayer_Format, v.Name, Hex(under), _card.BaseLayerName);
            }
            else
            {
                v.Border.Background = KBMPreviewView.KeyNormalBrush;
                v.Text.SetResourceReference(TextBlock.ForegroundProperty, "TextFillColorSecondaryBrush");
                v.Order.SetResourceReference(TextBlock.ForegroundProperty, "TextFillColorSecondaryBrush");
                where = v.Name;
            }

            int hand = _card.OrderOf(v.Index);
            // An order of 0 or less means the light has no place, and the corner stays hidden.
            v.Order.Text = hand > 0 ? hand.ToString(CultureInfo.CurrentCulture) : string.Empty;
            v.Order.Visibility = hand > 0 ? Visibility.Visible : Visibility.Collapsed;
            if (hand > 0) where = string.Format(CultureInfo.CurrentCulture, strings.Pad_Lighting_KeyColors_LightOrder_Format, where, hand);

            if (selected)
            {
                v.Border.SetResourceReference(Border.BorderBrushProperty, "EmberBrush");
                v.Border.BorderThickness = new Thickness(2);
            }
            else
            {
                v.Border.BorderBrush = null;
                v.Border.BorderThickness = new Thickness(0);
            }
            v.Border.IsChecked = selected;

            v.Border.ToolTip = where;
            // Screen readers get the same text as the tooltip.
            AutomationProperties.SetName(v.Border, where);
        }
    }

    static SolidColorBrush Solid(int rgb, byte alpha)
    {
        // The byte casts drop anything above 24 bits. Frozen, the brush can be shared and never
        // changes.
        var b = new SolidColorBrush(Color.FromArgb(alpha, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb));
        b.Freeze();
        return b;
    }

    static double Luma(int rgb) =>
        0.299 * ((rgb >> 16) & 0xFF) + 0.587 * ((rgb >> 8) & 0xFF) + 0.114 * (rgb & 0xFF);

    static string Hex(int rgb) => "#" + (rgb & 0xFFFFFF).ToString("X6", CultureInfo.InvariantCulture);

    /// <summary>The legend on a light: its own label where it has one, else one by its kind.</summary>
    internal static string Legend(LightInfo light, nint layout, int edgeNumber = 0)
    {
        var s = Strings.Instance;
        if (LabelText(light) is string label) return label;

        return light.Kind switch
        {
            LightKind.Key => light.Usage == 0
                ? string.Format(CultureInfo.CurrentCulture, s.Pad_Lighting_KeyColors_UnnamedKey_Format, light.Address)
                : KeyLegend(light.Usage, layout),
            LightKind.Zone => string.Format(CultureInfo.CurrentCulture, s.Pad_Lighting_KeyColors_Zone_Format, light.Zone),
            LightKind.Edge => edgeNumber > 0
                ? string.Format(CultureInfo.CurrentCulture, s.Pad_Lighting_KeyColors_Edge_Format, edgeNumber)
                : s.Pad_Lighting_KeyColors_Edge,
            LightKind.Logo => s.Pad_Lighting_KeyColors_Logo,
            LightKind.Status => s.Pad_Lighting_KeyColors_Status,
            _ => string.Format(CultureInfo.CurrentCulture, s.Pad_Lighting_KeyColors_Light_Format, light.Address)
        };
    }

    /// <summary>The name of a light that carries its own label, or null.</summary>
    internal static string? LabelText(LightInfo light)
    {
        var s = Strings.Instance;
        return light.Label switch
        {
            LightLabel.GKey => "G" + light.LabelNumber.ToString(CultureInfo.InvariantCulture),
            LightLabel.MacroKey => string.Format(CultureInfo.CurrentCulture, s.Pad_Lighting_KeyColors_MacroKey_Format, light.LabelNumber),
            LightLabel.ProfileKey => string.Format(CultureInfo.CurrentCulture, s.Pad_Lighting_KeyColors_ProfileKey_Format, light.LabelNumber),
            LightLabel.Numbered => light.LabelNumber.ToString("00", CultureInfo.InvariantCulture),
            LightLabel.VolumeUp => s.Key_VolumeUp,
            LightLabel.VolumeDown => s.Key_VolumeDown,
            LightLabel.Volume => s.Macro_Sound_Volume_Label,
            LightLabel.Fan => s.Pad_Lighting_KeyColors_Fan,
            LightLabel.Rog => "ROG",
            LightLabel.Dial => s.DevObj_Dial,
            LightLabel.ScrollWheel => s.Stick_ScrollWheel,
            LightLabel.Aimpad => "Aimpad",
            LightLabel.AimpadDown => "Aimpad -",
            LightLabel.AimpadUp => "Aimpad +",
            LightLabel.Brightness => s.Pad_Lighting_GuideLed_Brightness,
            LightLabel.PlayPause => s.Key_MediaPlayPause,
            LightLabel.Mute => s.Key_VolumeMute,
            LightLabel.Next => s.Key_MediaNext,
            LightLabel.Previous => s.Key_MediaPrev,
            LightLabel.Stop => s.Key_MediaStop,
            LightLabel.GameMode => s.Pad_Lighting_KeyColors_GameMode,
            LightLabel.CapsLock => s.Key_CapsLock,
            LightLabel.ScrollLock => s.Key_ScrollLock,
            LightLabel.NumLock => s.Key_NumLock,
            LightLabel.Fn => "Fn",
            _ => null
        };
    }

    /// <summary>
    /// A key's legend off its HID usage: the fixed legend where the key has one, what the
    /// layout prints on a character key, else the short name of its action.
    /// </summary>
    internal static string KeyLegend(ushort usage, nint layout)
    {
        // Usage goes in the low 16 bits with page 7 above it, the page:usage form the fixed-legend
        // lookup expects.
        var key = new LayoutKey(0, 0, 1, 1, (7 << 16) | usage, null);
        if (KeyboardFamilies.FixedLegend(in key, KeyboardFamilies.Legends.Pc) is { } fixedLegend) return fixedLegend;

        int action = KbmHidKeyMap.TargetOf(new KbmHidKeyMap.HidKey(7, usage), layout);
        string? legend = KbmHidKeyMap.IsCharacterUsage(usage)
            ? KbmHidKeyMap.CharacterLegend(action, layout)      // printed, not the action
            : null;
        return legend ?? KBMPreviewView.ShortLegend(action);
    }

    /// <summary>
    /// The full name of a light for its tooltip: for a key, what the layout prints on it,
    /// else the full name of its action, else the legend or the usage in hex.
    /// </summary>
    internal static string LightName(LightInfo light, string legend, nint layout)
    {
        if (light.Kind != LightKind.Key || light.Usage == 0) return legend;

        ushort usage = light.Usage;
        // HID usage 0x58 is Keypad Enter, named here as the numpad form of Enter.
        if (usage == 0x58) return string.Format(CultureInfo.CurrentCulture, Strings.Instance.Key_Numpad, Strings.Instance.Key_Enter);

        int action = KbmHidKeyMap.TargetOf(new KbmHidKeyMap.HidKey(7, usage), layout);
        if (KbmHidKeyMap.IsCharacterUsage(usage) && KbmHidKeyMap.CharacterLegend(action, layout) is { } printed)
            return printed;

        // Only an action that is a defined VirtualKey gets its display name. Otherwise the legend
        // is used, or the usage in hex when the legend is empty.
        return action > 0 && Enum.IsDefined(typeof(VirtualKey), action)
            ? MacroAction.VirtualKeyDisplayName((VirtualKey)action)
            : string.IsNullOrEmpty(legend) ? usage.ToString("X2", CultureInfo.InvariantCulture) : legend;
    }

    // ------------------------------------------------------------------ pointer

    void OnCanvasDown(object sender, MouseButtonEventArgs e)
    {
        // The start point is kept even over a light, so a drag can begin on a key.
        _dragFrom = e.GetPosition(_canvas);
        _dragging = false;

        if (e.OriginalSource is DependencyObject source && FindLight(source) is { } on)
        {
            // Returning here keeps FocusPicture from moving focus away from the light that was
            // pressed.
            on.Border.Focus();
            return;
        }
        if (_card?.PickByPressing == true) FocusPicture();
    }

    LightVisual FindLight(DependencyObject source)
    {
        for (var d = source; d != null && d != _canvas; d = VisualTreeHelper.GetParent(d))
            if (d is ClickBorder border)
                return _visuals.FirstOrDefault(v => v.Border == border);

        return null;
    }

    void OnCanvasMove(object sender, MouseEventArgs e)
    {
        if (_dragFrom is not { } from) return;

        // The button came up outside the canvas and no event reached us to find out.
        if (e.LeftButton != MouseButtonState.Pressed) { EndDrag(); return; }

        var point = e.GetPosition(_canvas);
        if (!_dragging)
        {
            // Until the pointer moves past the system drag distance, the press stays a click, and
            // OnCanvasUp only clears the start point.
            if (Math.Abs(point.X - from.X) <= SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(point.Y - from.Y) <= SystemParameters.MinimumVerticalDragDistance) return;

            _dragging = true;
            // Capture keeps move and release events arriving while the pointer is outside the
            // canvas. The release from EndDrag raises LostMouseCapture, which calls EndDrag again,
            // so EndDrag must stay safe to repeat.
            _canvas.CaptureMouse();
        }

        // Rect(Point, Point) normalises the corners, so dragging up or left gives a positive size.
        var band = new Rect(from, point);
        _band.Width = band.Width;
        _band.Height = band.Height;
        Canvas.SetLeft(_band, band.X);
        Canvas.SetTop(_band, band.Y);
        _band.Visibility = Visibility.Visible;
    }

    void OnCanvasUp(object sender, MouseButtonEventArgs e)
    {
        if (!_dragging) { _dragFrom = null; return; }

        // The band must be read before EndDrag clears _dragFrom. _dragFrom is always set while
        // _dragging is true.
        var band = new Rect((Point)_dragFrom, e.GetPosition(_canvas));
        EndDrag();

        // The selection is extended, not replaced. The band and each Box are both in canvas units,
        // because positions are read relative to the canvas inside the Viewbox, whatever its
        // scaling.
        _card?.SetSelection(_card.Selection.Concat(
            _visuals.Where(v => band.IntersectsWith(v.Box)).Select(v => v.Index)));
        // Handling the preview also marks the bubbling release as handled, so the light under the
        // pointer does not also see it as a click.
        e.Handled = true;
    }

    void EndDrag()
    {
        bool dragging = _dragging;
        _dragFrom = null;
        _dragging = false;
        _band.Visibility = Visibility.Collapsed;
        if (dragging && _canvas.IsMouseCaptured) _canvas.ReleaseMouseCapture();
    }

    // ------------------------------------------------------ physical keyboard

    /// <summary>
    /// While picking by pressing, a key press picks the light of that key. Every key is
    /// handled, so none reaches the rest of the window.
    /// </summary>
    void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (_card?.PickByPressing != true) return;
        // Marked handled before the message is checked, so in this mode no key event reaches the
        // rest of the window, even one that does not pick.
        e.Handled = true;

        // Only real key-down messages pick.
        var msg = ComponentDispatcher.CurrentKeyboardMessage;
        if (msg.message is not (WM_KEYDOWN or WM_SYSKEYDOWN)) return;

        int vk = (int)msg.wParam & 0xFF;

        // Ctrl+Tab leaves the picture, since a plain Tab is picked like any other key.
        if (vk == VK_TAB && (Keyboard.Modifiers & ModifierKeys.Control) != 0)
        {
            // Let go of the modifiers held for the picture before the focus moves.
            foreach (var (_, modifier) in _held.Where(h => h.Usage is >= 0xE0 and <= 0xE7).ToList())
                _card.TogglePressed(modifier);
            _held.Clear();

            var direction = ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                ? FocusNavigationDirection.Previous
                : FocusNavigationDirection.Next;

            (Keyboard.FocusedElement as UIElement)?.MoveFocus(new TraversalRequest(direction));
            return;
        }

        // Auto-repeat would toggle the same light over and over, and AltGr's extra Ctrl would pick
        // a key the user never pressed.
        if (e.IsRepeat || IsAltGrLeftControl(msg)) return;

        int scan = ScanKey(msg);
        // Only a press that some light took is remembered, so the key-up has something to remove.
        if (Pick(scan, vk) is { } usage) _held.Add((scan, usage));
    }

    /// <summary>
    /// The left Ctrl that AltGr sends just before the right Alt: a plain Ctrl key-down that is
    /// followed at once by an extended Alt key-down carrying the same time.
    /// </summary>
    internal static bool IsAltGrLeftControl(MSG msg)
    {
        // wParam 0x11 is the Ctrl virtual key and 0x12 is Alt; bit 24 of lParam is the
        // extended-key flag. PeekMessage with a remove flag of 0 only looks at the next queued
        // message and leaves it for normal dispatch. A left Ctrl followed by a right Alt stamped
        // with the same time is taken as AltGr's extra Ctrl.
        if ((int)(long)msg.wParam != 0x11 || ((int)(long)msg.lParam & 0x01000000) != 0) return false;
        return PeekMessageW(out var next, IntPtr.Zero, 0, 0, 0) &&
            next.message is (WM_KEYDOWN or WM_SYSKEYDOWN) &&
            (int)(long)next.wParam == 0x12 && ((int)(long)next.lParam & 0x01000000) != 0 && next.time == msg.time;
    }

    [DllImport("user32.dll", EntryPoint = "PeekMessageW")]
    static extern bool PeekMessageW(out MSG msg, nint hwnd, uint filterMin, uint filterMax, uint remove);

    void OnPreviewKeyUp(object sender, KeyEventArgs e)
    {
        if (_card?.PickByPressing != true) return;
        e.Handled = true;

        var msg = ComponentDispatcher.CurrentKeyboardMessage;
        if (msg.message is not (WM_KEYUP or WM_SYSKEYUP)) return;

        int scan = ScanKey(msg);
        // Removes every entry with this scan code. When no scan code was computed, every key held
        // with scan 0 goes at once.
        _held.RemoveAll(h => h.Scan == scan);

        int vk = (int)msg.wParam & 0xFF;
        // Print Screen is also picked on its key-up, and that pick is never added to the held
        // list.
        if (vk == VK_SNAPSHOT) Pick(scan, vk);     // a press, not a state
    }

    /// <summary>The scan code of the message, extended — 0 when the OS computed none.</summary>
    internal static int ScanKey(MSG msg)
    {
        int lParam = (int)(long)msg.lParam;
        int scan = (lParam >> 16) & 0xFF;
        // The extended flag is folded in as 0x100, so the two keys that share a scan code stay
        // apart: scan 0x1D with the flag set gives 0x11D.
        return scan == 0 ? 0 : scan | ((lParam & 0x01000000) != 0 ? 0x100 : 0);
    }

    /// <summary>
    /// The HID usage of the press, then the light that takes it. The scan code is the
    /// key's position, so the layout map is not in this path; it is only a fallback for an
    /// environment with no scan code, where the virtual key still names one.
    /// </summary>
    ushort? Pick(int scanKey, int vk)
    {
        // One scan key can stand for several usages. The first one that a light accepts wins.
        IEnumerable<ushort> usages = scanKey != 0
            ? KbmHidKeyMap.UsagesOfScanKey(scanKey)
            : new[] { KbmHidKeyMap.Resolve(vk, KbmHidKeyMap.UiLayout()) }
                .Where(k => k.IsKeyboard).Select(k => k.Usage);

        foreach (ushort usage in usages)
            if (_card.TogglePressed(usage))
                return usage;
        return null;
    }
}
