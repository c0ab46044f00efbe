using CommunityToolkit.Mvvm.ComponentModel;

namespace PadForge.ViewModels;

/// <summary>
/// The layout of an Extended (custom HID) slot, as edited on its pad page and copied with the
/// slot as JSON.
/// </summary>
public partial class ExtendedSlotConfigData : ObservableObject
{
    /// <summary>How many buttons the slot's virtual controller reports.</summary>
    [ObservableProperty] private int _buttonCount;
}
