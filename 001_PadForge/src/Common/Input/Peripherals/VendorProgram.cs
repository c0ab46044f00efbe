using System;
using System.Collections.Generic;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// A vendor's own lighting program, known by the images its processes run from. While one runs,
/// the devices it drives are left to it.
/// </summary>
internal sealed class VendorProgram
{
    private readonly string[] _images;

    public VendorProgram(string name, params string[] images)
    {
        Name = name;
        _images = images;
    }

    /// <summary>What the program is called, for the UI and the logs.</summary>
    public string Name { get; }

    /// <summary>
    /// Whether a process is this program's: its image name, with or without the <c>.exe</c>,
    /// compared without regard to case.
    /// </summary>
    public bool Owns(string process)
    {
        if (string.IsNullOrEmpty(process)) return false;
        var name = process.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? process[..^4] : process;
        foreach (var image in _images)
            if (string.Equals(name, image, StringComparison.OrdinalIgnoreCase)) return true;
        return false;
    }

    public override string ToString() => Name;
}

/// <summary>The vendor programs the families name, and the lists of the vendors with more than one.</summary>
internal static class VendorPrograms
{
    public static readonly VendorProgram AlienwareCommandCenter = new("Alienware Command Center", "AWCC", "AWCC.Background.Server");
    public static readonly VendorProgram ArmouryCrate = new("Armoury Crate", "ArmouryCrate", "ArmouryCrate.Service", "LightingService");
    public static readonly VendorProgram Bazecor = new("Bazecor", "Bazecor");
    public static readonly VendorProgram CorsairIcue = new("iCUE", "iCUE");
    public static readonly VendorProgram GloriousCore = new("Glorious CORE", "Glorious Core", "GloriousCore");
    public static readonly VendorProgram KbmTeclado = new("Teclado", "Teclado");
    public static readonly VendorProgram MasterPlus = new("MasterPlus", "MasterPlus");
    public static readonly VendorProgram MsiMysticLight = new("Mystic Light", "MysticLight", "LEDKeeper2");
    public static readonly VendorProgram Ngenuity = new("NGENUITY", "NGENUITY", "NGenuity2Helper");
    public static readonly VendorProgram OmenGamingHub = new("OMEN Gaming Hub", "OmenCommandCenterBackground", "OmenCap");
    public static readonly VendorProgram OpenRgb = new("OpenRGB", "OpenRGB");
    public static readonly VendorProgram RoccatSwarm = new("ROCCAT Swarm", "ROCCAT_Swarm", "ROCCAT_Swarm_Monitor");
    public static readonly VendorProgram Skydimo = new("Skydimo", "Skydimo");
    public static readonly VendorProgram SteelSeriesGG = new("SteelSeries GG", "SteelSeriesGG", "SteelSeriesEngine");

    private static readonly VendorProgram RazerSynapse = new("Razer Synapse", "Razer Synapse 3", "Razer Synapse", "RazerAppEngine", "RazerCentralService");
    private static readonly VendorProgram TurtleBeachSwarm = new("Turtle Beach Swarm II", "Turtle Beach Swarm II", "TurtleBeachSwarmII");
    private static readonly VendorProgram LogitechGHub = new("Logitech G HUB", "lghub", "lghub_agent");
    private static readonly VendorProgram LogitechGamingSoftware = new("Logitech Gaming Software", "LCore");
    private static readonly VendorProgram LegionZone = new("Legion Zone", "LegionZone");
    private static readonly VendorProgram LenovoVantage = new("Lenovo Vantage", "LenovoVantage", "LenovoVantageService");
    private static readonly VendorProgram GigabyteControlCenter = new("GIGABYTE Control Center", "GCC");
    private static readonly VendorProgram RgbFusion = new("RGB Fusion", "RGBFusion");

    public static readonly IReadOnlyList<VendorProgram> Razer = [RazerSynapse];
    public static readonly IReadOnlyList<VendorProgram> Roccat = [RoccatSwarm, TurtleBeachSwarm];
    public static readonly IReadOnlyList<VendorProgram> TurtleBeach = [TurtleBeachSwarm, RoccatSwarm];
    public static readonly IReadOnlyList<VendorProgram> Logitech = [LogitechGHub, LogitechGamingSoftware];
    public static readonly IReadOnlyList<VendorProgram> LenovoSpectrum = [LegionZone, LenovoVantage];
    public static readonly IReadOnlyList<VendorProgram> GigabyteMice = [GigabyteControlCenter, RgbFusion];

