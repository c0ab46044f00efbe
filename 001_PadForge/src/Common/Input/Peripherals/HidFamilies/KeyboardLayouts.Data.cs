namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>
/// The recipe and model tables, and the zones and layout overlays every recipe is built from.
/// No file carries their entries (the recipe names the keyboard tables give, such as
/// "razer_blackwidow_chroma_layout", have no size, values or edits written anywhere), so every
/// table is empty: <see cref="Recipe"/> and <see cref="Build"/> then answer null, and
/// <see cref="ModelsOf"/> yields nothing, which the families take as "no key picture".
/// </summary>
internal static partial class KeyboardLayouts
{
    static KeyboardLayouts()
    {
        Recipes = [];
        Models = [];
    }

    /// <summary>The typing block.</summary>
    internal static readonly KeyboardLed[] ZoneMain = [];

    /// <summary>The row of function keys; its first key is Escape.</summary>
    internal static readonly KeyboardLed[] ZoneFnRow = [];

    /// <summary>The navigation cluster and arrows.</summary>
    internal static readonly KeyboardLed[] ZoneExtras = [];

    internal static readonly KeyboardLed[] ZoneNumpad = [];

    internal static readonly KeyboardLed[] AnsiQwertyOverlay = [];
    internal static readonly KeyboardLed[] IsoQwertyOverlay = [];
    internal static readonly KeyboardLed[] IsoAzertyOverlay = [];
    internal static readonly KeyboardLed[] IsoQwertzOverlay = [];
    internal static readonly KeyboardLed[] JisOverlay = [];
    internal static readonly KeyboardLed[] Abnt2Overlay = [];
}
