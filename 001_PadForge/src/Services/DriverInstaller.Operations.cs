using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;
using PadForge.Common;

namespace PadForge.Services;

/// <summary>Which MIDI runtime is installed.</summary>
internal enum MidiRuntimeKind
{
    /// <summary>No MIDI runtime was found.</summary>
    None,
    /// <summary>Windows MIDI Services (its service is registered).</summary>
    WindowsMidiServices,
}

/// <summary>The MIDI runtime found on the machine.</summary>
internal readonly record struct MidiRuntimeInstall(MidiRuntimeKind Kind, string? Version);

// The installs and removals the main window offers. No file shows where these packages come
// from or how their installers are run, so each operation reports that it is not available
// through its failure; the checks read what Windows records.
internal static partial class DriverInstaller
{
    /// <summary>The Windows MIDI Services service key.</summary>
    private const string MidiServiceKey = @"SYSTEM\CurrentControlSet\Services\MidiSrv";

    private static PlatformNotSupportedException NotAvailable(string what) =>
        new($"No installer is known for {what} in this build.");

    /// <summary>The MIDI runtime on the machine: Windows MIDI Services when its service is registered.</summary>
    internal static MidiRuntimeInstall FindMidiRuntime()
    {
        if (!OperatingSystem.IsWindows()) return new(MidiRuntimeKind.None, null);
        using RegistryKey? service = Registry.LocalMachine.OpenSubKey(MidiServiceKey);
        if (service == null) return new(MidiRuntimeKind.None, null);

        string? version = null;
        if (service.GetValue("ImagePath") is string image)
        {
            string file = Environment.ExpandEnvironmentVariables(image.Trim('"'));
            if (File.Exists(file))
                version = FileVersionInfo.GetVersionInfo(file).FileVersion;
        }
        return new(MidiRuntimeKind.WindowsMidiServices, version);
    }

    /// <summary>Whether a MIDI runtime is installed.</summary>
    internal static bool IsMidiRuntimeInstalled() => FindMidiRuntime().Kind != MidiRuntimeKind.None;

    /// <summary>The installed MIDI runtime's version, or null when none is installed or it cannot be read.</summary>
    internal static string? GetMidiRuntimeVersion() => FindMidiRuntime().Version;

    /// <summary>Whether removing a runtime of this kind cannot be undone from here (it can't be installed again).</summary>
    internal static bool MidiUninstallIsIrreversible(MidiRuntimeKind kind) => kind != MidiRuntimeKind.None;

    /// <summary>Installs the MIDI runtime.</summary>
    internal static void InstallMidiRuntime() => throw NotAvailable("the MIDI runtime");

    /// <summary>
    /// Uninstalls the MIDI runtime. Returns whether an uninstaller was started, with its exit in
    /// <paramref name="exited"/>.
    /// </summary>
    internal static bool UninstallMidiRuntime(out Task exited)
    {
        if (FindMidiRuntime().Kind == MidiRuntimeKind.None)
            throw new DriverCheckException(DriverCheckFailure.NoMidiRuntime, "No MIDI runtime is installed.");
        exited = Task.CompletedTask;
        throw NotAvailable("the MIDI runtime's removal");
    }

    /// <summary>The SteamVR folder PadForge installed, or null when it installed none.</summary>
    internal static string? GetOwnedSteamVrDir() => null;

    /// <summary>Moves an owned SteamVR's config and log folders inside its install folder; false when there is none.</summary>
    internal static bool ContainOwnedSteamVrDataPaths() => GetOwnedSteamVrDir() != null;

    /// <summary>Installs SteamVR into <paramref name="installDir"/>.</summary>
    internal static Task InstallSteamVRAsync(string installDir) =>
        Task.FromException(NotAvailable("SteamVR"));

    /// <summary>Removes the SteamVR folder PadForge installed.</summary>
    internal static void UninstallSteamVR()
    {
        if (GetOwnedSteamVrDir() == null)
            throw new DriverCheckException(DriverCheckFailure.NoOwnedSteamVr, "PadForge installed no SteamVR.");
    }

    /// <summary>Installs the HidHide driver.</summary>
    internal static void InstallHidHide() => throw NotAvailable("HidHide");

    /// <summary>Removes the HidHide driver.</summary>
    internal static void UninstallHidHide() => throw NotAvailable("HidHide's removal");

    /// <summary>Removes the ViGEmBus driver.</summary>
    internal static void UninstallViGEmBus() => throw NotAvailable("ViGEmBus's removal");

    /// <summary>Removes the vJoy driver.</summary>
    internal static void UninstallVJoy() => throw NotAvailable("vJoy's removal");

    /// <summary>Installs the Visual C++ 2008 runtime.</summary>
    internal static void InstallVc2008Runtime() =>
        throw new DriverCheckException(DriverCheckFailure.Vc2008RuntimeMissing, NotAvailable("the Visual C++ 2008 runtime").Message);

    /// <summary>
    /// Installs the Falcon driver from <paramref name="package"/> onto a plugged-in Falcon that no driver
    /// claims; the Falcon's USB nodes are listed afresh, as the engine's sweep may not be running.
    /// </summary>
    internal static void InstallFalconDriver(string package)
    {
        var falcon = Common.Input.Falcon.FalconSweepStatus.None with { NodeDrivers = Common.Input.Falcon.FalconSweep.NodeDrivers() };
        if (falcon.NodeDrivers.Length == 0)
            throw new DriverCheckException(DriverCheckFailure.FalconNotPluggedIn, "No Falcon is plugged in.");
        if (!falcon.HasDriverlessNode)
            throw new DriverCheckException(DriverCheckFailure.FalconOnAnotherDriver, "The Falcon is on another driver.", falcon.OtherDrivers);
        if (string.IsNullOrEmpty(package) || !File.Exists(package))
            throw new DriverCheckException(DriverCheckFailure.FalconDriverPackageMissing, "The Falcon driver package was not found.");
        throw NotAvailable("the Falcon driver");
    }

    /// <summary>Installs the Strike 7 runtime from <paramref name="package"/>.</summary>
    internal static void InstallStrike7Runtime(string package) => throw NotAvailable("the Strike 7 runtime");

    /// <summary>Installs a downloaded Strike 7 library once its SHA-256 matches <paramref name="sha256"/>.</summary>
    internal static void InstallStrike7Library(string path, string sha256)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path)
            || !string.Equals(Sha256Hex(path), sha256, StringComparison.OrdinalIgnoreCase))
            throw new DriverCheckException(DriverCheckFailure.Strike7SdkHashMismatch, "The Strike 7 library does not match its expected hash.");
        throw NotAvailable("the Strike 7 library");
    }
}
