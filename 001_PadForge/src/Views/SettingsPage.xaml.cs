using System.Windows.Controls;
using PadForge.Services;

namespace PadForge.Views;

/// <summary>
/// The Settings page: the app-wide settings of <see cref="ViewModels.SettingsViewModel"/>, the
/// driver and runtime cards, and the settings-file actions. Every button runs a command of the
/// view model, whose requests the main window carries out.
/// </summary>
public partial class SettingsPage : UserControl
{
    public SettingsPage()
    {
        InitializeComponent();
    }

    /// <summary>The input service, set by the main window.</summary>
    public static InputService? InputService { get; set; }
}
