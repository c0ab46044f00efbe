using CommunityToolkit.Mvvm.ComponentModel;

namespace PadForge.ViewModels;

/// <summary>
/// The configuration of a MIDI slot, as edited on its pad page and copied with the slot as JSON.
/// Every change is saved: the main window marks the settings dirty on <c>PropertyChanged</c>.
/// </summary>
public partial class MidiSlotConfigData : ObservableObject
{
}
