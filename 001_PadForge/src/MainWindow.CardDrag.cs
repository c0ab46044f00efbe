using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Wpf.Ui.Controls;
using PadForge.Common;
using PadForge.Common.Input;
using Point = System.Windows.Point;

namespace PadForge;

/// <summary>
/// The sidebar controller cards' drag helpers (bounds, snapshot, swap highlight, drop), the
/// selection glow around a card and the per-slot snapshot of the copy-down.
/// </summary>
public partial class MainWindow : FluentWindow
{
    /// <summary>The data format a Dashboard slot card is dragged with: its pad index.</summary>
    private const string SlotDragFormat = "PadForge.SlotIndex";

    /// <summary>
    /// The controller cards of the sidebar in the order they are shown, with their bounds in
    /// NavView's space. Cards that are not laid out are left out.
    /// </summary>
    private List<CardBounds> GetControllerCardBounds()
    {
        var cards = new List<CardBounds>();
        foreach (var obj in NavView.MenuItems)
        {
            if (obj is not NavigationViewItem { Content: Border { Tag: int padIndex } card }) continue;
            if (!card.IsVisible || card.ActualHeight <= 0) continue;
            var topLeft = card.TranslatePoint(new Point(0, 0), NavView);
            cards.Add(new CardBounds(padIndex, topLeft.X, topLeft.Y, topLeft.Y + card.ActualHeight, card.ActualWidth));
        }
        return cards;
    }

    /// <summary>The card as it looks now, at the screen's pixel density; null for an unsized card.</summary>
    private ImageSource? CaptureCardVisual(Border card)
    {
        if (card.ActualWidth <= 0 || card.ActualHeight <= 0) return null;
        var dpi = VisualTreeHelper.GetDpi(card);
        var bitmap = new RenderTargetBitmap(
            (int)Math.Ceiling(card.ActualWidth * dpi.DpiScaleX),
            (int)Math.Ceiling(card.ActualHeight * dpi.DpiScaleY),
            dpi.PixelsPerInchX, dpi.PixelsPerInchY, PixelFormats.Pbgra32);
        // Drawn through a brush so the card's own offset in its parent is not part of the image.
        var visual = new DrawingVisual();
        using (var dc = visual.RenderOpen())
            dc.DrawRectangle(new VisualBrush(card), null, new Rect(0, 0, card.ActualWidth, card.ActualHeight));
        bitmap.Render(visual);
        bitmap.Freeze();
        return bitmap;
    }

    /// <summary>
    /// Ends a card drag: the adorners go, the card shows again and, unless cancelled, the drop
    /// swaps the card with the one under the pointer or moves it to the insertion point.
    /// </summary>
    private void EndCardDrag(bool cancelled)
    {
        if (_dragAdornerLayer != null)
        {
            if (_dragAdorner != null) _dragAdornerLayer.Remove(_dragAdorner);
            if (_insertionAdorner != null) _dragAdornerLayer.Remove(_insertionAdorner);
        }
        _dragAdorner = null;
        _insertionAdorner = null;
        _dragAdornerLayer = null;
        ClearSwapHighlight();

        if (_cardDragSource != null)
            _cardDragSource.Opacity = _cardDragSourcePriorOpacity;
        _cardDragSource = null;
        _isDraggingCard = false;
        Mouse.Capture(null);

        if (cancelled) return;

        if (_dragIsSwapMode && _dragSwapTargetPadIndex >= 0 && _dragSwapTargetPadIndex != _dragSourcePadIndex)
        {
            _inputService!.SwapSlots(_dragSourcePadIndex, _dragSwapTargetPadIndex);
        }
        else
        {
            // Dropping at the source's place or just after it leaves the card where it is.
            var cards = GetControllerCardBounds();
            int drop = _dragDropIndex;
            if (drop < 0 || drop > cards.Count || drop == _dragSourceVisualPos || drop == _dragSourceVisualPos + 1)
                return;
            // Below the source the card lands in the place of the card just above the line.
            int targetPadIndex = drop > _dragSourceVisualPos ? cards[drop - 1].PadIndex : cards[drop].PadIndex;
            _inputService!.MoveSlot(_dragSourcePadIndex, targetPadIndex);
        }
        _dragSwapTargetPadIndex = -1;
        _dragDropIndex = -1;
        _settingsService!.MarkDirty();
        RebuildControllerSection();
    }

