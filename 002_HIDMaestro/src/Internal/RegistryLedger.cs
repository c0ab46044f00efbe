using Microsoft.Win32;

namespace HIDMaestro.Internal;

/// <summary>
/// The ledger of machine registry entries HIDMaestro writes on its controllers' behalf (the
/// GameInput tables): under HKLM\SOFTWARE\HIDMaestroRegistryLedger one subkey per written key,
/// named by its HKLM path with '|' for '\', and in it one value per hold, named
/// "owner id#port". An entry whose last hold goes takes its written key with it.
/// </summary>
internal static class RegistryLedger
{
    internal const string Root = "SOFTWARE\\HIDMaestroRegistryLedger";

    private static string HoldName(string ownerId, int port) => ownerId + "#" + port.ToString(System.Globalization.CultureInfo.InvariantCulture);
    private static string OwnerOf(string hold) => hold[..Math.Max(0, hold.LastIndexOf('#'))];

    /// <summary>Releases the holds named <paramref name="holds"/> ("entry/hold") in the ledger at
    /// <see cref="Root"/> of HKLM, removing every entry left without a hold.</summary>
    internal static void ReleaseHolds(string[] holds)
    {
        if (!OperatingSystem.IsWindows()) return;
        ReleaseIn(Registry.LocalMachine, Root, holds);
    }

    private static void ReleaseIn(RegistryKey hive, string root, IEnumerable<string> holds)
    {
        if (!OperatingSystem.IsWindows()) return;
        using RegistryKey? ledger = hive.OpenSubKey(root, true);
        if (ledger == null) return;
        foreach (var group in holds.GroupBy(h => h[..h.IndexOf('/')]))
        {
            using (RegistryKey? entry = ledger.OpenSubKey(group.Key, true))
            {
                if (entry == null) continue;
                foreach (string hold in group)
                    entry.DeleteValue(hold[(hold.IndexOf('/') + 1)..], false);
                if (entry.ValueCount > 0) continue;
            }
            hive.DeleteSubKeyTree(group.Key.Replace('|', '\\'), false);
            ledger.DeleteSubKeyTree(group.Key, false);
        }
    }

    /// <summary>Every hold in the ledger, as "entry/hold".</summary>
    private static List<string> Holds(RegistryKey hive, string root, Func<string, bool> take)
    {
        var holds = new List<string>();
        if (!OperatingSystem.IsWindows()) return holds;
        using RegistryKey? ledger = hive.OpenSubKey(root);
        if (ledger == null) return holds;
        foreach (string name in ledger.GetSubKeyNames())
        {
            using RegistryKey? entry = ledger.OpenSubKey(name);
            if (entry == null) continue;
            foreach (string hold in entry.GetValueNames())
                if (take(hold)) holds.Add(name + "/" + hold);
        }
        return holds;
    }

    /// <summary>Releases this process's holds on the given ports.</summary>
    internal static void Release(IReadOnlyCollection<int> ports)
    {
        if (!OperatingSystem.IsWindows()) return;
        var names = ports.Select(p => HoldName(MachineClaims.OwnId, p)).ToHashSet(StringComparer.OrdinalIgnoreCase);
        ReleaseHolds([.. Holds(Registry.LocalMachine, Root, names.Contains)]);
    }

    /// <summary>Releases every hold this process still has in the ledger at <paramref name="root"/>
    /// of <paramref name="hive"/> through <paramref name="release"/>; true when none is left.</summary>
    internal static bool OwnHoldsSettled(RegistryKey hive, string root, Action<string[]> release)
    {
        bool Own(string hold) => string.Equals(OwnerOf(hold), MachineClaims.OwnId, StringComparison.OrdinalIgnoreCase);
        var own = Holds(hive, root, Own);
        if (own.Count == 0) return true;
        try { release([.. own]); }
        catch (Exception ex) { DeviceOrchestrator.LogDiag($"    ledger release threw {ex.GetType().Name}: {ex.Message}"); }
        return Holds(hive, root, Own).Count == 0;
    }

    /// <summary>Releases the holds of owners whose program has exited.</summary>
    internal static void PruneDead()
    {
        if (!OperatingSystem.IsWindows()) return;
        var live = MachineClaims.ReadRecords().Where(r => r.Live).Select(r => r.OwnerId).ToHashSet(StringComparer.OrdinalIgnoreCase);
        ReleaseHolds([.. Holds(Registry.LocalMachine, Root, h => !live.Contains(OwnerOf(h)))]);
    }

    /// <summary>
    /// Removes the GameInput tables a program that kept no ledger wrote: a table under
    /// <see cref="GameInputMapping.SystemRoot"/> that is exactly the one HIDMaestro writes, that no
    /// ledger entry holds and whose device no live controller uses.
    /// </summary>
    internal static void RemoveLegacyTables(Func<HashSet<string>> keysInUse)
    {
        if (!OperatingSystem.IsWindows()) return;
        using RegistryKey? tables = Registry.LocalMachine.OpenSubKey(GameInputMapping.SystemRoot, true);
        if (tables == null) return;
        string plain = GameInputMapping.TableDump(false), combined = GameInputMapping.TableDump(true);
        HashSet<string>? inUse = null;
        foreach (string key in tables.GetSubKeyNames())
        {
            string path = GameInputMapping.SystemRoot + "\\" + key;
            string? dump = GameInputMapping.Dump(path + "\\Gamepad");
            if (dump != plain && dump != combined) continue;
            using (RegistryKey? held = Registry.LocalMachine.OpenSubKey(Root + "\\" + path.Replace('\\', '|')))
                if (held != null) continue;
            inUse ??= keysInUse();
            if (inUse.Contains(key)) continue;
            tables.DeleteSubKeyTree(key, false);
            DeviceOrchestrator.LogDiag($"    removed the legacy GameInput table {key}");
        }
    }
}
