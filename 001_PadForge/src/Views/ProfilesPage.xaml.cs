using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PadForge.Services;
using PadForge.ViewModels;

namespace PadForge.Views;

/// <summary>
/// The Profiles page: the profile list with its actions, auto-switching, and the profile
/// shortcuts. The buttons run the commands of <see cref="SettingsViewModel"/>, whose requests
/// the main window carries out; a profile file dropped on the page is handed to
/// <see cref="ImportProfileFile"/>.
/// </summary>
public partial class ProfilesPage : UserControl
{
    public ProfilesPage()
    {
        InitializeComponent();
    }

    /// <summary>The input service, set by the main window.</summary>
    public InputService? InputService { get; set; }

    /// <summary>Called after the profile shortcuts were edited, so they are saved.</summary>
    public Action? OnShortcutsChanged { get; set; }

    /// <summary>Imports the profile file at the given path.</summary>
    public Action<string>? ImportProfileFile { get; set; }

    /// <summary>The profile selected in the list, the one Load, Edit, Delete and Export act on.</summary>
    public ProfileListItem? SelectedProfile => ProfilesList.SelectedItem as ProfileListItem;

    private SettingsViewModel? ViewModel => DataContext as SettingsViewModel;

    private void ProfilesList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // A double-click loads the profile under the pointer.
        if (SelectedProfile != null && ViewModel?.LoadProfileCommand.CanExecute(null) == true)
            ViewModel.LoadProfileCommand.Execute(null);
    }

    private void RemoveShortcut_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is string shortcut && ViewModel?.ProfileShortcuts.Remove(shortcut) == true)
            OnShortcutsChanged?.Invoke();
    }

    private void Page_DragOver(object sender, DragEventArgs e)
    {
        e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        e.Handled = true;
    }

    private void Page_Drop(object sender, DragEventArgs e)
    {
        if (ImportProfileFile == null || e.Data.GetData(DataFormats.FileDrop) is not string[] files) return;
        foreach (var file in files)
            ImportProfileFile(file);
        e.Handled = true;
    }
}
