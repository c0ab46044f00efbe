using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Wpf.Ui.Controls;
using PadForge.Common;
using PadForge.Common.Input;
using PadForge.Services;
using PadForge.ViewModels;
using PadForge.Engine;
using WpfPoint = System.Windows.Point;
using WpfSize = System.Windows.Size;
using Color = System.Windows.Media.Color;
using Pen = System.Windows.Media.Pen;

namespace PadForge;

/// <summary>
/// Main application window with NavigationView sidebar + title bar + status bar.
/// </summary>
public partial class MainWindow : FluentWindow
{
    private static readonly Guid GUID_DEVINTERFACE_COMPORT = new Guid("86E0D1E0-8089-11D0-9CE4-08003E301F73");
    private static readonly Guid GUID_DEVINTERFACE_HID = new Guid("4D1E55B2-F16F-11CF-88CB-001111000030");

    /// <summary>
    /// Refreshes the MIDI runtime and SteamVR detection state on the view-models and
    /// rebuilds the controller navigation items when either availability changes.
    /// </summary>
    private void RefreshMidiServicesStatus()
    {
        bool midiAvailable = _inputService?.RefreshMidiStatus() ?? false;

        // This is read outside the MIDI try, so a MIDI failure does not hide the SteamVR status.
        bool steamVrInstalled = HMaestroVRController.IsAvailable();
        _viewModel.Dashboard.IsSteamVrInstalled = steamVrInstalled;
        _viewModel.Settings.IsSteamVrInstalled = steamVrInstalled;

        // Relocate an owned SteamVR install's data paths into the install folder,
        // once per run after SteamVR is first seen.
        if (steamVrInstalled && !_steamVrPathsChecked)
        {
            // The flag is set before the call, so a relocation that throws is not retried on every
            // refresh.
            _steamVrPathsChecked = true;
            try
            {
                if (DriverInstaller.ContainOwnedSteamVrDataPaths())
                    SdlDiagLog.WriteLine("VR moved SteamVR's config and log inside the install folder");
            }
            catch { }
        }

        _viewModel.Settings.RefreshSteamVrStatus();
        try
        {
            // A null owned directory, or a lookup that throws, counts as not owned.
            _viewModel.Settings.IsSteamVrOwned =
                DriverInstaller.GetOwnedSteamVrDir() != null;
        }
        catch { _viewModel.Settings.IsSteamVrOwned = false; }

        // ---- Dynamic Pads NavigationView item set --------------------------
        // Rebuild the controller nav items when MIDI or SteamVR availability changes;
        // the first observed value only records the state.
        if (_navDashboard is not null)
        {
            // The pattern matches when no value is recorded yet or the value differs. If both MIDI
            // and SteamVR change in one pass, the nav items are rebuilt twice.
            if (_lastMidiAvailableForNav is not { } naMid || naMid != midiAvailable)
            {
                // The first report only records the state, so startup does not trigger a rebuild.
                bool firstMidiReport = _lastMidiAvailableForNav is null;
                _lastMidiAvailableForNav = midiAvailable;
                if (!firstMidiReport) RefreshControllerNavItemsInPlace();
            }
        }

        if (_navDashboard is not null)
        {
            if (_lastSteamVrInstalledForNav is not { } naSv || naSv != steamVrInstalled)
            {
                bool firstSvReport = _lastSteamVrInstalledForNav is null;
                _lastSteamVrInstalledForNav = steamVrInstalled;
                if (!firstSvReport) RefreshControllerNavItemsInPlace();
            }
        }
    }

    /// <summary>
    /// Clears the window's Topmost flag and returns the new value.
    /// </summary>
    private bool YieldFocusToSelf()
    {
        // The value of the assignment is false, so this always returns false.
        return
        Topmost = false;
    }

