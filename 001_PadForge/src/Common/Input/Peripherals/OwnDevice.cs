namespace PadForge.Common.Input.Peripherals;

/// <summary>A device an <see cref="IOwnLookFamily"/> found, with the model that drives it.</summary>
internal sealed record OwnDevice(string Key, HidLightingModel Model)
{
    /// <summary>
    /// Left 0 when the finding family does not set it, like ProductId.
    /// </summary>
    public ushort VendorId { get; init; }

    public ushort ProductId { get; init; }

    public Guid Container { get; init; }

    public bool BuiltInKeyboard { get; init; }

    public string? Name { get; init; }
}
