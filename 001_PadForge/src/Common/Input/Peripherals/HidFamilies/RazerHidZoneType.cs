namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>The shape of one zone of a Razer HID device: a single light or a line of them.</summary>
internal enum RazerHidZoneType
{
    Single,
    Linear,
}