    // ---- Helpers: per-pad → per-device settings copy-down ----
    private static Guid ResolvedCopyDownMappedDeviceGuid(MappingItem m, ref SlotSnapshot snap)
    {
        // A parsable, non-empty primary source GUID on the mapping wins. A null mapping or an
        // empty or unparsable GUID falls back to the snapshot's device.
        if (m != null && Guid.TryParse(m.PrimarySourceDeviceGuid, out var primaryGuid) && primaryGuid != Guid.Empty)
            return primaryGuid;
        return snap.deviceGuid;
    }

    private void SyncSlotMappingSetsFromUi()
    {
        _settingsService.PushUiExtraSourcesIntoSlotMappingSets();
    }

    /// <summary>
    /// Glow adorner that renders a colored halo around an overlay pill (key button /
    /// formula token) using a static DropShadowEffect on a bitmap-cached visual. It is
    /// re-rendered only when the pill's rect in the host's space changes.
    /// </summary>
    internal sealed class PillGlowAdorner : Adorner
    {
        private readonly FrameworkElement _target;
        private readonly Visual _root;          // adorner host, glow drawn in its space
        private readonly Color _color;
        private readonly double _radius;        // rounded-rect corner radius
        private readonly double _borderThickness;
        private readonly double _pad;            // padding beyond the pill for the blur
        private SolidColorBrush _padBrush;       // ≈0 alpha, forces the padded bounds to render
        private Pen _borderPen;
        private readonly Func<bool> _shouldRender;
        private EventHandler _onLayout;
        private Freezable _lift;   // mutable RenderTransform on the target, if any
        private Rect? _drawn;

        // Counts completed renders.
        internal int Renders { get; private set; }

        public PillGlowAdorner(UIElement root, FrameworkElement target, Color color, double radius,
            double borderThickness, double blur, double opacity, Func<bool> shouldRender) : base(root)
        {
            _root = root;
            _target = target;
            _color = color;
            _radius = radius;
            _borderThickness = borderThickness;
            // For example, a blur of 12 gives a padding of 18, so a 100×30 pill gets a 136×66
            // padded rect.
            _pad = blur + 6;
            _shouldRender = shouldRender;
            IsHitTestVisible = false;
            Effect = new System.Windows.Media.Effects.DropShadowEffect { Color = color, BlurRadius = blur,
                ShadowDepth = 0, Opacity = opacity };
            // The blurred glow is cached as a bitmap and only rasterised again after
            // InvalidateVisual.
            CacheMode = new System.Windows.Media.BitmapCache();

            // Re-render only when the pill's rect differs from the one last drawn.
            _onLayout = (_, __) => { var r = PillRect(); if (r != _drawn) InvalidateVisual(); };
            _target.LayoutUpdated += _onLayout;

            // A mutable RenderTransform does not raise LayoutUpdated, so listen to it too.
            var rt = _target.RenderTransform;
            // A frozen transform cannot change, so it needs no listener.
            if (rt is not null && !rt.IsFrozen) { _lift = rt; _lift.Changed += _onLayout; }
        }

        // Removes the layout hooks.
        public void Detach()
        {
            // A second Detach returns here and does nothing.
            if (_onLayout is null) return;
            _target.LayoutUpdated -= _onLayout;
            if (_lift is not null) _lift.Changed -= _onLayout;
            _lift = null; _onLayout = null;
        }

        /// <summary>
        /// The pill's footprint in the adorner host's space, or null when it is not
        /// visible, has no size, is refused by the render predicate, or is not in a
        /// presentation source.
        /// </summary>
        private Rect? PillRect()
        {
            if (_target is null || !_target.IsVisible
                || _target.ActualWidth <= 0 || _target.ActualHeight <= 0) return null;
            if (_shouldRender is not null && !_shouldRender()) return null;
            if (PresentationSource.FromVisual(_target) is null) return null;
            try
            {
                var p = _target.TransformToVisual(_root).Transform(new System.Windows.Point(0, 0));
                return new Rect(p.X, p.Y, _target.ActualWidth, _target.ActualHeight);
            }
            catch { return null; }
        }

