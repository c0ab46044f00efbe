using Microsoft.Win32;
using NAudio.CoreAudioApi;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using HIDMaestro;
using PadForge.Common;
using PadForge.Common.Input;
using PadForge.Controls;
using PadForge.Engine;
using PadForge.Native;
using PadForge.Resources.Strings;
using PadForge.Services;
using PadForge.Themes;
using PadForge.ViewModels;
using PadForge.Views.Dialogs;
using Wpf.Ui.Controls;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;
using Orientation = System.Windows.Controls.Orientation;
using ScrollBar = System.Windows.Controls.Primitives.ScrollBar;
using Slider = System.Windows.Controls.Slider;
using Application = System.Windows.Application;
using ListBox = System.Windows.Controls.ListBox;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using InputManager = PadForge.Common.Input.InputManager;
using NotifyIcon = System.Windows.Forms.NotifyIcon;
using ContextMenuStrip = System.Windows.Forms.ContextMenuStrip;
using ToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;
using ToolStripSeparator = System.Windows.Forms.ToolStripSeparator;
using SysIcon = System.Drawing.Icon;
using SystemColors = System.Drawing.SystemColors;
using Point = System.Windows.Point;
using Thumb = System.Windows.Controls.Primitives.Thumb;
using TextBox = System.Windows.Controls.TextBox;
using TextBlock = System.Windows.Controls.TextBlock;
using Path = System.Windows.Shapes.Path;
using Rectangle = System.Windows.Shapes.Rectangle;
using Shape = System.Windows.Shapes.Shape;

namespace PadForge;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : FluentWindow
{
    private void ShowSelectionGlowAdorner(Border card, Color color, bool lit, bool cooling)
    {
        // The card may not be in the visual tree yet; in that case the
        // AdornerLayer is not available and attaching waits for Loaded.
        void TryAttach()
        {
            // Re-checked here because this also runs from Loaded, when layout may not have given
            // the card a width yet.
            if (!card.IsLoaded || card.ActualWidth <= 0) return;
            var adornerLayer = AdornerLayer.GetAdornerLayer(card);
            if (adornerLayer == null) return;

            // Any CardAdorner already on this card is removed, including one no longer held in
            // _selGlowAdorner, so repeated calls never stack two glows on the same card.
            var existing = adornerLayer.GetAdorners(card);
            if (existing != null)
                foreach (var a in existing)
                    if (a is CardAdorner) adornerLayer.Remove(a);

            var adorner = new CardAdorner(card, color, color, 10, 2.25, 16, 0.4,
                lit, cooling);
            adornerLayer.Add(adorner);
            // Both fields are kept so RemoveSelectionGlowAdorner can take this adorner off later
            // without looking up the card again.
            _selGlowAdorner = adorner;
            _selGlowLayer = adornerLayer;
        }

        // Clears the glow from whichever card had it before, so at most one card carries the
        // tracked selection glow.
        RemoveSelectionGlowAdorner();

        if (card.IsLoaded && card.ActualWidth > 0)
        {
            TryAttach();
            return;
        }

        // Fire once on Loaded to attach when the card becomes available.
        RoutedEventHandler? h = null;
        // The handler removes itself before attaching, so it runs once however many times the card
        // is loaded again. If the card still has zero width at that point, TryAttach does nothing
        // and no further attempt is made.
        h = (_, _) => { card.Loaded -= h!; TryAttach(); };
        card.Loaded += h;
    }

    private void RemoveSelectionGlowAdorner()
    {
        // With nothing tracked this is a no-op, so it is safe to call on every selection change.
        if (_selGlowAdorner == null) return;

        _selGlowAdorner.Detach();

        // Try _selGlowLayer first (may be stale if card was recreated),
        // then fall back to querying from the adorned element directly
        var layer = _selGlowLayer
            ?? AdornerLayer.GetAdornerLayer(_selGlowAdorner.AdornedElement);
        layer?.Remove(_selGlowAdorner);

        // Cleared so the next call returns early and a second removal of the same adorner never
        // happens.
        _selGlowAdorner = null;
        _selGlowLayer = null;
    }

