/*
 * Tests BthPS3Removal through its two static seams: ReadSeam returns a MachineState snapshot and
 * StepsSeam performs each removal step. The constructor points both at a FakeMachine and Dispose
 * clears them, and since xUnit builds a new test class instance per test, each test starts from
 * the full old setup. Preview and Plan only read, while Run also calls the steps, which the fake
 * logs in Steps and applies to its own state, so the next Read sees the change.
 */
using PadForge.Services;
using static PadForge.Services.BthPS3Removal;
using Package = PadForge.Services.Ds3DriverInstaller.DriverPackage;

namespace PadForge.Tests;

/// <summary>
/// The BthPS3 removal: its plan from one reading of the machine, and its run through the steps, against a
/// machine held in memory.
/// </summary>
public sealed class BthPS3RemovalTests : IDisposable
{
    /// <summary>
    /// Published as oem12.inf, the name the run's first "package" step shows.
    /// </summary>
    private static readonly Package Stack = new("BthPS3.inf", "Nefarius", "oem12.inf", "Nefarius Software Solutions e.U.");
    /// <summary>
    /// Published as oem40.inf; its signer is the one the certificate test gives to Other.
    /// </summary>
    private static readonly Package WinUsb = new("ds3_winusb.inf", "PadForge", "oem40.inf", "PadForge DS3 WinUSB");
    /// <summary>
    /// A package that belongs to neither removal; on its own it never becomes an item.
    /// </summary>
    private static readonly Package Other = new("pad.inf", "Someone", "oem41.inf", "Someone");

    private readonly FakeMachine _machine = new();

    public BthPS3RemovalTests()
    {
        ReadSeam = _machine.Read;
        StepsSeam = _machine;
    }

    public void Dispose()
    {
        // Cleared so no later test runs against this instance's machine.
        ReadSeam = null!;
        StepsSeam = null!;
    }

    [Fact]
    public void A_run_takes_off_what_the_plan_lists_setup_first_and_reports_each_item_removed()
    {
        Report preview = Preview();
        Assert.Equal(RemovalStatus.Previewed, preview.Status);
        Assert.Equal(
            new[] { ItemKind.Setup, ItemKind.ClassFilter, ItemKind.Service, ItemKind.Service, ItemKind.DriverPackage,
                ItemKind.DriverFile, ItemKind.WinUsbPackage, ItemKind.Certificate },
            preview.Items.Select(i => i.Kind));
        // A preview lists every item but calls no step.
        Assert.All(preview.Items, i => Assert.Equal(ItemOutcome.WouldRemove, i.Outcome));
        Assert.Empty(_machine.Steps);

        bool engineStopped = false;
        Report run = BthPS3Removal.Run(() => engineStopped = true);

        Assert.True(engineStopped);
        Assert.Equal(RemovalStatus.Removed, run.Status);
        Assert.False(run.IsPreview);
        Assert.All(run.Items, i => Assert.Equal(ItemOutcome.Removed, i.Outcome));
        // No "service" step appears because UninstallSetup already emptied the service list, and
        // removing the class filter logs nothing; the radio is turned on before the service is
        // disabled and off again before the restart.
        Assert.Equal(
            new[] { "uninstall {BTH}", "radio on", "disable", "radio off", "restart", "package oem12.inf",
                "file " + _machine.File, "package oem40.inf", "certificate" },
            _machine.Steps);
    }

    [Fact]
    public void While_DsHidMini_needs_the_stack_it_is_kept_and_only_the_WinUSB_leftovers_go_even_with_a_pad_connected()
    {
        _machine.DsHidMini = true;
        // Two pads connected: with the stack kept, they are no reason to block.
        _machine.Connected = 2;

        Report plan = Preview();
        Assert.Equal(RemovalStatus.Previewed, plan.Status);
        Assert.Equal(Blocker.None, plan.Blocker);
        Assert.All(plan.Items.Where(i => i.IsStack), i => Assert.Equal(ItemOutcome.Kept, i.Outcome));
        Assert.All(plan.Items.Where(i => !i.IsStack), i => Assert.Equal(ItemOutcome.WouldRemove, i.Outcome));

        Report run = BthPS3Removal.Run(null!);
        Assert.Equal(RemovalStatus.Removed, run.Status);
        Assert.Equal(new[] { "package oem40.inf", "certificate" }, _machine.Steps);
    }

    [Fact]
    public void A_connected_controller_or_a_failed_probe_blocks_the_stack_and_the_run_touches_nothing()
    {
        _machine.Connected = 1;
        // One connected pad is enough to block the stack.
        Assert.Equal(Blocker.ControllerConnected, Preview().Blocker);

        // Cleared so that the failed probe alone blocks the run.
        _machine.Connected = 0;
        _machine.Probed = false;
        Report run = BthPS3Removal.Run(null!);
        Assert.Equal(RemovalStatus.Blocked, run.Status);
        Assert.Equal(Blocker.NotChecked, run.Blocker);
        Assert.False(run.IsPreview);
        Assert.Empty(_machine.Steps);
    }

    [Fact]
    public void The_certificate_stays_while_another_package_is_signed_with_it_and_an_empty_machine_has_nothing()
    {
        // Another package signed with the WinUSB package's signer keeps the certificate.
        _machine.Packages.Add(Other with { Signer = "PadForge DS3 WinUSB" });
        Item cert = Preview().Items.Single(i => i.Kind == ItemKind.Certificate);
        Assert.Equal(ItemOutcome.Kept, cert.Outcome);

        // Argument order follows FakeMachine.Read: no setup, no filter, no services or files, only
        // the unrelated package, no certificate, probe done and nothing connected; Plan works on
        // this snapshot directly, without the seams.
        var empty = new MachineState(null!, null!, false, new List<string>(), new List<string>(), new List<Package> { Other },
            false, false, true, 0);
        Report nothing = Plan(empty);
        Assert.Equal(RemovalStatus.Nothing, nothing.Status);
        Assert.Empty(nothing.Items);
    }