    /// <summary>Outlines the card of <paramref name="padIndex"/> as the swap target (or clears it).</summary>
    private void SetSwapHighlight(int padIndex, bool active)
    {
        if (!active)
        {
            ClearSwapHighlight();
            return;
        }
        Border? target = null;
        foreach (var obj in NavView.MenuItems)
            if (obj is NavigationViewItem { Content: Border { Tag: int index } card } && index == padIndex)
            {
                target = card;
                break;
            }
        if (ReferenceEquals(target, _dragSwapHighlight)) return;
        ClearSwapHighlight();
        if (target == null) return;
        _dragSwapHighlight = target;
        _dragSwapHighlightPriorBrush = target.BorderBrush;
        target.SetResourceReference(Border.BorderBrushProperty, "EmberBrush");
    }

    /// <summary>Gives the highlighted swap target its own border back.</summary>
    private void ClearSwapHighlight()
    {
        if (_dragSwapHighlight == null) return;
        _dragSwapHighlight.BorderBrush = _dragSwapHighlightPriorBrush;
        _dragSwapHighlight = null;
        _dragSwapHighlightPriorBrush = null;
    }

    /// <summary>Whether the element lies inside a button (or toggle) within the card.</summary>
    private static bool IsInsideButton(DependencyObject source, Border? card)
    {
        for (DependencyObject? current = source; current != null && !ReferenceEquals(current, card); current = TreeWalk.Parent(current))
        {
            if (current is ButtonBase) return true;
        }
        return false;
    }

    // A Dashboard slot card dropped on a sidebar card swaps the two slots when they have the
    // same controller type, as on the Dashboard.

    private void OnSidebarCardDragOver(object sender, DragEventArgs e)
    {
        e.Effects = DragDropEffects.None;
        if (sender is Border { Tag: int target } && e.Data.GetDataPresent(SlotDragFormat)
            && e.Data.GetData(SlotDragFormat) is int source && source != target
            && SettingsManager.SlotControllerTypes[source] == SettingsManager.SlotControllerTypes[target])
        {
            e.Effects = DragDropEffects.Move;
            SetSwapHighlight(target, active: true);
        }
        e.Handled = true;
    }

    private void OnSidebarCardDragLeave(object sender, DragEventArgs e)
    {
        ClearSwapHighlight();
    }

    private void OnSidebarCardDrop(object sender, DragEventArgs e)
    {
        ClearSwapHighlight();
        if (sender is not Border { Tag: int target } || !e.Data.GetDataPresent(SlotDragFormat)
            || e.Data.GetData(SlotDragFormat) is not int source || source == target
            || SettingsManager.SlotControllerTypes[source] != SettingsManager.SlotControllerTypes[target])
            return;
        _inputService!.SwapSlots(source, target);
        _settingsService!.MarkDirty();
        e.Handled = true;
    }

    /// <summary>
    /// The glow around the selected sidebar card: a rounded border of the card's accent with a
    /// blurred halo. A lit card glows fully, a cooling one at half strength, any other shows the
    /// border only.
    /// </summary>
    private sealed class CardAdorner : Adorner
    {
        private readonly Border _card;
        private readonly Pen _pen;
        private readonly double _radius;
        private readonly double _pad;

        public CardAdorner(Border card, Color glowColor, Color borderColor, double radius,
            double borderThickness, double blur, double opacity, bool lit, bool cooling) : base(card)
        {
            _card = card;
            _radius = radius;
            _pad = blur;
            _pen = new Pen(new SolidColorBrush(borderColor), borderThickness);
            _pen.Freeze();
            IsHitTestVisible = false;
            double strength = lit ? 1.0 : cooling ? 0.5 : 0.0;
            if (strength > 0)
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = glowColor,
                    BlurRadius = blur,
                    ShadowDepth = 0,
                    Opacity = opacity * strength
                };
            _card.SizeChanged += OnCardSizeChanged;
        }

        private void OnCardSizeChanged(object sender, SizeChangedEventArgs e) => InvalidateVisual();

        /// <summary>Stops following the card's size.</summary>
        public void Detach() => _card.SizeChanged -= OnCardSizeChanged;

        protected override void OnRender(DrawingContext dc)
        {
            double w = _card.ActualWidth, h = _card.ActualHeight;
            if (w <= 0 || h <= 0) return;
            // A near-transparent fill over the padded area gives the halo room to render.
            dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(1, 0, 0, 0)), null,
                new Rect(-_pad, -_pad, w + 2 * _pad, h + 2 * _pad));
            double off = _pen.Thickness / 2;
            dc.DrawRoundedRectangle(null, _pen, new Rect(off, off, w - _pen.Thickness, h - _pen.Thickness), _radius, _radius);
        }
    }

    /// <summary>A slot's state the per-pad → per-device copy-down reads: the slot's mapped device.</summary>
    private struct SlotSnapshot
    {
        public Guid deviceGuid;
    }
}
