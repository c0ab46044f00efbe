using Microsoft.Win32;

namespace HIDMaestro.Internal.Usbip;

/// <summary>Persistent record of one usbip install: the virtual hub Instance and the token that owns it. One record
/// per host — a second install replaces the first. <see cref="Read"/> on a bare or corrupt key reads as absent,
/// which every caller treats as "not installed"; a malformed record must never strand as much as a live one (plan 09
/// finding 2). The InstalledUtc is stored as a UTC round-trip string and parsed invariantly.</summary>
internal sealed record UsbipInstallRecord(
    string Instance, string? Token, string? OemInf, bool PackageAdded, string[] PackagesBefore,
    string AppsEntry, string? DriverVer, string Version, DateTime InstalledUtc, string SdkVersion)
{
    internal const string Key = @"SOFTWARE\HIDMaestroUsbip";

    /// <summary>
    /// Failures are logged and swallowed, so callers get no signal that the record was not written.
    /// </summary>
    internal static void Write(UsbipInstallRecord r)
    {
        try
        {
            using var record = Registry.LocalMachine.CreateSubKey(Key)!;
            // Token is the ownership proof; Instance is the handle to it. If the record names an Instance but no
            // Token (a bad write, a partial restore), every token-anchored check in the app answers "somebody
            // else's" and the record is unreadable in place. So whenever the Instance or its Token changes, the
            // old Instance is removed first and the new one is written back only at the end (plan 39 finding 2).
            var instanceChanged = !string.Equals(record.GetValue("Instance") as string, r.Instance, StringComparison.OrdinalIgnoreCase)
                                  || record.GetValue("Token") as string != r.Token;
            if (instanceChanged) record.DeleteValue("Instance", throwOnMissingValue: false);
            // Every optional field is either set or deleted, never left as it was, so no value
            // from an earlier install survives into this one.
            if (r.Token is not null) record.SetValue("Token", r.Token, RegistryValueKind.String);
            else record.DeleteValue("Token", throwOnMissingValue: false);
            if (r.OemInf is not null) record.SetValue("OemInf", r.OemInf, RegistryValueKind.String);
            else record.DeleteValue("OemInf", throwOnMissingValue: false);
            // Stored as DWord 1 or 0; Read treats any nonzero int as true.
            record.SetValue("PackageAdded", r.PackageAdded ? 1 : 0, RegistryValueKind.DWord);
            record.SetValue("PackagesBefore", r.PackagesBefore, RegistryValueKind.MultiString);
            record.SetValue("AppsEntry", r.AppsEntry, RegistryValueKind.String);
            if (r.DriverVer is not null) record.SetValue("DriverVer", r.DriverVer, RegistryValueKind.String);
            else record.DeleteValue("DriverVer", throwOnMissingValue: false);
            record.SetValue("Version", r.Version, RegistryValueKind.String);
            // The round-trip "o" format lets Read's RoundtripKind parse restore the same UTC
            // instant.
            record.SetValue("InstalledUtc", r.InstalledUtc.ToString("o", System.Globalization.CultureInfo.InvariantCulture), RegistryValueKind.String);
            record.SetValue("SdkVersion", r.SdkVersion, RegistryValueKind.String);
            // Instance is written last: it is the record's commit point. A record missing Instance reads as
            // absent, so a crash before this line leaves no half-written record that looks complete.
            record.SetValue("Instance", r.Instance, RegistryValueKind.String);
        }
        catch (Exception ex) { DeviceOrchestrator.LogDiag($"UsbipInstallRecord: not written: {ex.GetType().Name}: {ex.Message}"); }
    }

    /// <summary>The recorded install, or null when none.</summary>
    internal static UsbipInstallRecord? Read()
    {
        // Any registry failure reads as absent, the same as no install.
        try
        {
            using var record = Registry.LocalMachine.OpenSubKey(Key);
            var instance = record?.GetValue("Instance") as string;
            // No key, or a key without Instance (a Write that stopped before its commit point),
            // reads as not installed.
            if (string.IsNullOrEmpty(instance)) return null;
            // A missing or unparsable InstalledUtc does not reject the record; it reads as
            // DateTime.MinValue.
            DateTime.TryParse(record!.GetValue("InstalledUtc") as string, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out var installedUtc);
            return new UsbipInstallRecord(
                instance,
                Token: record.GetValue("Token") as string,
                OemInf: record.GetValue("OemInf") as string,
                PackageAdded: record.GetValue("PackageAdded") is int i && i != 0,
                PackagesBefore: record.GetValue("PackagesBefore") as string[] ?? [],
                AppsEntry: record.GetValue("AppsEntry") as string ?? "",
                DriverVer: record.GetValue("DriverVer") as string,
                Version: record.GetValue("Version") as string ?? "",
                InstalledUtc: installedUtc,
                SdkVersion: record.GetValue("SdkVersion") as string ?? "");
        }
        catch { return null; }
    }

    internal static bool Exists()
    {
        // Only the key is checked, so a bare key left by an interrupted Write counts here even
        // though Read returns null.
        try { using var k = Registry.LocalMachine.OpenSubKey(Key); return k is not null; }
        catch { return false; }
    }

    internal static void Delete()
    {
        // Removes the whole key, so a partial record goes too. A missing key is not an error, and
        // other failures are only logged.
        try { Registry.LocalMachine.DeleteSubKeyTree(Key, throwOnMissingSubKey: false); }
        catch (Exception ex) { DeviceOrchestrator.LogDiag($"UsbipInstallRecord: not deleted: {ex.GetType().Name}: {ex.Message}"); }
    }

    /// <summary>Keeps the record pointing at the package that is actually installed (plan 39 finding 5).
    /// The device's providing package is looked up through its Device Manager record, so a driver replaced through
    /// some other route — Device Manager's "Update driver", another tool, Windows Update — would otherwise leave the
    /// uninstall floor pointing at the old oem<N>.inf and its AppsEntry. The floor removes by recorded token: it
    /// deletes the record's OemInf if it still carries the token, otherwise it declines.
    /// The token is the ownership proof (plan 18 finding #4), so a package that still carries it is owned —
    /// record it. A package that does not carry it is somebody else's and is left alone.</summary>
    internal static void RefreshDriver()
    {
        var record = Read();
        if (record?.Token is null) return;
        // A device whose token differs from the record's is somebody else's, so the record is not
        // re-pointed to it.
        if (UsbipDriverInstaller.OwnerTokenOf(record.Instance) != record.Token) return;
        var oem = UsbipDriverInstaller.DriverInfPathOf(record.Instance);
        // Nothing to do when the device has no resolvable package or the record already names it.
        if (oem is null || string.Equals(oem, record.OemInf, StringComparison.OrdinalIgnoreCase)) return;
        // Only the surface this package family can land on. Without this, a third-party driver that inherits the
        // device — a Windows update or another tool reinstalling the shipped driver (plan 39 finding 1) —
        // would rewrite the floor to remove THEIR package by token at the next uninstall, even though nothing here
        // installed it (plan 43 finding 1).
        if (!UsbipDriverInstaller.IsPinnedPackage(oem)) return;
        // The pinned identity accompanies the pinned package, so the record's DriverVer and Version describe the
        // package the device actually runs (plan 43 finding 2).
        Record(record with
        {
            DriverVer = UsbipDriverInstaller.PinnedDriverVer(),
            Version = "0.9.8.1",
            SdkVersion = MachineClaims.SdkVersion,
        }, oem);
    }

    /// <summary>Completes a record left behind by a crash between DevReg.Write and the record write (plan 26
    /// finding #2): a Device Manager-only uninstall persists DevReg but cannot stop the process, so the next
    /// start finds no record and the orphan claim no startup pass touches. AppsEntry is the dispositive anchor
    /// (the device node began with it, so only our install made it); the device-bound driver the proof named is
    /// confirmed against the resolver before anything is written. Returns true when a record was written this
    /// way.</summary>
    internal static bool CompleteLateBind()
    {
        var record = Read();
        // Only a record with a Token but no OemInf is awaiting completion; a record with an OemInf
        // is already complete, and one without a Token cannot prove ownership.
        if (record is null || record.OemInf is not null || record.Token is null) return false;
        // Ownership holds only when the device and the recorded claim carry the same token.
        if (UsbipDriverInstaller.OwnerTokenOf(record.Instance) != record.Token) return false;
        // Ours began from this exact in-box stack now sitting on the device: a shipped USB / USBSTOR / compound
        // driver changes the stamp, so a plainly bound device is never invited to uninstall.
        if (UsbipDriverInstaller.AppsEntryStamp() != record.AppsEntry) return false;
        var oem = UsbipDriverInstaller.DriverInfPathOf(record.Instance);
        // The recorded release, not the shared simulator surface — this is a recovery path, and widening it to
        // IsPinnedPackage would let a pre-upgrade orphan of an older install be blessed under the new version
        // (plan 37 finding #5).
        if (oem is null || !UsbipDriverInstaller.IsRecordedRelease(record, oem)) return false;
        // Record works out PackageAdded again from the snapshot instead of keeping the stored
        // value.
        Record(record, oem);
        return true;
    }

    /// <summary>Writes the record against the package that provides the device. PackageAdded means the app added
    /// a package it must remove on uninstall: true only when the package is absent from the pre-install snapshot.</summary>
    private static void Record(UsbipInstallRecord r, string? oem)
    {
        // The match against the pre-install snapshot ignores case. With PackagesBefore
        // ["oem12.inf"] and oem "OEM12.INF", PackageAdded is false and uninstall leaves that
        // package in place.
        var addedByUs = !Array.Exists(r.PackagesBefore, p => string.Equals(p, oem, StringComparison.OrdinalIgnoreCase));
        Write(r with { OemInf = oem, PackageAdded = addedByUs });
        DeviceOrchestrator.LogDiag($"UsbipInstallRecord: {r.Instance} now runs {oem}.");
    }
}