    [Fact]
    public void A_step_that_throws_fails_its_item_and_a_delete_left_for_the_next_start_owes_a_restart()
    {
        // RemoveBthPs3Package now throws with this message, which the failed item reports as its
        // Reason.
        _machine.PackageRefusal = "in use";
        Report failed = BthPS3Removal.Run(null!);
        Assert.Equal(RemovalStatus.Failed, failed.Status);
        Item package = failed.Items.Single(i => i.Kind == ItemKind.DriverPackage);
        Assert.Equal(ItemOutcome.Failed, package.Outcome);
        Assert.Equal("in use", package.Reason);

        // A fresh machine whose driver file delete is deferred; the seams are repointed here and
        // Dispose clears them as usual.
        var machine = new FakeMachine { FileInUse = true };
        ReadSeam = machine.Read;
        StepsSeam = machine;
        Report pending = BthPS3Removal.Run(null!);
        Assert.Equal(RemovalStatus.RemovedRestartPending, pending.Status);
        Assert.Equal(ItemOutcome.Removed, pending.Items.Single(i => i.Kind == ItemKind.DriverFile).Outcome);
    }

    [Fact]
    public void A_radio_that_was_on_and_does_not_come_back_is_reported_as_failed()
    {
        // The radio starts on, and SetRadioOn cannot turn it back on once a restart step is
        // logged.
        _machine.RadioOn = true;
        _machine.RadioComesBack = false;

        Report run = BthPS3Removal.Run(null!);
        Assert.Equal(RemovalStatus.Failed, run.Status);
        // The radio item comes last, after the removal items.
        Item radio = run.Items.Last();
        Assert.Equal(ItemKind.Radio, radio.Kind);
        Assert.Equal(ItemOutcome.Failed, radio.Outcome);
    }

    /// <summary>A machine with the whole old DS3 setup on it, changed by the steps as they run.</summary>
    private sealed class FakeMachine : ISteps
    {
        public readonly List<string> Steps = new();
        public readonly string File = Path.Combine("drivers", "BthPS3.sys");
        public readonly List<Package> Packages = new() { Stack, WinUsb };
        private readonly List<string> _services = new() { "BthPS3", "BthPS3PSM" };
        private readonly List<string> _files = new();
        /// <summary>
        /// Product code handed to UninstallSetup; null once that step has run.
        /// </summary>
        private string? _setup = "{BTH}";
        private bool _filter = true;
        private bool _certificate = true;
        public bool DsHidMini;
        public bool Probed = true;
        public int Connected;
        public bool RadioOn;
        public bool RadioComesBack = true;
        public bool FileInUse;
        public string? PackageRefusal;

        /// <summary>
        /// The driver file exists until DeleteDriverFile removes it.
        /// </summary>
        public FakeMachine() => _files.Add(File);

        public MachineState Read() => new(_setup!, "Nefarius BthPS3", _filter, _services.ToList(), _files.ToList(),
            Packages.ToList(), _certificate, DsHidMini, Probed, Connected);

        public int UninstallSetup(string productCode, Action<string> log)
        {
            Steps.Add("uninstall " + productCode);
            // BthPS3's own uninstaller takes its services with it.
            _setup = null;
            _services.Clear();
            return 0;
        }

        /// <summary>
        /// Clears the filter without logging a step, so it never shows in Steps.
        /// </summary>
        public void RemoveClassFilter(Action<string> log) => _filter = false;
        public bool DisableService(Action<string> log) { Steps.Add("disable"); return true; }

        public bool SetRadioOn(bool on, Action<string> log)
        {
            Steps.Add(on ? "radio on" : "radio off");
            // Before a "restart" step the radio follows the request; after it, turning on works
            // only while RadioComesBack is true. With RadioComesBack false, "radio on" before the
            // restart sets true, and a later request to turn it on leaves it false.
            RadioOn = on && (RadioComesBack || !Steps.Contains("restart"));
            return true;
        }

        /// <summary>
        /// Only logs; the radio state is left for SetRadioOn to settle.
        /// </summary>
        public void RestartOffRadio(Action<string> log) => Steps.Add("restart");
        public bool RadioIsOn(int timeoutMs) => RadioOn;

        public void RemoveBthPs3Package(Package package, Action<string> log)
        {
            Steps.Add("package " + package.Published);
            if (PackageRefusal != null) throw new InvalidOperationException(PackageRefusal);
            Packages.Remove(package);
        }

        public bool DeleteService(string name, Action<string> log)
        {
            Steps.Add("service " + name);
            _services.Remove(name);
            // As in DeleteDriverFile, false means nothing is left waiting for the next start.
            return false;
        }

        public bool DeleteDriverFile(string path, Action<string> log)
        {
            Steps.Add("file " + path);
            // True leaves the file in place and reports the delete as deferred, which the run
            // turns into RemovedRestartPending.
            if (FileInUse) return true;
            _files.Remove(path);
            return false;
        }

        public void DeletePadForgePackage(Package package, Action<string> log)
        {
            Steps.Add("package " + package.Published);
            Packages.Remove(package);
        }

        public void RemoveCertificate(Action<string> log)
        {
            Steps.Add("certificate");
            _certificate = false;
        }
    }
}
