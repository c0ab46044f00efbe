/*
 * Holds fixed per-controller tables that describe how each colorway repaints a 2D controller
 * picture. For maps a controller key to an asset folder name and one of the static Colorway2D
 * arrays, or to (null, null) for any other key. Each colorway picks its own base image and may add
 * a dictionary from stock overlay file names to replacement file names. Colorways that recolour
 * only the body pass the shared empty None map. The tables are built once by static field
 * initializers and then only read, and For hands back the field's own array instance on every call
 * rather than a copy.
 */
using System.Collections.Generic;

namespace PadForge.Models2D;

/// <summary>
/// Per-controller catalog of colorways and the image-file substitutions each one
/// applies over the stock <c>*_base.png</c>.
///
/// Each entry is built from <c>(key, displayName, baseFile, substitutions)</c>, where
/// <c>baseFile</c> is one of the <c>*_base.png</c> files in the controller's folder and
/// <c>substitutions</c> maps a stock overlay image file name to the file name the
/// colorway uses in its place.
/// </summary>
public static class Controller2DColorways
{
    /// <summary>
    /// Shared empty substitution map for colorways that swap no overlays, so every overlay keeps
    /// its stock file. It must stay declared above the Set_ arrays: static field initializers run
    /// in textual order, and an array initialized earlier would capture None while it is still
    /// null.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> None = new Dictionary<string, string>();

    /// <summary>
    /// Returns the asset folder name + colorway list for a controller-model folder key.
    /// Returns <c>(null, null)</c> when the key isn't one of the six
    /// controllers we ship colorway assets for.
    /// </summary>
    public static (string folder, Colorway2D[] colorways) For(string folder) =>
        folder switch
        {
            "DualSense" => ("DualSense", Set_DualSense),
            "DS4" => ("DS4", Set_DS4),
            "XBOXSERIES" => ("XboxSeries", Set_XBOXSERIES),
            "XBOXONE" => ("XboxSeries", Set_XBOXONE),
            "XBOX360" => ("Xbox360", Set_XBOX360),
            "DUALSENSEEDGE" => ("DualSenseEdge", Set_DUALSENSEEDGE),
            _ => (null, null),
        };

    /// <summary>
    /// Six DualSense body colours, each swapping only the base image and reusing every stock
    /// overlay. The first entry, White, points at the stock DualSense_base.png itself.
    /// </summary>
    private static readonly Colorway2D[] Set_DualSense =
    [
        new Colorway2D("White", "White", "DualSense_base.png", None),
        new Colorway2D("Midnight", "Midnight Black", "DualSense_base_Midnight.png", None),
        new Colorway2D("CosmicRed", "Cosmic Red", "DualSense_base_CosmicRed.png", None),
        new Colorway2D("GalacticPurple", "Galactic Purple", "DualSense_base_GalacticPurple.png", None),
        new Colorway2D("NovaPink", "Nova Pink", "DualSense_base_NovaPink.png", None),
        new Colorway2D("StarlightBlue", "Starlight Blue", "DualSense_base_StarlightBlue.png", None),
    ];

    /// <summary>
    /// All DS4 colorways use DS4_V2_* files, and only Glacier White and Gold also replace both
    /// analog-stick overlays. With Gold, for example, a layer whose stock file is
    /// DS4_V2_LeftAnalogStick.png maps to DS4_V2_LeftAnalogStick_Gold.png. Jet Black, Magma Red and
    /// Midnight Blue keep the stock sticks.
    /// </summary>
    private static readonly Colorway2D[] Set_DS4 =
    [
        new Colorway2D("JetBlack", "Jet Black", "DS4_V2_base.png", None),
        new Colorway2D("GlacierWhite", "Glacier White", "DS4_V2_base_GlacierWhite.png",
            new Dictionary<string, string>
            {
                ["DS4_V2_LeftAnalogStick.png"]  = "DS4_V2_LeftAnalogStick_GlacierWhite.png",
                ["DS4_V2_RightAnalogStick.png"] = "DS4_V2_RightAnalogStick_GlacierWhite.png",
            }),
        new Colorway2D("Gold", "Gold", "DS4_V2_base_Gold.png",
            new Dictionary<string, string>
            {
                ["DS4_V2_LeftAnalogStick.png"]  = "DS4_V2_LeftAnalogStick_Gold.png",
                ["DS4_V2_RightAnalogStick.png"] = "DS4_V2_RightAnalogStick_Gold.png",
            }),
        new Colorway2D("MagmaRed", "Magma Red", "DS4_V2_base_MagmaRed.png", None),
        new Colorway2D("MidnightBlue", "Midnight Blue", "DS4_V2_base_MidnightBlue.png", None),
    ];

