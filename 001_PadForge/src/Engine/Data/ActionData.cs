using System.Xml.Serialization;
using PadForge.Common.Input.Macro;
using PadForge.ViewModels;

namespace PadForge.Engine.Data;

/// <summary>
/// One stored macro action. Which fields count depends on <see cref="Type"/>; the others keep
/// their defaults.
/// </summary>
public class ActionData
{
    [XmlAttribute] public MacroActionType Type { get; set; }

    // Keys, mouse and pad buttons.
    [XmlAttribute] public int KeyCode { get; set; }
    /// <summary>A key sequence, e.g. "{LControlKey}{C}".</summary>
    [XmlAttribute] public string KeyString { get; set; } = "";
    [XmlAttribute] public int MouseButton { get; set; }
    [XmlAttribute] public ushort ButtonFlags { get; set; }
    [XmlAttribute] public MacroLatchDirection LatchDirection { get; set; }

    // Axes.
    [XmlAttribute] public MacroAxisTarget AxisTarget { get; set; }
    [XmlAttribute] public short AxisValue { get; set; }

    /// <summary>Delay length, or how long the action holds.</summary>
    [XmlAttribute] public int DurationMs { get; set; }

    // Cursor clamp (MouseLimitRegion).
    [XmlAttribute] public CursorClampMode CursorClampMode { get; set; }
    [XmlAttribute] public int CursorClampInsetX { get; set; }
    [XmlAttribute] public int CursorClampInsetY { get; set; }
    [XmlAttribute] public int CursorClampOffsetX { get; set; }
    [XmlAttribute] public int CursorClampOffsetY { get; set; }

    // Layers, profiles, programs, overlays, gyro, disconnect.
    [XmlAttribute] public string SwitchLayerMask { get; set; } = "";
    [XmlAttribute] public SwitchProfileMode ProfileShortcutMode { get; set; }
    /// <summary>The profile a Specific shortcut switches to (ProfileListItem.DefaultProfileId: the default settings).</summary>
    [XmlAttribute] public string ProfileShortcutProfileId { get; set; } = "";
    [XmlAttribute] public string ProgramPath { get; set; } = "";
    [XmlAttribute] public string ProgramArgs { get; set; } = "";
    [XmlAttribute] public string ProgramWorkingDir { get; set; } = "";
    [XmlAttribute] public int ScreenOverlayNumber { get; set; }
    [XmlAttribute] public MacroSetGyroEngagedMode SetGyroEngagedMode { get; set; }
    [XmlAttribute] public MacroDisconnectTarget DisconnectTarget { get; set; }
    /// <summary>The device a SpecificDevice disconnect names.</summary>
    [XmlAttribute] public Guid DisconnectDeviceGuid { get; set; }

    // Lightbar.
    [XmlAttribute] public byte LightbarR { get; set; }
    [XmlAttribute] public byte LightbarG { get; set; }
    [XmlAttribute] public byte LightbarB { get; set; }
    [XmlAttribute] public MacroLightbarColorSource LightbarColorSource { get; set; }
    [XmlAttribute] public MacroLightbarHoldMode LightbarHoldMode { get; set; }
    [XmlAttribute] public int LightbarHoldMs { get; set; }
    [XmlAttribute] public int LightbarFadeMs { get; set; }
    /// <summary>The lightbar modes a LightbarModeCycle action steps through, as their numbers joined by commas.</summary>
    [XmlAttribute] public string LightbarCycleModesCsv { get; set; } = "";

    // Rumble.
    [XmlAttribute] public int RumbleStrengthLeft { get; set; }
    [XmlAttribute] public int RumbleStrengthRight { get; set; }
    [XmlAttribute] public MacroRumbleHoldMode RumbleHoldMode { get; set; }
    [XmlAttribute] public int RumbleHoldMs { get; set; }
    [XmlAttribute] public int RumbleFadeMs { get; set; }

    // Key colours (SetKeyColors, ClearKeyColors); the colour is LightbarR/G/B, a Duration hold lasts DurationMs.
    /// <summary>The keys and groups, in KeyColorTarget's text form ("all": every key; for a ClearKeyColors, none is all).</summary>
    [XmlAttribute] public string KeyColorTargets { get; set; } = "";
    [XmlAttribute] public MacroKeyColorStyle KeyColorStyle { get; set; }
    [XmlAttribute] public MacroKeyColorHold KeyColorHold { get; set; }
    [XmlAttribute] public MacroKeyColorRest KeyColorRest { get; set; }
    /// <summary>The colour (0xRRGGBB) the other keys show when KeyColorRest is Color.</summary>
    [XmlAttribute] public int KeyColorRestRgb { get; set; }

    // Trigger effects (TriggerEffect, TriggerEffectStop); a Duration hold lasts DurationMs.
    /// <summary>The effect's mode number (<see cref="TriggerEffectCatalog"/>).</summary>
    [XmlAttribute] public int TriggerEffectMode { get; set; }
    [XmlAttribute] public MacroTriggerEffectSide TriggerEffectSide { get; set; }
    [XmlAttribute] public MacroTriggerEffectHold TriggerEffectHold { get; set; }
    /// <summary>The mode's parameters, in <see cref="TriggerEffectCatalog.FormatValues"/>' form.</summary>
    [XmlAttribute] public string TriggerEffectValues { get; set; } = "";
}
