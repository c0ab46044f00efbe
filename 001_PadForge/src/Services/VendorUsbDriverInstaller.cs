using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Nefarius.Utilities.DeviceManagement.Drivers;
using Nefarius.Utilities.DeviceManagement.PnP;
using PadForge.Common.Input.Peripherals;
using PadForge.Resources.Strings;

namespace PadForge.Services;

/// <summary>
/// Puts a vendor USB device (or one interface of it) on WinUSB with a driver-store package that
/// names its hardware id, and gives it back to its Windows driver. A package binds every device
/// with that id, so a bind is refused while another plugged-in device would go along.
///
/// Every read and change of the machine goes through <see cref="Machine"/>, so a test can stand a
/// device tree in for PnP and the driver store.
/// </summary>
internal static class VendorUsbDriverInstaller
{
    /// <summary>The device interface class a PadForge WinUSB package registers for the devices it binds.</summary>
    internal static readonly Guid InterfaceGuid = new("6f2b8e43-1c5d-4a7e-9b3f-0d8c2a61e5b4");

    /// <summary>What a bound device is opted in as.</summary>
    internal enum OptInKind
    {
        Xbox360Pad,
        Xbox360Receiver,
        IntelBaseStation,
        Prodikeys,
        TouchSenseMouse,
        Keyboard,
        Mouse,
    }

    /// <summary>The driver a package puts on the devices it binds.</summary>
    internal enum BindDriver
    {
        WinUsb,
    }

    /// <summary>Why a bind is not started.</summary>
    internal enum BindRefusal
    {
        None,
        /// <summary>The device is not present.</summary>
        NotPresent,
        /// <summary>The device is on a driver the bind does not take it from.</summary>
        OtherDriver,
        /// <summary>Another plugged-in device has the same hardware id and would be bound as well.</summary>
        OthersPluggedIn,
    }

    /// <summary>A present USB devnode: its instance id, its driver service, its ids and interface number (-1 for a whole device).</summary>
    internal readonly record struct UsbNode(
        string InstanceId, string Service, ushort Vid, ushort Pid, int Interface, IReadOnlyList<string> CompatibleIds)
    {
        public IReadOnlyList<string> CompatibleIds { get; init; } = CompatibleIds ?? Array.Empty<string>();
    }

    /// <summary>A package to write: the hardware id it binds, the name the device gets, and the driver.</summary>
    internal readonly record struct BindPlan(string BindId, string Name, BindDriver Driver);

    /// <summary>
    /// What the Devices page offers for a device: a bind (with its plan) and/or a restore, the drivers the device
    /// is taken from, and the devnode.
    /// </summary>
    internal sealed record OptInOffer(OptInKind Kind, BindPlan? Bind, string[] From, string NodeId, bool Restore);

    /// <summary>How long a bind or restore waits for the device to come up on its new driver.</summary>
    internal const int SettleMs = 10_000;

    private const int SettleStepMs = 250;

    // ----- ids -----

    /// <summary>
    /// Parses a USB instance id <c>USB\VID_xxxx&amp;PID_xxxx[&amp;MI_xx]\instance</c>. <paramref name="mi"/> is
    /// -1 for a whole device.
    /// </summary>
    internal static bool TryParseUsbInstanceId(string instanceId, out ushort vid, out ushort pid, out int mi)
    {
        vid = 0; pid = 0; mi = -1;
        if (string.IsNullOrEmpty(instanceId)) return false;
        string[] parts = instanceId.Split('\\');
        if (parts.Length != 3 || !parts[0].Equals("USB", StringComparison.OrdinalIgnoreCase) || parts[2].Length == 0)
            return false;

        string[] fields = parts[1].Split('&');
        if (fields.Length < 2 || fields.Length > 3
            || !TryField(fields[0], "VID_", 4, out int v)
            || !TryField(fields[1], "PID_", 4, out int p))
            return false;

        int m = -1;
        if (fields.Length == 3 && !TryField(fields[2], "MI_", 2, out m))
            return false;

        vid = (ushort)v; pid = (ushort)p; mi = m;
        return true;
    }

