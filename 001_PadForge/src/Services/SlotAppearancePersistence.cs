namespace PadForge.Services;

/// <summary>
/// How each slot's appearance (its 3D model look) travels with profiles and the clipboard.
/// </summary>
internal static partial class SlotAppearancePersistence
{
    /// <summary>One entry per slot, each the default appearance (empty).</summary>
    public static string[] Empty(int slots) => Enumerable.Repeat(string.Empty, slots).ToArray();
}
