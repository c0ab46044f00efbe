using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using PadForge.Common;
using PadForge.Controls;
using PadForge.Resources.Strings;
using PadForge.ViewModels;
using NavigationViewItem = Wpf.Ui.Controls.NavigationViewItem;

namespace PadForge;

public partial class MainWindow
{
    private void UpdateControllerNavItemContent(NavigationViewItem menuItem, NavControllerItemViewModel navItem)
    {
        // Rebuilding replaces menuItem.Content, so doing it mid-drag would swap out the card the
        // drag started on. The card is left as it is until the drag ends.
        if (_isDraggingCard)
            return;

        AutomationProperties.SetName(menuItem, AccessibleNames.SlotTitle(navItem.SlotNumber));
        // A null preset name becomes an empty help text.
        AutomationProperties.SetHelpText(menuItem, navItem.PresetName ?? string.Empty);

        // Remember which inner control had keyboard focus so it can be restored after the rebuild.
        string? focusedId = null;
        if (menuItem.Content is Visual oldContent
            && Keyboard.FocusedElement is FrameworkElement focused
            && oldContent.IsAncestorOf(focused))
        {
            focusedId = AutomationProperties.GetAutomationId(focused);
        }

        string iconKey = navItem.IconKey;
        bool isPlayStation = iconKey == "DS4ControllerIcon";
        bool isNintendo = iconKey == "NintendoControllerIcon";
        bool isExtended = iconKey == "ExtendedControllerIcon";
        bool isMidi = iconKey == "MidiControllerIcon";
        bool isKeyboardMouse = iconKey == "KeyboardMouseControllerIcon";
        bool isVr = iconKey == "VrControllerIcon";

        var panel = new DockPanel();

        var deleteGlyph = new GlyphText
        {
            Text = "\uE711",
            FontFamily = new FontFamily("Segoe MDL2 Assets"),
            FontSize = 9,
        };
        deleteGlyph.SetResourceReference(TextBlock.ForegroundProperty, "TextFillColorPrimaryBrush");
        var deleteBtn = new Wpf.Ui.Controls.Button
        {
            Content = deleteGlyph,
            ToolTip = Strings.Instance.Main_DeleteVC,
            Tag = navItem.PadIndex,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(6, 0, 0, 0),
            Width = 22,
            Height = 22,
            Padding = new Thickness(2),
            Opacity = 0,
        };
        deleteBtn.SetResourceReference(StyleProperty, "EmberIconButtonHot");
        AutomationProperties.SetAutomationId(deleteBtn, "Nav_DeleteSlot");
        deleteBtn.Click += OnSidebarDeleteSlot;
        DockPanel.SetDock(deleteBtn, Dock.Right);
        panel.Children.Add(deleteBtn);
        // This is handed over through a field and picked up again below, where the card's hover
        // handlers use it. Opacity 0 only hides the button; it can still take clicks and focus.
        _pendingSidebarDeleteBtn = deleteBtn;

        string statusText;
        bool isInitializing = navItem.IsInitializing;
        ComputeFlameHeat(navItem, out bool isHot, out bool isWarm);
        // The checks run in priority order, and the first match sets the tooltip. Disabled and
        // no-device clear isInitializing so the flame does not blink for slots that cannot start.
        if (!navItem.IsEnabled)
        {
            statusText = Strings.Instance.Common_Disabled;
            isInitializing = false;
        }
        else if (isInitializing)
        {
            statusText = Strings.Instance.Main_Initializing;
        }
        else if (navItem.MappedDeviceCount == 0)
        {
            statusText = Strings.Instance.Dashboard_NoDevice;
            isInitializing = false;
        }
        else if (!_viewModel.IsEngineRunning)
        {
            statusText = Strings.Instance.Main_EngineStopped;
        }
        else if (navItem.IsCreateFailed)
        {
            statusText = Strings.Instance.Main_VcFailed;
        }
        else if (!navItem.IsVirtualControllerConnected)
        {
            statusText = Strings.Instance.Main_AwaitingDevices;
        }
        else if (!_viewModel.HasActiveSlots)
        {
            statusText = Strings.Instance.Common_Idle;
        }
        else
        {
            statusText = Strings.Instance.Main_Active;
        }

        Grid flame = BuildFlameGlyph(13, isHot, isWarm);
        // Each fade takes 500 ms, so the flame completes one blink per second. It holds still when
        // motion is off.
        if (isInitializing && MotionEnabled)
        {
            var blink = new DoubleAnimation
            {
                From = 1,
                To = 0.15,
                Duration = new Duration(TimeSpan.FromMilliseconds(500)),
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
            };
            flame.BeginAnimation(OpacityProperty, blink);
        }

        var powerBtn = new StateToggleButton
        {
            IsOn = navItem.IsEnabled,
            Content = flame,
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(3),
            MinWidth = 0,
            MinHeight = 0,
            ToolTip = statusText,
            Tag = navItem.PadIndex,
            VerticalAlignment = VerticalAlignment.Center,
            Cursor = Cursors.Hand,
        };
        powerBtn.Click += OnSidebarPowerToggle;
        AutomationProperties.SetAutomationId(powerBtn, "Nav_SlotPower");
        AutomationProperties.SetName(powerBtn, Strings.Instance.Common_Enabled);
        panel.Children.Add(powerBtn);

        var slotText = new TextBlock
        {
            Text = $"{navItem.SlotNumber}",
            FontFamily = (FontFamily)FindResource("TelemetryFontFamily"),
            FontSize = 12,
            FontWeight = FontWeights.Normal,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(2, 0, 0, 0),
            Width = 16,
            TextAlignment = TextAlignment.Center,
        };
        slotText.SetResourceReference(TextBlock.ForegroundProperty, "TextFillColorTertiaryBrush");
        panel.Children.Add(slotText);

        Color chipInk = Color.FromRgb(255, 243, 232);

        UIElement MakeSvgChipIcon(string pathData) => new System.Windows.Shapes.Path
        {
            Data = Geometry.Parse(pathData),
            Fill = new SolidColorBrush(chipInk),
            Stretch = Stretch.Uniform,
        };

        UIElement MakeGlyphChipIcon(string glyph)
        {
            var glyphText = new GlyphText
            {
                Text = glyph,
                FontFamily = new FontFamily("Segoe MDL2 Assets"),
                FontSize = 10,
            };
            glyphText.SetValue(TextBlock.ForegroundProperty, new SolidColorBrush(chipInk));
            return glyphText;
        }

        // Any icon key not matched above falls back to the Xbox icon and name. The two chains must
        // stay in the same order.
        UIElement typeIcon = isPlayStation ? MakeSvgChipIcon(DS4SvgPath)
            : isNintendo ? MakeSvgChipIcon(SwitchSvgPath)
            : isExtended ? MakeSvgChipIcon(ExtendedSvgPath)
            : isKeyboardMouse ? MakeGlyphChipIcon("\uE961")
            : isMidi ? MakeGlyphChipIcon("\uE8D6")
            : isVr ? MakeGlyphChipIcon("\uF119")
            : MakeSvgChipIcon(XboxSvgPath);
        string typeName = isPlayStation ? Strings.Instance.ControllerType_PlayStation
            : isNintendo ? Strings.Instance.ControllerType_Nintendo
            : isExtended ? Strings.Instance.ControllerType_Extended
            : isKeyboardMouse ? Strings.Instance.ControllerType_KeyboardMouse
            : isMidi ? Strings.Instance.ControllerType_MIDI
            : isVr ? Strings.Instance.ControllerType_VR
            : Strings.Instance.ControllerType_Xbox;

        var typeChip = new Button
        {
            Content = typeIcon,
            Width = 19,
            Height = 19,
            Padding = new Thickness(4),
            MinWidth = 0,
            MinHeight = 0,
            Margin = new Thickness(5, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            ToolTip = typeName,
            Tag = navItem.PadIndex,
            Cursor = Cursors.Hand,
        };
        typeChip.SetResourceReference(StyleProperty, "MiniTypeChipStyle");
        typeChip.SetResourceReference(BackgroundProperty, "EmberSegGradient");
        AutomationProperties.SetAutomationId(typeChip, "Nav_SlotTypeChip");
        AutomationProperties.SetName(typeChip, typeName);
        // Handling the click stops the routed event from bubbling past the chip to enclosing
        // elements. The popup gets this slot's pad index.
        typeChip.Click += (_, e) =>
        {
            ShowControllerTypePopup(menuItem, PlacementMode.Right, navItem.PadIndex, null);
            e.Handled = true;
        };
        panel.Children.Add(typeChip);

        var instanceText = new TextBlock
        {
            Text = string.IsNullOrEmpty(navItem.InstanceLabel) || navItem.InstanceLabel.Contains('#')
                ? navItem.InstanceLabel
                : "#" + navItem.InstanceLabel,
            FontFamily = (FontFamily)FindResource("TelemetryFontFamily"),
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(4, 0, 0, 0),
            Width = 20,
            TextAlignment = TextAlignment.Left,
        };
        instanceText.SetResourceReference(TextBlock.ForegroundProperty, "TextFillColorTertiaryBrush");
        panel.Children.Add(instanceText);

        var presetLabel = new MarqueeLabel
        {
            Text = navItem.PresetName,
            Margin = new Thickness(6, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        TextElement.SetFontSize(presetLabel, 12);
        presetLabel.SetResourceReference(TextElement.ForegroundProperty, "TextFillColorSecondaryBrush");
        panel.Children.Add(presetLabel);

        var card = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(10, 6, 10, 6),
            BorderThickness = new Thickness(1),
            Width = 233,
            Child = panel,
            Tag = navItem.PadIndex,
            Margin = new Thickness(3, 2, 3, 2),
        };
        card.SetResourceReference(Border.BackgroundProperty, "CardBackgroundFillColorDefaultBrush");

        if (isHot)
        {
            card.BorderBrush = new SolidColorBrush(Color.FromArgb(128, 255, 107, 44));
            var glow = new DropShadowEffect
            {
                Color = Color.FromRgb(255, 107, 44),
                BlurRadius = 20,
                ShadowDepth = 0,
                Opacity = 0.25,
            };
            card.Effect = glow;
            if (MotionEnabled && AmbientMotionProbe.Instance.IsAppActive)
            {
                var pulse = new DoubleAnimation
                {
                    From = 0.25,
                    To = 0.6,
                    Duration = TimeSpan.FromSeconds(1.6),
                    AutoReverse = true,
                    RepeatBehavior = RepeatBehavior.Forever,
                    EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut },
                    // Phase-lock all pulsing cards to wall-clock time so rebuilt cards stay in sync.
                    BeginTime = TimeSpan.FromMilliseconds(-(DateTime.UtcNow.TimeOfDay.TotalMilliseconds % 3200)),
                };
                // The pulse is slow, so 30 fps is enough and spares rendering work.
                Timeline.SetDesiredFrameRate(pulse, 30);
                glow.BeginAnimation(DropShadowEffect.OpacityProperty, pulse);
            }
            else
            {
                // When ambient motion is off or the app is inactive, the glow holds a fixed
                // mid-strength opacity instead of pulsing.
                glow.Opacity = 0.4;
            }
        }
        else if (isWarm)
        {
            card.BorderBrush = new SolidColorBrush(Color.FromArgb(46, 255, 107, 44));
            card.Effect = new DropShadowEffect
            {
                Color = Color.FromRgb(255, 107, 44),
                BlurRadius = 14,
                ShadowDepth = 0,
                Opacity = 0.16,
            };
        }
        else
        {
            card.SetResourceReference(Border.BorderBrushProperty, "ControlStrokeColorDefaultBrush");
        }

        // With an effect on the card, only the inner panel is cached, which keeps the card's
        // border and shadow outside the cached bitmap. Without an effect, the whole card is
        // cached.
        if (card.Effect != null)
            panel.CacheMode = new BitmapCache();
        else
            card.CacheMode = new BitmapCache();

        // A selected card drops its own shadow because the selection adorner draws the glow
        // instead. Warm cards get amber and all others orange, hot ones included.
        if (IsControllerTagSelected(navItem.Tag))
        {
            Color selectionColor = isWarm ? Color.FromRgb(232, 180, 52) : Color.FromRgb(255, 107, 44);
            card.Effect = null;
            ShowSelectionGlowAdorner(card, selectionColor, isHot, isWarm);
        }

        // A disabled slot dims to 0.6 even when hot. Enabled slots with no heat sit at 0.72, and
        // warm or hot ones stay fully opaque.
        if (!navItem.IsEnabled)
            card.Opacity = 0.6;
        else if (!isHot && !isWarm)
            card.Opacity = 0.72;

        // Every rebuild creates a fresh transform, so no hover offset carries over from the
        // previous card.
        var cardLift = new TranslateTransform();
        card.RenderTransform = cardLift;
        card.MouseEnter += (_, _) => cardLift.BeginAnimation(TranslateTransform.YProperty,
            new DoubleAnimation(-2, TimeSpan.FromMilliseconds(130)) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } });
        card.MouseLeave += (_, _) => cardLift.BeginAnimation(TranslateTransform.YProperty,
            new DoubleAnimation(0, TimeSpan.FromMilliseconds(250)) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn } });

        var cardDeleteBtn = _pendingSidebarDeleteBtn;
        if (cardDeleteBtn != null)
        {
            // The field is cleared after pickup, so a later build never wires a button that
            // belongs to another card.
            _pendingSidebarDeleteBtn = null;
            card.MouseEnter += (_, _) => cardDeleteBtn.Opacity = 1;
            card.MouseLeave += (_, _) => cardDeleteBtn.Opacity = 0;
        }

        // The preset name only scrolls while the pointer is over the card.
        presetLabel.SetBinding(MarqueeLabel.ActiveProperty, new Binding("IsMouseOver") { Source = card });
        card.PreviewMouseLeftButtonDown += OnCardDragStart;
        card.AllowDrop = true;
        card.Drop += OnSidebarCardDrop;
        card.DragOver += OnSidebarCardDragOver;
        card.DragLeave += OnSidebarCardDragLeave;
        menuItem.Content = card;

        // The new card only has a visual tree once layout runs, so the lookup is deferred to
        // Loaded priority. Focus can only come back to an inner control that carries an
        // AutomationId: the delete button, power toggle or type chip.
        if (!string.IsNullOrEmpty(focusedId))
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                new Action(() => FindByAutomationId(card, focusedId)?.Focus()));
        }
    }

    private void ActivateNavItem(NavigationViewItem nvi)
    {
        string tag = nvi.Tag.ToString();
        // The add entry opens the type popup with -1 as the pad index instead of navigating. It is
        // checked before the rebuild guard, so it works even during a rebuild.
        if (tag == "AddController")
        {
            ShowControllerTypePopup(nvi, PlacementMode.Right, -1, null);
            return;
        }

        if (_rebuildingControllerSection)
            return;

        // Every menu and footer item is cleared first, so exactly one item ends up active.
        foreach (object item in NavView.MenuItems)
        {
            if (item is NavigationViewItem menuNvi)
                menuNvi.IsActive = false;
        }
        foreach (object item in NavView.FooterMenuItems)
        {
            if (item is NavigationViewItem footerNvi)
                footerNvi.IsActive = false;
        }
        nvi.IsActive = true;
        NavigateToTag(tag);
    }

    /// <summary>
    /// This is a depth-first search that can match the root itself. It returns the first match, or
    /// null when nothing matches.
    /// </summary>
    private static FrameworkElement? FindByAutomationId(DependencyObject root, string id)
    {
        if (root is FrameworkElement fe && AutomationProperties.GetAutomationId(fe) == id)
            return fe;

        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
        {
            var found = FindByAutomationId(VisualTreeHelper.GetChild(root, i), id);
            if (found != null)
                return found;
        }
        return null;
    }

    private void RefreshAllControllerNavItems()
    {
        // Compact mode is used whenever the navigation pane is closed.
        UpdateAllControllerCardMode(!NavView.IsPaneOpen);
    }

    /// <summary>
    /// Each slot view model is matched to its menu item by tag. Slots without a menu item are
    /// skipped.
    /// </summary>
    private void UpdateAllControllerCardMode(bool compact)
    {
        var items = _viewModel.NavControllerItems;
        if (items == null)
            return;

        foreach (NavControllerItemViewModel navItem in items)
        {
            foreach (object item in NavView.MenuItems)
            {
                if (item is not NavigationViewItem nvi)
                    continue;
                if (nvi.Tag?.ToString() != navItem.Tag)
                    continue;

                // When collapsed, a rendered icon stands in for the card and the selection glow is
                // re-applied to it.
                if (compact)
                {
                    nvi.Icon = RenderCompactCardIcon(navItem);
                    SyncCollapsedIconSelection(nvi);
                    nvi.Margin = new Thickness(0);
                    break;
                }

                nvi.Icon = null;
                // When expanded, the icon is removed and the -40 margin shifts the wide card left
                // into the space it frees.
                nvi.Margin = new Thickness(-40, 0, 0, 0);
                UpdateControllerNavItemContent(nvi, navItem);
                break;
            }
        }

        // Only the first add-controller item is updated.
        foreach (object item in NavView.MenuItems)
        {
            if (item is NavigationViewItem nvi && nvi.Tag?.ToString() == "AddController")
            {
                UpdateAddControllerCardMode(nvi, compact);
                return;
            }
        }
    }

    private static bool IsCardFadeItem(NavigationViewItem nvi)
    {
        string? tag = nvi.Tag?.ToString();
        return tag != null && (tag.StartsWith("Pad") || tag == "AddController");
    }

    private NavigationViewItem BuildAddControllerNavItem()
    {
        // The item is built in the current pane state so it matches the slot items next to it.
        bool compact = !NavView.IsPaneOpen;
        var nvi = new NavigationViewItem
        {
            Tag = "AddController",
            Content = BuildAddControllerCard(),
            Margin = compact ? new Thickness(0) : new Thickness(-40, 0, 0, 0),
            Icon = compact ? MakeAddControllerCollapsedIcon() : null,
        };
        SuppressBuiltInSelectionVisual(nvi);
        AttachCollapsedIconHover(nvi);
        AutomationProperties.SetName(nvi, Strings.Instance.Main_AddController);
        SetNavAutomationId(nvi, "AddController");
        return nvi;
    }

    private static void SetNavAutomationId(NavigationViewItem item, string tag)
    {
        AutomationProperties.SetAutomationId(item, "Nav_" + tag);
    }

    private void AttachCollapsedIconHover(NavigationViewItem nvi)
    {
        // This can be null if the resource is missing, in which case no hover glow is applied.
        var hoverGlow = TryFindResource("NeutralHoverGlow") as Effect;

        nvi.MouseEnter += (s, e) =>
        {
            // Hover lift and glow only apply to collapsed icons.
            if (NavView.IsPaneOpen)
                return;
            var icon = nvi.Icon;
            if (icon == null)
                return;

            if (icon.RenderTransform is not TranslateTransform lift)
            {
                lift = new TranslateTransform();
                icon.RenderTransform = lift;
            }
            lift.BeginAnimation(TranslateTransform.YProperty,
                new DoubleAnimation(-2, TimeSpan.FromMilliseconds(130)) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } });

            // The hover glow never covers a selected icon's selection glow.
            if (!IsControllerTagSelected(nvi.Tag?.ToString()) && hoverGlow != null)
                icon.Effect = hoverGlow;
        };

        nvi.MouseLeave += (s, e) =>
        {
            var icon = nvi.Icon;
            if (icon == null)
                return;

            if (icon.RenderTransform is TranslateTransform lift)
            {
                lift.BeginAnimation(TranslateTransform.YProperty,
                    new DoubleAnimation(0, TimeSpan.FromMilliseconds(250)) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn } });
            }

            // Only the hover glow is removed. Selection can change while hovering, so an icon that
            // is now selected gets its selection glow back instead.
            if (icon.Effect == hoverGlow)
            {
                if (IsControllerTagSelected(nvi.Tag?.ToString()))
                {
                    SyncCollapsedIconSelection(nvi);
                    return;
                }
                icon.Effect = null;
            }
        };
    }

    private void SetAmbientMotion(bool active)
    {
        var probe = AmbientMotionProbe.Instance;
        // The section is rebuilt only on a real change, because the pulses read IsAppActive only
        // when a card or icon is built.
        if (probe.IsAppActive == active)
            return;
        probe.IsAppActive = active;
        RebuildControllerSection();
    }

    private bool IsControllerTagSelected(string? tag)
    {
        // Only "Pad" tags count as controller selections; other navigation tags never match.
        return tag != null && tag.StartsWith("Pad") && tag == _viewModel.SelectedNavTag;
    }

    private void SyncCollapsedIconSelection(NavigationViewItem nvi)
    {
        var icon = nvi.Icon;
        if (icon == null)
            return;

        if (!IsControllerTagSelected(nvi.Tag?.ToString()))
        {
            icon.Effect = null;
            return;
        }

        var glow = new DropShadowEffect
        {
            Color = Color.FromRgb(255, 107, 44),
            BlurRadius = 12,
            ShadowDepth = 0,
            Opacity = 0.6,
        };
        icon.Effect = glow;

        if (MotionEnabled && AmbientMotionProbe.Instance.IsAppActive)
        {
            var pulse = new DoubleAnimation(0.5, 0.95, TimeSpan.FromMilliseconds(1200))
            {
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut },
                BeginTime = TimeSpan.FromMilliseconds(-(DateTime.UtcNow.TimeOfDay.TotalMilliseconds % 2400)),
            };
            Timeline.SetDesiredFrameRate(pulse, 30);
            glow.BeginAnimation(DropShadowEffect.OpacityProperty, pulse);
        }
    }
}