    private void ShowHoverGlowAdorner(Border card)
    {
        RemoveHoverGlowAdorner();

        // A card with no layout size gets no hover glow, and unlike the selection glow there is no
        // later retry on Loaded.
        if (card.ActualWidth <= 0) return;

        // The hover glow sits on NavView's layer, not the card's. paneRefOpen is read through a
        // lambda, so the adorner sees the pane state at the time it asks, not the state when it
        // was created.
        var adornerLayer = AdornerLayer.GetAdornerLayer(NavView);
        if (adornerLayer == null) return;

        // Orange glow for hover
        var hoverColor = Color.FromRgb(255, 107, 44); // Orange (#FF6B2C)
        var adorner = new PillGlowAdorner(NavView, card, hoverColor,
            radius: 10, borderThickness: 2, blur: 14,
            opacity: 0.4, shouldRender: () => NavView.IsPaneOpen);
        adornerLayer.Add(adorner);
        _hoverGlowAdorner = adorner;
        _hoverGlowLayer = adornerLayer;
    }

    private void RemoveHoverGlowAdorner()
    {
        if (_hoverGlowAdorner == null) return;
        _hoverGlowAdorner.Detach();
        var layer = _hoverGlowLayer
            ?? AdornerLayer.GetAdornerLayer(_hoverGlowAdorner.AdornedElement);
        layer?.Remove(_hoverGlowAdorner);
        _hoverGlowAdorner = null;
        _hoverGlowLayer = null;
    }

    private void RefreshControllerSelectionVisuals()
    {
        if (_navDashboard == null) return;

        var selectedTag = _viewModel.SelectedNavTag;
        // Only tags starting with "Pad" are controller pages. Every other page is folded into
        // null, so moving between two non-controller pages counts as no change.
        if (selectedTag is null || !selectedTag.StartsWith("Pad", StringComparison.Ordinal))
            selectedTag = null;

        if (selectedTag == _glowSelectedControllerTag)
            return;

        // The old tag is kept so the loop can redraw the card that just lost the selection as well
        // as the one that gained it.
        var prevTag = _glowSelectedControllerTag;
        _glowSelectedControllerTag = selectedTag;

        // Leaving a controller page: remove the selection glow.
        if (selectedTag == null)
            RemoveSelectionGlowAdorner();

        for (int i = 0; i < NavView.MenuItems.Count; i++)
        {
            if (NavView.MenuItems[i] is not NavigationViewItem nvi)
                continue;

            var tag = nvi.Tag?.ToString();
            if (tag is null || !tag.StartsWith("Pad", StringComparison.Ordinal))
                continue;

            // Only those two items are rebuilt. Every other controller item is left as it is.
            if (tag != prevTag && tag != selectedTag)
                continue;

            NavControllerItemViewModel? navItem = null;
            if (_viewModel.NavControllerItems != null)
            {
                foreach (var item in _viewModel.NavControllerItems)
                {
                    if (item.Tag == tag) { navItem = item; break; }
                }
            }
            // With no matching view model item the content stays as it is, but the collapsed icon
            // is still synced.
            if (navItem != null)
                UpdateControllerNavItemContent(nvi, navItem);
            // Keep the collapsed icon in sync with the selection state.
            SyncCollapsedIconSelection(nvi);
        }
    }

    // Suppress WPF-UI's built-in selection background/indicator on a controller item
    // by overriding the relevant brushes at resource level.
    private static void SuppressBuiltInSelectionVisual(NavigationViewItem item)
    {
        // One shared transparent brush serves every key. Setting these in the item's own resources
        // means its template finds them before the theme's brushes.
        SolidColorBrush transparentBrush = Brushes.Transparent;
        item.Resources["NavigationViewItemBackground"] = transparentBrush;
        item.Resources["NavigationViewItemBackgroundSelected"] = transparentBrush;
        item.Resources["NavigationViewItemBackgroundPointerOver"] = transparentBrush;
        item.Resources["NavigationViewItemBackgroundPressed"] = transparentBrush;
        item.Resources["NavigationViewItemBackgroundDisabled"] = transparentBrush;
        item.Resources["NavigationViewSelectionIndicatorForeground"] = transparentBrush;
    }

    private static FontIcon MakeAddControllerCollapsedIcon()
    {
        var icon = new DecorativeFontIcon
        {
            FontFamily = new FontFamily("Segoe MDL2 Assets"),
            Glyph = "\uE710"
        };
        // A resource reference, not a fixed brush, so the icon follows theme changes.
        icon.SetResourceReference(FontIcon.ForegroundProperty, "TextFillColorTertiaryBrush");
        return icon;
    }

