using CommunityToolkit.Mvvm.ComponentModel;

namespace PadForge.ViewModels;

/// <summary>One row of the Devices page: an attached input device and its per-device read-outs.</summary>
public partial class DeviceRowViewModel : ObservableObject
{
    [ObservableProperty] private Guid _instanceGuid;
    [ObservableProperty] private string _deviceName = string.Empty;
    [ObservableProperty] private ushort _vendorId;
    [ObservableProperty] private ushort _productId;

    /// <summary>The icon-font glyph of the device's type (<see cref="PadForge.Common.DeviceTypeGlyph"/>).</summary>
    [ObservableProperty] private string _glyph = PadForge.Common.DeviceTypeGlyph.For(0);

    /// <summary>Whether the device is hidden from games (the Devices page's hide toggle).</summary>
    [ObservableProperty] private bool _hidHideEnabled;

    /// <summary>The Bliss-Box port line (adapter, port and attached console pad).</summary>
    [ObservableProperty] private string _blissBoxLine = string.Empty;

    /// <summary>Whether the Bliss-Box port reports its pad's directions natively.</summary>
    [ObservableProperty] private bool _blissBoxNativeArrows;

    /// <summary>The outcome of the last Falcon calibration, for the row.</summary>
    [ObservableProperty] private string _falconCalibrationStatus = string.Empty;

    /// <summary>Offer the iCade choice "read as pad".</summary>
    [ObservableProperty] private bool _showReadAsICade;

    /// <summary>Offer the iCade choice "read as keyboard".</summary>
    [ObservableProperty] private bool _showReadAsKeyboard;
}
