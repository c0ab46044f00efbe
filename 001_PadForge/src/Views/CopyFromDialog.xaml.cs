using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Resources.Strings;
using Wpf.Ui.Controls;

namespace PadForge.Views;

/// <summary>
/// Picks the device or slot to copy settings (or macros) from. The caller lists the candidates;
/// the chosen one is <see cref="SelectedEntry"/> once the dialog returns true.
/// </summary>
public partial class CopyFromDialog : FluentWindow
{
    /// <summary>A candidate to copy from: a device's setting row or another slot.</summary>
    public sealed class DeviceEntry
    {
        /// <summary>The slot's or device's name, as listed.</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>The second line: the device's instance id, or empty.</summary>
        public string SlotLabel { get; set; } = string.Empty;

        /// <summary>The third line: the layout, or empty.</summary>
        public string LayoutLabel { get; set; } = string.Empty;

        public Guid InstanceGuid { get; set; }

        /// <summary>The setting to copy, for a device row; null for a macro source.</summary>
        public PadSetting? PadSetting { get; set; }

        /// <summary>The controller type of the slot the row is mapped to.</summary>
        public VirtualControllerType OutputType { get; set; }

        /// <summary>Whether that slot has an extended layout.</summary>
        public bool IsExtended { get; set; }

        /// <summary>The slot the row is mapped to, or -1 for a plain device row.</summary>
        public int SourceSlot { get; set; } = -1;
    }

    public CopyFromDialog(IReadOnlyList<DeviceEntry> entries)
    {
        InitializeComponent();
        MouseLeftButtonDown += (_, _) => { try { DragMove(); } catch { } };
        var s = Strings.Instance;
        Title = s.CopyFrom_Title;
        TitleText.Text = s.CopyFrom_Title;
        PromptText.Text = s.CopyFrom_SelectDevice;
        CancelButton.Content = s.Common_Cancel;
        OkButton.Content = s.Common_OK;
        EntryList.ItemsSource = entries;
        if (entries.Count > 0) EntryList.SelectedIndex = 0;
        Loaded += (_, _) => EntryList.Focus();
    }

    /// <summary>The chosen entry; null until the dialog returned true.</summary>
    public DeviceEntry? SelectedEntry { get; private set; }

    private void EntryList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) =>
        OkButton.IsEnabled = EntryList.SelectedItem is DeviceEntry;

    private void EntryList_MouseDoubleClick(object sender, MouseButtonEventArgs e) => Accept();

    private void OkButton_Click(object sender, RoutedEventArgs e) => Accept();

    private void Accept()
    {
        if (EntryList.SelectedItem is not DeviceEntry entry) return;
        SelectedEntry = entry;
        DialogResult = true;
    }
}
