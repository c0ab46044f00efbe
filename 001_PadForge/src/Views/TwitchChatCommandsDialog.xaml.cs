using System.Windows;
using Wpf.Ui.Controls;

namespace PadForge.Views;

/// <summary>
/// The Twitch chat's command words, opened from the Dashboard's chat settings: the words with
/// their buttons, each with a remove button, a box to add a word, and Restore usual words. It
/// binds to <see cref="ViewModels.DashboardViewModel"/>, which does the work.
/// </summary>
public partial class TwitchChatCommandsDialog : FluentWindow
{
    public TwitchChatCommandsDialog()
    {
        InitializeComponent();
        // DragMove throws when the left button is no longer down; the exception is swallowed.
        MouseLeftButtonDown += (_, _) => { try { DragMove(); } catch { } };
    }
}
