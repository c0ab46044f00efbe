using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using PadForge.Resources.Strings;
using Wpf.Ui.Controls;

namespace PadForge.Views;

/// <summary>
/// Asks for a profile's name, the executables that switch to it automatically, and an optional
/// polling rate of its own. Used for a new profile and, with the profile's values filled in, to
/// edit one or save the current setup under a new name.
/// </summary>
public partial class ProfileDialog : FluentWindow
{
    /// <summary>The polling rates offered besides the app's default, in milliseconds.</summary>
    private static readonly int[] PollingChoices = { 1, 2, 4, 8, 16 };

    private readonly ObservableCollection<string> _paths = new();

    /// <summary>A new profile: the default name, no executables, the default polling rate.</summary>
    public ProfileDialog()
        : this(Strings.Instance.Profiles_New, Strings.Instance.Profiles_Description,
            Strings.Instance.ProfileDialog_DefaultName, Enumerable.Empty<string>(), 0)
    {
    }

    /// <summary>Edits or saves a profile under the given heading, starting from its values (polling 0: the default).</summary>
    public ProfileDialog(string title, string description, string name,
        IEnumerable<string> executablePaths, int pollingOverrideMs)
    {
        InitializeComponent();
        MouseLeftButtonDown += (_, _) => { try { DragMove(); } catch { } };
        var s = Strings.Instance;
        Title = title;
        TitleText.Text = title;
        DescriptionText.Text = description;
        NameLabel.Text = s.ProfileDialog_ProfileName;
        ExecutablesLabel.Text = s.ProfileDialog_Executables;
        PollingLabel.Text = s.ProfileDialog_PollingRate;
        AddExeButton.Content = s.Common_Browse;
        RemoveExeButton.Content = s.Common_Remove;
        CancelButton.Content = s.Common_Cancel;
        OkButton.Content = s.Common_OK;

        NameBox.Text = name;
        foreach (var path in executablePaths)
            if (!string.IsNullOrWhiteSpace(path)) _paths.Add(path);
        ExecutablesList.ItemsSource = _paths;

        PollingBox.Items.Add(s.ProfileDialog_PollingDefault);
        foreach (var ms in PollingChoices)
            PollingBox.Items.Add(ms.ToString(CultureInfo.CurrentCulture) + " ms");
        int index = System.Array.IndexOf(PollingChoices, pollingOverrideMs) + 1;
        PollingBox.SelectedIndex = index > 0 ? index : 0;

        Loaded += (_, _) => { NameBox.Focus(); NameBox.SelectAll(); };
        UpdateOk();
    }

    /// <summary>The profile's name, trimmed.</summary>
    public string ProfileName => NameBox.Text.Trim();

    /// <summary>The executables that switch to the profile, full paths.</summary>
    public IReadOnlyList<string> ExecutablePaths => _paths.ToList();

    /// <summary>The profile's own polling rate in milliseconds, or 0 for the app's default.</summary>
    public int PollingOverrideMs => PollingBox.SelectedIndex > 0 ? PollingChoices[PollingBox.SelectedIndex - 1] : 0;

    private void UpdateOk() => OkButton.IsEnabled = ProfileName.Length > 0;

    private void NameBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        if (OkButton != null) UpdateOk();
    }

    private void AddExeButton_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Filter = "*.exe|*.exe",
            Multiselect = true,
        };
        if (dialog.ShowDialog(this) != true) return;
        foreach (var file in dialog.FileNames)
            if (!_paths.Contains(file, System.StringComparer.OrdinalIgnoreCase))
                _paths.Add(file);
    }

    private void RemoveExeButton_Click(object sender, RoutedEventArgs e)
    {
        if (ExecutablesList.SelectedItem is string path)
            _paths.Remove(path);
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        if (ProfileName.Length == 0) return;
        DialogResult = true;
    }
}
