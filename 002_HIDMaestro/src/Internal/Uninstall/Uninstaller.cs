/*
 * Plans an uninstall from one look at the machine through an UninstallMachine, then carries it
 * out. Each planned item pairs the report entry with a removal delegate, or with none when the
 * item is kept or its look failed. Preview returns the plan's entries untouched, while Run refuses
 * when another program is live. Otherwise Run takes the machine's claim and deploy lock, sweeps
 * orphans and runs each removal in plan order. A second look afterwards checks that every removed
 * item is really gone.
 */
namespace HIDMaestro.Internal.Uninstall;

/// <summary>
/// Plans an uninstall from one look at the machine and carries it out: every HIDMaestro device,
/// then the driver packages, the registry keys and the staged files. The USB/IP client driver is
/// shared with other USB/IP software and stays unless the options include it.
/// </summary>
internal static class Uninstaller
{
    /// <summary>
    /// Kind and location together are the key the second look in Run matches entries by, so an item
    /// must keep both the same across looks.
    /// </summary>
    internal const string DeviceKind = "Device";
    internal const string PackageKind = "Driver package";
    internal const string UsbipKind = "USB/IP driver";
    internal const string RegistryKind = "Registry key";
    internal const string FilesKind = "Staged files";

    /// <summary>
    /// Matches by the package's original INF name, ignoring case; UninstallMachine.StorePackages
    /// filters the driver store with it.
    /// </summary>
    internal static bool IsOwnPackage(string originalName) =>
        DriverBuilder.PackageInfs.Contains(originalName, StringComparer.OrdinalIgnoreCase)
        || string.Equals(originalName, WinUsbBinding.InfName, StringComparison.OrdinalIgnoreCase);

    internal static bool IsUsbipPackage(string originalName) =>
        string.Equals(originalName, Usbip.UsbipDriverInstaller.InfName, StringComparison.OrdinalIgnoreCase);

    /// <summary>One planned item: its entry and, for an item to remove, how. The removal returns
    /// null when done, else why not; <c>Restart</c> is set when Windows finishes it at a restart.</summary>
    private sealed record Item(HMUninstallEntry Entry, Func<UninstallMachine, (string? Failure, bool Restart)>? Remove);

    private sealed record Plan(List<Item> Items, List<HMRunningProgram> Running);

    /// <summary>
    /// The census and the driver store are each read in their own try, so a failure in one becomes
    /// a single Failed entry with no removal and the rest of the plan is still built. A throw from
    /// RegistryKeys or StagingFolder is not caught here.
    /// </summary>
    private static Plan Look(UninstallMachine machine, HMUninstallOptions options)
    {
        var items = new List<Item>();
        var running = new List<HMRunningProgram>();
        try
        {
            OwnerCensus census = machine.Census();
            // Live records other than this process's own are programs that block the uninstall.
            foreach (var record in census.Records.Where(r => r.Live && !r.Self))
                running.Add(new HMRunningProgram(record.ImagePath, record.ProcessId));
            // A program that keeps no record is known only by the index it holds.
            if (census.Devices.Any(d => d.Owner == OwnerCensus.Owner.Legacy))
                running.Add(new HMRunningProgram(null, 0));
            foreach (var group in census.Devices)
            {
                // Only the group's first instance id is planned, because RemoveDevice removes a
                // devnode together with its subtree.
                string root = group.InstanceIds[0];
                items.Add(new Item(new HMUninstallEntry(DeviceKind, root, HMUninstallOutcome.WouldRemove),
                    m => (m.RemoveDevice(root) ? null : "it is still in the device tree", false)));
            }
        }
        catch (Exception ex)
        {
            items.Add(new Item(new HMUninstallEntry(DeviceKind, "device tree", HMUninstallOutcome.Failed, ex.Message), null));
        }
        try
        {
            foreach (var package in machine.StorePackages())
            {
                string location = $"{package.PublishedName} ({package.OriginalName})";
                bool usbip = IsUsbipPackage(package.OriginalName);
                // A kept USB/IP package gets no removal delegate, so Run skips it and its entry
                // stays KeptShared.
                if (usbip && !options.IncludeUsbip)
                {
                    items.Add(new Item(new HMUninstallEntry(UsbipKind, location, HMUninstallOutcome.KeptShared,
                        "other USB/IP software may use it"), null));
                    continue;
                }
                // Exit 0 counts as removed, 3010 as removed once Windows restarts, and any other
                // code as failed; exit 5, for example, reports "pnputil exit 5".
                items.Add(new Item(new HMUninstallEntry(usbip ? UsbipKind : PackageKind, location, HMUninstallOutcome.WouldRemove),
                    m => m.DeletePackage(package.PublishedName) switch
                    {
                        0 => (null, false),
                        3010 => (null, true),
                        int exit => ($"pnputil exit {exit}", false),
                    }));
            }
        }
        catch (Exception ex)
        {
            items.Add(new Item(new HMUninstallEntry(PackageKind, "driver store", HMUninstallOutcome.Failed, ex.Message), null));
        }
        foreach (string key in machine.RegistryKeys())
            items.Add(new Item(new HMUninstallEntry(RegistryKind, "HKLM\\" + key, HMUninstallOutcome.WouldRemove),
                m => { m.DeleteKey(key); return (null, false); }));
        if (machine.StagingFolder() is { } folder)
            items.Add(new Item(new HMUninstallEntry(FilesKind, folder, HMUninstallOutcome.WouldRemove),
                m => { m.DeleteFolder(folder); return (null, false); }));
        return new Plan(items, running);
    }