    /// <summary>
    /// Carbon replaces only the two trigger overlays. The four coloured entries replace both sticks
    /// with files of their own colour but map the triggers to the same XBSeries_*Trigger_Carbon.png
    /// files. Those two trigger files therefore serve five colorways, and no coloured trigger image
    /// is named anywhere in this table.
    /// </summary>
    private static readonly Colorway2D[] Set_XBOXSERIES =
    [
        new Colorway2D("Robot", "Robot White", "XBSeries_base.png", None),
        new Colorway2D("Carbon", "Carbon Black", "XBSeries_base_Carbon.png",
            new Dictionary<string, string>
            {
                ["XBSeries_LeftTrigger.png"]  = "XBSeries_LeftTrigger_Carbon.png",
                ["XBSeries_RightTrigger.png"] = "XBSeries_RightTrigger_Carbon.png",
            }),
        new Colorway2D("ElectricVolt", "Electric Volt", "XBSeries_base_ElectricVolt.png",
            new Dictionary<string, string>
            {
                ["XBSeries_LeftStick.png"]    = "XBSeries_LeftStick_ElectricVolt.png",
                ["XBSeries_LeftTrigger.png"]  = "XBSeries_LeftTrigger_Carbon.png",
                ["XBSeries_RightStick.png"]   = "XBSeries_RightStick_ElectricVolt.png",
                ["XBSeries_RightTrigger.png"] = "XBSeries_RightTrigger_Carbon.png",
            }),
        new Colorway2D("ShockBlue", "Shock Blue", "XBSeries_base_ShockBlue.png",
            new Dictionary<string, string>
            {
                ["XBSeries_LeftStick.png"]    = "XBSeries_LeftStick_ShockBlue.png",
                ["XBSeries_LeftTrigger.png"]  = "XBSeries_LeftTrigger_Carbon.png",
                ["XBSeries_RightStick.png"]   = "XBSeries_RightStick_ShockBlue.png",
                ["XBSeries_RightTrigger.png"] = "XBSeries_RightTrigger_Carbon.png",
            }),
        new Colorway2D("PulseRed", "Pulse Red", "XBSeries_base_PulseRed.png",
            new Dictionary<string, string>
            {
                ["XBSeries_LeftStick.png"]    = "XBSeries_LeftStick_PulseRed.png",
                ["XBSeries_LeftTrigger.png"]  = "XBSeries_LeftTrigger_Carbon.png",
                ["XBSeries_RightStick.png"]   = "XBSeries_RightStick_PulseRed.png",
                ["XBSeries_RightTrigger.png"] = "XBSeries_RightTrigger_Carbon.png",
            }),
        new Colorway2D("DeepPink", "Deep Pink", "XBSeries_base_DeepPink.png",
            new Dictionary<string, string>
            {
                ["XBSeries_LeftStick.png"]    = "XBSeries_LeftStick_DeepPink.png",
                ["XBSeries_LeftTrigger.png"]  = "XBSeries_LeftTrigger_Carbon.png",
                ["XBSeries_RightStick.png"]   = "XBSeries_RightStick_DeepPink.png",
                ["XBSeries_RightTrigger.png"] = "XBSeries_RightTrigger_Carbon.png",
            }),
    ];

    /// <summary>
    /// This set is chosen for the XBOXONE key, which For pairs with the XboxSeries folder, so these
    /// XB1_* names are resolved in that folder. Its keys reuse the Series colorway keys but with
    /// shorter display names. Unlike the Series table, Carbon here swaps no overlays, while Shock
    /// Blue and Pulse Red replace both sticks and both triggers with files of their own colour.
    /// </summary>
    private static readonly Colorway2D[] Set_XBOXONE =
    [
        new Colorway2D("Robot", "White", "XB1_S_base.png", None),
        new Colorway2D("Carbon", "Black", "XB1_S_base_Carbon.png", None),
        new Colorway2D("ShockBlue", "Blue", "XB1_S_base_ShockBlue.png",
            new Dictionary<string, string>
            {
                ["XB1_LeftStick.png"]    = "XB1_LeftStick_ShockBlue.png",
                ["XB1_LeftTrigger.png"]  = "XB1_LeftTrigger_ShockBlue.png",
                ["XB1_RightStick.png"]   = "XB1_RightStick_ShockBlue.png",
                ["XB1_RightTrigger.png"] = "XB1_RightTrigger_ShockBlue.png",
            }),
        new Colorway2D("PulseRed", "Red", "XB1_S_base_PulseRed.png",
            new Dictionary<string, string>
            {
                ["XB1_LeftStick.png"]    = "XB1_LeftStick_PulseRed.png",
                ["XB1_LeftTrigger.png"]  = "XB1_LeftTrigger_PulseRed.png",
                ["XB1_RightStick.png"]   = "XB1_RightStick_PulseRed.png",
                ["XB1_RightTrigger.png"] = "XB1_RightTrigger_PulseRed.png",
            }),
    ];

    /// <summary>
    /// Black replaces four overlays. Its keys equal the ImageFile values of the StickRing and
    /// TriggerBase entries in Xbox360Layout.Overlays. The _Active trigger layers and the _Click
    /// stick layers have no key here, so they keep their stock images in every colorway.
    /// </summary>
    private static readonly Colorway2D[] Set_XBOX360 =
    [
        new Colorway2D("White", "White", "XB360_base.png", None),
        new Colorway2D("Black", "Black", "XB360_base_Black.png",
            new Dictionary<string, string>
            {
                ["XB360_LeftStick.png"]   = "XB360_LeftStick_Black.png",
                ["XB360_LeftTrigger.png"] = "XB360_LeftTrigger_Black.png",
                ["XB360_RightStick.png"]  = "XB360_RightStick_Black.png",
                ["XB360_RightTrigger.png"]= "XB360_RightTrigger_Black.png",
            }),
    ];

    /// <summary>
    /// A separate array with the same six entries and file names as Set_DualSense. For pairs it
    /// with the DualSenseEdge folder, so the DualSense_* names are looked up there.
    /// </summary>
    private static readonly Colorway2D[] Set_DUALSENSEEDGE =
    [
        new Colorway2D("White", "White", "DualSense_base.png", None),
        new Colorway2D("Midnight", "Midnight Black", "DualSense_base_Midnight.png", None),
        new Colorway2D("CosmicRed", "Cosmic Red", "DualSense_base_CosmicRed.png", None),
        new Colorway2D("GalacticPurple", "Galactic Purple", "DualSense_base_GalacticPurple.png", None),
        new Colorway2D("NovaPink", "Nova Pink", "DualSense_base_NovaPink.png", None),
        new Colorway2D("StarlightBlue", "Starlight Blue", "DualSense_base_StarlightBlue.png", None),
    ];
}
