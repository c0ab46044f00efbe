using HIDMaestro;
using HIDMaestro.Internal;
using static HIDMaestro.Internal.DriverDeploy;

namespace HIDMaestro.Tests;

/// <summary>A machine that holds the given package versions and records what a deploy did to it.</summary>
internal sealed class FakeDeployMachine : DriverDeploy.DeployMachine
{
    public readonly Dictionary<string, List<DriverStamp>> Store = new(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, DriverStamp> Build = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>The census a deploy sees; null for this machine's own.</summary>
    public OwnerCensus? CensusNow = new([], []);
    public bool Fast;
    public bool DeployLosesCompanion;
    public readonly List<string> Done = new();

    public static DriverStamp V(int major, int minor, int day = 1) => new(new DateTime(2025, 1, day), new Version(major, minor, 0, 0));

    internal override IDisposable Lock() { Done.Add("lock"); return new Released(); }
    internal override List<DriverStamp> Stamps(string infName) => Store.TryGetValue(infName, out var s) ? s : [];
    internal override DriverStamp Embedded(string infName) => Build[infName];
    internal override OwnerCensus Census() => CensusNow ?? base.Census();
    internal override bool FastPath() => Fast;
    internal override void MarkConfirmed() => Done.Add("confirm");
    internal override string? ManifestHash() => null;
    internal override bool StoreHasBothPackages() => DriverBuilder.PackageInfs.All(i => Stamps(i).Count > 0);
    internal override void Deploy()
    {
        Done.Add("deploy");
        foreach (var inf in DriverBuilder.PackageInfs) Store[inf] = [Build[inf]];
        if (DeployLosesCompanion) Store.Remove("hidmaestro_xusb.inf");
    }
    internal override void AddPackages(IReadOnlyCollection<string> infs)
    {
        Done.Add("add " + string.Join(",", infs));
        foreach (var inf in infs) Stamps(inf).Add(Build[inf]);
    }
    internal override void RecordPayload() => Done.Add("record");
    internal override void PruneStaging() => Done.Add("prune");

    private sealed class Released : IDisposable { public void Dispose() { } }
}

public class DriverDeployTests
{
    private static FakeDeployMachine Machine(DriverStamp build)
    {
        var machine = new FakeDeployMachine();
        foreach (var inf in DriverBuilder.PackageInfs) machine.Build[inf] = build;
        return machine;
    }

    private static HMDriverInstallOutcome RunOn(FakeDeployMachine machine)
    {
        var saved = DriverDeploy.Machine;
        DriverDeploy.Machine = machine;
        try { return DriverDeploy.Run(); }
        finally { DriverDeploy.Machine = saved; }
    }

    [Fact]
    public void DeployDecidesInstalledUpdatedAlreadyCurrentAndKeptNewer()
    {
        var build = FakeDeployMachine.V(2, 1);
        var empty = Machine(build);
        Assert.Equal(HMDriverInstallOutcome.Installed, RunOn(empty));
        Assert.Equal(["lock", "deploy", "prune"], empty.Done);

        var older = Machine(build);
        foreach (var inf in DriverBuilder.PackageInfs) older.Store[inf] = [FakeDeployMachine.V(2, 0)];
        Assert.Equal(HMDriverInstallOutcome.Updated, RunOn(older));

        var current = Machine(build);
        foreach (var inf in DriverBuilder.PackageInfs) current.Store[inf] = [build];
        Assert.Equal(HMDriverInstallOutcome.AlreadyCurrent, RunOn(current));
        Assert.DoesNotContain("deploy", current.Done);

        var newer = Machine(build);
        foreach (var inf in DriverBuilder.PackageInfs) newer.Store[inf] = [FakeDeployMachine.V(3, 0)];
        Assert.Equal(HMDriverInstallOutcome.KeptNewer, RunOn(newer));
        Assert.Equal(["lock", "prune"], newer.Done);

        var fast = Machine(build);
        fast.Fast = true;
        Assert.Equal(HMDriverInstallOutcome.AlreadyCurrent, RunOn(fast));
        Assert.Equal(["confirm"], fast.Done);
    }

