/*
 * Tests the uninstaller against an in-memory machine that records each removal it is asked to make
 * in Done, so a test can check both the report and the exact order of side effects.
 * FakeUninstallMachine.Installed builds one installed setup: a dead owner, one device group, three
 * store packages, a registry key and a staging folder. Each test changes one thing, such as a live
 * owner, a restart exit code, a stuck item or a contested claim, then reads the outcome from
 * Uninstaller.Preview or Uninstaller.Run.
 */
using HIDMaestro;
using HIDMaestro.Internal;
using HIDMaestro.Internal.Uninstall;

namespace HIDMaestro.Tests;

/// <summary>A machine holding given devices, packages, keys and files, which removes them when asked.</summary>
internal sealed class FakeUninstallMachine : UninstallMachine
{
    public List<MachineClaims.OwnerRecord> Records = new();
    public List<OwnerCensus.DeviceGroup> Devices = new();
    public List<PnputilHelper.StorePackage> Packages = new();
    public List<string> Keys = new();
    public string? Folder;
    /// <summary>
    /// Instance IDs or published package names whose removal does not take: RemoveDevice returns
    /// false for them, while DeletePackage still returns DeleteExit but leaves the package in the
    /// store for the later check to find.
    /// </summary>
    public readonly HashSet<string> Stuck = new();
    /// <summary>
    /// Exit code returned by every DeletePackage call; 3010 in the restart case turns the run
    /// status into RestartRequired.
    /// </summary>
    public int DeleteExit;
    public bool Contested;
    public readonly List<string> Done = new();

    /// <summary>
    /// Devices is copied with ToList, so removals during a run do not change a census already
    /// taken; Records is handed over as the list itself.
    /// </summary>
    internal override OwnerCensus Census() => new(Records, Devices.ToList());
    internal override IReadOnlyList<PnputilHelper.StorePackage> StorePackages() => Packages.ToList();
    internal override IReadOnlyList<string> RegistryKeys() => Keys.ToList();
    internal override string? StagingFolder() => Folder;
    /// <summary>
    /// When Contested is set the removal action is never invoked, so an empty Done afterwards shows
    /// that the sweep and every delete run only inside the action passed here.
    /// </summary>
    internal override bool Claim(Action removal) { if (Contested) return false; removal(); return true; }
    internal override IDisposable DeployLock() => new Nothing();
    internal override void SweepOrphans() => Done.Add("sweep");
    internal override bool RemoveDevice(string instanceId)
    {
        Done.Add("device " + instanceId);
        if (Stuck.Contains(instanceId)) return false;
        // Matches on the first instance ID only, the same ID the report lists for the device.
        Devices.RemoveAll(d => d.InstanceIds[0] == instanceId);
        return true;
    }
    internal override int DeletePackage(string publishedName)
    {
        Done.Add("package " + publishedName);
        if (!Stuck.Contains(publishedName)) Packages.RemoveAll(p => p.PublishedName == publishedName);
        return DeleteExit;
    }
    internal override void DeleteKey(string path) { Done.Add("key " + path); Keys.Remove(path); }
    internal override void DeleteFolder(string path) { Done.Add("files"); Folder = null; }

    private sealed class Nothing : IDisposable { public void Dispose() { } }

    public static FakeUninstallMachine Installed() => new()
    {
        Records = [new MachineClaims.OwnerRecord { OwnerId = "gone", Live = false, ImagePath = @"C:\old\app.exe", ProcessId = 40 }],
        Devices = [new OwnerCensus.DeviceGroup { Key = "pad-1", Owner = OwnerCensus.Owner.Dead, ControllerIndex = 0,
            InstanceIds = [@"ROOT\VID_045E&PID_028E&IG_00\0000", @"HID\VID_045E&PID_028E&IG_00\1&0000"] }],
        Packages = [new("oem5.inf", "hidmaestro.inf", "2.1.0.0"), new("oem6.inf", "hidmaestro_xusb.inf", "2.1.0.0"),
            new("oem7.inf", "hmusbip.inf", "1.0.0.0")],
        Keys = [@"SOFTWARE\HIDMaestro"],
        Folder = "/staging",
    };
}

public class UninstallTests
{
    /// <summary>
    /// Projects entries to value tuples so Assert.Equal can compare the whole ordered report at
    /// once.
    /// </summary>
    private static IEnumerable<(string, string, HMUninstallOutcome)> Rows(HMUninstallReport r) =>
        r.Entries.Select(e => (e.Kind, e.Location, e.Outcome));

