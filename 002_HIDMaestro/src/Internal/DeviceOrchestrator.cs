using System.Diagnostics;
using System.Globalization;
using Microsoft.Win32;

namespace HIDMaestro.Internal;

/// <summary>
/// Creates, tracks and removes the virtual devices of this process. This part carries its
/// diagnostic log: one line a step, written only while diagnostics are enabled.
/// </summary>
internal static partial class DeviceOrchestrator
{
    private static volatile bool s_diagEnabled;

    /// <summary>Whether diagnostic lines are written. Callers test it before building a costly line.</summary>
    internal static bool DiagEnabled
    {
        get => s_diagEnabled;
        set => s_diagEnabled = value;
    }

    /// <summary>Writes one diagnostic line to the trace listeners, when diagnostics are enabled.</summary>
    internal static void LogDiag(string message)
    {
        if (!s_diagEnabled) return;
        Trace.WriteLine("HIDMaestro: " + message);
    }

    /// <summary>The key each controller index's instance configuration is written under.</summary>
    internal const string InstancesKey = DriverBuilder.Key + "\\Instances";

    /// <summary>The device interface class of XUSB (XInput) devices.</summary>
    internal const string XusbInterfaceClass = "{ec87f1e3-c13b-4100-b5f7-8b84d54260cb}";

    /// <summary>The device interface class of HID devices.</summary>
    internal const string HidInterfaceClass = "{4d1e55b2-f16f-11cf-88cb-001111000030}";

    private const string DeviceClassesKey = "SYSTEM\\CurrentControlSet\\Control\\DeviceClasses";

    /// <summary>Deletes the instance configuration written for controller <paramref name="index"/>.</summary>
    internal static void DeleteInstanceConfig(int index)
    {
        if (!OperatingSystem.IsWindows() || index < 0) return;
        try { Registry.LocalMachine.DeleteSubKeyTree(InstancesKey + "\\" + index.ToString(CultureInfo.InvariantCulture), false); }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
        {
            LogDiag($"    instance configuration {index} not deleted: {ex.Message}");
        }
    }

    /// <summary>Sets the stop event of every index given, so a program still serving one of them
    /// lets it go before its devnode is removed.</summary>
    internal static void SignalStopEvents(HashSet<int> indices)
    {
        if (!OperatingSystem.IsWindows()) return;
        foreach (int index in indices)
        {
            if (!EventWaitHandle.TryOpenExisting(AdminNamespace.Name("Stop." + index.ToString(CultureInfo.InvariantCulture)), out var stop))
                continue;
            using (stop)
                stop.Set();
        }
    }

    /// <summary>Removes the XUSB interface entries whose HIDMaestro devnode is gone.</summary>
    internal static void RemoveGhostXusbInterfaces(Func<DeviceManager.PnpLockHold?> takeLock) =>
        RemoveInterfaceEntries(XusbInterfaceClass, true, takeLock);

    /// <summary>Removes the HID interface entries of HIDMaestro devnodes: with
    /// <paramref name="onlyGone"/> only those whose devnode the tree no longer knows.</summary>
    internal static void RemoveOwnedInterfaceEntries(bool onlyGone, Func<DeviceManager.PnpLockHold?>? takeLock) =>
        RemoveInterfaceEntries(HidInterfaceClass, onlyGone,
            takeLock ?? (() => DeviceManager.TryHoldPnpLock(TimeoutScale.Apply(10_000), out _)));

    /// <summary>
    /// An interface entry is named after its device's instance id ("##?#" and the id with '#' for
    /// '\\', then "#" and the class): the entries of HIDMaestro's devnodes are deleted behind the PnP lock.
    /// </summary>
    private static void RemoveInterfaceEntries(string interfaceClass, bool onlyGone, Func<DeviceManager.PnpLockHold?> takeLock)
    {
        if (!OperatingSystem.IsWindows()) return;
        using RegistryKey? classKey = Registry.LocalMachine.OpenSubKey(DeviceClassesKey + "\\" + interfaceClass, true);
        if (classKey == null) return;
        foreach (string entry in classKey.GetSubKeyNames())
        {
            string? instance = InstanceOfInterfaceEntry(entry);
            if (instance == null || !(DeviceManager.IsHmParent(instance) || IsHmHidChild(instance))) continue;
            if (onlyGone && DeviceManager.DevnodeState(instance) != null) continue;
            using var hold = takeLock();
            if (hold == null) return;
            try
            {
                classKey.DeleteSubKeyTree(entry, false);
                LogDiag($"    removed interface entry {entry}");
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
            {
                LogDiag($"    interface entry {entry} not removed: {ex.Message}");
            }
        }
    }

    /// <summary>The instance id an interface entry names, or null when the name has another form.</summary>
    internal static string? InstanceOfInterfaceEntry(string entry)
    {
        if (!entry.StartsWith("##?#", StringComparison.Ordinal)) return null;
        int classAt = entry.LastIndexOf("#{", StringComparison.Ordinal);
        if (classAt <= 4) return null;
        return entry[4..classAt].Replace('#', '\\');
    }

    private static bool IsHmHidChild(string instanceId)
    {
        string[] parts = instanceId.Split('\\');
        return parts.Length >= 3 && parts[0].Equals("HID", StringComparison.OrdinalIgnoreCase)
            && PresentationPlan.IsHidChildEnumerator(parts[1]);
    }
}
