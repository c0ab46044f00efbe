using System.Xml.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace PadForge.ViewModels;

/// <summary>
/// The configuration of a MIDI slot, as edited on its pad page and copied with the slot as JSON.
/// Every change is saved: the main window marks the settings dirty on <c>PropertyChanged</c>.
/// </summary>
public partial class MidiSlotConfigData : ObservableObject
{
    /// <summary>The slot the settings file keeps this config for.</summary>
    [XmlAttribute]
    public int SlotIndex { get; set; }

    /// <summary>The output port the slot sends to, by its name; empty while none is picked.</summary>
    [ObservableProperty]
    [property: XmlAttribute]
    private string _portName = "";
}
