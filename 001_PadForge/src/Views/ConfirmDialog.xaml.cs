using System.Windows;
using PadForge.Resources.Strings;
using Wpf.Ui.Controls;

namespace PadForge.Views;

/// <summary>
/// Modal yes/no prompt before an action that is hard to undo: a title, the message, an optional
/// detail line (the device or file the action touches), and a button named after the action
/// beside Cancel. Cancel has the focus, so Enter does not run the action.
/// </summary>
public partial class ConfirmDialog : FluentWindow
{
    private ConfirmDialog(string title, string message, string action, string? detail)
    {
        InitializeComponent();
        // DragMove throws when the left button is no longer down; the exception is swallowed.
        MouseLeftButtonDown += (_, _) => { try { DragMove(); } catch { } };
        Title = title;
        TitleText.Text = title;
        MessageText.Text = message;
        if (!string.IsNullOrEmpty(detail))
        {
            DetailText.Text = detail;
            DetailText.Visibility = Visibility.Visible;
        }
        ActionButton.Content = action;
        CancelButton.Content = Strings.Instance.Common_Cancel;
        Loaded += (_, _) => CancelButton.Focus();
    }

    /// <summary>
    /// Shows the prompt and returns true only when the user pressed the action button.
    /// </summary>
    public static bool Show(Window? owner, string title, string message, string action, string? detail = null)
    {
        var dlg = new ConfirmDialog(title, message, action, detail);
        // CenterOwner needs an owner, so without one the prompt centres on the screen.
        if (owner is not null)
            dlg.Owner = owner;
        else
            dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        return dlg.ShowDialog() == true;
    }

    private void ActionButton_Click(object sender, RoutedEventArgs e) => DialogResult = true;
}