    private Border BuildAddControllerCard()
    {
        // Build the inner content: [plus] Add Controller
        var plusGlyph = new GlyphText
        {
            Text = "\uE710",
            FontFamily = new FontFamily("Segoe MDL2 Assets"),
            FontSize = 14,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0)
        };
        plusGlyph.SetResourceReference(TextBlock.ForegroundProperty, "TextFillColorTertiaryBrush");

        var label = new TextBlock
        {
            Text = Strings.Instance.Main_AddController,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
        };
        label.SetResourceReference(TextBlock.ForegroundProperty, "TextFillColorTertiaryBrush");

        var itemsBlock = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        itemsBlock.Children.Add(plusGlyph);
        itemsBlock.Children.Add(label);

        // Dashed rounded border (4/3 dash pattern) overlaid with the label in a Grid.
        var dashBorder = new Rectangle
        {
            RadiusX = 10,
            RadiusY = 10,
            StrokeThickness = 1.5,
            StrokeDashArray = new DoubleCollection { 4, 3 },
            SnapsToDevicePixels = true
        };
        dashBorder.SetResourceReference(Shape.StrokeProperty, "SteelLineBrush");

        var contentGrid = new Grid();
        contentGrid.Children.Add(dashBorder);
        contentGrid.Children.Add(itemsBlock);

        var card = new Border
        {
            CornerRadius = new CornerRadius(10),
            Width = 233,
            MinHeight = 36,
            Margin = new Thickness(3, 2, 3, 2),
            Background = Brushes.Transparent,
            Cursor = Cursors.Hand,
            Child = contentGrid
        };

        // Hover: 2px lift + neutral glow.
        var lift = new TranslateTransform();
        card.RenderTransform = lift;
        // Looked up once when the card is built. If the resource is missing, hovering only lifts
        // the card.
        var hoverGlow = TryFindResource("NeutralHoverGlow") as Effect;

