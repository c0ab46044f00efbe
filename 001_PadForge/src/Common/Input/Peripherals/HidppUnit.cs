using System;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// One Logitech HID++ device as a pass read it: which lighting features it has, at which
/// feature index, and what they describe. Feature ids are the HID++ 2.0 numbers (0x8070 colour
/// LED effects, 0x8071 RGB effects, 0x8080/0x8081 per-key lighting); an index of 0 means the
/// device lacks the feature.
/// </summary>
internal sealed record HidppUnit
{
    /// <summary>The unit's key in the links: its collection path and device index.</summary>
    public string Key { get; init; } = string.Empty;

    public string Name { get; init; } = string.Empty;

    /// <summary>The device index on its receiver, 0xFF when wired.</summary>
    public byte DeviceIndex { get; init; }

    /// <summary>The highest claim level its links may ask.</summary>
    public int MaxClaimLevel { get; init; }

    public bool IsKeyboardKind { get; init; }

    public bool HasRgb { get; init; }

    public bool HasLightPlan { get; init; }

    public ushort RgbFeatureId { get; init; }

    public byte RgbIndex { get; init; }

    public ushort EffectFeatureId { get; init; }

    public byte EffectIndex { get; init; }

    public ushort PerKeyFeatureId { get; init; }

    public byte PerKeyIndex { get; init; }

    /// <summary>The first and last key id a per-key range write covers; 0 when it has none.</summary>
    public byte PerKeyMin { get; init; }

    public byte PerKeyMax { get; init; }

    /// <summary>The onboard-mode feature (0x8100) that hands lighting to the host.</summary>
    public ushort ModeFeatureId { get; init; }

    public byte ModeIndex { get; init; }

    /// <summary>The effect that streams host colours; -1 when the device has none.</summary>
    public int HostStreamingIndex { get; init; } = -1;

    /// <summary>The keyboard's layout byte, as the device reports it.</summary>
    public byte KeyboardLayout { get; init; }

    public HidppZone[] Zones { get; init; } = [];

    public ushort[] ZoneLocations { get; init; } = [];

    public byte[] PerKeyZones { get; init; } = [];

    public ushort[] ModelIds { get; init; } = [];

    public HidppKeyType[] KeyTypes { get; init; } = [];
}
