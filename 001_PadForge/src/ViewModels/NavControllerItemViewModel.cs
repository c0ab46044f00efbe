using CommunityToolkit.Mvvm.ComponentModel;

namespace PadForge.ViewModels;

/// <summary>
/// One controller card of the sidebar: a created slot, its type's icon and accent, and the state
/// its flame shows.
/// </summary>
public partial class NavControllerItemViewModel : ObservableObject
{
    /// <summary>The slot's index, 0..15.</summary>
    [ObservableProperty] private int _padIndex;

    /// <summary>The number shown on the card: the slot's place across all created slots, from 1.</summary>
    [ObservableProperty] private int _slotNumber;

    /// <summary>The navigation tag of the slot's page, "Pad" and the slot index plus one.</summary>
    [ObservableProperty] private string _tag = string.Empty;

    /// <summary>The icon of the slot's controller type, e.g. "XboxControllerIcon".</summary>
    [ObservableProperty] private string _iconKey = string.Empty;

    /// <summary>The card's accent colour as "#RRGGBB"; a binding turns it into a brush.</summary>
    [ObservableProperty] private string _accentBrush = string.Empty;

    /// <summary>The avatar glyph of the slot's appearance; empty for the type's icon.</summary>
    [ObservableProperty] private string _avatarGlyph = string.Empty;

    /// <summary>The battery gauge's fill, 0..1; null when no mapped device reports a charge.</summary>
    [ObservableProperty] private double? _chargeFill;

    /// <summary>The slot's place within its type's group, e.g. "#2".</summary>
    [ObservableProperty] private string? _instanceLabel;

    /// <summary>The controller preset's name.</summary>
    [ObservableProperty] private string? _presetName;

    [ObservableProperty] private bool _isEnabled = true;
    [ObservableProperty] private bool _isInitializing;
    [ObservableProperty] private bool _isCreateFailed;
    [ObservableProperty] private bool _isVirtualControllerConnected;
    [ObservableProperty] private int _mappedDeviceCount;

    /// <summary>The flame burns: the slot is live or starting.</summary>
    [ObservableProperty] private bool _flameLit;

    /// <summary>The flame cools: the slot has devices but no live output.</summary>
    [ObservableProperty] private bool _flameCooling;
}
