using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;
using PadForge.Engine;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The registered HID lighting families and the lookup that matches a collection to one of them.
/// </summary>
internal static class HidLightingFamilies
{
    /// <summary>Ordered. The first family that claims a collection wins, so earlier entries take precedence.</summary>
    public static readonly IReadOnlyList<IHidLightingFamily> All =
    [
        RoccatKoneEmpLighting.Instance,
        // LenovoLegionLighting.Instance, (not built yet; README, peripherals)
        HpOmenLaptopLighting.Instance,
        DygmaRaiseLighting.Instance,
        // CoolerMasterLighting.Instance, (not built yet; README, peripherals)
        CougarLighting.Instance,
        // DuckyKeyboardLighting.Instance, (not built yet; README, peripherals)
        AlienwareLighting.Instance,
        ClevoLighting.Instance,
        GigabyteAorusLaptopLighting.Instance,
        // RoccatVulcanLighting.Instance, (not built yet; README, peripherals)
        // EVisionKeyboardLighting.Instance, (not built yet; README, peripherals)
        // DasKeyboardLighting.Instance, (not built yet; README, peripherals)
        AsusLegacyUsbLighting.Instance,
        // LightSaltLighting.Instance, (not built yet; README, peripherals)
        // DarkProjectKeyboardLighting.Instance, (not built yet; README, peripherals)
        FnaticStreakLighting.Instance,
        SayoDeviceLighting.Instance,
        // AocKeyboardLighting.Instance, (built, not registered: its layout table aoc_keyboard_offset_values holds no key yet; README, peripherals)
        // CorsairPeripheralLighting.Instance, (not built yet; README, peripherals)
        // CorsairPeripheralV2Lighting.Instance, (not built yet; README, peripherals)
        QmkLighting.Instance,
        AnnePro2Lighting.Instance,
        RoyuanLighting.Instance,
        LogitechG600Lighting.Instance,
        AresonLighting.Instance,
        HoltekLighting.Instance,
        AocMouseLighting.Instance,
        AocMousematLighting.Instance,
        GigabyteAorusMouseLighting.Instance,
        CreativeSoundBlasterLighting.Instance,
        EdifierHaloLighting.Instance,
        SkydimoHidLighting.Instance,
        SkydimoSerialLighting.Instance,
        DreamCheekyLighting.Instance,
        AlienwareMonitorLighting.Instance,
        LgMonitorLighting.Instance,
        RazerKrakenLighting.Instance,
        RazerKrakenV3Lighting.Instance,
        // RazerKrakenV4Lighting.Instance, (not built yet; README, peripherals)
        // RazerHanboLighting.Instance, (not built yet; README, peripherals)
        RazerArgbLighting.Instance,
        RazerChargingPadLighting.Instance,
        CorsairVoidLighting.Instance,
        CorsairLightingNodeLighting.Instance,
        PluginDeviceLighting.Instance,
        AlienFxLighting.Instance,
        QmkRawHidLighting.Instance,
    ];

    /// <summary>Claim the collection. First match ends.</summary>
    public static HidLightingModel? Match(HidCollectionInfo? collection, IReadOnlyList<IHidLightingFamily>? families = null)
    {
        // A null collection or path ends the search before any family runs, so families can rely
        // on Path being set.
        if (collection?.Path is null)
            return null;

        // Callers may pass their own list to try a subset or another order; null uses All with its
        // precedence.
        foreach (var family in families ?? All)
        {
            // Reset each pass so a family that throws counts as no match instead of keeping an
            // earlier result.
            HidLightingModel? model = null;
            // One faulting family must not stop the rest: its exception is logged by type name
            // only and the loop moves on to the next family.
            try
            {
                model = family.Match(collection);
            }
            catch (Exception ex)
            {
                SdlDiagLog.WriteLine($"PERIPHERAL HidLighting {family.Name} fault at Match: {ex.GetType().Name}");
            }

            if (model is not null)
                return model;
        }

        // Also reached when every family declined or threw.
        return null;
    }
}

/// <summary>
/// The HID++ facts one pass reads. <see cref="PendingContainers"/> holds the containers whose read is still outstanding.
/// </summary>
internal sealed class HidppSnapshot
{
    /// <summary>The keyboards present.</summary>
    public IReadOnlyList<HidppUnit> Units { get; }

    /// <summary>Containers with an answer outstanding.</summary>
    public IReadOnlyCollection<Guid> PendingContainers { get; }

    /// <summary>False for the empty snapshot taken before any pass.</summary>
    public bool Scanned { get; }

    /// <summary>
    /// The given collections are stored as they are, not copied.
    /// </summary>
    public HidppSnapshot(IReadOnlyList<HidppUnit> units, IReadOnlyCollection<Guid> pending, bool scanned = true)
    {
        Units = units;
        PendingContainers = pending;
        Scanned = scanned;
    }

    /// <summary>Identical reads. Over every field of every unit, not the count.</summary>
    public bool SameAs(HidppSnapshot other)
    {
        if (ReferenceEquals(this, other))
            return true;
        // Scanned is compared first so Empty never equals a finished pass that found nothing.
        // Equal counts here let the one-way containment test below stand for both sides.
        if (other is null || other.Scanned != Scanned || other.Units.Count != Units.Count || other.PendingContainers.Count != PendingContainers.Count)
            return false;

        // Units are compared by position, so the same units in another order read as a change.
        for (int a = 0; a < Units.Count; a++)
        {
            if (!SameUnit(Units[a], other.Units[a]))
                return false;
        }

        // Pending containers are compared by membership, so their order does not matter.
        foreach (var pending in PendingContainers)
            if (!other.PendingContainers.Contains(pending))
                return false;
        return true;
    }

    /// <summary>
    /// Array members of a record compare by reference, so each array field is compared by content
    /// here.
    /// </summary>
    private static bool SameUnit(HidppUnit a, HidppUnit b)
    {
        if (ReferenceEquals(a, b))
            return true;
        if (a is null || b is null)
            return false;

        if (a.KeyTypes.Length != b.KeyTypes.Length)
            return false;
        // Key types are compared with their own SameAs, element by element, not with equality.
        for (int k = 0; k < a.KeyTypes.Length; k++)
        {
            if (!a.KeyTypes[k].SameAs(b.KeyTypes[k]))
                return false;
        }

        // A null array turns into an empty span, so a null array and an empty one compare equal.
        // The with copy takes b's arrays, already compared above, so the record equality decides
        // only the remaining members.
        return a.Zones.AsSpan().SequenceEqual(b.Zones)
            && a.ZoneLocations.AsSpan().SequenceEqual(b.ZoneLocations)
            && a.PerKeyZones.AsSpan().SequenceEqual(b.PerKeyZones)
            && a.ModelIds.AsSpan().SequenceEqual(b.ModelIds)

            // Everything else the unit carries, so fields added later are compared without editing this.
            && a with { Zones = b.Zones, ZoneLocations = b.ZoneLocations, PerKeyZones = b.PerKeyZones, ModelIds = b.ModelIds, KeyTypes = b.KeyTypes } == b;
    }

    /// <summary>A snapshot with no units and nothing pending, not yet scanned.</summary>
    public static readonly HidppSnapshot Empty = new(Array.Empty<HidppUnit>(), Array.Empty<Guid>(), scanned: false);
}
