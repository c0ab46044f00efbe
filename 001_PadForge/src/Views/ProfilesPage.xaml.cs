using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PadForge.Engine;
using PadForge.Resources.Strings;
using PadForge.Services;
using PadForge.ViewModels;

namespace PadForge.Views;

/// <summary>
/// The Profiles page: the profile list with its actions, auto-switching, and the profile
/// shortcuts. The buttons run the commands of <see cref="SettingsViewModel"/>, whose requests
/// the main window carries out; a profile file dropped on the page is handed to
/// <see cref="ImportProfileFile"/>. A shortcut is added from its mode, its profile (for
/// Specific), its device (any, or the one it was learned on) and the input learned with
/// <see cref="Recorder"/>.
/// </summary>
public partial class ProfilesPage : UserControl
{
    /// <summary>The modes the shortcut editor offers, in its list's order.</summary>
    private static readonly SwitchProfileMode[] s_shortcutModes =
    {
        SwitchProfileMode.Next, SwitchProfileMode.Previous, SwitchProfileMode.Specific,
        SwitchProfileMode.ToggleWindow, SwitchProfileMode.ToggleVCsDisabled,
    };

    /// <summary>The input the shortcut editor learned, and its device.</summary>
    private (string Input, Guid Device)? _learned;

    public ProfilesPage()
    {
        InitializeComponent();
        foreach (var mode in s_shortcutModes)
            ShortcutModeBox.Items.Add(Strings.Get("Profiles_ShortcutMode_" + mode));
        ShortcutModeBox.SelectedIndex = 0;
    }

    /// <summary>The recorder that learns a shortcut's input, set by the main window.</summary>
    public RecorderService? Recorder { get; set; }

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

    private SwitchProfileMode ShortcutMode => s_shortcutModes[Math.Max(0, ShortcutModeBox.SelectedIndex)];

    private void ShortcutModeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (ShortcutProfileBox != null) ShortcutProfileBox.IsEnabled = ShortcutMode == SwitchProfileMode.Specific;
    }

    /// <summary>The next input pressed on any device becomes the shortcut's input.</summary>
    private void ShortcutLearn_Click(object sender, RoutedEventArgs e)
    {
        if (Recorder == null) return;
        ShortcutLearnButton.Content = Strings.Instance.Profiles_ShortcutLearning;
        Recorder.RecordingTimedOut -= OnLearnTimedOut;
        Recorder.RecordingTimedOut += OnLearnTimedOut;
        Recorder.StartRecordingFreeform(-1, (device, input) =>
        {
            if (string.IsNullOrEmpty(input) || !Guid.TryParse(device, out var guid)) return;
            _learned = (input, guid);
            ShortcutLearnButton.Content = input;
            AddShortcutButton.IsEnabled = true;
        });
        // With the engine stopped nothing is read, so nothing is being learned.
        if (!Recorder.IsRecording) OnLearnTimedOut(this, EventArgs.Empty);
    }

    private void OnLearnTimedOut(object? sender, EventArgs e) =>
        ShortcutLearnButton.Content = _learned?.Input ?? Strings.Instance.Profiles_ShortcutLearn;

    /// <summary>Adds the shortcut the editor describes to the list, which is then saved.</summary>
    private void AddShortcut_Click(object sender, RoutedEventArgs e)
    {
        if (_learned is not { } learned || ViewModel == null) return;
        string? profileId = null;
        if (ShortcutMode == SwitchProfileMode.Specific)
        {
            if (ShortcutProfileBox.SelectedItem is not ProfileListItem target) return;
            profileId = target.Id;
        }
        var shortcut = new ProfileShortcut(ShortcutMode, learned.Input,
            ShortcutAnyDeviceBox.IsChecked == true ? Guid.Empty : learned.Device, profileId).ToString();
        if (!ViewModel.ProfileShortcuts.Contains(shortcut)) ViewModel.ProfileShortcuts.Add(shortcut);
        OnShortcutsChanged?.Invoke();
        _learned = null;
        ShortcutLearnButton.Content = Strings.Instance.Profiles_ShortcutLearn;
        AddShortcutButton.IsEnabled = false;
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
