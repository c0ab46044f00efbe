using System.Text.Json.Serialization;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Single location a backend can open and write to for a Razer keyboard.
///  * <see cref="Interface"/> is the HID interface number.
///  * <see cref="UsagePage"/> + <see cref="Usage"/> is the HID top-level
///    usage descriptor of the matching collection.
/// </summary>
internal readonly record struct RazerCollection(int Interface,
    ushort UsagePage, ushort Usage);
