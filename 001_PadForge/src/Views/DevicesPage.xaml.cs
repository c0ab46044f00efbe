using System.Windows.Controls;

namespace PadForge.Views;

/// <summary>
/// The Devices page: the attached devices, the slots the selected one is assigned to, and its
/// actions (driver switch and restore, iCade and USIO reading, Falcon calibration, keyboard
/// screen). Every button runs a command of <see cref="ViewModels.DevicesViewModel"/>, whose
/// requests the main window carries out.
/// </summary>
public partial class DevicesPage : UserControl
{
    public DevicesPage()
    {
        InitializeComponent();
    }
}