        card.MouseEnter += (_, _) =>
        {
            // Only a target value is given, so the animation starts from the current offset, and a
            // hover that ends halfway reverses without a jump.
            var liftAnim = new DoubleAnimation(-2, TimeSpan.FromMilliseconds(130))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            lift.BeginAnimation(TranslateTransform.YProperty, liftAnim);
            if (card.Effect == null && hoverGlow != null)
                card.Effect = hoverGlow;
        };
        card.MouseLeave += (_, _) =>
        {
            var liftAnim = new DoubleAnimation(0, TimeSpan.FromMilliseconds(250))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
            };
            lift.BeginAnimation(TranslateTransform.YProperty, liftAnim);
            if (card.Effect == hoverGlow)
                card.Effect = null;
        };

        return card;
    }

    private void UpdateAddControllerCardMode(NavigationViewItem nvi, bool compact)
    {
        if (compact)
        {
            // Collapsed pane: show the plus icon with no extra margin.
            nvi.Icon = MakeAddControllerCollapsedIcon();
            nvi.Margin = new Thickness(0);
        }
        else
        {
            // Full-width card: no icon, shift left to cancel the item's left padding.
            nvi.Icon = null;
            // With the hover at 2 px, a 40 DIP left shift lines the card up with the item's edge.
            nvi.Margin = new Thickness(-40, 0, 0, 0);
        }
    }

    /// <summary>
    /// Builds a 40×40 compact icon card for the given controller and renders it into an ImageIcon.
    /// </summary>
    private ImageIcon RenderCompactCardIcon(NavControllerItemViewModel navItem)
    {
        // The card never joins the visual tree, so it is measured and arranged by hand below.
        // Without that its size stays zero and the bitmap comes out empty.
        var card = BuildCompactCard(navItem);

        // Render to a DPI-scaled pixel bitmap so the icon stays sharp at higher scaling.
        card.Measure(new Size(40, 40));
        card.Arrange(new Rect(0, 0, 40, 40));
        card.UpdateLayout();

        const double cardSizeDIPs = 40;
        var dpi = VisualTreeHelper.GetDpi(this);
        // Must match the 40×40 used for Measure and Arrange. At 150 % scaling this gives 40 × 1.5
        // = 60 px, and at 175 % it gives 70 px.
        int pixelWidth = (int)Math.Ceiling(cardSizeDIPs * dpi.DpiScaleX);
        int pixelHeight = (int)Math.Ceiling(cardSizeDIPs * dpi.DpiScaleY);

        // The bitmap uses the window's real DPI, so one bitmap pixel maps to one device pixel.
        // Pbgra32 is the pixel format RenderTargetBitmap accepts.
        var rtb = new RenderTargetBitmap(
            pixelWidth, pixelHeight,
            dpi.PixelsPerInchX, dpi.PixelsPerInchY,
            PixelFormats.Pbgra32);
        rtb.Render(card);

        return new ImageIcon { Source = rtb };
    }

    private Border BuildCompactCard(NavControllerItemViewModel navItem)
    {
        // Compact card for the collapsed pane: flame + slot number on top,
        // controller icon + instance label below.
        FontFamily mdlFamily = new("Segoe MDL2 Assets");
        // The colour is fixed when the card is built, not resource-bound, so a theme switch needs
        // a new card to pick it up.
        var contentBrush = new SolidColorBrush(
            Wpf.Ui.Appearance.ApplicationThemeManager.GetAppTheme() == Wpf.Ui.Appearance.ApplicationTheme.Dark
                ? System.Windows.Media.Colors.White
                : System.Windows.Media.Colors.Black);
        contentBrush.Freeze();

        // The same heat state drives the flame here as on the full card, so both views agree.
        ComputeFlameHeat(navItem, out bool lit, out bool cooling);

        var contentStack = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        var compactFlameGrid = BuildFlameGlyph(11, lit, cooling);
        compactFlameGrid.VerticalAlignment = VerticalAlignment.Center;
        contentStack.Children.Add(compactFlameGrid);
        contentStack.Children.Add(new TextBlock
        {
            Text = navItem.SlotNumber.ToString(),
            FontFamily = (FontFamily)FindResource("TelemetryFontFamily"),
            FontSize = 10,
            FontWeight = System.Windows.FontWeights.SemiBold,
            Foreground = contentBrush,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(3, 0, 0, 0)
        });

        var iconRow = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
        switch (navItem.IconKey)
        {
            case "XboxControllerIcon":
            case "DS4ControllerIcon":
            case "NintendoControllerIcon":
            case "ExtendedControllerIcon":
            {
                // Only these four keys use vector paths. Any other key falls through to a font
                // glyph.
                string pathData = navItem.IconKey == "XboxControllerIcon"
                    ? XboxSvgPath
                    : navItem.IconKey == "DS4ControllerIcon"
                        ? DS4SvgPath
                        : navItem.IconKey == "NintendoControllerIcon"
                            ? SwitchSvgPath
                            : ExtendedSvgPath;
                iconRow.Children.Add(new Path
                {
                    FlowDirection = FlowDirection.LeftToRight,
                    Data = Geometry.Parse(pathData),
                    Width = 10,
                    Height = 10,
                    Stretch = Stretch.Uniform,
                    Fill = contentBrush
                });
                break;
            }
            default:
            {
                // Keys that match neither name get the last glyph as a default.
                string glyph = navItem.IconKey == "MidiControllerIcon"
                    ? "\uE8D6"
                    : navItem.IconKey == "VrControllerIcon"
                        ? "\uF119"
                        : "\uE961";
                iconRow.Children.Add(new GlyphText
                {
                    Text = glyph,
                    FontFamily = mdlFamily,
                    FontSize = 10,
                    Foreground = contentBrush,
                    VerticalAlignment = VerticalAlignment.Center
                });
                break;
            }
        }
        // Instance label; empty when the controller has none.
        iconRow.Children.Add(new TextBlock
        {
            Text = navItem.InstanceLabel ?? "",
            FontFamily = (FontFamily)FindResource("TelemetryFontFamily"),
            FontSize = 9,
            FontWeight = System.Windows.FontWeights.SemiBold,
            Foreground = contentBrush,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(4, 0, 0, 0)
        });

        var cardContent = new StackPanel();
        cardContent.VerticalAlignment = VerticalAlignment.Center;
        cardContent.HorizontalAlignment = HorizontalAlignment.Center;
        cardContent.Children.Add(contentStack);
        cardContent.Children.Add(iconRow);

        // Tagged with the pad index like the full cards.
        var border = new Border
        {
            Child = cardContent,
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(2),
            Tag = navItem.PadIndex,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        return border;
    }

    // ==================================================================
    // Navigation
    // ==================================================================

    /// <summary>
    /// Power-toggle handler. Flips the slot's enabled state and refreshes
    /// the navigation items and slot summary properties.
    /// </summary>
    private void OnSidebarPowerToggle(object sender, RoutedEventArgs e)
    {
        // Marked handled so the click does not bubble up to the enclosing navigation item.
        e.Handled = true;
        if (sender is Button btn && btn.Tag is int slot)
        {
            // The current state is read from SettingsManager at click time, so each click toggles
            // from the stored value.
            bool newEnabled = !SettingsManager.SlotEnabled[slot];
            _deviceService.SetSlotEnabled(slot, newEnabled);
            RefreshSlotPowerViews();
        }
    }

    private void RefreshSlotPowerViews()
    {
        _viewModel.RefreshNavControllerItems();
        _inputService.RefreshSlotSummaryProperties(null);
    }

    private void OnSidebarDeleteSlot(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        if (sender is Button btn && btn.Tag is int slotIndex)
        {
            // Defer deletion until after the button click event completes,
            // since removing the NavigationViewItem removes the clicked button.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // If deleting the currently viewed slot, navigate away first.
                if (_viewModel.SelectedPadIndex == slotIndex)
                    SelectNavItemByTag("Dashboard");

                // Capture this before the slot is deleted.
                bool wasHmVcStableAtSlot = _inputService.IsHmVcAt(slotIndex);
                // DeleteSlot returns the removed type and its old group position. OnSlotDeleted
                // needs both, and they cannot be read back once the slot is gone.
                var info = _deviceService.DeleteSlot(slotIndex);
                _inputService.OnSlotDeleted(slotIndex, info.Type, info.OldGroupPosition, wasHmVcStableAtSlot);
            }));
        }
    }

    // ==================================================================
    // Controller card drag reordering
    // ==================================================================

    /// <summary>
    /// Pointer-down on a controller card records the start point for drag threshold.
    /// Skips drag initiation if the press originated on a button inside the card.
    /// </summary>
    private void OnCardDragStart(object sender, MouseButtonEventArgs e)
    {
        // If the sender is not a Border, card is null, _cardDragSource ends up null, and no drag
        // can start from this press.
        var card = sender as Border;

        // Don't start drag if pressed on a button
        if (e.OriginalSource is System.Windows.DependencyObject src && IsInsideButton(src, card))
        {
            _cardDragSource = null;
            return;
        }

        // Measured relative to the window root, the same basis the threshold check uses.
        _cardDragStartPoint = e.GetPosition(null);
        _cardDragSource = card;
    }

    /// <summary>
    /// PreviewMouseMove on NavView — two phases: threshold check, then live drag tracking.
    /// </summary>
    private void OnNavViewDragMove(object sender, MouseEventArgs e)
    {
        // Covers a button released somewhere that delivered no up event here. An active drag is
        // then cancelled, not dropped.
        if (e.LeftButton != MouseButtonState.Pressed)
        {
            if (_isDraggingCard) EndCardDrag(true);
            _cardDragSource = null;
            return;
        }

        if (_isDraggingCard)
        {
            var navPos = e.GetPosition(NavView);
            UpdateDragPosition(navPos);
            return;
        }

        // Threshold check
        if (_cardDragSource == null) return;
        // Movement past the system drag distance on either axis starts the drag. Smaller movement
        // stays a click.
        var diff = _cardDragStartPoint - e.GetPosition(null);
        if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
            Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
        {
            BeginCardDrag();
        }
    }

    /// <summary>
    /// PreviewMouseLeftButtonUp — commits drop or cancels drag.
    /// </summary>
    private void OnNavViewDragEnd(object sender, MouseButtonEventArgs e)
    {
        if (_isDraggingCard)
        {
            EndCardDrag(cancelled: false);
            // Handled so the release that drops the card is not also treated as a click on it.
            e.Handled = true;
        }

        _cardDragSource = null;
    }

    /// <summary>
    /// PreviewKeyDown — Escape cancels an active card drag.
    /// </summary>
    private void OnNavViewDragKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (_isDraggingCard && e.Key == Key.Escape)
        {
            EndCardDrag(cancelled: true);
            e.Handled = true;
        }
    }

    /// <summary>
    /// Initiates the custom drag-and-drop visual feedback.
    /// Creates CardDragAdorner and InsertionLineAdorner, hides the source card.
    /// </summary>
    private void BeginCardDrag()
    {
        // The card's Tag must hold the pad index as an int. If any check below fails,
        // _isDraggingCard stays false and the next mouse move tries again.
        if (_cardDragSource is not { Tag: int padIndex }) return;

        var cardBounds = GetControllerCardBounds();
        if (cardBounds.Count == 0) return;

        _dragSourcePadIndex = padIndex;
        _dragSourceVisualPos = cardBounds.FindIndex(c => c.PadIndex == padIndex);
        if (_dragSourceVisualPos < 0) return;

        // Get AdornerLayer for NavView
        _dragAdornerLayer = AdornerLayer.GetAdornerLayer(NavView);
        if (_dragAdornerLayer == null) return;

        // Capture source card's visual
        var visual = CaptureCardVisual(_cardDragSource);
        if (visual == null) return;

        // Calculate grab point (where in the card the user clicked)
        var sourceTopLeft = _cardDragSource.TranslatePoint(new Point(0, 0), NavView);
        // Offset of the pointer inside the card. With the card at (10, 200) and the pointer at
        // (60, 215), the grab point is (50, 15), and the floating copy keeps that offset under the
        // pointer.
        var mousePos = Mouse.GetPosition(NavView);
        var grabPoint = new Point(mousePos.X - sourceTopLeft.X, mousePos.Y - sourceTopLeft.Y);

        // Create and attach drag adorner
        _dragAdorner = new CardDragAdorner(NavView, visual, _cardDragSource.RenderSize, grabPoint);
        _dragAdornerLayer.Add(_dragAdorner);

        // Create insertion line adorner
        var lineBrush = (Brush)FindResource("SystemAccentColorSecondaryBrush");
        _insertionAdorner = new InsertionLineAdorner(NavView, lineBrush);
        _dragAdornerLayer.Add(_insertionAdorner);

        // Hide source card
        _cardDragSourcePriorOpacity = _cardDragSource.Opacity;
        // The card is hidden only after CaptureCardVisual has taken its image, since a snapshot
        // taken after this would be blank. The earlier opacity is saved so it can be restored.
        _cardDragSource.Opacity = 0;

        // Enter drag mode
        _isDraggingCard = true;
        // Starts at the source's own position, which is a no-op drop until the pointer moves.
        _dragDropIndex = _dragSourceVisualPos;

        // Capture mouse so we get the release even if pointer leaves NavView
        Mouse.Capture(NavView, CaptureMode.SubTree);
    }

    /// <summary>
    /// Called on each mouse move during an active card drag.
    /// Positions the drag adorner and gap indicator based on pointer location.
    /// </summary>
    private void UpdateDragPosition(Point navViewPos)
    {
        // Move the floating card adorner (always, so it tracks the mouse fully)
        _dragAdorner?.UpdatePosition(navViewPos);

        var cards = GetControllerCardBounds();
        if (cards.Count == 0) return;

        // When the cursor is horizontally outside the card column, clear any drop
        // target — releasing there cancels rather than moving the card.
        var colLeft = cards[0].Left;
        var colRight = cards[0].Left + cards[0].Width;
        // There is 20 DIP of slack on each side. For a column spanning X = 3…236, the drop target
        // stays live from −17 to 256.
        if (navViewPos.X < colLeft - 20 || navViewPos.X > colRight + 20)
        {
            _dragIsSwapMode = false;
            _dragDropIndex = -1;
            _dragSwapTargetPadIndex = -1;
            ClearSwapHighlight();
            _insertionAdorner?.Update(0, 0, 0, visible: false);
            return;
        }

        // Determine drag mode: swap (cursor over a controller card) vs reorder (in gap)
        bool isSwapMode = false;
        int cardTargetVisualPos = -1;
        // If no card zone is above the pointer, the default is "after the last card".
        int insertionVisualPos = cards.Count;

        for (int ci = 0; ci < cards.Count; ci++)
        {
            // The middle half of each card is the swap zone, and the outer quarters count as gaps.
            // A 36 DIP card at Top 100 swaps between Y = 109 and 127.
            double h = cards[ci].Bottom - cards[ci].Top;
            double margin = h * 0.25;
            double zoneTop = cards[ci].Top + margin;
            double zoneBottom = cards[ci].Bottom - margin;

            if (navViewPos.Y >= zoneTop && navViewPos.Y <= zoneBottom)
            {
                if (ci != _dragSourceVisualPos)
                {
                    isSwapMode = true;
                    cardTargetVisualPos = ci;
                    break;
                }
                else
                {
                    // Over source card — no-op
                    insertionVisualPos = _dragSourceVisualPos;
                    break;
                }
            }

            // Above this card's swap zone, including its top quarter, the drop goes before it. A
            // bottom quarter falls through to the next card's check.
            if (navViewPos.Y < zoneTop)
            {
                insertionVisualPos = ci;
                break;
            }
        }

        // Block swap between different output types
        var sourceType = _viewModel.Pads[_dragSourcePadIndex].OutputType;
        // Swapping is only allowed between the same output type. Otherwise it drops back to
        // reorder, which gets its own type check.
        if (isSwapMode && _viewModel.Pads[cards[cardTargetVisualPos].PadIndex].OutputType != sourceType)
            isSwapMode = false;

        // Also block reorder if the insertion point would be in a different type group
        if (!isSwapMode && !IsInsertionInSameTypeGroup(insertionVisualPos, sourceType, cards))
            insertionVisualPos = -1; // Show "no drop" indicator

        _dragIsSwapMode = isSwapMode;

        if (isSwapMode)
        {
            // Swap mode: suppress reorder indicator, highlight the target card
            _dragDropIndex = -1;
            _dragSwapTargetPadIndex = cards[cardTargetVisualPos].PadIndex;
            _insertionAdorner?.Update(0, 0, 0, visible: false);
            SetSwapHighlight(cards[cardTargetVisualPos].PadIndex, active: true);
        }
        else
        {
            // Reorder mode: show insertion line, clear swap highlight
            _dragDropIndex = insertionVisualPos;
            _dragSwapTargetPadIndex = -1;
            ClearSwapHighlight();

            // Inserting at the source's own index or the one right after it leaves the card where
            // it is, so no line is drawn for those.
            if (insertionVisualPos < 0 ||
                insertionVisualPos == _dragSourceVisualPos ||
                insertionVisualPos == _dragSourceVisualPos + 1 ||
                _insertionAdorner == null)
            {
                _insertionAdorner?.Update(0, 0, 0, visible: false);
            }
            else
            {
                double lineY;
                // Between two cards the line goes halfway through the gap. A bottom of 136 and a
                // next top of 140 put it at 138.
                if (insertionVisualPos == 0)
                    lineY = cards[0].Top - 1;
                else if (insertionVisualPos >= cards.Count)
                    lineY = cards[^1].Bottom + 1;
                else
                    lineY = (cards[insertionVisualPos - 1].Bottom + cards[insertionVisualPos].Top) / 2;

                // The line's left edge and width come from the first card, on the assumption that
                // every card shares one column.
                _insertionAdorner.Update(lineY, cards[0].Left, cards[0].Width, visible: true);
            }
        }
    }

    /// <summary>
    /// Checks if an insertion point is adjacent to cards of the same output type as the source.
    /// Prevents dropping between controllers of different types.
    /// </summary>
    private bool IsInsertionInSameTypeGroup(
        int insertionVisualPos, VirtualControllerType sourceType, List<CardBounds> cards)
    {
        // −1 means no valid spot, which always fails.
        if (insertionVisualPos < 0) return false;

        // Check the card above the insertion point
        if (insertionVisualPos > 0)
        {
            // One matching neighbour is enough. At a border between two type groups, the drop
            // counts as joining whichever side matches.
            var aboveIdx = cards[insertionVisualPos - 1].PadIndex;
            if (_viewModel.Pads[aboveIdx].OutputType == sourceType)
                return true;
        }

        // Check the card below the insertion point
        if (insertionVisualPos < cards.Count)
        {
            var belowIdx = cards[insertionVisualPos].PadIndex;
            if (_viewModel.Pads[belowIdx].OutputType == sourceType)
                return true;
        }

        // Reached only when every neighbour that exists is of another type.
        return false;
    }
}
