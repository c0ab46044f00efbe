using System.Globalization;
using System.Text.RegularExpressions;

namespace HIDMaestro.Internal;

/// <summary>The one place a deploy is decided and performed for this process, and the one gate every create passes through first. Every deploy path runs inside
/// the machine-wide deploy lock. The decision is the same everywhere: a newer driver is kept as it is, an older one is installed, and whichever bundled packages
/// the machine still lacks are installed on top. The version is read from the installed packages' own DriverVer lines and compared against the ones embedded
/// in this build.</summary>
internal static partial class DriverDeploy
{
    /// <summary>The name of the machine-wide deploy lock, completed by AdminNamespace.</summary>
    internal const string MutexObject = "Deploy";

    /// <summary>The manifest hash this process confirmed as current, or null if it never has. Written only under the machine-wide deploy lock, and set only
    /// when no package is older than the running build's own.</summary>
    private static string? s_confirmedManifest;

    /// <summary>The version line as it appears in the shipped packages: at the start of a line, the month/day/year date first, then the four-part
    /// version.</summary>
    [GeneratedRegex(@"(?m)^\s*DriverVer\s*=\s*(\d{1,2})/(\d{1,2})/(\d{4})\s*,\s*(\d+)\.(\d+)\.(\d+)\.(\d+)")]
    private static partial Regex DriverVerLine();

    /// <summary>Parses the "DriverVer = mm/dd/yyyy, n.n.n.n" line out of one package's INF text, or returns null when there is none or its date
    /// is not a valid date.</summary>
    internal static DriverStamp? ParseDriverVer(string infText)
    {
        Match m = DriverVerLine().Match(infText);

        // Called only after the Success check below, so it never parses a group that did not
        // match.
        int I(int g) => int.Parse(m.Groups[g].Value, CultureInfo.InvariantCulture);
        if (!m.Success)
            return null;
        try
        {
            // The groups run month, day, year, so the date is built from group 3, then 1, then 2.
            // A month of 13, or a day past the end of its month, throws here and yields null.
            return new DriverStamp(new DateTime(I(3), I(1), I(2)),
                new Version(I(4), I(5), I(6), I(7)));
        }
        catch (ArgumentOutOfRangeException)
        {
            return null;
        }
    }

    /// <summary>The newest driver the machine holds under hidmaestro.inf, or null when none does.</summary>
    internal static DriverStamp? InstalledDriver()
    {
        List<DriverStamp> stamps = Machine.Stamps("hidmaestro.inf");
        // Max throws on an empty list, hence the count check.
        return stamps.Count == 0 ? null : stamps.Max();
    }

    /// <summary>The packages whose newest copy on the machine is older than this build's embedded one, or that the machine does not hold at all.
    /// One package at a time, because the packages keep independent versions.</summary>
    internal static List<string> OlderThanBuild() =>
        [.. DriverBuilder.PackageInfs.Where(inf =>
        {
            List<DriverStamp> stamps = Machine.Stamps(inf);
            // A package with no copy on the machine counts as older, so it gets installed.
            return stamps.Count == 0 || stamps.Max().CompareTo(Machine.Embedded(inf)) < 0;
        })];

    /// <summary>Every package version actually deployed under the driver store's FileRepository for one named package. Throws nothing and never
    /// reports a package that is not actually on disk.</summary>
    internal static List<DriverStamp> InstalledStamps(string infName)
    {
        string fileRepository = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "DriverStore", "FileRepository");
        List<DriverStamp> stamps = [];
        try
        {
            // Each copy sits in a folder named after its INF plus a suffix. A folder without that
            // INF, or without a parseable DriverVer, is skipped.
            foreach (string dir in Directory.EnumerateDirectories(fileRepository, infName + "_*"))
                if (File.Exists(Path.Combine(dir, infName)) &&
                    ParseDriverVer(File.ReadAllText(Path.Combine(dir, infName))) is { } stamp)
                    stamps.Add(stamp);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        // An IO or access failure partway through keeps the stamps read before it.
        return stamps;
    }

    /// <summary>The packages of which the machine holds no copy exactly matching this build's embedded one.</summary>
    internal static List<string> MissingOfBuild() =>
        [.. DriverBuilder.PackageInfs.Where(inf =>
            !Machine.Stamps(inf).Any(s => s.CompareTo(Machine.Embedded(inf)) == 0))];

    /// <summary>The driver version this build embedded in its own hidmaestro.inf.</summary>
    internal static DriverStamp EmbeddedDriver() => Machine.Embedded("hidmaestro.inf");

