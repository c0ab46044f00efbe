using System.IO;
using System.Windows;
using PadForge.Common.Input;
using PadForge.Resources.Strings;
using Wpf.Ui.Controls;

namespace PadForge.Views;

/// <summary>
/// Picks the folder of a keyboard-screen library: the keyboard map root for the keyboard
/// screens, or the folder a screen overlay shows. The folder must exist to be committed.
/// </summary>
public partial class KeyboardMapDialog : FluentWindow
{
    /// <summary>The outcome: whether a folder was committed, and which.</summary>
    public sealed record Result(bool Committed, string RootPath);

    private KeyboardMapDialog(string title, string? folder)
    {
        InitializeComponent();
        MouseLeftButtonDown += (_, _) => { try { DragMove(); } catch { } };
        var s = Strings.Instance;
        Title = title;
        TitleText.Text = title;
        BrowseButton.Content = s.Common_Browse;
        CancelButton.Content = s.Common_Cancel;
        OkButton.Content = s.Common_OK;
        FolderBox.Text = folder ?? string.Empty;
        UpdateOk();
    }

    /// <summary>Picks the keyboard map root, starting at the saved one.</summary>
    public static Result? Show(Window? owner) =>
        Run(owner, Strings.Instance.Keyboard_DialogTitle, SettingsManager.Settings.KeyboardMapRoot);

    /// <summary>Picks the folder a screen overlay shows, starting at <paramref name="folder"/>.</summary>
    public static Result? ShowOverlayScreenPicker(Window? owner, string? folder, string title) =>
        Run(owner, title, folder);

    private static Result? Run(Window? owner, string title, string? folder)
    {
        var dlg = new KeyboardMapDialog(title, folder);
        if (owner is not null)
            dlg.Owner = owner;
        else
            dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        return dlg.ShowDialog() == true
            ? new Result(true, dlg.FolderBox.Text.Trim())
            : new Result(false, string.Empty);
    }

    private void UpdateOk() => OkButton.IsEnabled = Directory.Exists(FolderBox.Text.Trim());

    private void FolderBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        if (OkButton != null) UpdateOk();
    }

    private void BrowseButton_Click(object sender, RoutedEventArgs e)
    {
        var picker = new OpenFolderDialog { Title = Title };
        if (Directory.Exists(FolderBox.Text.Trim())) picker.InitialDirectory = FolderBox.Text.Trim();
        if (picker.ShowDialog(this) == true) FolderBox.Text = picker.FolderName;
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        if (!Directory.Exists(FolderBox.Text.Trim())) return;
        DialogResult = true;
    }
}
