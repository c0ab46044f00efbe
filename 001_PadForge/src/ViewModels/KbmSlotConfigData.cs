/*
 * Holds one keyboard-and-mouse slot's settings as XML attributes. Every setting except SlotIndex
 * raises change notifications through its generated property, and the ShouldSerialize methods keep
 * empty device strings out of the saved XML.
 */
using System.Xml.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace PadForge.ViewModels;

/// <summary>A keyboard-and-mouse slot's saved settings; each change is announced so it is saved.</summary>
public partial class KbmSlotConfigData : ObservableObject
{
    [XmlAttribute]
    public int SlotIndex { get; set; }

    [ObservableProperty]
    [property: XmlAttribute]
    private string _surfaces = "Both";

    [ObservableProperty]
    [property: XmlAttribute]
    private string _socdMode = "Off";

    /// <summary>
    /// The default holds four colon-joined pairs separated by pipes.
    /// </summary>
    [ObservableProperty]
    [property: XmlAttribute]
    private string _socdPairs = "87:83|65:68|38:40|37:39";

    /// <summary>
    /// XmlSerializer finds this method by its name, so an empty or null KeyboardDevice writes no
    /// attribute.
    /// </summary>
    public bool ShouldSerializeKeyboardDevice() => !string.IsNullOrEmpty(KeyboardDevice);

    [ObservableProperty]
    [property: XmlAttribute]
    private string _keyboardDevice = "";

    public bool ShouldSerializeMouseDevice() => !string.IsNullOrEmpty(MouseDevice);

    [ObservableProperty]
    [property: XmlAttribute]
    private string _mouseDevice = "";
}
