using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Microsoft.Win32;
using Nefarius.Utilities.DeviceManagement.PnP;
using Windows.Devices.Radios;

namespace PadForge.Services;

/// <summary>
/// The BthPS3 Bluetooth stack the DualShock 3 rides on, and what the old DS3 driver setup left on the machine:
/// reads of the stack, its setup, services, class filter, driver-store packages and the PadForge signing
/// certificate, and the steps that take them off again.
/// </summary>
internal static class Ds3DriverInstaller
{
    /// <summary>The services the BthPS3 stack registers: the profile driver and its PSM filter.</summary>
    internal static readonly string[] BthPs3Services = { "BthPS3", "BthPS3PSM" };

    /// <summary>The INF names of the BthPS3 packages in the driver store.</summary>
    internal static readonly string[] BthPs3Infs = { "BthPS3.inf", "BthPS3PSM.inf", "BthPS3_PDO_NULL_Device.inf" };

    private const string FilterService = "BthPS3PSM";
    private const string CertificateName = "PadForge DS3 WinUSB";

    /// <summary>The Bluetooth device class, whose lower filters list BthPS3PSM.</summary>
    private static readonly Guid BluetoothClass = new("e0cbf06c-cd8b-4647-bb8a-263b43f0f974");

    /// <summary>The interface every Bluetooth host radio exposes.</summary>
    private static readonly Guid BluetoothRadioInterface = new("92383b0e-f90e-4ac9-8d44-8c2d0d0ebda2");

    /// <summary>A driver-store package: its original INF name, provider, published oemNN.inf name and signer.</summary>
    internal sealed record DriverPackage(string InfName, string Provider, string Published, string Signer);

    // ----- reads -----

