using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace PadForge.Services;

/// <summary>
/// The drivers and runtimes PadForge checks for on the machine.
/// </summary>
internal static partial class DriverInstaller
{
    /// <summary>
    /// Whether the HidHide driver is installed, with its driver file's version in <paramref name="version"/>
    /// (null when it cannot be read).
    /// </summary>
    internal static bool TryGetHidHideStatus(out string? version)
    {
        version = null;
        if (!OperatingSystem.IsWindows()) return false;
        using RegistryKey? service = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\HidHide");
        if (service == null) return false;

        string file = Path.Combine(Environment.SystemDirectory, "drivers", "HidHide.sys");
        if (File.Exists(file))
            version = FileVersionInfo.GetVersionInfo(file).FileVersion;
        return true;
    }

    /// <summary>The SHA-256 of a file as lowercase hex.</summary>
    internal static string Sha256Hex(string path)
    {
        using FileStream stream = File.OpenRead(path);
        return Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant();
    }
}

/// <summary>Why a HidHide setup did not finish.</summary>
internal enum HidHideSetupFailure
{
    /// <summary>The driver was installed but did not start.</summary>
    DriverDidNotStart,
    /// <summary>The filter is still listed after HidHide was removed.</summary>
    FilterStillListed,
}

/// <summary>A HidHide setup that did not finish.</summary>
internal sealed class HidHideSetupException : Exception
{
    public HidHideSetupException(HidHideSetupFailure failure, string message) : base(message) => Failure = failure;

    public HidHideSetupFailure Failure { get; }
}
