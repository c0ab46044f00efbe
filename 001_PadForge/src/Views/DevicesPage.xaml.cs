using System.Windows;
using System.Windows.Controls;
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Resources.Strings;
using PadForge.Services;
using PadForge.ViewModels;

namespace PadForge.Views;

/// <summary>
/// The Devices page: the attached devices, the slots the selected one is assigned to, and its
/// actions (driver switch and restore, iCade and USIO reading, Falcon calibration, keyboard
/// screen). The action buttons run commands of <see cref="DevicesViewModel"/>, whose requests the
/// main window carries out; a slot button assigns the selected device to that slot, or takes it off,
/// and the hide toggle hides it from games or shows it again.
/// </summary>
public partial class DevicesPage : UserControl
{
    public DevicesPage()
    {
        InitializeComponent();
    }

    /// <summary>The input service, set by the main window; its device assignments take the slot buttons' clicks.</summary>
    public static InputService? InputService { get; set; }

    /// <summary>Raised when the selected device's keyboard screen is to be configured.</summary>
    public event EventHandler? ConfigureScreenClick;

    private void ConfigureScreen_Click(object sender, RoutedEventArgs e) => ConfigureScreenClick?.Invoke(this, EventArgs.Empty);

    private void SlotButton_Click(object sender, RoutedEventArgs e)
    {
        // The button shows the assignment; the click asks for it, and the refresh puts the
        // button's state back to what the settings say.
        if (DataContext is not DevicesViewModel vm || sender is not FrameworkElement { DataContext: SlotButtonItem slot })
            return;
        if (vm.SelectedDevice is { } device)
            InputService?.DeviceAssignments?.ToggleDeviceAssignment(device.InstanceGuid, slot.SlotIndex);
        vm.RefreshSlotButtons();
        vm.RefreshAllSlotBadges();
    }

    private void HideFromGames_Click(object sender, RoutedEventArgs e)
    {
        // The box has set the row's mark; the device takes it (a keyboard or mouse once confirmed,
        // as hiding takes it from every other program), and the row shows what the device holds.
        if (DataContext is not DevicesViewModel { SelectedDevice: { } row })
            return;
        var s = Strings.Instance;
        int? type = SettingsManager.FindDeviceByInstanceGuid(row.InstanceGuid)?.CapType;
        string? warning = type == (int)SdlDeviceType.Keyboard ? s.Devices_WarnHideHid_Keyboard
            : type == (int)SdlDeviceType.Mouse ? s.Devices_WarnHideHid_Mouse : null;
        string kind = type == (int)SdlDeviceType.Keyboard ? s.Devices_DeviceKind_Keyboard : s.Devices_DeviceKind_Mouse;
        if (!row.HidHideEnabled || warning == null
            || ConfirmDialog.Show(Window.GetWindow(this), s.Devices_HideFromGames, warning, s.Devices_HideHidAction, string.Format(s.Devices_WarnHide_Format, kind)))
            InputService?.DeviceAssignments?.SetDeviceHidden(row.InstanceGuid, row.HidHideEnabled);
        row.HidHideEnabled = SettingsManager.FindDeviceByInstanceGuid(row.InstanceGuid)?.HidHideEnabled == true;
    }
}
