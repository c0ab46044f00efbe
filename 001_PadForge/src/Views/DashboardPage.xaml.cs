using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Resources.Strings;
using PadForge.ViewModels;

namespace PadForge.Views;

/// <summary>
/// The Dashboard: the engine card with its start/stop button, one card per created slot, the
/// add-controller card and the services section. The page raises events for what the main
/// window carries out (engine start/stop, add, retype, delete, enable, reorder, open a slot);
/// the services' settings are bound to <see cref="DashboardViewModel"/>.
/// </summary>
public partial class DashboardPage : UserControl
{
    private const string SlotDragFormat = "PadForge.SlotIndex";

    private DashboardViewModel? _vm;
    private Point _dragStart;

    public DashboardPage()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
        Strings.CultureChanged += () => { RebuildCards(); UpdateEngineButton(); };
    }

    /// <summary>Raised when the add-controller card is clicked.</summary>
    public event EventHandler? AddControllerRequested;

    /// <summary>Raised with the slot index when a card's delete button is clicked.</summary>
    public event EventHandler<int>? DeleteSlotRequested;

    /// <summary>Raised when a card's enable box is clicked.</summary>
    public event EventHandler<SlotEnabledEventArgs>? SlotEnabledToggled;

    /// <summary>Raised when the engine's start/stop button is clicked.</summary>
    public event EventHandler? EngineToggleRequested;

    /// <summary>Raised when a card's controller-type chip is clicked.</summary>
    public event EventHandler<SlotTypeChipEventArgs>? SlotTypeChipClicked;

    /// <summary>Raised when a card is dropped on a card of the same controller type.</summary>
    public event EventHandler<SlotPairEventArgs>? SlotSwapRequested;

    /// <summary>Raised when a card is dropped on a card with Shift held: it takes that card's place.</summary>
    public event EventHandler<SlotPairEventArgs>? SlotMoveRequested;

    /// <summary>Raised with the slot index when a card is clicked to open its pad page.</summary>
    public event EventHandler<int>? SlotCardClicked;

    /// <summary>Raised with the overlay whose screen picture is to be configured.</summary>
    public event EventHandler<ScreenOverlayItem>? ConfigureScreenOverlay;

    private void ConfigureScreenOverlay_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: ScreenOverlayItem item })
            ConfigureScreenOverlay?.Invoke(this, item);
    }

    /// <summary>Opens the chat command words, bound to this page's view model.</summary>
    private void ManageChatWords_Click(object sender, RoutedEventArgs e) =>
        new TwitchChatCommandsDialog { DataContext = _vm, Owner = Window.GetWindow(this) }.ShowDialog();

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (_vm != null)
        {
            _vm.ActiveSlots.CollectionChanged -= OnActiveSlotsChanged;
            _vm.PropertyChanged -= OnViewModelPropertyChanged;
        }
        _vm = e.NewValue as DashboardViewModel;
        if (_vm != null)
        {
            _vm.ActiveSlots.CollectionChanged += OnActiveSlotsChanged;
            _vm.PropertyChanged += OnViewModelPropertyChanged;
        }
        RebuildCards();
        UpdateEngineButton();
    }

    private void OnActiveSlotsChanged(object? sender, NotifyCollectionChangedEventArgs e) => RebuildCards();

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(DashboardViewModel.EngineStateKey))
            UpdateEngineButton();
    }

    /// <summary>Start while the engine is stopped, Stop otherwise; off while it is stopping.</summary>
    private void UpdateEngineButton()
    {
        var key = _vm?.EngineStateKey ?? string.Empty;
        bool running = key.Length > 0 && key != "Stopped";
        EngineToggleButton.Content = running ? Strings.Instance.Common_Stop : Strings.Instance.Btn_Start;
        EngineToggleButton.IsEnabled = key != "Stopping";
    }

    /// <summary>Rebuilds the slot cards from the view model's active slots.</summary>
    private void RebuildCards()
    {
        var cards = new List<SlotCard>();
        if (_vm != null)
            foreach (int padIndex in _vm.ActiveSlots)
                if (padIndex >= 0 && padIndex < SettingsManager.MaxSlots)
                    cards.Add(new SlotCard(padIndex));
        SlotsItemsControl.ItemsSource = cards;
    }

    private void EngineToggleButton_Click(object sender, RoutedEventArgs e) =>
        EngineToggleRequested?.Invoke(this, EventArgs.Empty);

    private void AddController_Click(object sender, RoutedEventArgs e) =>
        AddControllerRequested?.Invoke(this, EventArgs.Empty);

    private static SlotCard? CardOf(object sender) => (sender as FrameworkElement)?.DataContext as SlotCard;

    private void DeleteSlot_Click(object sender, RoutedEventArgs e)
    {
        if (CardOf(sender) is { } card) DeleteSlotRequested?.Invoke(this, card.PadIndex);
        e.Handled = true;
    }

    private void TypeChip_Click(object sender, RoutedEventArgs e)
    {
        if (CardOf(sender) is { } card)
            SlotTypeChipClicked?.Invoke(this, new SlotTypeChipEventArgs((FrameworkElement)sender, card.PadIndex, card.TypeLabel));
        e.Handled = true;
    }

    private void SlotEnabled_Click(object sender, RoutedEventArgs e)
    {
        if (sender is CheckBox box && CardOf(sender) is { } card)
            SlotEnabledToggled?.Invoke(this, new SlotEnabledEventArgs(card.PadIndex, box.IsChecked == true));
        e.Handled = true;
    }

    private void OpenSlot_Click(object sender, RoutedEventArgs e)
    {
        if (CardOf(sender) is { } card) SlotCardClicked?.Invoke(this, card.PadIndex);
        e.Handled = true;
    }

    private void SlotCard_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Buttons inside the card handle their own clicks; a click on the card itself opens the slot.
        if (e.Handled || CardOf(sender) is not { } card) return;
        SlotCardClicked?.Invoke(this, card.PadIndex);
    }

    private void SlotCard_MouseMove(object sender, MouseEventArgs e)
    {
        if (e.LeftButton != MouseButtonState.Pressed)
        {
            _dragStart = e.GetPosition(this);
            return;
        }
        var pos = e.GetPosition(this);
        if (Math.Abs(pos.X - _dragStart.X) < SystemParameters.MinimumHorizontalDragDistance
            && Math.Abs(pos.Y - _dragStart.Y) < SystemParameters.MinimumVerticalDragDistance) return;
        if (sender is FrameworkElement fe && CardOf(sender) is { } card)
            DragDrop.DoDragDrop(fe, new DataObject(SlotDragFormat, card.PadIndex), DragDropEffects.Move);
    }

    private void SlotCard_Drop(object sender, DragEventArgs e)
    {
        if (CardOf(sender) is not { } target || !e.Data.GetDataPresent(SlotDragFormat)) return;
        int source = (int)e.Data.GetData(SlotDragFormat);
        if (source == target.PadIndex) return;
        var args = new SlotPairEventArgs(source, target.PadIndex);
        if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            SlotMoveRequested?.Invoke(this, args);
        // Swapping is only offered between slots of the same controller type.
        else if (SettingsManager.SlotControllerTypes[source] == SettingsManager.SlotControllerTypes[target.PadIndex])
            SlotSwapRequested?.Invoke(this, args);
        e.Handled = true;
    }

    /// <summary>The name of a controller type as the type chip shows it.</summary>
    internal static string TypeName(VirtualControllerType type) => type switch
    {
        VirtualControllerType.PlayStation or VirtualControllerType.DualSense => Strings.Instance.ControllerType_PlayStation,
        VirtualControllerType.Nintendo => Strings.Instance.ControllerType_Nintendo,
        VirtualControllerType.Extended => Strings.Instance.ControllerType_Extended,
        VirtualControllerType.KeyboardMouse => Strings.Instance.ControllerType_KeyboardMouse,
        VirtualControllerType.MIDI => Strings.Instance.ControllerType_MIDI,
        VirtualControllerType.VR => Strings.Instance.ControllerType_VR,
        _ => Strings.Instance.ControllerType_Xbox,
    };

    /// <summary>One slot card: the slot's global number, its controller type and its power state.</summary>
    public sealed class SlotCard
    {
        public SlotCard(int padIndex)
        {
            PadIndex = padIndex;
            Title = Strings.Instance.Dashboard_Slot + " "
                + SettingsManager.SlotOrders.GetGlobalSlotNumber(padIndex).ToString(CultureInfo.InvariantCulture);
            TypeLabel = TypeName(SettingsManager.SlotControllerTypes[padIndex]);
            IsOn = SettingsManager.SlotEnabled[padIndex];
        }

        public int PadIndex { get; }
        public string Title { get; }
        public string TypeLabel { get; }
        public bool IsOn { get; }
    }
}

/// <summary>A slot's enable box was clicked: the slot and its new state.</summary>
public sealed class SlotEnabledEventArgs(int index, bool isOn) : EventArgs
{
    public int Index { get; } = index;
    public bool IsOn { get; } = isOn;
}

/// <summary>A slot's controller-type chip was clicked: the chip, the slot and the type's name.</summary>
public sealed class SlotTypeChipEventArgs(FrameworkElement chip, int index, string label) : EventArgs
{
    public FrameworkElement Chip { get; } = chip;
    public int Index { get; } = index;
    public string Label { get; } = label;
}

/// <summary>Two slots a drag joined: the dragged slot and the slot it was dropped on.</summary>
public sealed class SlotPairEventArgs(int index1, int index2) : EventArgs
{
    public int Index1 { get; } = index1;
    public int Index2 { get; } = index2;
}