    /// <summary>Reads the DriverVer line out of the named package's text as embedded in this assembly; throws when the package or its line is
    /// missing, which is a build defect rather than a deploy state.</summary>
    internal static DriverStamp EmbeddedStamp(string infName)
    {
        using Stream stream = typeof(DriverDeploy).Assembly.GetManifestResourceStream(DriverBuilder.NativePrefix + infName)
            ?? throw new InvalidOperationException("The embedded " + infName + " is missing from HIDMaestro.Core.dll.");
        using StreamReader reader = new(stream);
        // An INF whose DriverVer date is invalid also lands here.
        return ParseDriverVer(reader.ReadToEnd())
            ?? throw new InvalidOperationException("The embedded " + infName + " has no DriverVer line.");
    }

    internal static readonly Version MinimumDriverVersion = new(2, 0, 0);

    /// <summary>The machine-side work a deploy performs; a test installs its own instance over this one for the duration of its work.</summary>
    internal static DeployMachine Machine = new();

    /// <summary>The machine-side work a deploy performs, through a seam: production's implementation reaches the real machine-wide mutex, the real
    /// INF measurements, DriverBuilder's real install and mark work, and the real census; a test installs one that performs none of it.</summary>
    internal class DeployMachine
    {
        /// <summary>The machine-wide deploy lock, released when the returned object is disposed.</summary>
        internal virtual IDisposable Lock() => new Held(DriverDeploy.Acquire());
        /// <summary>Every version of the named package currently in the driver store.</summary>
        internal virtual List<DriverStamp> Stamps(string infName) => InstalledStamps(infName);
        /// <summary>The version this build has embedded for the named package.</summary>
        internal virtual DriverStamp Embedded(string infName) => EmbeddedStamp(infName);
        /// <summary>The census of devices and owner records.</summary>
        internal virtual OwnerCensus Census() => OwnerCensus.Take();
        /// <summary>DriverBuilder's own fast-path probe.</summary>
        internal virtual bool FastPath() => DriverBuilder.WillTakeFastPath();
        /// <summary>Republishes the machine's confirmation that its driver packages are current - called instead of a full deploy on the fast path.</summary>
        internal virtual void MarkConfirmed() => PnputilHelper.MarkInstalledConfirmed();
        /// <summary>DriverBuilder.InstalledManifestHash, forwarded the same way as FastPath above.</summary>
        internal virtual string? ManifestHash() => DriverBuilder.InstalledManifestHash();
        /// <summary>DriverBuilder.DriverStoreHasBothPackages, forwarded the same way as FastPath and ManifestHash above.</summary>
        internal virtual bool StoreHasBothPackages() => DriverBuilder.DriverStoreHasBothPackages();
        /// <summary>The full install-stage-and-mark work - DriverBuilder.DeployLocked.</summary>
        internal virtual void Deploy() => DriverBuilder.DeployLocked();
        /// <summary>Installs only the named packages; see DriverBuilder.AddPackagesLocked.</summary>
        internal virtual void AddPackages(IReadOnlyCollection<string> infs) => DriverBuilder.AddPackagesLocked(infs);
        /// <summary>Records on the machine what each package is now carrying; see DriverBuilder.RecordInstalledPayload.</summary>
        internal virtual void RecordPayload() => DriverBuilder.RecordInstalledPayload();
        /// <summary>Drops old protected-staging folders; see ProtectedStaging.PruneOldVersions.</summary>
        internal virtual void PruneStaging() => ProtectedStaging.PruneOldVersions();

        /// <summary>
        /// A mutex belongs to the thread that waited on it, so this must be disposed on the thread
        /// that took the lock, or ReleaseMutex throws. The finally still closes the handle in that
        /// case.
        /// </summary>
        private sealed class Held(Mutex mutex) : IDisposable
        {
            public void Dispose()
            {
                try
                {
                    mutex.ReleaseMutex();
                }
                finally
                {
                    mutex.Dispose();
                }
            }
        }
    }

    /// <summary>Takes the machine-wide deploy lock, waiting up to ten minutes (scaled) for another deploy to finish. An abandoned lock is taken over
    /// as owned.</summary>
    internal static Mutex Acquire()
    {
        // Not initially owned; ownership comes only from the wait below.
        Mutex machine = new(false, AdminNamespace.Name(MutexObject));
        try
        {
            // A generous wait, longer than a deploy actually takes, but it must stay a bound so a stuck holder never becomes a silent hang.
            if (!machine.WaitOne(TimeoutScale.Apply(600_000)))
            {
                // On timeout the handle is closed here because the caller never receives it.
                machine.Dispose();
                throw new InvalidOperationException("Another program's HIDMaestro driver deploy held the machine-wide deploy lock for ten minutes.");
            }
        }
        catch (AbandonedMutexException)
        {
            // this process owns the abandoned mutex now, the same as the success path - release it the same way, once the deploy is done.
        }
        // Returned owned, whether the wait succeeded or the lock was abandoned; it must be
        // released on this same thread.
        return machine;
    }