    /// <summary>Every program above, each once.</summary>
    internal static readonly IReadOnlyList<VendorProgram> Known =
    [
        AlienwareCommandCenter, ArmouryCrate, Bazecor, CorsairIcue, GloriousCore, KbmTeclado, MasterPlus,
        MsiMysticLight, Ngenuity, OmenGamingHub, OpenRgb, RoccatSwarm, Skydimo, SteelSeriesGG,
        RazerSynapse, TurtleBeachSwarm, LogitechGHub, LogitechGamingSoftware, LegionZone, LenovoVantage,
        GigabyteControlCenter, RgbFusion,
    ];
}

/// <summary>The vendor programs that run, as one process snapshot found them.</summary>
internal sealed class RunningPrograms
{
    public static readonly RunningPrograms None = new(Array.Empty<VendorProgram>());

    private readonly IReadOnlyList<VendorProgram> _running;

    public RunningPrograms(IReadOnlyList<VendorProgram> running) => _running = running;

    /// <summary>The programs found, in the order of <see cref="VendorPrograms.Known"/>.</summary>
    public IReadOnlyList<VendorProgram> All => _running;

    /// <summary>The programs among <paramref name="names"/> (process image names).</summary>
    public static RunningPrograms Of(IEnumerable<string> names)
    {
        var found = new List<VendorProgram>();
        var images = new List<string>(names);
        foreach (var program in VendorPrograms.Known)
            foreach (var image in images)
                if (program.Owns(image)) { found.Add(program); break; }
        return new RunningPrograms(found);
    }

    public bool Runs(VendorProgram program)
    {
        foreach (var running in _running)
            if (ReferenceEquals(running, program)) return true;
        return false;
    }

    /// <summary>The first of <paramref name="programs"/>, in their order, that runs; null when none does.</summary>
    public VendorProgram? FirstOf(IReadOnlyList<VendorProgram>? programs)
    {
        if (programs == null) return null;
        foreach (var program in programs)
            if (program != null && Runs(program)) return program;
        return null;
    }
}

/// <summary>
/// What vendor software the machine has: the SDKs installed, and the programs running at the last
/// process snapshot.
/// </summary>
internal sealed partial class PeripheralPresence
{
    public static readonly PeripheralPresence None = new();

    public RunningPrograms Programs { get; init; } = RunningPrograms.None;

    /// <summary>The ASUS Aura SDK's COM class is registered.</summary>
    public bool AsusAuraSdk { get; init; }

    /// <summary>iCUE, whose SDK this program loads, is installed.</summary>
    public bool CorsairIcueSdk { get; init; }

    /// <summary>The Mystic Light SDK's service is installed.</summary>
    public bool MsiMysticLightSdk { get; init; }

    public bool RazerSoftwareRunning => Programs.FirstOf(VendorPrograms.Razer) != null;

    public bool SteelSeriesGGRunning => Programs.Runs(VendorPrograms.SteelSeriesGG);

    /// <summary>
    /// The installed SDKs of <paramref name="installed"/> with the programs a snapshot of process
    /// image names shows. A failed snapshot (null) keeps what <paramref name="last"/> knew.
    /// </summary>
    public static PeripheralPresence WithSnapshot(PeripheralPresence installed, IEnumerable<string>? names, PeripheralPresence? last) => new()
    {
        AsusAuraSdk = installed?.AsusAuraSdk == true,
        CorsairIcueSdk = installed?.CorsairIcueSdk == true,
        MsiMysticLightSdk = installed?.MsiMysticLightSdk == true,
        Programs = names != null ? RunningPrograms.Of(names) : last?.Programs ?? RunningPrograms.None,
    };

    /// <summary>Whether the two say the same: the same SDKs installed and the same programs running.</summary>
    public bool SameAs(PeripheralPresence other) =>
        other != null && other.AsusAuraSdk == AsusAuraSdk && other.CorsairIcueSdk == CorsairIcueSdk
        && other.MsiMysticLightSdk == MsiMysticLightSdk && other.Programs.All.SequenceEqual(Programs.All);
}
