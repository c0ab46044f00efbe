using CommunityToolkit.Mvvm.ComponentModel;
using PadForge.Services;

namespace PadForge.ViewModels;

// What the driver buttons of the Devices page would do for the selected device.
public partial class DevicesViewModel
{
    /// <summary>
    /// The WinUSB bind or restore offered for the selected device; null when none is offered.
    /// </summary>
    internal VendorUsbDriverInstaller.OptInOffer? DriverOffer
    {
        get => _driverOffer;
        set => SetProperty(ref _driverOffer, value);
    }
    private VendorUsbDriverInstaller.OptInOffer? _driverOffer;

    /// <summary>
    /// Set when the selected device is a touchpad whose driver can be taken or given back; the
    /// driver buttons then switch the touchpad instead of binding a vendor device.
    /// </summary>
    [ObservableProperty] private TouchpadSwitchOffer? _touchpadSwitch;
}

/// <summary>A touchpad the Devices page can take from Windows or give back.</summary>
/// <param name="TouchpadRow">Instance guid of the touchpad's device row.</param>
/// <param name="Name">The name shown for it; empty to use the device's own name.</param>
/// <param name="Taken">True while the touchpad is taken from Windows.</param>
public sealed record TouchpadSwitchOffer(Guid TouchpadRow, string Name, bool Taken);
