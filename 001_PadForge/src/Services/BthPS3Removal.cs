using System.Collections;
using System.IO;
using Microsoft.Win32;
using PadForge.Engine;
using P = PadForge.Resources.Strings;

namespace PadForge.Services;

/// <summary>
/// Removes the BthPS3 Bluetooth driver stack and what the old driver setup left behind: BthPS3's
/// own uninstaller, its class filter, its services, driver files and driver store packages, plus
/// the PadForge WinUSB package and the PadForge signing certificate. The machine is read once, a
/// plan is made from it, and the run carries out that plan after the engine has let go of its
/// handles.
/// </summary>
internal static class BthPS3Removal
{
    /// <summary>Test seam for the reading: replaces the registry and file reads.</summary>
    internal static Func<MachineState> ReadSeam;

    /// <summary>Test seam for the steps a run takes.</summary>
    internal static ISteps StepsSeam;

    /// <summary>Where the BthPS3 driver files live.</summary>
    internal static IEnumerable<string> DriverFilePaths()
    {
        // For example, a service name s gives System32\drivers\s.sys under the system directory.
        return Ds3DriverInstaller.BthPs3Services
            .Select(s => Path.Combine(Environment.SystemDirectory, "drivers", s + ".sys"));
    }

    /// <summary>
    /// Reads and plans only; nothing on the machine changes.
    /// </summary>
    internal static Report Preview() => Plan(Read());

    /// <summary>Reads the machine's current BthPS3 state.</summary>
    internal static MachineState Read()
    {
        if (ReadSeam != null) return ReadSeam();

        string setup = Ds3DriverInstaller.FindBthPs3Setup(out string displayName);
        List<string> services = new();
        foreach (string name in Ds3DriverInstaller.BthPs3Services)
        {
            try
            {
                using RegistryKey key = Registry.LocalMachine
                    .OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + name);
                // A service already marked for deletion counts as gone. A key that cannot be read
                // is treated as absent.
                if (key != null && !Ds3DriverInstaller.IsServiceMarkedForDelete(name))
                    services.Add(name);
            }
            catch
            {
            }
        }

        // A failed probe leaves Probed false, which blocks any stack removal as NotChecked.
        bool probed = Ds3DriverInstaller.TryProbeBthPs3Children(
            out int connected, out _, out _);

