using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Nefarius.Utilities.DeviceManagement.PnP;
using PadForge.Common.Input;
using PadForge.Common.Input.Touchpads;
using PadForge.Common.Input.WinUsbKeyboards;
using PadForge.Engine;
using PadForge.Resources.Strings;
using PadForge.Services;

namespace PadForge.ViewModels;

/// <summary>
/// View model of the Devices page: the attached devices, the selected one, the slot buttons that
/// assign it, and the requests the page's buttons raise for the main window.
/// </summary>
public partial class DevicesViewModel : ViewModelBase
{
    public DevicesViewModel()
    {
        Title = Strings.Instance.Devices_Title;
        for (int i = 0; i < SettingsManager.MaxSlots; i++)
            SlotButtons.Add(new SlotButtonItem(i));
    }

    protected override void OnCultureChanged() => Title = Strings.Instance.Devices_Title;

    /// <summary>The attached devices.</summary>
    public ObservableCollection<DeviceRowViewModel> Devices { get; } = new();

    [ObservableProperty] private DeviceRowViewModel? _selectedDevice;

    /// <summary>True while a driver bind or restore is running; the driver buttons are off meanwhile.</summary>
    [ObservableProperty] private bool _driverBusy;

    /// <summary>One button per slot that assigns the selected device to it.</summary>
    public ObservableCollection<SlotButtonItem> SlotButtons { get; } = new();

    partial void OnSelectedDeviceChanged(DeviceRowViewModel? value)
    {
        RefreshSlotButtons();
        RefreshDriverOffer();
    }

    partial void OnDriverBusyChanged(bool value)
    {
        DriverBindCommand.NotifyCanExecuteChanged();
        DriverRestoreCommand.NotifyCanExecuteChanged();
    }

    /// <summary>Re-reads which slots exist and which one the selected device is assigned to.</summary>
    public void RefreshSlotButtons()
    {
        var selected = SelectedDevice;
        foreach (var button in SlotButtons)
        {
            int slot = button.SlotIndex;
            button.IsCreated = SettingsManager.SlotCreated[slot];
            button.IsEnabled = SettingsManager.SlotEnabled[slot];
            button.IsAssigned = selected != null
                && SettingsManager.FindSettingByInstanceGuidAndSlot(selected.InstanceGuid, slot) != null;
        }
    }

    /// <summary>Re-counts the devices assigned to each slot.</summary>
    public void RefreshAllSlotBadges()
    {
        var counts = new int[SettingsManager.MaxSlots];
        lock (SettingsManager.UserSettings.SyncRoot)
        {
            foreach (var us in SettingsManager.UserSettings.Items)
                if (us != null && us.MapTo >= 0 && us.MapTo < counts.Length)
                    counts[us.MapTo]++;
        }
        foreach (var button in SlotButtons)
            button.DeviceCount = counts[button.SlotIndex];
    }

    /// <summary>Re-reads the driver offers for the selected device and re-evaluates the driver buttons.</summary>
    public void RefreshDriverOffer()
    {
        var ud = SelectedDevice is { } row ? SettingsManager.FindDeviceByInstanceGuid(row.InstanceGuid) : null;
        bool mouse = ud?.CapType == (int)SdlDeviceType.Mouse;
        // Keyboards and mice are offered WinUSB, as the kind the table of vendor devices gives their id when it names it.
        var nodes = mouse || ud?.CapType == (int)SdlDeviceType.Keyboard ? VendorUsbDriverInstaller.ListPresentUsbNodes() : null;
        var kind = VendorUsbDriverInstaller.KindOfId($@"USB\VID_{ud?.VendorId:X4}&PID_{ud?.ProdId:X4}")
            ?? (mouse ? VendorUsbDriverInstaller.OptInKind.Mouse : VendorUsbDriverInstaller.OptInKind.Keyboard);
        DriverOffer = WinUsbKeyboardBinding.RestoreOffer(KeyboardTakeovers.ForRow(ud?.InstanceGuid ?? Guid.Empty), nodes!)
            ?? WinUsbKeyboardBinding.QueryOffer(ud?.DevicePath!, nodes!, kind: kind);
        // A mouse whose node sits beside exactly one touchpad is that touchpad: the buttons take it or give it back.
        string? node = null;
        if (mouse) try { node = PnPDevice.GetInstanceIdFromInterfaceId(ud!.DevicePath); } catch { }
        TouchpadSwitch = TouchpadNodes.TouchpadOf(node!) is null ? null : new TouchpadSwitchOffer(ud!.InstanceGuid, string.Empty, ud.HidHideEnabled);
        DriverBindCommand.NotifyCanExecuteChanged();
        DriverRestoreCommand.NotifyCanExecuteChanged();
    }

    // ----- Requests the main window carries out -----

    public event EventHandler? RefreshRequested;
    public event EventHandler? PairRequested;
    public event EventHandler? DriverBindRequested;
    public event EventHandler? DriverRestoreRequested;
    public event EventHandler? FalconCalibrateRequested;
    public event EventHandler? KeyboardScreenRequested;

    /// <summary>Raised with true to read the selected iCade device as a pad, false as a keyboard.</summary>
    public event EventHandler<bool>? ICadeModeRequested;

    /// <summary>Raised with the USIO layout chosen for the selected device.</summary>
    public event EventHandler<string>? UsioLayoutRequested;

    [RelayCommand] private void Refresh() => RefreshRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void Pair() => PairRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand(CanExecute = nameof(CanSwitchDriver))] private void DriverBind() => DriverBindRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand(CanExecute = nameof(CanSwitchDriver))] private void DriverRestore() => DriverRestoreRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void FalconCalibrate() => FalconCalibrateRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void KeyboardScreen() => KeyboardScreenRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void ReadAsICade() => ICadeModeRequested?.Invoke(this, true);
    [RelayCommand] private void ReadAsKeyboard() => ICadeModeRequested?.Invoke(this, false);

    [RelayCommand]
    private void UsioLayout(string? layout)
    {
        if (!string.IsNullOrEmpty(layout))
            UsioLayoutRequested?.Invoke(this, layout);
    }

    private bool CanSwitchDriver() => !DriverBusy && SelectedDevice != null;
}

/// <summary>A slot button of the Devices page.</summary>
public partial class SlotButtonItem : ObservableObject
{
    public SlotButtonItem(int slotIndex) => SlotIndex = slotIndex;

    public int SlotIndex { get; }

    public int SlotNumber => SlotIndex + 1;

    [ObservableProperty] private bool _isCreated;
    [ObservableProperty] private bool _isEnabled;
    [ObservableProperty] private bool _isAssigned;
    [ObservableProperty] private int _deviceCount;
}
