/*
 * These tests drive the HID lighting registry with collection records built in code: a real
 * family, a Greedy test family, and explicit family lists. Match walks the list in order and
 * returns the first model that is not null. A family that throws is passed over, so the next one
 * can claim. The default list also sends a collection its own family rejects on to the plugin
 * devices, and lists no family twice or as null.
 */
using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;

namespace PadForge.Tests;

/// <summary>
/// The HID lighting family registry: a collection is claimed by the family that knows it, the
/// first family to claim it wins, and a family that faults counts as no match.
/// </summary>
public sealed class FamilyRegistryTests
{
    /// <summary>
    /// The tests change single fields of this record with `with`, such as the ids or the path, to
    /// turn it into an unknown or unusable collection.
    /// </summary>
    private static HidCollectionInfo G600() => new()
    {
        Path = @"\\?\hid#vid_046d&pid_c24a&mi_01#7&1a2b3c4d&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}",
        VendorId = 0x046D, ProductId = 0xC24A, UsagePage = 0xFF80, Usage = 0x80,
        InterfaceNumber = 1, FeatureReportLength = 154,
    };

    /// <summary>A family that claims every collection, or throws while matching.</summary>
    private sealed class Greedy : IHidLightingFamily
    {
        /// <summary>
        /// Throws is set with an initializer and picks between faulting and claiming.
        /// </summary>
        public bool Throws { get; init; }
        public string Name => Throws ? "Faulting" : "Greedy";
        /// <summary>
        /// Without Throws, this claims any collection and names the model after itself.
        /// </summary>
        public HidLightingModel Match(HidCollectionInfo collection)
            => Throws ? throw new InvalidOperationException("bad table") : new HidLightingModel { Family = this, Name = Name };
    }

    [Fact]
    public void Registry_MatchesTheCollectionToItsFamily()
    {
        // With no family list given, the registry's default families are used.
        var model = HidLightingFamilies.Match(G600());

        Assert.NotNull(model);
        Assert.Same(LogitechG600Lighting.Instance, model.Family);
        // A claimed model comes with a Begin set.
        Assert.NotNull(model.Begin);
    }

    [Fact]
    public void Registry_LeavesAnUnknownOrPathlessCollectionUnclaimed()
    {
        // Unknown ids, a null path and a null collection all return null rather than throwing.
        Assert.Null(HidLightingFamilies.Match(G600() with { VendorId = 0x1234, ProductId = 0x5678 }));
        Assert.Null(HidLightingFamilies.Match(G600() with { Path = null! }));
        Assert.Null(HidLightingFamilies.Match(null));
    }

    [Fact]
    public void Registry_FirstFamilyToClaimWins()
    {
        var greedy = new Greedy();

        // The same two families in swapped order give a different winner, so order alone decides.
        Assert.Same(greedy, HidLightingFamilies.Match(G600(), new IHidLightingFamily[] { greedy, LogitechG600Lighting.Instance })!.Family);
        Assert.Same(LogitechG600Lighting.Instance,
            HidLightingFamilies.Match(G600(), new IHidLightingFamily[] { LogitechG600Lighting.Instance, greedy })!.Family);
    }

    [Fact]
    public void Registry_AFaultingFamilyCountsAsNoMatch_AndTheNextOneClaims()
    {
        // The exception from the first family is not thrown out of Match.
        var model = HidLightingFamilies.Match(G600(), new IHidLightingFamily[] { new Greedy { Throws = true }, LogitechG600Lighting.Instance });

        Assert.Same(LogitechG600Lighting.Instance, model!.Family);
    }

    [Fact]
    public void Registry_GivesAnAnnePro2ItsKeysByName()
    {
        // The match rests on the ids, the interface number and the output length, with no usage
        // page set.
        var model = HidLightingFamilies.Match(new HidCollectionInfo
        {
            Path = @"\\?\hid#vid_04d9&pid_8008&mi_01#7&1a2b3c4d&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}",
            VendorId = 0x04D9, ProductId = 0x8008, InterfaceNumber = 1, OutputReportLength = 65,
        });

        Assert.Same(AnnePro2Lighting.Instance, model!.Family);
        var lights = model.Map!.Lights;
        // The map holds 61 lights, and each is found by its Address.
        Assert.Equal(61, lights.Count);
        Assert.Equal((ushort)0x29, lights[0].Usage);                 // Key: Escape at place 0
        Assert.Equal(LightKind.Key, lights[0].Kind);
        Assert.Equal((ushort)0x2C, lights.Single(l => l.Address == 56).Usage); // Space
        // Right Fn names no usage: it stays a light of its own, not a key.
        Assert.Equal(LightKind.Other, lights.Single(l => l.Address == 58).Kind);
    }

    [Fact]
    public void Registry_PassesAMonitorTheMonitorFamilyDoesNotKnow_OnToThePluginDevices()
    {
        var monitor = new HidCollectionInfo
        {
            Path = @"\\?\hid#vid_187c&pid_100b&mi_00#7&4d5e6f70&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}",
            VendorId = 0x187C, ProductId = 0x100B, UsagePage = 0xFF00, Usage = 1, InterfaceNumber = 0,
            OutputReportLength = 65,
        };

        // The monitor family rejects this collection, and the next step checks who claims it then.
        Assert.Null(AlienwareMonitorLighting.Instance.Match(monitor));
        var model = HidLightingFamilies.Match(monitor);
        // The plugin family names the model and gives a map of 4 lights.
        Assert.Same(PluginDeviceLighting.Instance, model!.Family);
        Assert.Equal("Alienware AW3423DW", model.Name);
        Assert.Equal(4, model.Map!.Lights.Count);
    }

    [Fact]
    public void Registry_ListsEachFamilyOnce()
    {
        // If the distinct count equals the full count, no family is listed twice.
        Assert.Equal(HidLightingFamilies.All.Count, HidLightingFamilies.All.Distinct().Count());
        Assert.DoesNotContain(null, HidLightingFamilies.All);
    }
}