        protected override void OnRender(DrawingContext dc)
        {
            Renders++;
            // This is stored even when null, so a rect that later reappears compares unequal and
            // triggers a redraw.
            _drawn = PillRect();
            if (_drawn is not Rect r) return;   // hidden / not in a source: draw nothing
            var origin = r.TopLeft;
            double w = r.Width, h = r.Height;
            // An alpha of 1 keeps the fill effectively invisible while the padded area is still
            // drawn, leaving room for the shadow around the pill.
            _padBrush ??= Frozen(new SolidColorBrush(Color.FromArgb(1, _color.R, _color.G, _color.B)));
            _borderPen ??= Frozen(new Pen(Frozen(new SolidColorBrush(_color)), _borderThickness));
            dc.DrawRectangle(_padBrush, null, new Rect(origin.X - _pad, origin.Y - _pad, w + 2 * _pad, h + 2 * _pad));
            // Insetting by half the stroke keeps the border inside the pill. For example, a
            // thickness of 2 gives a 1px offset and a rect of w−2 by h−2.
            double off = _borderThickness / 2;
            dc.DrawRoundedRectangle(null, _borderPen, new Rect(origin.X + off, origin.Y + off, w - _borderThickness, h - _borderThickness), _radius, _radius);
        }

        private static T Frozen<T>(T f) where T : Freezable { f.Freeze(); return f; }
    }

    // ---- Card reorder drag & drop ----

    private record struct CardBounds(int PadIndex, double Left, double Top, double Bottom, double Width);

    /// <summary>
    /// Draws the card snapshot so the grabbed point stays under the pointer. For example, a grab
    /// offset of (40,10) with the pointer at (300,200) draws the snapshot at (260,190).
    /// </summary>
    private class CardDragAdorner : Adorner
    {
        private readonly System.Windows.Media.ImageBrush _brush;
        private readonly WpfSize _size;
        private readonly WpfPoint _grabOffset;
        private WpfPoint _position;

        public CardDragAdorner(UIElement adornedElement, System.Windows.Media.ImageSource snapshot, WpfSize cardSize, WpfPoint grabOffset)
            : base(adornedElement)
        {
            _brush = new System.Windows.Media.ImageBrush(snapshot);
            _size = cardSize;
            _grabOffset = grabOffset;
            // Hit tests pass through the overlay to the cards underneath.
            IsHitTestVisible = false;
        }

        public void UpdatePosition(WpfPoint pos)
        {
            _position = pos;
            InvalidateVisual();
        }

        protected override void OnRender(System.Windows.Media.DrawingContext dc)
        {
            dc.DrawRectangle(_brush, null,
                new System.Windows.Rect(_position.X - _grabOffset.X,
                                        _position.Y - _grabOffset.Y,
                                        _size.Width, _size.Height));
        }
    }

    private class InsertionLineAdorner : Adorner
    {
        private readonly System.Windows.Media.Brush _brush;
        private double _y;
        private double _x;
        private double _width;
        private bool _visible;

        public InsertionLineAdorner(UIElement adornedElement, System.Windows.Media.Brush accentBrush)
            : base(adornedElement)
        {
            _brush = accentBrush;
            IsHitTestVisible = false;
        }

        public void Update(double y, double x, double width, bool visible)
        {
            _y = y;
            _x = x;
            _width = width;
            _visible = visible;
            InvalidateVisual();
        }

        protected override void OnRender(System.Windows.Media.DrawingContext dc)
        {
            // A hidden line keeps its position and only skips drawing.
            if (!_visible) return;
            // The bar is 3px tall and spans from y−1 to y+2, which centres it on the insertion y.
            dc.DrawRectangle(_brush, null,
                new System.Windows.Rect(_x, _y - 1, _width, 3));
        }
    }
}
