using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using PadForge.Services;
using PadForge.ViewModels;

namespace PadForge.Views;

/// <summary>
/// The page of one slot: its mapped devices, its controller picture, the mapping rows with their record buttons, map
/// all, copy and paste, and the force-feedback and gyro tests. The buttons run the commands of
/// <see cref="PadViewModel"/>; a row's record button raises
/// <see cref="ControllerElementRecordRequested"/> with the row's target, which the main window
/// hands to the recorder.
/// </summary>
public partial class PadPage : UserControl
{
    private PadViewModel? _vm;

    public PadPage()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
        TouchSensors.ControllerElementRecordRequested += (_, role) => ControllerElementRecordRequested?.Invoke(this, role);
        ControllerView.ControllerElementRecordRequested += (_, target) => ControllerElementRecordRequested?.Invoke(this, target);
    }

    /// <summary>The recorder, set by the main window.</summary>
    public static RecorderService? Recorder { get; set; }

    /// <summary>The input service, set by the main window.</summary>
    public static InputService? InputService { get; set; }

    /// <summary>
    /// Raised with the target setting name of the element to record; a name ending in "Neg"
    /// records the negative direction of that target.
    /// </summary>
    public event EventHandler<string>? ControllerElementRecordRequested;

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (_vm != null) _vm.PropertyChanged -= OnPadPropertyChanged;
        _vm = e.NewValue as PadViewModel;
        if (_vm != null) _vm.PropertyChanged += OnPadPropertyChanged;
        UpdateAssignOffer();
    }

    private void OnPadPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(PadViewModel.AssignOfferDeviceGuid))
            UpdateAssignOffer();
    }

    /// <summary>The assign-offer banner shows while the view model offers a device.</summary>
    private void UpdateAssignOffer() =>
        AssignOfferBanner.Visibility = _vm?.AssignOfferDeviceGuid != null ? Visibility.Visible : Visibility.Collapsed;

    private void RecordElement_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { DataContext: MappingItem mapping } button) return;
        var target = Equals(button.Tag, "Neg") ? mapping.TargetSettingName + "Neg" : mapping.TargetSettingName;
        ControllerElementRecordRequested?.Invoke(this, target);
    }
}
