using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Resources.Strings;

namespace PadForge.ViewModels;

/// <summary>
/// The main window's view model: the pages' view models, one pad view model per slot, the
/// sidebar's controller cards, the navigation state, the engine's running flag and the status
/// line.
/// </summary>
public partial class MainViewModel : ViewModelBase
{
    /// <summary>How long an ordinary status message stays before it fades.</summary>
    public static readonly TimeSpan StatusDecay = TimeSpan.FromSeconds(8);

    private DateTime _statusDecayAtUtc = DateTime.MaxValue;

    public MainViewModel()
    {
        Title = "PadForge";
        for (int i = 0; i < SettingsManager.MaxSlots; i++)
            Pads.Add(new PadViewModel(i));
        ShowEngineState();
    }

    public SettingsViewModel Settings { get; } = new();

    public DashboardViewModel Dashboard { get; } = new();

    public DevicesViewModel Devices { get; } = new();

    public HidViewModel Hid { get; } = new();

    /// <summary>One pad view model per slot, indexed by slot.</summary>
    public ObservableCollection<PadViewModel> Pads { get; } = new();

    /// <summary>The sidebar's cards, one per created slot, in their groups' order.</summary>
    public ObservableCollection<NavControllerItemViewModel> NavControllerItems { get; } = new();

    /// <summary>Raised after <see cref="NavControllerItems"/> was rebuilt.</summary>
    public event EventHandler? NavControllerItemsRefreshed;

    // ----- Navigation -----

    /// <summary>The tag of the page shown: Dashboard, Profiles, Devices, Settings, About or PadN.</summary>
    [ObservableProperty] private string _selectedNavTag = "Dashboard";

    /// <summary>The slot whose pad page is shown, or -1 when another page is.</summary>
    public int SelectedPadIndex =>
        SelectedNavTag is { Length: > 3 } tag && tag.StartsWith("Pad", StringComparison.Ordinal)
        && int.TryParse(tag.AsSpan(3), out int number) && number >= 1 && number <= Pads.Count
            ? number - 1
            : -1;

    /// <summary>The pad view model of the shown pad page, or null.</summary>
    public PadViewModel? SelectedPad => SelectedPadIndex >= 0 ? Pads[SelectedPadIndex] : null;

    partial void OnSelectedNavTagChanged(string value)
    {
        OnPropertyChanged(nameof(SelectedPadIndex));
        OnPropertyChanged(nameof(SelectedPad));
    }

    // ----- Engine -----

    [ObservableProperty] private bool _isEngineRunning;

    /// <summary>Whether any slot is created and enabled.</summary>
    [ObservableProperty] private bool _hasActiveSlots;

    public event EventHandler? StartEngineRequested;
    public event EventHandler? StopEngineRequested;

    [RelayCommand(CanExecute = nameof(CanStartEngine))]
    private void StartEngine() => StartEngineRequested?.Invoke(this, EventArgs.Empty);

    [RelayCommand(CanExecute = nameof(IsEngineRunning))]
    private void StopEngine() => StopEngineRequested?.Invoke(this, EventArgs.Empty);

    private bool CanStartEngine() => !IsEngineRunning;

    partial void OnIsEngineRunningChanged(bool value)
    {
        ShowEngineState();
        RefreshCommands();
    }

    /// <summary>Shows the engine's state on the Dashboard, whose Start/Stop button follows the key.</summary>
    public void ShowEngineState()
    {
        Dashboard.EngineStateKey = IsEngineRunning ? "Running" : "Stopped";
        Dashboard.EngineStatus = IsEngineRunning ? Strings.Instance.Common_Running : Strings.Instance.Common_Stopped;
    }