    private static bool TryField(string field, string prefix, int digits, out int value)
    {
        value = 0;
        return field.Length == prefix.Length + digits
            && field.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
            && int.TryParse(field.AsSpan(prefix.Length), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>The hardware id a package binds for this devnode: <c>USB\VID_xxxx&amp;PID_xxxx[&amp;MI_xx]</c>.</summary>
    internal static string BindId(in UsbNode node) => BindId(node.Vid, node.Pid, node.Interface);

    private static string BindId(ushort vid, ushort pid, int mi) =>
        string.Format(CultureInfo.InvariantCulture, "USB\\VID_{0:X4}&PID_{1:X4}", vid, pid)
        + (mi >= 0 ? string.Format(CultureInfo.InvariantCulture, "&MI_{0:X2}", mi) : string.Empty);

    /// <summary>The bind id of a devnode named only by its instance id, or null when the id is not a USB one.</summary>
    private static string BindIdOf(string instanceId) =>
        TryParseUsbInstanceId(instanceId, out ushort vid, out ushort pid, out int mi) ? BindId(vid, pid, mi) : null;

    /// <summary>Whether a bind id names this devnode.</summary>
    internal static bool Names(UsbNode node, string bindId) =>
        !string.IsNullOrEmpty(node.InstanceId) && string.Equals(BindId(node), bindId, StringComparison.OrdinalIgnoreCase);

    /// <summary>Whether any of these interface paths (<c>\\?\usb#device#instance#{guid}</c>) belongs to the devnode.</summary>
    internal static bool NamesNode(IEnumerable<string> interfacePaths, string nodeId)
    {
        if (interfacePaths == null || string.IsNullOrEmpty(nodeId)) return false;
        foreach (string path in interfacePaths)
        {
            if (string.IsNullOrEmpty(path) || !path.StartsWith(@"\\?\", StringComparison.Ordinal)) continue;
            string[] parts = path.Substring(4).Split('#');
            if (parts.Length < 3) continue;
            if (string.Equals(parts[0] + "\\" + parts[1] + "\\" + parts[2], nodeId, StringComparison.OrdinalIgnoreCase))
                return true;
        }
        return false;
    }

    /// <summary>Whether the devnode lists this compatible id.</summary>
    internal static bool HasCompatibleId(UsbNode node, string id) =>
        node.CompatibleIds.Any(c => string.Equals(c, id, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The kind a bind id is opted in as by the table of known vendor devices, or null when no entry names it.
    /// </summary>
    internal static OptInKind? KindOfId(string bindId)
    {
        if (string.IsNullOrEmpty(bindId)) return null;
        string[] parts = bindId.Split('\\');
        if (parts.Length != 2) return null;
        // A bind id parses as an instance id once any instance part is put after it.
        if (!TryParseUsbInstanceId(bindId + "\\0", out ushort vid, out ushort pid, out int mi)) return null;
        return KindOf(vid, pid, mi);
    }

    /// <summary>Whether the table of known vendor devices claims this devnode for its own kind.</summary>
    internal static bool IsClaimedByATable(UsbNode node) => KindOf(node.Vid, node.Pid, node.Interface).HasValue;

    // The table: the vendor devices with an opt-in kind of their own.
    private static OptInKind? KindOf(ushort vid, ushort pid, int mi) =>
        mi < 0 && TouchSenseProtocol.IsMouse(vid, pid) ? OptInKind.TouchSenseMouse : null;

    /// <summary>The kind's display name.</summary>
    internal static string NameOf(OptInKind kind) => kind switch
    {
        OptInKind.Xbox360Pad => Strings.Instance.Devices_DriverBind_Xbox360Pad,
        OptInKind.Xbox360Receiver => Strings.Instance.Devices_DriverBind_Xbox360Receiver,
        OptInKind.IntelBaseStation => Strings.Instance.Devices_DriverBind_IntelBaseStation,
        OptInKind.Prodikeys => Strings.Instance.Devices_DriverBind_Prodikeys,
        OptInKind.TouchSenseMouse => Strings.Instance.Devices_DriverBind_TouchSenseMouse,
        OptInKind.Mouse => Strings.Instance.Devices_DeviceKind_Mouse,
        _ => Strings.Instance.Devices_DeviceKind_Keyboard,
    };

    // ----- what the machine shows -----

    /// <summary>The present interface paths of an interface class, or null when they cannot be read.</summary>
    internal static List<string> ActiveInterfacePaths(Guid interfaceGuid)
    {
        try { return Machine.InterfacePaths(interfaceGuid); }
        catch { return null; }
    }

    /// <summary>Whether the devnode has a live PadForge WinUSB interface.</summary>
    internal static bool HasActiveInterface(string instanceId) =>
        ActiveInterfacePaths(InterfaceGuid) is { } paths && NamesNode(paths, instanceId);

    /// <summary>Every present USB devnode, or null when the bus cannot be read.</summary>
    internal static List<UsbNode> ListPresentUsbNodes()
    {
        try { return Machine.ListNodes(); }
        catch { return null; }
    }

    /// <summary>
    /// The opted-in bind ids whose present devnode is on a driver other than WinUSB: Windows or another program
    /// moved it back.
    /// </summary>
    internal static List<string> MovedBack(IEnumerable<string> bindIds, IReadOnlyList<UsbNode> nodes)
    {
        List<string> moved = new();
        if (bindIds == null || nodes == null) return moved;
        foreach (string id in bindIds)
        {
            foreach (UsbNode node in nodes)
            {
                if (!Names(node, id)) continue;
                string service = node.Service ?? string.Empty;
                if (service.Length > 0 && !service.Equals("WINUSB", StringComparison.OrdinalIgnoreCase))
                {
                    moved.Add(id);
                    break;
                }
            }
        }
        return moved;
    }

    // ----- bind and restore -----

    /// <summary>
    /// Why the plan may not be bound on this devnode, with a line for the log in <paramref name="detail"/>.
    /// The devnode must be present and on one of the <paramref name="from"/> drivers (or none), and no other
    /// present devnode the bind id names may still be on Windows' side.
    /// </summary>
    internal static BindRefusal WhyNotBind(BindPlan plan, string nodeId, IReadOnlyList<UsbNode> nodes,
        string[] from, out string detail, OptInKind kind = OptInKind.Keyboard)
    {
        detail = null;
        if (nodes == null || !nodes.Any(n => string.Equals(n.InstanceId, nodeId, StringComparison.OrdinalIgnoreCase)))
        {
            detail = $"{nodeId} is not present";
            return BindRefusal.NotPresent;
        }

        UsbNode node = nodes.First(n => string.Equals(n.InstanceId, nodeId, StringComparison.OrdinalIgnoreCase));
        string service = node.Service ?? string.Empty;
        if (service.Length > 0 && !service.Equals("WINUSB", StringComparison.OrdinalIgnoreCase)
            && from != null && !from.Contains(service, StringComparer.OrdinalIgnoreCase))
        {
            detail = $"{nodeId} is on {service}, not on {string.Join("/", from)}";
            return BindRefusal.OtherDriver;
        }

        List<string> others = nodes
            .Where(n => !string.Equals(n.InstanceId, nodeId, StringComparison.OrdinalIgnoreCase)
                && Names(n, plan.BindId)
                && !(n.Service ?? string.Empty).Equals("WINUSB", StringComparison.OrdinalIgnoreCase))
            .Select(n => n.InstanceId)
            .ToList();
        if (others.Count > 0)
        {
            detail = $"binding {plan.BindId} ({NameOf(kind)}) would also take {string.Join(", ", others)}";
            return BindRefusal.OthersPluggedIn;
        }
        return BindRefusal.None;
    }

    /// <summary>
    /// Binds the devnode to the plan's driver: refuses what <see cref="WhyNotBind"/> refuses, stages the
    /// package, installs it on the devnode and waits for its PadForge interface. True once the interface is up.
    /// </summary>
    internal static bool Bind(BindPlan plan, string instanceId, List<UsbNode> nodes, Action<string> log,
        CancellationToken ct, string[] from = null, OptInKind kind = OptInKind.Keyboard)
    {
        log ??= _ => { };
        try
        {
            nodes ??= ListPresentUsbNodes();
            if (WhyNotBind(plan, instanceId, nodes, from, out string detail, kind) != BindRefusal.None)
            {
                log("bind refused: " + detail);
                return false;
            }

            string published = Machine.StagePackage(plan);
            if (string.IsNullOrEmpty(published))
            {
                log($"bind: the package for {plan.BindId} could not be staged");
                return false;
            }
            log($"bind: {plan.BindId} staged as {published}");

            if (!Machine.InstallOn(instanceId, published))
            {
                log($"bind: {published} could not be installed on {instanceId}");
                return false;
            }

            bool up = Settle(() => HasActiveInterface(instanceId), ct);
            log(up ? $"bind: {instanceId} is on WinUSB" : $"bind: {instanceId} did not come up on WinUSB");
            return up;
        }
        catch (Exception e)
        {
            log("bind failed: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Gives the devnode back to Windows: removes the packages that bind its id and lets Windows pick its driver
    /// again. True once no package binds it and the devnode is absent or off WinUSB.
    /// </summary>
    internal static bool Restore(string instanceId, Action<string> log, CancellationToken ct = default)
    {
        log ??= _ => { };
        string bindId = BindIdOf(instanceId);
        if (bindId == null)
        {
            log($"restore: {instanceId} is not a USB devnode");
            return false;
        }

        try
        {
            if (!RemovePackagesBinding(bindId, log, null))
                return false;

            List<UsbNode> nodes = ListPresentUsbNodes();
            if (nodes != null && !nodes.Any(n => string.Equals(n.InstanceId, instanceId, StringComparison.OrdinalIgnoreCase)))
            {
                log($"restore: {instanceId} is not present; it comes back on its Windows driver");
                return true;
            }

            if (!Machine.Reinstall(instanceId))
            {
                log($"restore: {instanceId} could not be reinstalled");
                return false;
            }

            bool back = Settle(() => OffWinUsb(instanceId), ct);
            log(back ? $"restore: {instanceId} is back on its Windows driver" : $"restore: {instanceId} is still on WinUSB");
            return back;
        }
        catch (Exception e)
        {
            log("restore failed: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Deletes every staged package that binds <paramref name="bindId"/>. True when none is left.
    /// <paramref name="packages"/> is the driver store's list, read when null.
    /// </summary>
    internal static bool RemovePackagesBinding(string bindId, Action<string> log, IReadOnlyList<string> packages)
    {
        log ??= _ => { };
        try
        {
            packages ??= Machine.PackagesBinding(bindId);
            bool all = true;
            foreach (string published in packages)
            {
                if (Machine.DeletePackage(published))
                    log($"removed {published} ({bindId})");
                else
                {
                    log($"could not remove {published} ({bindId})");
                    all = false;
                }
            }
            return all;
        }
        catch (Exception e)
        {
            log($"removing the packages of {bindId} failed: " + e.Message);
            return false;
        }
    }

    private static bool OffWinUsb(string instanceId)
    {
        List<UsbNode> nodes = ListPresentUsbNodes();
        if (nodes == null) return false;
        foreach (UsbNode n in nodes)
        {
            if (string.Equals(n.InstanceId, instanceId, StringComparison.OrdinalIgnoreCase))
                return !(n.Service ?? string.Empty).Equals("WINUSB", StringComparison.OrdinalIgnoreCase)
                    && !HasActiveInterface(instanceId);
        }
        return true;
    }

    private static bool Settle(Func<bool> done, CancellationToken ct)
    {
        for (int waited = 0; ; waited += SettleStepMs)
        {
            if (done()) return true;
            if (waited >= SettleMs || ct.IsCancellationRequested) return false;
            Machine.Wait(SettleStepMs, ct);
        }
    }

    // ----- the machine -----

    /// <summary>PnP and the driver store as the installer reaches them; a test stands its own in.</summary>
    internal static Pnp Machine = new();

    /// <summary>The PnP and driver-store calls the installer makes.</summary>
    internal sealed class Pnp
    {
        public Func<List<UsbNode>> ListNodes = ReadUsbNodes;
        public Func<Guid, List<string>> InterfacePaths = ReadInterfacePaths;
        /// <summary>Writes and stages the plan's package; its published name, or null.</summary>
        public Func<BindPlan, string> StagePackage = StageWinUsbPackage;
        public Func<string, string, bool> InstallOn = InstallPackageOn;
        /// <summary>The published names of the staged packages that bind an id.</summary>
        public Func<string, IReadOnlyList<string>> PackagesBinding = ReadPackagesBinding;
        public Func<string, bool> DeletePackage = DeleteStagedPackage;
        /// <summary>Lets Windows pick the devnode's driver again.</summary>
        public Func<string, bool> Reinstall = ReinstallNode;
        public Action<int, CancellationToken> Wait = (ms, ct) => ct.WaitHandle.WaitOne(ms);
    }

    /// <summary>Where the packages are written before they are staged.</summary>
    private static string PackageFolder(string bindId) => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        "PadForge", "Drivers", PackageName(bindId));

    /// <summary>The package's INF name: one per bind id, so the store's copies of it can be found again.</summary>
    internal static string PackageName(string bindId) =>
        "padforge_" + new string(bindId.ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());

    /// <summary>The INF of a WinUSB package that binds the plan's hardware id and registers <see cref="InterfaceGuid"/>.</summary>
    internal static string WinUsbInf(BindPlan plan) => string.Join("\r\n",
        "[Version]",
        "Signature = \"$Windows NT$\"",
        "Class = USBDevice",
        "ClassGUID = {88BAE032-5A81-49f0-BC3D-A4FF138216D6}",
        "Provider = %Provider%",
        "DriverVer = 01/01/2024,1.0.0.0",
        "CatalogFile = " + PackageName(plan.BindId) + ".cat",
        "",
        "[Manufacturer]",
        "%Provider% = Devices,NTamd64,NTarm64",
        "",
        "[Devices.NTamd64]",
        "%DeviceName% = Install, " + plan.BindId,
        "",
        "[Devices.NTarm64]",
        "%DeviceName% = Install, " + plan.BindId,
        "",
        "[Install.NT]",
        "Include = winusb.inf",
        "Needs = WINUSB.NT",
        "",
        "[Install.NT.Services]",
        "Include = winusb.inf",
        "Needs = WINUSB.NT.Services",
        "",
        "[Install.NT.HW]",
        "AddReg = Dev_AddReg",
        "",
        "[Dev_AddReg]",
        "HKR,,DeviceInterfaceGUIDs,0x10000,\"" + InterfaceGuid.ToString("B") + "\"",
        "",
        "[Strings]",
        "Provider = \"PadForge\"",
        "DeviceName = \"" + (plan.Name ?? plan.BindId).Replace("\"", "'") + "\"",
        "");

    private static string StageWinUsbPackage(BindPlan plan)
    {
        string folder = PackageFolder(plan.BindId);
        Directory.CreateDirectory(folder);
        string inf = Path.Combine(folder, PackageName(plan.BindId) + ".inf");
        File.WriteAllText(inf, WinUsbInf(plan));

        var published = new char[260];
        if (!SetupCopyOEMInf(inf, null, 1 /* SPOST_PATH */, 0, published, published.Length, out _, IntPtr.Zero))
            return null;
        return Path.GetFileName(new string(published).TrimEnd('\0'));
    }

    private static bool InstallPackageOn(string instanceId, string published) =>
        InstallPackageOn(PnPDevice.GetDeviceByInstanceId(instanceId), published);

    /// <summary>
    /// Puts the published package on the device as the PnP library asks: the null driver first, then
    /// the package by its INF name alone (as it stands in the Windows INF folder), not a path.
    /// </summary>
    internal static bool InstallPackageOn(IPnPDevice device, string published)
    {
        device.InstallNullDriver(out _);
        device.InstallCustomDriver(published, out _);
        return true;
    }

    private static IReadOnlyList<string> ReadPackagesBinding(string bindId)
    {
        string name = PackageName(bindId) + ".inf";
        List<string> found = new();
        string infFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "INF");
        foreach (string stored in DriverStore.ExistingDrivers)
        {
            if (!string.Equals(Path.GetFileName(stored), name, StringComparison.OrdinalIgnoreCase)) continue;
            // The published oemNN.inf is the copy in the INF folder with the stored package's text.
            string text = File.ReadAllText(stored);
            foreach (string oem in Directory.EnumerateFiles(infFolder, "oem*.inf"))
            {
                try
                {
                    if (File.ReadAllText(oem) == text) found.Add(Path.GetFileName(oem));
                }
                catch (IOException) { }
            }
        }
        return found.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    private static bool DeleteStagedPackage(string published) =>
        SetupUninstallOEMInf(published, 1 /* SUOI_FORCEDELETE */, IntPtr.Zero);

    private static bool ReinstallNode(string instanceId)
    {
        PnPDevice.GetDeviceByInstanceId(instanceId).Uninstall();
        return Devcon.Refresh();
    }

    private static List<UsbNode> ReadUsbNodes()
    {
        const uint CM_GETIDLIST_FILTER_ENUMERATOR = 0x1, CM_GETIDLIST_FILTER_PRESENT = 0x100;
        uint flags = CM_GETIDLIST_FILTER_ENUMERATOR | CM_GETIDLIST_FILTER_PRESENT;
        if (CM_Get_Device_ID_List_Size(out uint length, "USB", flags) != 0) return null;
        var buffer = new char[length];
        if (CM_Get_Device_ID_List("USB", buffer, length, flags) != 0) return null;

        List<UsbNode> nodes = new();
        foreach (string id in new string(buffer).Split('\0', StringSplitOptions.RemoveEmptyEntries))
        {
            if (!TryParseUsbInstanceId(id, out ushort vid, out ushort pid, out int mi)) continue;
            string service = null;
            string[] compatible = null;
            try
            {
                var device = PnPDevice.GetDeviceByInstanceId(id);
                service = device.GetProperty<string>(DevicePropertyKey.Device_Service);
                compatible = device.GetProperty<string[]>(DevicePropertyKey.Device_CompatibleIds);
            }
            catch { }
            nodes.Add(new UsbNode(id, service, vid, pid, mi, compatible));
        }
        return nodes;
    }

    private static List<string> ReadInterfacePaths(Guid interfaceGuid)
    {
        if (CM_Get_Device_Interface_List_Size(out uint length, ref interfaceGuid, null, 0) != 0) return null;
        var buffer = new char[length];
        if (CM_Get_Device_Interface_List(ref interfaceGuid, null, buffer, length, 0) != 0) return null;
        return new string(buffer).Split('\0', StringSplitOptions.RemoveEmptyEntries).ToList();
    }

    [DllImport("cfgmgr32.dll", EntryPoint = "CM_Get_Device_ID_List_SizeW", CharSet = CharSet.Unicode)]
    private static extern uint CM_Get_Device_ID_List_Size(out uint length, string filter, uint flags);

    [DllImport("cfgmgr32.dll", EntryPoint = "CM_Get_Device_ID_ListW", CharSet = CharSet.Unicode)]
    private static extern uint CM_Get_Device_ID_List(string filter, char[] buffer, uint length, uint flags);

    [DllImport("cfgmgr32.dll", EntryPoint = "CM_Get_Device_Interface_List_SizeW", CharSet = CharSet.Unicode)]
    private static extern uint CM_Get_Device_Interface_List_Size(out uint length, ref Guid interfaceClass, string deviceId, uint flags);

    [DllImport("cfgmgr32.dll", EntryPoint = "CM_Get_Device_Interface_ListW", CharSet = CharSet.Unicode)]
    private static extern uint CM_Get_Device_Interface_List(ref Guid interfaceClass, string deviceId, char[] buffer, uint length, uint flags);

    [DllImport("setupapi.dll", EntryPoint = "SetupCopyOEMInfW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool SetupCopyOEMInf(string sourceInf, string mediaLocation, int mediaType, int copyStyle,
        char[] destinationInfName, int destinationInfNameSize, out int requiredSize, IntPtr destinationInfNameComponent);

    [DllImport("setupapi.dll", EntryPoint = "SetupUninstallOEMInfW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool SetupUninstallOEMInf(string infFileName, int flags, IntPtr reserved);
}
