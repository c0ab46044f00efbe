using System;
using System.Collections.Generic;
using System.Linq;
using HIDMaestro;
using PadForge.Engine;

namespace PadForge.Common.Input;

/// <summary>
/// The HIDMaestro profiles a slot can present: the library's catalog, split by what each profile
/// is. The lists are built once, so callers may compare them by reference.
/// </summary>
public static class HMaestroProfileCatalog
{
    private static IReadOnlyList<HMProfile>? s_keyboards;
    private static IReadOnlyList<HMProfile>? s_mice;

    /// <summary>The catalog's keyboard profiles.</summary>
    public static IReadOnlyList<HMProfile> KeyboardProfiles => s_keyboards ??= OfType("keyboard");

    /// <summary>The catalog's mouse profiles.</summary>
    public static IReadOnlyList<HMProfile> MouseProfiles => s_mice ??= OfType("mouse");

    /// <summary>The catalog profile with this id (any case), or null.</summary>
    public static HMProfile? GetProfileById(string? id) =>
        string.IsNullOrEmpty(id) ? null : HMProfile.FromCatalog(id);

    /// <summary>Whether the profile is one of the DualShock 3 profiles.</summary>
    public static bool IsDualShock3(string? profileId) =>
        !string.IsNullOrEmpty(profileId) && profileId.StartsWith("dualshock-3", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The profile a new slot of this type presents: the Xbox types the wired Xbox 360
    /// controller, PlayStation the DualShock 4, Nintendo the Switch Pro, DualSense the
    /// DualShock 4 (the catalog has no DualSense), a keyboard-and-mouse slot the catalog's
    /// keyboard. MIDI and VR slots present no HIDMaestro profile: empty.
    /// </summary>
    public static string DefaultProfileId(VirtualControllerType type) => type switch
    {
        VirtualControllerType.Xbox or VirtualControllerType.Extended => "xbox-360-wired",
        VirtualControllerType.PlayStation or VirtualControllerType.DualSense => "dualshock-4-v2",
        VirtualControllerType.Nintendo => "switch-pro",
        VirtualControllerType.KeyboardMouse => KeyboardProfiles.FirstOrDefault()?.Id ?? "",
        _ => "",
    };

    private static IReadOnlyList<HMProfile> OfType(string type) =>
        HMProfile.Catalog.Where(p => string.Equals(p.Type, type, StringComparison.OrdinalIgnoreCase)).ToArray();
}
