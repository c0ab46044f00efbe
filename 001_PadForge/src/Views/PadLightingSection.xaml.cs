using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using PadForge.Common.Input.Peripherals;
using PadForge.ViewModels;

namespace PadForge.Views;

/// <summary>
/// The pad page's lighting section (<see cref="PadViewModel"/>'s lighting settings and cards). It
/// refreshes the cards when the links or the light maps change while it is shown, and opens the
/// key-light map of the selected device's lights.
/// </summary>
public partial class PadLightingSection : UserControl
{
    private PadViewModel? _vm;

    public PadLightingSection()
    {
        InitializeComponent();
        DataContextChanged += (_, e) =>
        {
            if (_vm != null) _vm.LayerTabs.CollectionChanged -= OnLayersChanged;
            _vm = e.NewValue as PadViewModel;
            if (_vm != null) _vm.LayerTabs.CollectionChanged += OnLayersChanged;
            _vm?.RefreshLighting();
        };
        Loaded += (_, _) =>
        {
            PeripheralOutputs.LinksChanged += OnLightsChanged;
            PeripheralLightMaps.Changed += OnLightsChanged;
            _vm?.RefreshLighting();
        };
        Unloaded += (_, _) =>
        {
            PeripheralOutputs.LinksChanged -= OnLightsChanged;
            PeripheralLightMaps.Changed -= OnLightsChanged;
        };
    }

    private void OnLayersChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) =>
        _vm?.KeyColors.UpdateLayers(_vm.LayerTabs);

    /// <summary>Raised on a backend's or the engine's thread: the cards are refreshed on the page's.</summary>
    private void OnLightsChanged() => Dispatcher.BeginInvoke(() => _vm?.RefreshLighting());

    private void MapKeyLights_Click(object sender, RoutedEventArgs e)
    {
        if (_vm?.KeyLightsPath is not { } path) return;
        var dialog = new MapKeyLightsDialog(path, _vm.SelectedMappedDevice?.DeviceName) { Owner = Window.GetWindow(this) };
        dialog.ShowDialog();
    }
}
