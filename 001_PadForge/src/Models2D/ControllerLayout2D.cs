using PadForge.Engine;
using PadForge.Services;

namespace PadForge.Models2D;

/// <summary>
/// One controller picture of the pad page's 2D view: the base image, the canvas its overlays are
/// measured in, how far a stick ring travels and the overlays. <see cref="For"/> picks a slot's.
/// </summary>
public sealed record ControllerLayout2D(int BaseWidth, int BaseHeight, string BasePath, double StickMaxTravel, OverlayElement[] Overlays)
{
    /// <summary>The folder of the picture's images: the base image's folder, with its slash.</summary>
    public string Folder => BasePath[..(BasePath.LastIndexOf('/') + 1)];

    private static readonly ControllerLayout2D s_xbox360 = new(Xbox360Layout.BaseWidth, Xbox360Layout.BaseHeight, Xbox360Layout.BasePath, Xbox360Layout.StickMaxTravel, Xbox360Layout.Overlays);
    private static readonly ControllerLayout2D s_ds4 = new(DS4Layout.BaseWidth, DS4Layout.BaseHeight, DS4Layout.BasePath, DS4Layout.StickMaxTravel, DS4Layout.Overlays);
    private static readonly ControllerLayout2D s_dualSense = new(DualSenseLayout.BaseWidth, DualSenseLayout.BaseHeight, DualSenseLayout.BasePath, DualSenseLayout.StickMaxTravel, DualSenseLayout.Overlays);
    private static readonly ControllerLayout2D s_ds3 = new(DualShock3Layout.BaseWidth, DualShock3Layout.BaseHeight, DualShock3Layout.BasePath, DualShock3Layout.StickMaxTravel, DualShock3Layout.Overlays);
    private static readonly ControllerLayout2D s_switchPro = new(SwitchProLayout.BaseWidth, SwitchProLayout.BaseHeight, SwitchProLayout.BasePath, SwitchProLayout.StickMaxTravel, SwitchProLayout.Overlays);
    private static readonly ControllerLayout2D s_switch2Pro = new(Switch2ProLayout.BaseWidth, Switch2ProLayout.BaseHeight, Switch2ProLayout.BasePath, Switch2ProLayout.StickMaxTravel, Switch2ProLayout.Overlays);

    /// <summary>
    /// The picture of a slot: its profile's controller where a picture shows it (the DualShock 3,
    /// 4, DualSense and the Switch Pro controllers), else its type's (Xbox 360 for the Xbox and
    /// Extended slots, DualShock 4 for PlayStation, DualSense, Switch Pro for Nintendo). Null for
    /// the slots that are no gamepad.
    /// </summary>
    public static ControllerLayout2D? For(VirtualControllerType type, string? profileId)
    {
        string id = profileId ?? string.Empty;
        if (id.StartsWith("dualshock-3", StringComparison.OrdinalIgnoreCase)) return s_ds3;
        if (id.StartsWith("dualshock-4", StringComparison.OrdinalIgnoreCase)) return s_ds4;
        if (id.StartsWith("dualsense", StringComparison.OrdinalIgnoreCase)) return s_dualSense;
        if (NintendoPreviewMap.FamilyOf(id) == NintendoPreviewMap.Family.SwitchPro) return s_switchPro;
        if (NintendoPreviewMap.FamilyOf(id) == NintendoPreviewMap.Family.Switch2Pro) return s_switch2Pro;
        return type switch
        {
            VirtualControllerType.Xbox or VirtualControllerType.Extended => s_xbox360,
            VirtualControllerType.PlayStation => s_ds4,
            VirtualControllerType.DualSense => s_dualSense,
            VirtualControllerType.Nintendo => s_switchPro,
            _ => null,
        };
    }

    /// <summary>
    /// How an overlay shows a pose, by its type (<see cref="OverlayElementType"/>): a button or a
    /// stick's click layer shows while its control is lit, a trigger's pressed layer by how far it
    /// is pulled (0..1), a stick's ring and click layer move by the stick's deflection times
    /// <see cref="StickMaxTravel"/> (up is up, so a pushed-up stick moves them up the canvas); a
    /// trigger base and a decal always show, a touch area shows nothing.
    /// </summary>
    internal (double Amount, double Dx, double Dy) Show(OverlayElement overlay, DisplayPose pose)
    {
        bool lit = pose.Lit.Contains(overlay.TargetName);
        bool left = overlay.TargetName.StartsWith("Left", StringComparison.Ordinal);
        double dx = (left ? pose.LeftX : pose.RightX) * StickMaxTravel;
        double dy = -(left ? pose.LeftY : pose.RightY) * StickMaxTravel;
        return overlay.ElementType switch
        {
            OverlayElementType.Button => (lit ? 1 : 0, 0, 0),
            OverlayElementType.Trigger => (left ? pose.LeftTrigger : pose.RightTrigger, 0, 0),
            OverlayElementType.TriggerBase or OverlayElementType.Decal => (1, 0, 0),
            OverlayElementType.StickRing => (1, dx, dy),
            OverlayElementType.StickClick => (lit ? 1 : 0, dx, dy),
            _ => (0, 0, 0),
        };
    }
}