    internal static HMUninstallReport Preview(UninstallMachine machine, HMUninstallOptions options)
    {
        var plan = Look(machine, options);
        // The first argument marks the report as a preview; nothing on the machine changes.
        return new HMUninstallReport(true, plan.Running.Count > 0 ? HMUninstallStatus.Busy : HMUninstallStatus.Removed,
            [.. plan.Items.Select(i => i.Entry)], plan.Running);
    }

    internal static HMUninstallReport Run(UninstallMachine machine, HMUninstallOptions options)
    {
        var plan = Look(machine, options);
        var entries = plan.Items.Select(i => i.Entry).ToList();
        // A live program stops the run before the claim, so nothing has been removed.
        if (plan.Running.Count > 0)
            return new HMUninstallReport(false, HMUninstallStatus.Blocked, entries, plan.Running);

        bool restart = false;
        bool ran = machine.Claim(() =>
        {
            using (machine.DeployLock())
            {
                // A failed sweep is only logged; the planned removals still run.
                try { machine.SweepOrphans(); }
                catch (Exception ex) { DeviceOrchestrator.LogDiag($"uninstall: the orphan sweep threw {ex.GetType().Name}: {ex.Message}"); }
                // The entries were built from plan.Items in order, so index i writes each outcome
                // into its own item's slot.
                for (int i = 0; i < plan.Items.Count; i++)
                {
                    var item = plan.Items[i];
                    if (item.Remove == null) continue;
                    try
                    {
                        var (failure, needsRestart) = item.Remove(machine);
                        restart |= needsRestart;
                        entries[i] = failure == null
                            ? item.Entry.With(HMUninstallOutcome.Removed)
                            : item.Entry.With(HMUninstallOutcome.Failed, failure);
                    }
                    catch (Exception ex)
                    {
                        entries[i] = item.Entry.With(HMUninstallOutcome.Failed, ex.Message);
                    }
                }
            }
            // Runs after the deploy lock is released but still inside the claim.
            DriverDeploy.ForgetConfirmed();
        });
        // Another removal holds the gate, so every entry still reads as planned.
        if (!ran)
            return new HMUninstallReport(false, HMUninstallStatus.Busy, entries, []);

        // Whatever was removed must be gone from a second look; an item still there failed.
        var after = Look(machine, options).Items
            .Where(i => i.Entry.Outcome == HMUninstallOutcome.WouldRemove)
            .Select(i => (i.Entry.Kind, i.Entry.Location)).ToHashSet();
        // The second look keeps only WouldRemove items, so an entry that failed during the look
        // itself cannot match here.
        for (int i = 0; i < entries.Count; i++)
            if (entries[i].Outcome == HMUninstallOutcome.Removed && after.Contains((entries[i].Kind, entries[i].Location)))
                entries[i] = entries[i].With(HMUninstallOutcome.Failed, "it is still there after the removal");
        // A failed entry outweighs a pending restart, which outweighs plain success.
        var status = entries.Any(e => e.Outcome == HMUninstallOutcome.Failed) ? HMUninstallStatus.VerifyFailed
            : restart ? HMUninstallStatus.RestartRequired : HMUninstallStatus.Removed;
        return new HMUninstallReport(false, status, entries, []);
    }
}
