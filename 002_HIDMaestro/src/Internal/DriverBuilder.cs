using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace HIDMaestro.Internal;

/// <summary>
/// Stages the driver packages this build embeds and installs them into the driver store with
/// pnputil. Every member that changes the machine runs under DriverDeploy's machine-wide lock
/// (the "Locked" ones) and records what the machine now carries under
/// HKLM\SOFTWARE\HIDMaestro, so the next deploy can tell an unchanged payload at a glance.
/// </summary>
internal static class DriverBuilder
{
    /// <summary>The registry key the payload record lives under.</summary>
    internal const string Key = "SOFTWARE\\HIDMaestro";

    /// <summary>The value holding the manifest hash of the payload last installed.</summary>
    internal const string ManifestValue = "PayloadManifest";

    /// <summary>The driver packages this build deploys: the UMDF2 HID driver and its XUSB companion.
    /// The companion's INF name is this build's choice: the files name only hidmaestro.inf.</summary>
    internal static readonly IReadOnlyList<string> PackageInfs = ["hidmaestro.inf", "hidmaestro_xusb.inf"];

    /// <summary>One embedded payload file: its manifest resource name and the file it is staged as.</summary>
    internal readonly record struct PayloadFile(string Source, string FileName);

    /// <summary>The resource prefix of an architecture's native payload.</summary>
    internal static string NativePrefixFor(Architecture architecture) =>
        "HIDMaestro.Native." + (architecture == Architecture.Arm64 ? "arm64" : "x64") + ".";

    /// <summary>The resource prefix of the running machine's native payload.</summary>
    internal static string NativePrefix => NativePrefixFor(RuntimeInformation.OSArchitecture);

    /// <summary>The payload of <paramref name="architecture"/>: the package INFs, which a build must
    /// embed, and beside them every other file it embeds for that architecture (the catalogs and
    /// binaries the INFs name), all staged in one folder.</summary>
    internal static IReadOnlyList<PayloadFile> PayloadFor(Architecture architecture)
    {
        string prefix = NativePrefixFor(architecture);
        var beside = typeof(DriverBuilder).Assembly.GetManifestResourceNames()
            .Where(n => n.StartsWith(prefix, StringComparison.Ordinal)).Select(n => n[prefix.Length..]).Order(StringComparer.Ordinal);
        return [.. PackageInfs.Union(beside).Select(f => new PayloadFile(prefix + f, f))];
    }

    /// <summary>A SHA-256 over the running architecture's embedded payload, in file order: what
    /// the machine carries after a deploy of this build.</summary>
    internal static string BuildManifestHash()
    {
        HMBuildInfo.ThrowIfMissing(HMPayload.Driver, "Deploying the driver needs its packages.");
        using var sha = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        foreach (var file in PayloadFor(RuntimeInformation.OSArchitecture))
        {
            using Stream s = typeof(DriverBuilder).Assembly.GetManifestResourceStream(file.Source)!;
            using var copy = new MemoryStream();
            s.CopyTo(copy);
            sha.AppendData(copy.ToArray());
        }
        return Convert.ToHexString(sha.GetHashAndReset());
    }

    /// <summary>The manifest hash the machine recorded for its installed payload, or null when none
    /// is recorded (or the machine keeps no registry).</summary>
    internal static string? InstalledManifestHash()
    {
        if (!OperatingSystem.IsWindows()) return null;
        using RegistryKey? key = Registry.LocalMachine.OpenSubKey(Key);
        return key?.GetValue(ManifestValue) as string;
    }

    /// <summary>Whether the driver store holds a copy of every package.</summary>
    internal static bool DriverStoreHasBothPackages() =>
        PackageInfs.All(inf => DriverDeploy.InstalledStamps(inf).Count > 0);

    /// <summary>Whether a deploy has nothing to do: the recorded payload is this build's and both
    /// packages are in the driver store.</summary>
    internal static bool WillTakeFastPath()
    {
        string? installed = InstalledManifestHash();
        if (installed == null || !HMBuildInfo.Carries(HMPayload.Driver, RuntimeInformation.OSArchitecture))
            return false;
        return string.Equals(installed, BuildManifestHash(), StringComparison.OrdinalIgnoreCase) && DriverStoreHasBothPackages();
    }

    /// <summary>Stages and installs every package, records the payload and republishes the
    /// confirmation. Runs under the deploy lock.</summary>
    internal static void DeployLocked()
    {
        AddPackagesLocked(PackageInfs.ToArray());
        RecordInstalledPayload();
        PnputilHelper.MarkInstalledConfirmed();
    }

    /// <summary>Stages this build's payload and installs only the named packages. Runs under the
    /// deploy lock.</summary>
    internal static void AddPackagesLocked(IReadOnlyCollection<string> infs)
    {
        if (infs.Count == 0) return;
        string staging = ProtectedStaging.Stage(PayloadFor(RuntimeInformation.OSArchitecture), BuildManifestHash());
        foreach (string inf in infs)
        {
            int exit = PnputilHelper.Run($"/add-driver \"{Path.Combine(staging, inf)}\" /install", out string output);
            // 0 installed, 259 (ERROR_NO_MORE_ITEMS) added with no device to bind yet, 3010 needs a restart.
            if (exit is not (0 or 259 or 3010))
                throw new InvalidOperationException($"pnputil could not add {inf} (exit {exit}): {output.Trim()}");
            DeviceOrchestrator.LogDiag($"    deploy: added {inf} (pnputil exit {exit})");
        }
    }

    /// <summary>Records this build's manifest hash as what the machine carries.</summary>
    internal static void RecordInstalledPayload()
    {
        if (!OperatingSystem.IsWindows()) return;
        using RegistryKey key = Registry.LocalMachine.CreateSubKey(Key);
        key.SetValue(ManifestValue, BuildManifestHash(), RegistryValueKind.String);
    }
}
