namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// A family that finds its devices itself rather than being matched against an enumerated collection.
/// </summary>
internal interface IOwnLookFamily : IHidLightingFamily
{
    /// <summary>The devices this family found.</summary>
    IReadOnlyList<OwnDevice> Look();

    /// <summary>
    /// Look given the enumerated collections. The default ignores <paramref name="walk"/> and calls <see cref="Look()"/>.
    /// </summary>
    public IReadOnlyList<OwnDevice> Look(IReadOnlyList<HidCollectionInfo> walk)
        => Look();
}