    [Fact]
    public void ANewerDriverStillGetsAMissingPackageAndServedDevicesOnlyGetTheStaleOnes()
    {
        var build = FakeDeployMachine.V(2, 1);
        var newer = Machine(build);
        newer.Store["hidmaestro.inf"] = [FakeDeployMachine.V(3, 0)];
        // The companion is missing, so it is added and the outcome says something was installed.
        Assert.Equal(HMDriverInstallOutcome.Installed, RunOn(newer));
        Assert.Contains("add hidmaestro_xusb.inf", newer.Done);

        // A live program's controller is served by the old packages: no full deploy replaces them.
        var served = Machine(build);
        served.Store["hidmaestro.inf"] = [FakeDeployMachine.V(2, 0)];
        served.Store["hidmaestro_xusb.inf"] = [build];
        served.CensusNow = new([new MachineClaims.OwnerRecord
        {
            OwnerId = "other", Live = true,
            Controllers = [new MachineClaims.ControllerEntry("pad-1", "umdf2", 0)],
        }], []);
        Assert.Equal(HMDriverInstallOutcome.Updated, RunOn(served));
        Assert.Equal(["lock", "add hidmaestro.inf", "record", "prune"], served.Done);
    }

    [Fact]
    public void AControllerIsListedInThisProgramsRecordSoADeployLeavesThePackagesItsDeviceUses()
    {
        var build = FakeDeployMachine.V(2, 1);
        var machine = Machine(build);
        machine.CensusNow = null;
        foreach (var inf in DriverBuilder.PackageInfs) machine.Store[inf] = [FakeDeployMachine.V(2, 0)];
        var (controller, _) = HMControllerTests.OnStandIn(HMProfile.FromCatalog("keyboard")!);
        var (second, _) = HMControllerTests.OnStandIn(HMProfile.FromCatalog("mouse")!);
        using (controller)
        using (second)
        {
            // Each controller holds an index of its own and is listed with it in this program's record.
            Assert.NotEqual(controller.Index, second.Index);
            Assert.True(MachineClaims.IsHeld(MachineClaims.IndexPipeName(controller.Index)));
            Assert.Contains(new MachineClaims.ControllerEntry(controller.Token, "umdf2", controller.Index),
                OwnerCensus.Take().Records.Single(r => r.Self).Controllers);

            // An older driver under a live controller: only the stale packages are added.
            Assert.Equal(HMDriverInstallOutcome.Updated, RunOn(machine));
            Assert.DoesNotContain("deploy", machine.Done);
        }
        Assert.DoesNotContain(OwnerCensus.Take().Records.SelectMany(r => r.Controllers), c => c.Token == controller.Token);
    }

    [Fact]
    public void DriverVerLinesAreReadAndOrderedByReleaseThenDate()
    {
        Assert.Equal(new DriverStamp(new DateTime(2025, 3, 14), new Version(2, 1, 0, 7)),
            ParseDriverVer("[Version]\r\nDriverVer = 03/14/2025, 2.1.0.7\r\n"));
        Assert.Null(ParseDriverVer("DriverVer = 13/40/2025, 2.1.0.7"));
        Assert.Null(ParseDriverVer("; DriverVer = 03/14/2025, 2.1.0.7"));
        // A later release wins over a later date; within one release the date decides.
        Assert.True(FakeDeployMachine.V(2, 1, 1).CompareTo(FakeDeployMachine.V(2, 0, 28)) > 0);
        Assert.True(FakeDeployMachine.V(2, 1, 2).CompareTo(FakeDeployMachine.V(2, 1, 1)) > 0);
    }

    [Fact]
    public void ACreateDeploysWhatTheStoreLacksAndRefusesWhenItStillLacksIt()
    {
        var saved = DriverDeploy.Machine;
        try
        {
            var build = FakeDeployMachine.V(2, 1);
            var empty = Machine(build);
            DriverDeploy.Machine = empty;
            Assert.True(DriverDeploy.EnsureForCreate("token"));
            Assert.Contains("deploy", empty.Done);
            // Current now: the next create installs nothing.
            Assert.False(DriverDeploy.EnsureForCreate("token"));

            var broken = Machine(build);
            broken.DeployLosesCompanion = true;
            DriverDeploy.Machine = broken;
            Assert.Throws<InvalidOperationException>(() => DriverDeploy.EnsureForCreate("token"));
        }
        finally
        {
            DriverDeploy.Machine = saved;
        }
    }
}
