using System.Globalization;
using System.Windows;
using PadForge.Resources.Strings;
using Wpf.Ui.Controls;

namespace PadForge.Views;

/// <summary>
/// Asks which player number a Bliss-Box port should report. The port's current player is
/// preselected; the action button stays off until another player is chosen.
/// </summary>
public partial class BlissBoxPlayerDialog : FluentWindow
{
    /// <summary>The player numbers a port can take.</summary>
    private const int MaxPlayer = 4;

    private readonly int _current;
    private int _chosen;

    private BlissBoxPlayerDialog(int current, string portLine)
    {
        InitializeComponent();
        MouseLeftButtonDown += (_, _) => { try { DragMove(); } catch { } };
        var s = Strings.Instance;
        Title = s.BlissBoxPlayer_Title;
        TitleText.Text = s.BlissBoxPlayer_Title;
        LineText.Text = portLine;
        MessageText.Text = s.BlissBoxPlayer_Message;
        PlayerLabel.Text = s.BlissBoxPlayer_Label;
        ActionButton.Content = s.BlissBoxPlayer_Action;
        CancelButton.Content = s.Common_Cancel;
        _current = current;
        for (int player = 1; player <= MaxPlayer; player++)
            PlayerBox.Items.Add(player.ToString(CultureInfo.CurrentCulture));
        PlayerBox.SelectedIndex = current >= 1 && current <= MaxPlayer ? current - 1 : -1;
        ActionButton.IsEnabled = false;
    }

    /// <summary>
    /// Shows the dialog and returns the chosen player, or 0 when it was cancelled.
    /// </summary>
    public static int Show(Window? owner, int currentPlayer, string portLine)
    {
        var dlg = new BlissBoxPlayerDialog(currentPlayer, portLine);
        if (owner is not null)
            dlg.Owner = owner;
        else
            dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        return dlg.ShowDialog() == true ? dlg._chosen : 0;
    }

    private void PlayerBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (ActionButton != null)
            ActionButton.IsEnabled = PlayerBox.SelectedIndex >= 0 && PlayerBox.SelectedIndex + 1 != _current;
    }

    private void ActionButton_Click(object sender, RoutedEventArgs e)
    {
        if (PlayerBox.SelectedIndex < 0) return;
        _chosen = PlayerBox.SelectedIndex + 1;
        DialogResult = true;
    }
}
