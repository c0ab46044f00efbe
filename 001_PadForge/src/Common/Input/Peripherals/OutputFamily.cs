namespace PadForge.Common.Input.Peripherals;

/// <summary>The kinds of output path: shared vendor categories, then units of their own.</summary>
internal enum OutputFamily
{
    ChromaCategory,
    LedSdkType,
    GameSenseColor,
    GameSenseTactile,
    Interhaptics,
    AuraSdkType,
    MysticLightType,
    IcueDevice,
    HidppUnit,
    RazerUnit,
    SteelSeriesUnit,
    LampArrayUnit,
    TouchSenseUnit,
    HidLightingUnit,
    OpenRgbDevice,
    WootingRgbSdk,
}

/// <summary>How far a backend has got with its outside party.</summary>
internal enum BackendState
{
    /// <summary>Nothing to do.</summary>
    Idle,
    /// <summary>Wants to reach its program or SDK and waits for it.</summary>
    Waiting,
    /// <summary>Reached, nothing streaming yet.</summary>
    Connected,
    /// <summary>Sending frames.</summary>
    Streaming,
}

/// <summary>What a device's links put out.</summary>
[System.Flags]
internal enum PeripheralOutputKinds
{
    None = 0,
    Lighting = 1,
    Haptics = 2,
    HidProtocol = 4,
    VendorProgram = 8,
}

/// <summary>The vendor row a link row stands for, where it is one.</summary>
internal enum PeripheralRowKind
{
    Chroma,
    LedSdk,
    GameSense,
    Aura,
    MysticLight,
    Icue,
}
