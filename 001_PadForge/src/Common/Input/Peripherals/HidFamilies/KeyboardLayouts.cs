using System;
using System.Collections.Generic;
using System.Threading;

namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>
/// In-code layout recipes - the same XY mapping tables OpenRGB's per-model keyboard controller
/// files carry, baked as plain literals rather than read from a data file. Also
/// per-model USB facts - the exact product IDs each model's header declares. Generated from the
/// controller files at commit b9d903b544a40486709c4ca097d0b234b617db9c;
/// regenerate from the named source file when OpenRGB adds or revises a model.
/// </summary>
internal static partial class KeyboardLayouts
{
    /// <summary>OpenRGB commit the Recipes table was transcribed at.</summary>
    internal const string OpenRgbCommit = "b9d903b544a40486709c4ca097d0b234b617db9c";

    /// <summary>
    /// Named geometry recipes. OpenRGB's own canonical names are kept as-is.
    /// </summary>
    internal static readonly KeyboardLayoutRecipe[] Recipes;

    /// <summary>
    /// Per keyboard-vendor model identities. ProductIds are read from the OpenRGB controller
    /// source where they have a header constant.
    /// </summary>
    internal static readonly KeyboardLayoutModel[] Models;

    /// <summary>
    /// Built on first lookup and never changed after it is stored, so readers need no lock.
    /// </summary>
    private static Dictionary<string, KeyboardLayoutRecipe> s_byName;

    public static KeyboardLayoutRecipe Recipe(string name)
    {
        var map = Volatile.Read(ref s_byName);
        if (map == null)
        {
            // Ordinal comparer: names match exactly and case-sensitively.
            map = new Dictionary<string, KeyboardLayoutRecipe>(StringComparer.Ordinal);
            // If two recipes share a name, the later one wins.
            foreach (var r in Recipes) map[r.Name] = r;
            // Stores only a fully filled map. Two threads racing here may each build one from
            // Recipes, and whichever is stored last is kept.
            Volatile.Write(ref s_byName, map);
        }
        // Dictionary throws on a null key, so a null name returns null instead.
        return name != null && map.TryGetValue(name, out var found) ? found : null;
    }

    /// <summary>The declared models of one keyboard vendor family with a given product ID.</summary>
    public static IEnumerable<KeyboardLayoutModel> ModelsOf(string family, int productId)
    {
        for (int i = 0; i < Models.Length; i++)
        {
            var m = Models[i];
            // Deferred: the scan runs only when the result is enumerated.
            if (m.Family == family && m.ProductId == productId) yield return m;
        }
    }

    /// <summary>Builds the layout from the named recipe, or null when no such recipe exists.</summary>
    public static KeyboardLayoutManager Build(string recipe, KeyboardLayout layout) => Recipe(recipe)?.Build(layout);
}
