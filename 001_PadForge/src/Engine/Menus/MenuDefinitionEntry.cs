using System.Collections.Generic;
using System.Xml.Serialization;

namespace PadForge.Engine.Menus;

/// <summary>The kind of an on-screen menu.</summary>
public enum MenuKind
{
    Radial,
    Keyboard,
    Hotbar,
}

/// <summary>When a menu fires the item it points at.</summary>
public enum MenuFireType
{
    OnRelease,
    OnPress,
}

/// <summary>One item of a menu.</summary>
public class MenuItemDefinition
{
    /// <summary>1-based position in the menu.</summary>
    [XmlAttribute] public int Index { get; set; }
    [XmlAttribute] public string Label { get; set; } = "";
}

/// <summary>
/// One menu of a slot's mapping set: its kind, the input that opens it, the inputs that work it,
/// its items and where it shows on screen.
/// </summary>
public class MenuDefinitionEntry
{
    /// <summary>The menu's number within the slot; macros and rows name it as "Menu N".</summary>
    [XmlAttribute] public int MenuId { get; set; }
    [XmlAttribute] public string Name { get; set; } = "";
    [XmlAttribute] public MenuKind Kind { get; set; }
    /// <summary>The device the menu's inputs are read on; empty for the slot's own devices.</summary>
    [XmlAttribute] public string DeviceGuid { get; set; } = "";
    /// <summary>The layer the menu belongs to: its opening input counts only while the slot is on it; empty for every layer.</summary>
    [XmlAttribute] public string LayerMask { get; set; } = "";
    /// <summary>Whether holding the layer keeps the menu open: it opens as the slot comes onto its layer and closes as the slot leaves it.</summary>
    [XmlAttribute] public bool LayerHoldsOpen { get; set; }

    /// <summary>The input that points (a keyboard steers with it, see <see cref="KeyboardMenuDefaults.LeftStickHost"/>).</summary>
    [XmlAttribute] public string HostDescriptor { get; set; } = "";
    // Radial: how items fire.
    [XmlAttribute] public MenuFireType FireType { get; set; }
    [XmlAttribute] public int CellCount { get; set; }
    [XmlAttribute] public bool HasCenter { get; set; }
    [XmlAttribute] public bool ShowLabels { get; set; } = true;

    // Pointer inputs.
    [XmlAttribute] public string ClickDescriptor { get; set; } = "";
    [XmlAttribute] public string CustomXDescriptor { get; set; } = "";
    [XmlAttribute] public string CustomYDescriptor { get; set; } = "";

    // Hotbar inputs.
    [XmlAttribute] public string HotbarShowDescriptor { get; set; } = "";
    [XmlAttribute] public string HotbarPreviousDescriptor { get; set; } = "";
    [XmlAttribute] public string HotbarNextDescriptor { get; set; } = "";
    [XmlAttribute] public string HotbarFireDescriptor { get; set; } = "";

    // Placement on screen, in percent.
    [XmlAttribute] public int PosXPercent { get; set; } = 50;
    [XmlAttribute] public int PosYPercent { get; set; } = 50;
    [XmlAttribute] public int ScalePercent { get; set; } = 100;
    [XmlAttribute] public int OpacityPercent { get; set; } = 100;

    [XmlArray("Items"), XmlArrayItem("Item")]
    public List<MenuItemDefinition> Items { get; set; } = new();

    /// <summary>A keyboard menu's layout: the scheme it opens in and reads its bindings under.</summary>
    [XmlAttribute] public KeyboardLayout KeyboardLayout { get; set; }

    /// <summary>Whether the keyboard opens while a text field of the desktop has focus, and closes as it leaves.</summary>
    [XmlAttribute] public bool OpenOnTextFocus { get; set; }

    /// <summary>A keyboard menu's opening input; null keeps the default.</summary>
    public KeyboardBindingData? KeyboardOpen { get; set; }

    /// <summary>A keyboard menu's bindings that differ from the layout's defaults.</summary>
    [XmlArray("KeyboardBindings"), XmlArrayItem("Binding")]
    public List<KeyboardBindingData> KeyboardBindings { get; set; } = new();

    /// <summary>A copy sharing no list with this menu.</summary>
    public MenuDefinitionEntry Clone()
    {
        var copy = (MenuDefinitionEntry)MemberwiseClone();
        copy.Items = Items?.ConvertAll(i => new MenuItemDefinition { Index = i.Index, Label = i.Label }) ?? new();
        copy.KeyboardOpen = KeyboardOpen?.Clone();
        copy.KeyboardBindings = KeyboardBindings?.ConvertAll(b => b.Clone()) ?? new();
        return copy;
    }
}

/// <summary>
/// The stored form of one keyboard-menu binding: a layout's action and the input bound to it.
/// </summary>
public class KeyboardBindingData
{
    [XmlAttribute] public KeyboardLayout Layout { get; set; }
    [XmlAttribute] public KeyboardControlAction Action { get; set; }
    [XmlAttribute] public string Descriptor { get; set; } = "";
    [XmlAttribute] public string DeviceGuid { get; set; } = "";
    [XmlAttribute] public string AndDescriptor { get; set; } = "";
    [XmlAttribute] public string AndDeviceGuid { get; set; } = "";
    [XmlAttribute] public int Threshold { get; set; }

    public KeyboardInput ToInput() => new()
    {
        Descriptor = Descriptor ?? "",
        DeviceGuid = DeviceGuid ?? "",
        AndDescriptor = AndDescriptor ?? "",
        AndDeviceGuid = AndDeviceGuid ?? "",
        Threshold = Threshold,
    };

    public static KeyboardBindingData From(KeyboardLayout layout, KeyboardControlAction action, KeyboardInput input) => new()
    {
        Layout = layout,
        Action = action,
        Descriptor = input.Descriptor ?? "",
        DeviceGuid = input.DeviceGuid ?? "",
        AndDescriptor = input.AndDescriptor ?? "",
        AndDeviceGuid = input.AndDeviceGuid ?? "",
        Threshold = input.Threshold,
    };

    public KeyboardBindingData Clone() => (KeyboardBindingData)MemberwiseClone();
}
