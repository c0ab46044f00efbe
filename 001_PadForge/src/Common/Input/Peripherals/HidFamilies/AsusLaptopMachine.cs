using System;

namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>A predicate over the detected laptop's Product and Board strings.</summary>
internal sealed record AsusLaptopMachine(string Product, string Board)
{
    private bool Has(params string[] names)
    {
        // The joining space lets " V16" match when Board starts with V16; null parts concatenate
        // as empty.
        string m = Product + " " + Board;
        // Case-insensitive substring test, so "GA401" also matches longer model codes; any one
        // name suffices.
        foreach (var n in names) if (m.Contains(n, StringComparison.OrdinalIgnoreCase)) return true;
        return false;
    }

    /// <summary>TUF, Vivobook, Zenbook, ProArt, ExpertBook, V16 and ASUSLaptop machines, which are driven through ACPI.</summary>
    public bool ThroughAcpi => Has("TUF", "TX Gaming", "TX Air", "Vivobook", "Zenbook", "ProArt", "EXPERTBOOK", " V16", "ASUSLaptop");

    /// <summary>Strix and Scar boards.</summary>
    public bool Strix => Has("Strix", "Scar", "G703G");

    /// <summary>Z13 boards.</summary>
    public bool Z13 => Has("Z13");

    /// <summary>Models that do not take direct-colour control.</summary>
    public bool NoDirectColor => Has("GA503", "G533Q", "GU502", "GA403", "GU605", "GA605", "GA405", "GU405", "GU606", "GX651");

    /// <summary>Models with a single white lighting zone.</summary>
    public bool WhiteOnly => Has("GA401", "FX517Z", "FX516P", "X13", "GZ301VIC", "FA617N", "FA617X", "GA502IU", "HN7306", "H760", "H740", "M6500X");

    /// <summary>
    /// Both strings null joins to a single space, so every predicate is false.
    /// </summary>
    internal static readonly AsusLaptopMachine Unknown = new(null, null);
}