    /// <summary>Deploys HIDMaestro's own drivers only if they are not already current. Runs inside the machine-wide deploy lock.</summary>
    /// <param name="creatingToken">The engine's own correlation token for its create pipeline, or null from any other caller; a live controller of
    /// this process carrying it does not count as a holder.</param>
    internal static HMDriverInstallOutcome Run(string? creatingToken = null)
    {
        // The fast path needs no lock; it is checked again under the lock since a concurrent deploy may have finished in between.
        if (Machine.FastPath()) { Machine.MarkConfirmed(); return HMDriverInstallOutcome.AlreadyCurrent; }
        using IDisposable session = Machine.Lock();
        try
        {
        if (Machine.FastPath()) { Machine.MarkConfirmed(); return HMDriverInstallOutcome.AlreadyCurrent; }
        DriverStamp embedded = EmbeddedDriver();
        DriverStamp? installed = InstalledDriver();
        // ToString shows only the version, so the date is logged beside it.
        DeviceOrchestrator.LogDiag($"    deploy: embedded {embedded} ({embedded.Date:yyyy-MM-dd}), installed {installed?.ToString() ?? "none"}");
        // Device groups whose owner is Dead or DeadLegacy are not holders, and any other owner is.
        OwnerCensus census = Machine.Census();
        List<OwnerCensus.DeviceGroup> holders = [.. census.Devices.Where(d =>
            d.Owner is not (OwnerCensus.Owner.Dead or OwnerCensus.Owner.DeadLegacy))];
        // Live controllers that would be disturbed by a driver replacement: the caller's own create and controllers already counted
        // among the device holders are left out.
        List<(MachineClaims.OwnerRecord Owner, MachineClaims.ControllerEntry Entry)> heldControllers =
            [.. census.Records.Where(r => r.Live)
                .SelectMany(r => r.Controllers.Where(c =>
                    !string.Equals(c.Backend, "usbip", StringComparison.OrdinalIgnoreCase) &&
                    !(r.Self && creatingToken != null && string.Equals(c.Token, creatingToken, StringComparison.OrdinalIgnoreCase)) &&
                    !holders.Any(h => string.Equals(h.Key, c.Token, StringComparison.OrdinalIgnoreCase)))
                    .Select(c => (r, c)))];
        // Controllers on the usbip backend never count, so on their own they never block a full
        // deploy.
        bool servingControllers = holders.Count > 0 || heldControllers.Count > 0;
        // Computed before any install, so the add-only paths below install exactly the packages
        // that were stale at this point.
        List<string> supportStale = OlderThanBuild();
        if (installed == null || installed.Value.CompareTo(embedded) < 0)
        {
            // While controllers are being served by packages already on the machine, only the stale packages are added
            // rather than running the full deploy.
            bool anyPackageInstalled = DriverBuilder.PackageInfs.Any(inf => Machine.Stamps(inf).Count > 0);
            // A full deploy runs only when nothing is being served, or when no package exists yet
            // for anything to use.
            if (!servingControllers || !anyPackageInstalled)
            {
                Machine.Deploy();
                return installed == null ? HMDriverInstallOutcome.Installed : HMDriverInstallOutcome.Updated;
            }
            // On this path the packages already on the machine stay in place for the devices they
            // serve.
            Machine.AddPackages(supportStale);
            Machine.RecordPayload();
            return installed == null ? HMDriverInstallOutcome.Installed : HMDriverInstallOutcome.Updated;
        }
        // The machine holds a newer driver: keep it, but still add any package of this build it lacks.
        if (installed.Value.CompareTo(embedded) > 0)
        {
            // A newer driver, with no package older than this build's, leaves the machine
            // untouched.
            if (supportStale.Count == 0)
                return HMDriverInstallOutcome.KeptNewer;
            Machine.AddPackages(supportStale);
            // Reported as Installed rather than KeptNewer because packages were added.
            return HMDriverInstallOutcome.Installed;
        }
        // The machine holds exactly this build's driver: add whichever packages have no matching copy.
        List<string> missing = MissingOfBuild();
        // This needs an exact match, unlike OlderThanBuild, so a package present only in a newer
        // copy also counts as missing here.
        if (missing.Count > 0)
        {
            Machine.AddPackages(missing);
            Machine.RecordPayload();
            return HMDriverInstallOutcome.Installed;
        }
        // The payload is recorded even when nothing changed.
        Machine.RecordPayload();
        return HMDriverInstallOutcome.AlreadyCurrent;
        }
        finally
        {
            // Runs while the deploy lock is still held, since this finally completes before the
            // using releases it, including after the fast-path return under the lock. A failure
            // here is swallowed so cleanup never replaces the deploy's result or exception.
            try { Machine.PruneStaging(); } catch { /* cleanup only */ }
        }
    }

