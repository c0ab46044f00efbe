namespace PadForge.Common.Input.Peripherals;

/// <summary>What a family declares about one matched device and how to drive it.</summary>
internal sealed class HidLightingModel
{
    /// <summary>The family that declared this device.</summary>
    public IHidLightingFamily? Family { get; init; }

    /// <summary>Ordered LED table. Null declares none.</summary>
    public LightMap? Map { get; init; }

    /// <summary>Vendor programs associated with this device.</summary>
    public IReadOnlyList<VendorProgram> Programs { get; init; } = Array.Empty<VendorProgram>();

    /// <summary>Display name of the device.</summary>
    public string? Name { get; init; }

    /// <summary>
    /// Every flag on this model is false and every delegate null unless the family's initializer
    /// sets it. A family therefore declares only what applies to its device.
    /// </summary>
    public bool LitBesideWindows { get; init; }

    public bool LiveThroughLampArray { get; init; }

    /// <summary>Hold after each write, in milliseconds.</summary>
    public int HoldMs { get; init; }

    public bool ReplacesStoredEffects { get; init; }

    /// <summary>Resend interval. 0 none.</summary>
    public int RepaintMs { get; init; }

    /// <summary>Reconnect probe period. 0 none.</summary>
    public int RecheckMs { get; init; }

    /// <summary>Keep-alive period. 0 none.</summary>
    public int KeepAliveMs { get; init; }

    /// <summary>Keep-alive period while idle. 0 none.</summary>
    public int KeepAliveIdleMs { get; init; }

    /// <summary>Starts a session on the opened channel.</summary>
    public Func<IHidReportChannel, Action<int>, HidLightingSession>? Begin { get; init; }

    /// <summary>Confirms the device on the opened channel. Null accepts without asking.</summary>
    public Func<IHidReportChannel, bool>? Identify { get; init; }

    /// <summary>Whether the first collection is preferred over the second for this device.</summary>
    public Func<HidCollectionInfo, HidCollectionInfo, bool>? Outranks { get; init; }

    /// <summary>
    /// False unless the family sets it, like the other flags.
    /// </summary>
    public bool HeldByWindows { get; init; }

    /// <summary>Starts a session over a main channel and its sibling channels.</summary>
    public Func<IHidReportChannel, IReadOnlyList<IHidReportChannel>, Action<int>, HidLightingSession>? BeginWith { get; init; }

    /// <summary>Opens the device from its path.</summary>
    public Func<string, IDisposable?>? Open { get; init; }

    /// <summary>
    /// Null unless the family sets it.
    /// </summary>
    public Func<bool>? OpenFoundHeld { get; init; }

    /// <summary>Starts a session on a handle opened by <see cref="Open"/>.</summary>
    public Func<IDisposable?, Action<int>, HidLightingSession>? BeginOwn { get; init; }

    /// <summary>Writes one report to the device at the given path.</summary>
    public Func<string, byte[], int, bool>? WriteOnce { get; init; }

    /// <summary>
    /// Null unless the family sets it; it takes the device path.
    /// </summary>
    public Func<string, bool>? Owed { get; init; }

    /// <summary>Repairs the device state on an already opened channel.</summary>
    public Func<IHidReportChannel, Action<int>, bool>? Repair { get; init; }

    /// <summary><see cref="Repair"/> on a handle opened by <see cref="Open"/>.</summary>
    public Func<IDisposable?, Action<int>, bool>? RepairOwn { get; init; }

    /// <summary>Other interfaces of the same device the family uses as well.</summary>
    public IReadOnlyList<HidSibling> Siblings { get; init; } = Array.Empty<HidSibling>();
}
