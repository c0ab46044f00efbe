namespace PadForge.Engine.Common;

/// <summary>
/// The one place a vendor SDK asks before it loads its library or creates its COM object. While
/// <see cref="Refuses"/> is set (a test host), no vendor SDK is opened.
/// </summary>
public static class VendorProgramGate
{
    private static volatile bool _refuses;

    /// <summary>Refuses every vendor SDK load.</summary>
    public static bool Refuses
    {
        get => _refuses;
        set => _refuses = value;
    }
}