        return new MachineState(
            setup,
            displayName,
            Ds3DriverInstaller.IsBthPs3ClassFilterRegistered(),
            services,
            DriverFilePaths().Where(File.Exists).ToList(),
            Ds3DriverInstaller.ReadDriverPackages(),
            Ds3DriverInstaller.HasSigningCertificate(),
            Ds3DriverInstaller.IsDsHidMiniInstalled(),
            probed,
            connected);
    }

    /// <summary>
    /// What a removal would do, from a reading already taken. Deterministic: everything the
    /// machine said is in the parameter and nothing here touches it.
    /// </summary>
    internal static Report Plan(MachineState m)
    {
        List<Item> items = new();
        // While DsHidMini is installed it still needs the BthPS3 stack, so every part of it is kept.
        string keep = m.DsHidMini ? P.Strings.Instance.BthPS3Uninstall_DsHidMini : null;

        void Stack(ItemKind kind, string location)
        {
            items.Add(new Item(kind, location,
                keep != null ? ItemOutcome.Kept : ItemOutcome.WouldRemove, keep));
        }

        // The Setup item needs a product code; the display name only labels it.
        if (m.SetupProductCode != null) Stack(ItemKind.Setup, m.SetupName ?? "Nefarius BthPS3 Bluetooth Drivers");
        if (m.ClassFilter) Stack(ItemKind.ClassFilter, "BthPS3PSM");
        foreach (string s in m.Services)
            Stack(ItemKind.Service, s);

        // A null InfName is compared as empty, so it matches no BthPS3 INF.
        foreach (Ds3DriverInstaller.DriverPackage p in m.Packages.Where(IsBthPs3Package))
            Stack(ItemKind.DriverPackage, Name(p));

        foreach (string f in m.DriverFiles)
            Stack(ItemKind.DriverFile, f);

        // PadForge's own WinUSB package is never kept.
        foreach (Ds3DriverInstaller.DriverPackage p in m.Packages.Where(IsPadForgeWinUsbPackage))
            items.Add(new Item(ItemKind.WinUsbPackage, Name(p), ItemOutcome.WouldRemove));

        // The certificate stays while any package other than the WinUSB one is signed with it.
        if (m.Certificate)
        {
            // Another package signed with the same certificate keeps it. The signer name is
            // compared case-sensitively.
            bool travels = m.Packages.Any(p => !IsPadForgeWinUsbPackage(p)
                && string.Equals(p.Signer, "PadForge DS3 WinUSB",
                    StringComparison.Ordinal));
            items.Add(travels
                ? new Item(ItemKind.Certificate, "PadForge DS3 WinUSB",
                    ItemOutcome.Kept, P.Strings.Instance.BthPS3Uninstall_CertificateKept)
                : new Item(ItemKind.Certificate, "PadForge DS3 WinUSB",
                    ItemOutcome.WouldRemove));
        }

        // Removing any part of the stack needs a completed probe and no connected controller.
        Blocker blocker = Blocker.None;
        // The blocker is weighed only when a stack item would go. A stack kept for DsHidMini, or a
        // run touching only the WinUSB package and certificate, goes ahead even with a controller
        // connected.
        if (items.Any(i => i.IsStack && i.Outcome == ItemOutcome.WouldRemove))
            blocker = !m.Probed ? Blocker.NotChecked : m.Connected > 0 ? Blocker.ControllerConnected : Blocker.None;

        // Blocked wins over Previewed, even when non-stack items would also go.
        RemovalStatus status = blocker != Blocker.None ? RemovalStatus.Blocked
            : items.Any(i => i.Outcome == ItemOutcome.WouldRemove) ? RemovalStatus.Previewed : RemovalStatus.Nothing;
        return new Report(IsPreview: true, status, blocker, items, m.SetupProductCode);
    }

    private static bool IsBthPs3Package(Ds3DriverInstaller.DriverPackage p) =>
        Ds3DriverInstaller.BthPs3Infs.Contains(p.InfName ?? string.Empty, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Both the INF name, ignoring case, and the provider, exactly, must match.
    /// </summary>
    private static bool IsPadForgeWinUsbPackage(Ds3DriverInstaller.DriverPackage p) =>
        string.Equals(p.InfName, "ds3_winusb.inf", StringComparison.OrdinalIgnoreCase)
        && string.Equals(p.Provider, "PadForge", StringComparison.Ordinal);

    /// <summary>
    /// This string is both the item's Location and the key Find matches on, so the two must stay
    /// built the same way.
    /// </summary>
    private static string Name(Ds3DriverInstaller.DriverPackage p) => p.Published + " (" + p.InfName + ")";

    /// <summary>
    /// The teardown. It carries out what <see cref="Plan"/> says goes, after the engine has let
    /// go of its handles, and reports each item from a fresh read afterwards.
    /// </summary>
    internal static Report Run(Action stopEngine)
    {
        // Only what the plan says goes is taken on.
        static List<Item> Taking(Report report) =>
            report.Items.Where(i => i.Outcome == ItemOutcome.WouldRemove).ToList();

        // Let go of every handle PadForge holds before anything is deleted.
        stopEngine?.Invoke();

        // The machine is read after the engine stops, so the plan sees the state once PadForge's
        // handles are gone.
        MachineState machine = Read();
        Report plan = Plan(machine);
        // Nothing is touched on this path. The plan is returned as a run result.
        if (plan.Status is RemovalStatus.Blocked or RemovalStatus.Nothing)
            return plan with { IsPreview = false };

        // Captured before the uninstaller runs, because machine is replaced by later reads.
        IReadOnlyList<Ds3DriverInstaller.DriverPackage> packagesRead = machine.Packages;
        ISteps steps = StepsSeam ?? RealSteps.Instance;
        Dictionary<Item, string> failed = new();
        // Set when the uninstaller asks for a restart (exit 3010) or a delete waits for the next start.
        bool pending = false;
        // Paths are compared ignoring case, the same as in Still.
        HashSet<string> scheduled = new(StringComparer.OrdinalIgnoreCase);
        Item radio = null;

        // A step's exception becomes that item's failure message instead of stopping the run.
        void Run(Item item, Action step)
        {
            try { step(); }
            catch (Exception ex) { failed[item] = ex.Message; }
        }

        // A package as last read, or as it was before the uninstaller ran.
        Ds3DriverInstaller.DriverPackage Find(Item item) =>
            machine.Packages.Concat(packagesRead).First(p => Name(p) == item.Location);

        void Uninstall()
        {
            // Any other exit code throws, and Run records it against the Setup item.
            int rc = steps.UninstallSetup(plan.SetupProductCode, Log);
            // 0 and 1605 (not installed) are done; 3010 is done but needs a restart.
            if (rc == 3010) pending = true;
            else if (rc is not (0 or 1605))
                throw new InvalidOperationException($"BthPS3's own uninstaller exited with {rc}.");
        }

        List<Item> stack = Taking(plan);

        // The uninstaller goes first because it removes part of the stack itself.
        Item setup = stack.FirstOrDefault(i => i.Kind == ItemKind.Setup);
        if (setup != null)
        {
            Run(setup, Uninstall);

            // The uninstaller takes part of the stack with it: the rest is planned again from a
            // fresh read, together with the items that are not part of the stack.
            machine = Read();
            // The uninstaller may take services, files and packages with it, so the rest of the
            // stack is re-planned from the fresh read. Items are records compared by value, so
            // Distinct drops a WinUSB or certificate item that both the old and the new plan list
            // unchanged.
            stack = Taking(Plan(machine)).Where(i => i.Kind != ItemKind.Setup)
                .Concat(stack.Where(i => !i.IsStack)).Distinct().ToList();
        }

        // The radio steps run only when the class filter or a BthPS3 package is taken. Packages
        // are removed after the service is disabled and the radio is switched off and restarted.
        if (stack.Any(i => i.Kind is ItemKind.ClassFilter or ItemKind.DriverPackage))
        {
            Item f = stack.FirstOrDefault(i => i.Kind == ItemKind.ClassFilter);
            if (f != null) Run(f, () => steps.RemoveClassFilter(Log));

            // The radio is switched on for the teardown when it was off, and afterwards only a
            // radio that was on to begin with is turned back on.
            bool wasOn = steps.RadioIsOn(0);
            // RadioIsOn(0) checks without waiting. The 20-second wait happens only when switching
            // on reports success, and its result is not used.
            if (!wasOn && steps.SetRadioOn(true, Log))
                steps.RadioIsOn(20_000);

            steps.DisableService(Log);

            steps.SetRadioOn(false, Log);

            steps.RestartOffRadio(Log);

            foreach (Item item in stack.Where(i => i.Kind == ItemKind.DriverPackage))
                Run(item, () => steps.RemoveBthPs3Package(Find(item), Log));

            if (wasOn)
            {
                steps.SetRadioOn(true, Log);
                // Only a radio that was on before and stays off after 20 seconds is reported, as a
                // Failed Radio item.
                if (!steps.RadioIsOn(20_000))
                    radio = new Item(ItemKind.Radio, "Bluetooth", ItemOutcome.Failed,
                        P.Strings.Instance.BthPS3Uninstall_RadioOff);
            }
        }

        // A true return means deletion waits for the next start. |= keeps a restart already owed.
        foreach (Item item in stack.Where(i => i.Kind == ItemKind.Service))
            Run(item, () => pending |= steps.DeleteService(item.Location, Log));

        // A file that is in use is scheduled for deletion at the next start.
        foreach (Item item in stack.Where(i => i.Kind == ItemKind.DriverFile))
            Run(item, () => { if (steps.DeleteDriverFile(item.Location, Log)) { pending = true; scheduled.Add(item.Location); } });

        foreach (Item item in stack.Where(i => i.Kind == ItemKind.WinUsbPackage))
            Run(item, () => steps.DeletePadForgePackage(Find(item), Log));

        foreach (Item item in stack.Where(i => i.Kind == ItemKind.Certificate))
            Run(item, () => steps.RemoveCertificate(Log));

        // Read again for the result: whatever a new plan still lists is still there, except a
        // driver file already scheduled for deletion at the next start.
        IReadOnlyList<Item> after = Plan(Read()).Items;
        // Driver files are matched by kind and path ignoring case. A file scheduled for deletion
        // at the next start counts as removed even though it is still on disk.
        bool Still(Item item) =>
            (item.Kind != ItemKind.DriverFile || !scheduled.Contains(item.Location))
            && after.Any(a => a.Kind == item.Kind
                && string.Equals(a.Location, item.Location, StringComparison.OrdinalIgnoreCase));

        // Items are reported in the original plan's order. Kept items pass through as planned.
        List<Item> wire = new();
        foreach (Item item in plan.Items)
        {
            if (item.Outcome != ItemOutcome.WouldRemove) { wire.Add(item); continue; }
            if (!Still(item))
                wire.Add(item with { Outcome = ItemOutcome.Removed });
            else
                wire.Add(item with { Outcome = ItemOutcome.Failed,
                    Reason = failed.TryGetValue(item, out string reason)
                        ? reason
                        : P.Strings.Instance.BthPS3Uninstall_StillThere });
        }
        if (radio != null)
            wire.Add(radio);
        // Any failure, including the radio not coming back, outranks a pending restart.
        RemovalStatus result = wire.Any(i => i.Outcome == ItemOutcome.Failed) ? RemovalStatus.Failed
            : pending ? RemovalStatus.RemovedRestartPending : RemovalStatus.Removed;
        return new Report(IsPreview: false, result, Blocker.None, wire, plan.SetupProductCode);
    }

    private static void Log(string message) => SdlDiagLog.WriteLine("BTHPS3 removal: " + message);

    /// <summary>Writes a report to the diagnostics log.</summary>
    internal static void Log(Report report)
    {
        // A null report writes nothing.
        if (report == null) return;
        SdlDiagLog.WriteLine($"BTHPS3 removal: {(report.IsPreview ? "preview" : "run")}: "
            + $"{report.Status}{(report.Blocker != Blocker.None ? ", " + report.Blocker : "")}, "
            + $"{report.Items.Count} item(s)");
        foreach (Item item in report.Items)
            SdlDiagLog.WriteLine($"BTHPS3 removal: {item.Kind} {item.Location}: {item.Outcome}"
                + (item.Reason != null ? $" ({item.Reason})" : ""));
    }

    /// <summary>The blocker as the page shows it.</summary>
    internal static string BlockerText(Blocker blocker) => blocker switch
    {
        Blocker.ControllerConnected => P.Strings.Instance.BthPS3Uninstall_Connected,
        Blocker.NotChecked => P.Strings.Instance.BthPS3Uninstall_NotChecked,
        _ => string.Empty,
    };

    /// <summary>The result's one sentence, the way the status line says it.</summary>
    internal static string StatusLine(Report report) => report.Status switch
    {
        RemovalStatus.Removed => P.Strings.Instance.Status_BthPS3Removed,
        RemovalStatus.RemovedRestartPending => P.Strings.Instance.Status_BthPS3RemovedRestart,
        RemovalStatus.Blocked => string.Format(P.Strings.Instance.Status_BthPS3RemovalBlocked_Format, BlockerText(report.Blocker)),
        RemovalStatus.Nothing => P.Strings.Instance.BthPS3Uninstall_Nothing,
        _ => P.Strings.Instance.Status_BthPS3RemovalFailed,
    };

    /// <summary>What an item is, the way the list labels it.</summary>
    internal static string KindText(ItemKind kind) => kind switch
    {
        ItemKind.Setup => P.Strings.Instance.BthPS3Uninstall_KindSetup,
        ItemKind.ClassFilter => P.Strings.Instance.BthPS3Uninstall_KindFilter,
        ItemKind.Service => P.Strings.Instance.BthPS3Uninstall_KindService,
        ItemKind.DriverFile => P.Strings.Instance.BthPS3Uninstall_KindFile,
        ItemKind.DriverPackage => P.Strings.Instance.BthPS3Uninstall_KindPackage,
        ItemKind.WinUsbPackage => P.Strings.Instance.BthPS3Uninstall_KindWinUsb,
        ItemKind.Certificate => P.Strings.Instance.BthPS3Uninstall_KindCertificate,
        _ => P.Strings.Instance.BthPS3Uninstall_KindRadio,
    };

    internal enum ItemKind
    {
        Setup,          // BthPS3's own uninstaller
        ClassFilter,    // the BthPS3PSM class filter
        Service,        // a BthPS3 service still registered
        DriverFile,     // a BthPS3 driver file left in the drivers folder
        DriverPackage,  // a BthPS3 package in the driver store
        WinUsbPackage,  // the PadForge WinUSB store package from the old build
        Certificate,    // the PadForge signing certificate
        Radio,          // the Bluetooth radio, when it did not come back on
    }

    internal enum ItemOutcome
    {
        WouldRemove,    // the preview's word: this goes
        Removed,        // this run's word only
        Kept,           // still needed by DsHidMini, or a certificate another package is signed with
        Failed,         // a step threw, or the item is still there after the run
    }

    internal enum RemovalStatus
    {
        Previewed,             // the plan, nothing touched yet
        Nothing,               // nothing to remove
        Blocked,               // a blocker stands
        Removed,
        RemovedRestartPending,
        Failed,                // something could not be removed
    }

    internal enum Blocker
    {
        None,
        ControllerConnected,
        NotChecked,            // the connected controllers could not be probed
    }

    /// <summary>One line in the result - the component's kind, where it was, and what happened to it.</summary>
    internal sealed record Item(
        ItemKind Kind,
        string Location,
        ItemOutcome Outcome,
        string Reason = null)
    {
        /// <summary>The BthPS3 components themselves, as opposed to the WinUSB package, certificate and radio.</summary>
        internal bool IsStack => Kind is ItemKind.ClassFilter or ItemKind.Service
            or ItemKind.Setup or ItemKind.DriverFile or ItemKind.DriverPackage;
    }

    /// <summary>The outcome of a preview or a run.</summary>
    internal sealed record Report(
        bool IsPreview,
        RemovalStatus Status,
        Blocker Blocker,
        IReadOnlyList<Item> Items,
        string SetupProductCode);

    /// <summary>One reading of the machine a removal is planned from.</summary>
    internal sealed record MachineState(
        string SetupProductCode,
        string SetupName,
        bool ClassFilter,
        IReadOnlyList<string> Services,
        IReadOnlyList<string> DriverFiles,
        IReadOnlyList<Ds3DriverInstaller.DriverPackage> Packages,
        bool Certificate,
        bool DsHidMini,
        bool Probed,
        int Connected);

    /// <summary>
    /// For DeleteService and DeleteDriverFile, a true return means the removal waits for the next
    /// start.
    /// </summary>
    internal interface ISteps
    {
        int UninstallSetup(string productCode, Action<string> log);
        void RemoveClassFilter(Action<string> log);
        bool DisableService(Action<string> log);
        bool SetRadioOn(bool on, Action<string> log);
        void RestartOffRadio(Action<string> log);
        bool RadioIsOn(int timeoutMs);
        void RemoveBthPs3Package(Ds3DriverInstaller.DriverPackage package, Action<string> log);
        bool DeleteService(string name, Action<string> log);
        bool DeleteDriverFile(string path, Action<string> log);
        void DeletePadForgePackage(Ds3DriverInstaller.DriverPackage package, Action<string> log);
        void RemoveCertificate(Action<string> log);
    }

    private sealed class RealSteps : ISteps
    {
        internal static readonly RealSteps Instance = new();

        public int UninstallSetup(string productCode, Action<string> log) =>
            Ds3DriverInstaller.UninstallBthPs3Setup(productCode, log);
        public void RemoveClassFilter(Action<string> log) => Ds3DriverInstaller.RemoveBthPs3ClassFilter(log);
        public bool DisableService(Action<string> log) => Ds3DriverInstaller.DisableBthPs3Service(log);
        public bool SetRadioOn(bool on, Action<string> log) => Ds3DriverInstaller.SetRadioOn(on, log);
        public void RestartOffRadio(Action<string> log) => Ds3DriverInstaller.RestartOffRadio(log);
        public bool RadioIsOn(int timeoutMs) => Ds3DriverInstaller.WaitForBluetoothRadio(timeoutMs);
        public void RemoveBthPs3Package(Ds3DriverInstaller.DriverPackage package, Action<string> log) =>
            Ds3DriverInstaller.RemoveBthPs3Package(package, log);
        public bool DeleteService(string name, Action<string> log) =>
            Ds3DriverInstaller.DeleteDriverService(name, log);
        public bool DeleteDriverFile(string path, Action<string> log) =>
            Ds3DriverInstaller.DeleteDriverFile(path, log);
        public void DeletePadForgePackage(Ds3DriverInstaller.DriverPackage package, Action<string> log) =>
            Ds3DriverInstaller.DeletePadForgePackage(package, log);
        public void RemoveCertificate(Action<string> log) => Ds3DriverInstaller.RemoveSigningCertificate(log);
    }
}
