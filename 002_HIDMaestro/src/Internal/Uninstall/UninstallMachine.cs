using Microsoft.Win32;

namespace HIDMaestro.Internal.Uninstall;

/// <summary>
/// The machine-side work of an uninstall, through a seam: production's reaches the device tree,
/// the driver store, the registry and the staging folder; a test installs one that reaches none.
/// </summary>
internal class UninstallMachine
{
    /// <summary>The machine HMUninstall works on.</summary>
    internal static UninstallMachine Current = new();

    /// <summary>The owner records and HIDMaestro devices.</summary>
    internal virtual OwnerCensus Census() => OwnerCensus.Take();

    /// <summary>The driver store's packages of HIDMaestro, of its WinUSB binding and of the USB/IP client.</summary>
    internal virtual IReadOnlyList<PnputilHelper.StorePackage> StorePackages()
    {
        if (!OperatingSystem.IsWindows()) return [];
        PnputilHelper.Run("/enum-drivers", out string output);
        return [.. PnputilHelper.ParseEnumDrivers(output).Where(p => Uninstaller.IsOwnPackage(p.OriginalName) || Uninstaller.IsUsbipPackage(p.OriginalName))];
    }

    /// <summary>The HKLM keys HIDMaestro keeps that exist now.</summary>
    internal virtual IReadOnlyList<string> RegistryKeys()
    {
        if (!OperatingSystem.IsWindows()) return [];
        var keys = new List<string>();
        foreach (string path in new[] { DriverBuilder.Key, RegistryLedger.Root })
        {
            using RegistryKey? key = Registry.LocalMachine.OpenSubKey(path);
            if (key != null) keys.Add(path);
        }
        return keys;
    }

    /// <summary>The staging folder, when it exists.</summary>
    internal virtual string? StagingFolder() => Directory.Exists(ProtectedStaging.Root) ? ProtectedStaging.Root : null;

    /// <summary>Runs the removal behind the machine's remove lock; false when another removal is
    /// already past the point of no return.</summary>
    internal virtual bool Claim(Action removal) => RemovalGate.Claim(() =>
    {
        RemovalGate.RemovingHere = true;
        removal();
    });

    /// <summary>Holds the machine-wide deploy lock, so no create deploys while the packages go.</summary>
    internal virtual IDisposable DeployLock()
    {
        Mutex mutex = DriverDeploy.Acquire();
        return new Held(mutex);
    }

    /// <summary>Reclaims what dead owners left (their devices, records, ledger holds, phantoms),
    /// keeping the packages for the steps that follow.</summary>
    internal virtual void SweepOrphans() => OwnerSweep.RemoveOrphaned(true);

    /// <summary>Removes one devnode with its subtree; true once it has left the tree.</summary>
    internal virtual bool RemoveDevice(string instanceId)
    {
        DeviceManager.RemoveDevice(instanceId, TimeoutScale.Apply(120_000), false, true, null, null);
        return OwnerSweep.AllGone([instanceId]);
    }

    /// <summary>Deletes one driver-store package; the pnputil exit code.</summary>
    internal virtual int DeletePackage(string publishedName) =>
        PnputilHelper.Run($"/delete-driver {publishedName} /uninstall /force", out _);

    internal virtual void DeleteKey(string path)
    {
        if (OperatingSystem.IsWindows())
            Registry.LocalMachine.DeleteSubKeyTree(path, false);
    }

    internal virtual void DeleteFolder(string path) => Directory.Delete(path, true);

    /// <summary>Releases the deploy lock on the thread that took it.</summary>
    private sealed class Held(Mutex mutex) : IDisposable
    {
        public void Dispose()
        {
            try { mutex.ReleaseMutex(); }
            finally { mutex.Dispose(); }
        }
    }
}