    [Fact]
    public void PreviewListsWhatItWouldRemoveAndWhatItKeepsShared()
    {
        var machine = FakeUninstallMachine.Installed();
        var report = Uninstaller.Preview(machine, new HMUninstallOptions());
        Assert.True(report.IsPreview);
        Assert.Equal(HMUninstallStatus.Removed, report.Status);
        Assert.Empty(report.RunningPrograms);
        // Only the group's first (ROOT) instance ID is listed, the key row gains an HKLM prefix
        // the stored path lacks, and the USB/IP package is kept by default.
        Assert.Equal([
            ("Device", @"ROOT\VID_045E&PID_028E&IG_00\0000", HMUninstallOutcome.WouldRemove),
            ("Driver package", "oem5.inf (hidmaestro.inf)", HMUninstallOutcome.WouldRemove),
            ("Driver package", "oem6.inf (hidmaestro_xusb.inf)", HMUninstallOutcome.WouldRemove),
            ("USB/IP driver", "oem7.inf (hmusbip.inf)", HMUninstallOutcome.KeptShared),
            ("Registry key", @"HKLM\SOFTWARE\HIDMaestro", HMUninstallOutcome.WouldRemove),
            ("Staged files", "/staging", HMUninstallOutcome.WouldRemove)], Rows(report));
        // A preview calls no removal method.
        Assert.Empty(machine.Done);

        // With USB/IP included, its driver goes as well.
        var withUsbip = Uninstaller.Preview(machine, new HMUninstallOptions { IncludeUsbip = true });
        Assert.Contains(("USB/IP driver", "oem7.inf (hmusbip.inf)", HMUninstallOutcome.WouldRemove), Rows(withUsbip));
    }

    [Fact]
    public void AnotherRunningProgramMakesThePreviewBusyAndBlocksTheRun()
    {
        var machine = FakeUninstallMachine.Installed();
        // A live record of another owner is what makes the machine busy; the dead record from
        // Installed does not.
        machine.Records.Add(new MachineClaims.OwnerRecord { OwnerId = "other", Live = true, ImagePath = @"C:\Games\tool.exe", ProcessId = 77 });
        var preview = Uninstaller.Preview(machine, new HMUninstallOptions());
        Assert.Equal(HMUninstallStatus.Busy, preview.Status);
        var program = Assert.Single(preview.RunningPrograms);
        Assert.Equal((@"C:\Games\tool.exe", 77), (program.ImagePath, program.ProcessId));

        var run = Uninstaller.Run(machine, new HMUninstallOptions());
        Assert.False(run.IsPreview);
        Assert.Equal(HMUninstallStatus.Blocked, run.Status);
        // Blocked before anything runs, not even the orphan sweep.
        Assert.Empty(machine.Done);
    }

    [Fact]
    public void RunRemovesEverythingAndChecksItIsGone()
    {
        var machine = FakeUninstallMachine.Installed();
        var run = Uninstaller.Run(machine, new HMUninstallOptions());
        Assert.Equal(HMUninstallStatus.Removed, run.Status);
        // Sweep first, then the device, packages, key and files; oem7.inf never appears because
        // the USB/IP driver is kept.
        Assert.Equal(["sweep", @"device ROOT\VID_045E&PID_028E&IG_00\0000", "package oem5.inf", "package oem6.inf",
            @"key SOFTWARE\HIDMaestro", "files"], machine.Done);
        Assert.Equal(HMUninstallOutcome.KeptShared, run.Entries.Single(e => e.Kind == "USB/IP driver").Outcome);

        // pnputil asking for a restart makes the status say so.
        var restart = FakeUninstallMachine.Installed();
        restart.DeleteExit = 3010;
        Assert.Equal(HMUninstallStatus.RestartRequired, Uninstaller.Run(restart, new HMUninstallOptions()).Status);

        // A package still in the store after its delete fails the check.
        var stuck = FakeUninstallMachine.Installed();
        // DeletePackage still returns 0 here, so the failure is found only by reading the store
        // again after the deletes.
        stuck.Stuck.Add("oem6.inf");
        var failed = Uninstaller.Run(stuck, new HMUninstallOptions());
        Assert.Equal(HMUninstallStatus.VerifyFailed, failed.Status);
        Assert.Equal(HMUninstallOutcome.Failed, failed.Entries.Single(e => e.Location.StartsWith("oem6.inf")).Outcome);

        // A removal already past its point of no return elsewhere leaves nothing for this one.
        var contested = FakeUninstallMachine.Installed();
        contested.Contested = true;
        Assert.Equal(HMUninstallStatus.Busy, Uninstaller.Run(contested, new HMUninstallOptions()).Status);
        Assert.Empty(contested.Done);
    }
}
