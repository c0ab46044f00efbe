/*
 * Holds one device's output links as an immutable row: the lighting, haptic, shadow and
 * OpenRGB-taken paths it touches, plus flags on how far it may be claimed. LinkTable indexes these
 * rows and compares them field by field.
 */
using System;

namespace PadForge.Common.Input.Peripherals;

internal sealed class DeviceLinks
{
    public Guid Device { get; init; }

    public bool CatchAll { get; init; }

    public bool UnitRow { get; init; }

    public bool OutputOnly => CatchAll || UnitRow;

    public int MaxClaimLevel { get; init; }

    public bool DirectWhenClosed { get; init; }

    public bool WindowsLightsLampArray { get; init; }

    public bool HasLampArray { get; init; }

    public bool HasVendorProgram { get; init; }

    public string LeftToProgram { get; init; }

    public bool WaitsForOpenRgbServer { get; init; }

    public OutputPath[] Lighting { get; init; } = [];

    public OutputPath[] Haptics { get; init; } = [];

    public string[] HidppUnits { get; init; } = [];

    public OutputPath[] Shadows { get; init; } = [];

    public OutputPath[] TakenByOpenRgb { get; init; } = [];

    /// <summary>
    /// Lighting counts if there are lighting paths or LeftToProgram is set. For example,
    /// MaxClaimLevel 2 with no paths and a null LeftToProgram yields HidProtocol | VendorProgram.
    /// </summary>
    public PeripheralOutputKinds Kinds =>
        (Lighting.Length > 0 || LeftToProgram != null ? PeripheralOutputKinds.Lighting : 0) |
        (Haptics.Length > 0 ? PeripheralOutputKinds.Haptics : 0) |
        (MaxClaimLevel >= 1 ? PeripheralOutputKinds.HidProtocol : 0) |
        (MaxClaimLevel >= 2 ? PeripheralOutputKinds.VendorProgram : 0);
}