    /// <summary>The gate every create passes through: under the machine-wide deploy lock, makes sure this machine's HIDMaestro driver is current,
    /// running a deploy when the driver store lacks a package or holds an older one. Throws when the driver store still lacks the driver afterward.</summary>
    /// <returns>true if anything was installed or updated, false otherwise.</returns>
    internal static bool EnsureForCreate(string identityToken)
    {
        using (Machine.Lock())
        {
            string? hash = Machine.ManifestHash();
            // A null hash never matches the cache, so the store check below always runs then.
            if (hash != null &&
                string.Equals(hash, Volatile.Read(in s_confirmedManifest), StringComparison.OrdinalIgnoreCase))
                return false;
            bool deployed = false;
            // A deploy runs only when a package is absent or older than this build's.
            if (!Machine.StoreHasBothPackages() || OlderThanBuild().Count > 0)
            {
                // Run takes the deploy lock again on this thread. A named mutex counts repeated
                // waits by its owning thread, so that wait returns at once and Run's own release
                // leaves this outer hold in place.
                HMDriverInstallOutcome outcome = Run(identityToken);
                deployed = outcome is HMDriverInstallOutcome.Installed or HMDriverInstallOutcome.Updated;
                // Checked after Run whatever its outcome, so KeptNewer or AlreadyCurrent still
                // throws when the store lacks a package.
                if (!Machine.StoreHasBothPackages())
                    throw new InvalidOperationException($"The HIDMaestro driver is not in the driver store, and a deploy for this create ended with {outcome}.");
            }
            // Cached only when no package is older, so a machine still holding an older package is
            // checked again on every create. The hash is read again because the deploy may have
            // changed it.
            if (OlderThanBuild().Count == 0)
                Volatile.Write(ref s_confirmedManifest, Machine.ManifestHash());
            return deployed;
        }
    }

    /// <summary>Forgets the identity <see cref="EnsureForCreate"/> caches, so the next call checks the driver store as it actually stands now.</summary>
    internal static void ForgetConfirmed() => Volatile.Write(ref s_confirmedManifest, null);

    /// <summary>Whether no device group, other running program or controller of this program is using this build's packages; otherwise
    /// <paramref name="holders"/> describes whoever was found.</summary>
    internal static bool PackagesUnused(out string holders)
    {
        OwnerCensus holdsCensus = OwnerCensus.Take();
        // Counts every device group, including those whose owner is dead, unlike the holders in
        // Run.
        int groups = holdsCensus.Devices.Count;
        int holding = holdsCensus.Records.Count(r => r.Live && !r.Self);
        // This process counts only while it has controllers.
        bool ownSelf = holdsCensus.Records.Any(r => r.Self && r.Controllers.Count > 0);
        holders = $"{groups} device group(s), {holding} other running program(s)" + (ownSelf ? ", and this program's own controllers" : "");
        return groups == 0 && holding == 0 && !ownSelf;
    }

    /// <summary>A package's DriverVer: its date and four-part version. Ordered by major.minor.build first, then by date, then by revision.</summary>
    internal readonly record struct DriverStamp(DateTime Date, Version Version) : IComparable<DriverStamp>
    {
        public int CompareTo(DriverStamp other)
        {
            int result = Release.CompareTo(other.Release);
            if (result != 0)
                return result;
            result = Date.CompareTo(other.Date);
            if (result != 0)
                return result;
            // Revision is -1 on a version built without one, and clamping makes that equal to an
            // explicit 0.
            return Math.Max(0, Version.Revision).CompareTo(Math.Max(0, other.Version.Revision));
        }

        /// <summary>The major.minor.build part of the version.</summary>
        public Version Release => new(Version.Major, Version.Minor, Math.Max(0, Version.Build));

        public override string ToString() => Version.ToString();
    }
}
