using System;
using System.Collections.Generic;
using System.Linq;
using PadForge.Engine.Data;

namespace PadForge.Common.Input;

// The settings the window hands the engine for the device readers, and the layer checks the
// window's paste asks.
public sealed partial class InputManager
{
    /// <summary>The DJI remote hosts the engine listens for (normalized entries).</summary>
    public static IReadOnlyList<string> DjiRemoteHostEntries { get; private set; } = Array.Empty<string>();

    /// <summary>Whether Flydigi pads are read over their enhanced protocol.</summary>
    public static bool FlydigiEnhancedProtocol { get; private set; }

    /// <summary>The iCade pads (vendor:product entries) read as pads instead of keyboards.</summary>
    public static IReadOnlyList<string> ICadePadEntries { get; private set; } = Array.Empty<string>();

    /// <summary>The USIO board's layout: "taiko" or "tekken".</summary>
    public static string UsioLayout { get; private set; } = "taiko";

    /// <summary>Takes the hosts the settings list, each normalized; entries that do not parse are dropped.</summary>
    public static void ApplyDjiRemoteHosts(IEnumerable<string>? hosts)
    {
        var list = new List<string>();
        foreach (var host in hosts ?? Array.Empty<string>())
            if (host != null && DjiRemoteHosts.TryNormalize(host, out var key) && !list.Contains(key) && list.Count < DjiRemoteHosts.MaxHosts)
                list.Add(key);
        DjiRemoteHostEntries = list;
        Current?.RefreshDevices();
    }

    /// <summary>The serial-port controllers the engine opens (entries with a port and a protocol).</summary>
    public static IReadOnlyList<SerialControllerEntry> SerialControllerEntries { get; private set; } = Array.Empty<SerialControllerEntry>();

    /// <summary>Takes the serial-controller allowlist; the devices are opened afresh so listed ports open and dropped ones close.</summary>
    public static void ApplySerialControllers(IEnumerable<SerialControllerEntry>? entries)
    {
        SerialControllerEntries = (entries ?? Array.Empty<SerialControllerEntry>())
            .Where(e => e != null && !string.IsNullOrEmpty(e.PortName) && !string.IsNullOrEmpty(e.Protocol)).ToArray();
        Current?.RefreshDevices();
    }

    public static void ApplyFlydigiEnhancedProtocol(bool enabled)
    {
        if (FlydigiEnhancedProtocol == enabled) return;
        FlydigiEnhancedProtocol = enabled;
        Current?.RefreshDevices();
    }

    /// <summary>Takes the iCade pad list; the devices are opened afresh so a listed keyboard is read as a pad.</summary>
    public static void ApplyICadePads(IEnumerable<string>? pads)
    {
        ICadePadEntries = (pads ?? Array.Empty<string>()).Where(p => !string.IsNullOrEmpty(p)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        Current?.RefreshDevices();
    }

    /// <summary>A layout name as the settings store it: "tekken" for Tekken (any case), else "taiko".</summary>
    public static string NormalizeUsioLayout(string? layout) =>
        string.Equals(layout?.Trim(), "tekken", StringComparison.OrdinalIgnoreCase) ? "tekken" : "taiko";

    /// <summary>Takes the USIO layout; <paramref name="reopen"/> opens the devices afresh so the board reads with it.</summary>
    public static void ApplyUsioLayout(string? layout, bool reopen)
    {
        UsioLayout = NormalizeUsioLayout(layout);
        if (reopen) Current?.RefreshDevices();
    }

    /// <summary>
    /// Whether a slot's set shares a layer with the set that declares it: an import puts a
    /// layer's activator on one slot and its rows on every slot it maps, so a set with rows on
    /// the layer reaches it.
    /// </summary>
    public static bool SlotSharesImportDomain(MappingSet set, string? mask)
    {
        if (set == null || string.IsNullOrEmpty(mask) || mask == BaseLayer) return false;
        return set.Rows.Any(r => r != null && r.LayerMask == mask);
    }
}