    /// <summary>Re-evaluates the engine commands.</summary>
    public void RefreshCommands()
    {
        StartEngineCommand.NotifyCanExecuteChanged();
        StopEngineCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Rebuilds the sidebar's cards from the created slots, keeping each existing card (and the
    /// handlers on it), then raises <see cref="NavControllerItemsRefreshed"/>.
    /// </summary>
    public void RefreshNavControllerItems()
    {
        var old = NavControllerItems.ToDictionary(n => n.PadIndex);
        NavControllerItems.Clear();
        bool anyActive = false;
        foreach (var type in VirtualControllerGroups.InOrder)
        {
            int number = 0;
            foreach (int padIndex in SettingsManager.SlotOrders.GetOrderFor(type))
            {
                if (padIndex < 0 || padIndex >= SettingsManager.MaxSlots || !SettingsManager.SlotCreated[padIndex])
                    continue;
                number++;
                var item = old.TryGetValue(padIndex, out var kept) ? kept : new NavControllerItemViewModel();
                var slotType = SettingsManager.SlotControllerTypes[padIndex];
                item.PadIndex = padIndex;
                item.SlotNumber = SettingsManager.SlotOrders.GetGlobalSlotNumber(padIndex);
                item.InstanceLabel = "#" + number;
                item.Tag = "Pad" + (padIndex + 1);
                item.IconKey = IconKeyOf(slotType);
                item.IsEnabled = SettingsManager.SlotEnabled[padIndex];
                item.MappedDeviceCount = CountMappedDevices(padIndex);
                anyActive |= item.IsEnabled;
                NavControllerItems.Add(item);
            }
        }
        HasActiveSlots = anyActive;
        NavControllerItemsRefreshed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>The sidebar icon of a controller type.</summary>
    public static string IconKeyOf(VirtualControllerType type) => type switch
    {
        VirtualControllerType.PlayStation or VirtualControllerType.DualSense => "DS4ControllerIcon",
        VirtualControllerType.Nintendo => "NintendoControllerIcon",
        VirtualControllerType.Extended => "ExtendedControllerIcon",
        VirtualControllerType.KeyboardMouse => "KeyboardMouseControllerIcon",
        VirtualControllerType.MIDI => "MidiControllerIcon",
        VirtualControllerType.VR => "VrControllerIcon",
        _ => "XboxControllerIcon",
    };

    private static int CountMappedDevices(int padIndex)
    {
        int count = 0;
        lock (SettingsManager.UserSettings.SyncRoot)
            foreach (var us in SettingsManager.UserSettings.Items)
                if (us != null && us.MapTo == padIndex)
                    count++;
        return count;
    }

    /// <summary>Ends every pad's menu-host and keyboard-row recording.</summary>
    public void ClearMenuRecordings()
    {
        foreach (var pad in Pads)
            pad.ClearMenuRecordings();
    }

    /// <summary>The keyboard-map file last used, as resolved after a change of the keyboard-map folder.</summary>
    [ObservableProperty] private string? _keyboardMapLastUsePath;

    /// <summary>Takes the keyboard-map file last used, after the folder it resolves in changed.</summary>
    public void OnKeyboardMapLastUseChanged(string? path) => KeyboardMapLastUsePath = path;

    // ----- Status line -----

    [ObservableProperty] private string _statusText = string.Empty;

    /// <summary>Whether the status line shows an error.</summary>
    [ObservableProperty] private bool _isStatusError;

    /// <summary>Whether an operation is running behind the status line.</summary>
    [ObservableProperty] private bool _isBusy;

    partial void OnStatusTextChanged(string value)
    {
        // A message set directly fades after the usual time; SetStatus may then keep it.
        _statusDecayAtUtc = string.IsNullOrEmpty(value) ? DateTime.MaxValue : DateTime.UtcNow + StatusDecay;
        IsStatusError = false;
        IsBusy = false;
    }

    /// <summary>
    /// Shows a status message. An error, a busy message (until the next one replaces it) and a
    /// sticky message stay; any other fades after <see cref="StatusDecay"/>.
    /// </summary>
    public void SetStatus(string text, bool isError = false, bool isBusy = false, bool sticky = false)
    {
        StatusText = text ?? string.Empty;
        IsStatusError = isError;
        IsBusy = isBusy;
        if (isError || isBusy || sticky)
            _statusDecayAtUtc = DateTime.MaxValue;
    }

    /// <summary>Whether the status message's time is up.</summary>
    public bool IsStatusDecayDue => !string.IsNullOrEmpty(StatusText) && DateTime.UtcNow >= _statusDecayAtUtc;

    /// <summary>Clears a status message whose time is up.</summary>
    public void ClearDecayedStatus()
    {
        if (IsStatusDecayDue)
            StatusText = string.Empty;
    }
}