    /// <summary>The product code of BthPS3's own setup, with its display name; null when it is not installed.</summary>
    internal static string FindBthPs3Setup(out string displayName)
    {
        displayName = null;
        foreach (string root in new[]
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
        })
        {
            try
            {
                using RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(root);
                if (uninstall == null) continue;
                foreach (string code in uninstall.GetSubKeyNames())
                {
                    using RegistryKey entry = uninstall.OpenSubKey(code);
                    string name = entry?.GetValue("DisplayName") as string;
                    if (name == null || name.IndexOf("BthPS3", StringComparison.OrdinalIgnoreCase) < 0) continue;
                    displayName = name;
                    return code;
                }
            }
            catch
            {
            }
        }
        return null;
    }

    /// <summary>Whether a service is already marked for deletion (it goes at the next start).</summary>
    internal static bool IsServiceMarkedForDelete(string name)
    {
        try
        {
            using RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + name);
            return key?.GetValue("DeleteFlag") is int flag && flag != 0;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Counts the controllers BthPS3 has connected right now (its bus children). False when the devices
    /// could not be read; <paramref name="children"/> lists them and <paramref name="failure"/> says why not.
    /// </summary>
    internal static bool TryProbeBthPs3Children(out int connected, out List<string> children, out string failure)
    {
        connected = 0;
        children = new List<string>();
        failure = null;
        try
        {
            const uint CM_GETIDLIST_FILTER_ENUMERATOR = 0x1, CM_GETIDLIST_FILTER_PRESENT = 0x100;
            uint flags = CM_GETIDLIST_FILTER_ENUMERATOR | CM_GETIDLIST_FILTER_PRESENT;
            uint cr = CM_Get_Device_ID_List_Size(out uint length, "BTHPS3BUS", flags);
            // No such enumerator: BthPS3 is not loaded and has no children.
            if (cr is 0x0D /* CR_NO_SUCH_DEVNODE */ or 0x1E /* CR_INVALID_DEVICE_ID */
                or 0x1F /* CR_INVALID_DATA */ or 0x25 /* CR_NO_SUCH_VALUE */) return true;
            if (cr != 0) { failure = $"CM error {cr}"; return false; }
            var buffer = new char[length];
            cr = CM_Get_Device_ID_List("BTHPS3BUS", buffer, length, flags);
            if (cr != 0) { failure = $"CM error {cr}"; return false; }
            children = new string(buffer).Split('\0', StringSplitOptions.RemoveEmptyEntries).ToList();
            connected = children.Count;
            return true;
        }
        catch (Exception e)
        {
            failure = e.Message;
            return false;
        }
    }

    /// <summary>Whether BthPS3PSM is listed as a lower filter of the Bluetooth class.</summary>
    internal static bool IsBthPs3ClassFilterRegistered()
    {
        try
        {
            return DeviceClassFilters.GetLower(BluetoothClass)?.Contains(FilterService, StringComparer.OrdinalIgnoreCase) == true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Every third-party package in the driver store, as pnputil lists them.</summary>
    internal static IReadOnlyList<DriverPackage> ReadDriverPackages()
    {
        List<DriverPackage> packages = new();
        string output = RunTool("pnputil.exe", "/enum-drivers", out int code);
        if (code != 0 || output == null) return packages;

        // Each package is a block of "label: value" lines; the blocks are split by blank lines.
        foreach (string block in output.Replace("\r\n", "\n").Split("\n\n"))
        {
            List<string> values = new();
            Dictionary<string, string> byLabel = new(StringComparer.OrdinalIgnoreCase);
            foreach (string line in block.Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon <= 0) continue;
                string value = line[(colon + 1)..].Trim();
                values.Add(value);
                byLabel[line[..colon].Trim()] = value;
            }
            if (values.Count < 3 || !values[0].StartsWith("oem", StringComparison.OrdinalIgnoreCase)) continue;
            byLabel.TryGetValue("Signer Name", out string signer);
            // The first three lines are the published name, the original name and the provider.
            packages.Add(new DriverPackage(values[1], values[2], values[0], signer));
        }
        return packages;
    }

    /// <summary>Whether the PadForge signing certificate is in the machine's trusted stores.</summary>
    internal static bool HasSigningCertificate() => CertificateStores().Any(s => Certificates(s).Count > 0);

    /// <summary>Whether DsHidMini, which rides on BthPS3, is installed.</summary>
    internal static bool IsDsHidMiniInstalled() => ServiceExists("dshidmini");

    /// <summary>Whether any part of the BthPS3 stack is installed.</summary>
    internal static bool IsAnyBthPs3DriverInstalled() =>
        BthPs3Services.Any(s => ServiceExists(s) && !IsServiceMarkedForDelete(s))
        || ReadDriverPackages().Any(p => BthPs3Infs.Contains(p.InfName ?? string.Empty, StringComparer.OrdinalIgnoreCase));

    // ----- steps -----

    /// <summary>Runs BthPS3's own uninstaller quietly; its exit code.</summary>
    internal static int UninstallBthPs3Setup(string productCode, Action<string> log)
    {
        RunTool("msiexec.exe", $"/x {productCode} /qn /norestart", out int code);
        log?.Invoke($"msiexec /x {productCode} exited with {code}");
        return code;
    }

    /// <summary>Takes BthPS3PSM out of the Bluetooth class's lower filters.</summary>
    internal static void RemoveBthPs3ClassFilter(Action<string> log)
    {
        DeviceClassFilters.RemoveLower(BluetoothClass, FilterService);
        log?.Invoke("class filter " + FilterService + " removed");
    }

    /// <summary>Sets the BthPS3 service to disabled, so it is not loaded again when the radio restarts.</summary>
    internal static bool DisableBthPs3Service(Action<string> log)
    {
        try
        {
            using RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\BthPS3", true);
            if (key == null) return false;
            key.SetValue("Start", 4, RegistryValueKind.DWord);
            log?.Invoke("BthPS3 service disabled");
            return true;
        }
        catch (Exception e)
        {
            log?.Invoke("BthPS3 service not disabled: " + e.Message);
            return false;
        }
    }

    /// <summary>Switches the Bluetooth radios on or off; false when no radio took the state.</summary>
    internal static bool SetRadioOn(bool on, Action<string> log)
    {
        try
        {
            bool any = false;
            foreach (Radio radio in BluetoothRadios())
            {
                RadioAccessStatus status = radio.SetStateAsync(on ? RadioState.On : RadioState.Off).AsTask().GetAwaiter().GetResult();
                any |= status == RadioAccessStatus.Allowed;
            }
            log?.Invoke($"Bluetooth radio {(on ? "on" : "off")}: {(any ? "done" : "refused")}");
            return any;
        }
        catch (Exception e)
        {
            log?.Invoke("Bluetooth radio not switched: " + e.Message);
            return false;
        }
    }

    /// <summary>Whether a Bluetooth radio is on, waiting up to <paramref name="timeoutMs"/> for one to come on.</summary>
    internal static bool WaitForBluetoothRadio(int timeoutMs)
    {
        var watch = Stopwatch.StartNew();
        while (true)
        {
            try
            {
                if (BluetoothRadios().Any(r => r.State == RadioState.On)) return true;
            }
            catch
            {
            }
            if (watch.ElapsedMilliseconds >= timeoutMs) return false;
            Thread.Sleep(250);
        }
    }

    /// <summary>Restarts the Bluetooth host radios' devnodes, so their filters are loaded afresh.</summary>
    internal static void RestartOffRadio(Action<string> log)
    {
        for (int i = 0; Devcon.FindByInterfaceGuid(BluetoothRadioInterface, out PnPDevice radio, i); i++)
        {
            try
            {
                radio.Restart();
                log?.Invoke("restarted " + radio.InstanceId);
            }
            catch (Exception e)
            {
                log?.Invoke($"could not restart {radio.InstanceId}: {e.Message}");
            }
        }
    }

    /// <summary>Deletes a BthPS3 package from the driver store, uninstalling it from its devices.</summary>
    internal static void RemoveBthPs3Package(DriverPackage package, Action<string> log) => DeletePackage(package, log);

    /// <summary>Deletes the PadForge WinUSB package from the driver store.</summary>
    internal static void DeletePadForgePackage(DriverPackage package, Action<string> log) => DeletePackage(package, log);

    private static void DeletePackage(DriverPackage package, Action<string> log)
    {
        string output = RunTool("pnputil.exe", $"/delete-driver {package.Published} /uninstall /force", out int code);
        log?.Invoke($"pnputil /delete-driver {package.Published} ({package.InfName}) exited with {code}");
        if (code != 0)
            throw new InvalidOperationException((output ?? string.Empty).Trim());
    }

    /// <summary>Deletes a driver service. True when the deletion waits for the next start.</summary>
    internal static bool DeleteDriverService(string name, Action<string> log)
    {
        string output = RunTool("sc.exe", "delete " + name, out int code);
        log?.Invoke($"sc delete {name} exited with {code}");
        if (IsServiceMarkedForDelete(name)) return true;
        // 1060: the service does not exist (any more).
        if (code != 0 && code != 1060)
            throw new InvalidOperationException((output ?? string.Empty).Trim());
        return false;
    }

    /// <summary>Deletes a driver file. True when it is in use and is deleted at the next start instead.</summary>
    internal static bool DeleteDriverFile(string path, Action<string> log)
    {
        try
        {
            File.Delete(path);
            log?.Invoke("deleted " + path);
            return false;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            if (!MoveFileEx(path, null, 4 /* MOVEFILE_DELAY_UNTIL_REBOOT */))
                throw;
            log?.Invoke(path + " is deleted at the next start");
            return true;
        }
    }

    /// <summary>Takes the PadForge signing certificate out of the machine's trusted stores.</summary>
    internal static void RemoveSigningCertificate(Action<string> log)
    {
        foreach (StoreName name in CertificateStores())
        {
            using var store = new X509Store(name, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            foreach (X509Certificate2 cert in store.Certificates.Find(X509FindType.FindBySubjectName, CertificateName, false))
            {
                store.Remove(cert);
                log?.Invoke($"certificate {CertificateName} removed from {name}");
            }
        }
    }

    // ----- helpers -----

    private static StoreName[] CertificateStores() => new[] { StoreName.Root, StoreName.TrustedPublisher };

    private static X509Certificate2Collection Certificates(StoreName name)
    {
        try
        {
            using var store = new X509Store(name, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            return store.Certificates.Find(X509FindType.FindBySubjectName, CertificateName, false);
        }
        catch
        {
            return new X509Certificate2Collection();
        }
    }

    private static bool ServiceExists(string name)
    {
        try
        {
            using RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + name);
            return key != null;
        }
        catch
        {
            return false;
        }
    }

    private static IEnumerable<Radio> BluetoothRadios() =>
        Radio.GetRadiosAsync().AsTask().GetAwaiter().GetResult().Where(r => r.Kind == RadioKind.Bluetooth);

    private static string RunTool(string file, string arguments, out int exitCode)
    {
        exitCode = -1;
        try
        {
            using var process = Process.Start(new ProcessStartInfo(file, arguments)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            if (process == null) return null;
            string output = process.StandardOutput.ReadToEnd();
            process.StandardError.ReadToEnd();
            process.WaitForExit();
            exitCode = process.ExitCode;
            return output;
        }
        catch
        {
            return null;
        }
    }

    [DllImport("cfgmgr32.dll", EntryPoint = "CM_Get_Device_ID_List_SizeW", CharSet = CharSet.Unicode)]
    private static extern uint CM_Get_Device_ID_List_Size(out uint length, string filter, uint flags);

    [DllImport("cfgmgr32.dll", EntryPoint = "CM_Get_Device_ID_ListW", CharSet = CharSet.Unicode)]
    private static extern uint CM_Get_Device_ID_List(string filter, char[] buffer, uint length, uint flags);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool MoveFileEx(string existing, string replacement, int flags);
}
