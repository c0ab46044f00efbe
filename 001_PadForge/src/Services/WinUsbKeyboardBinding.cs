using System;
using System.Collections.Generic;
using System.Linq;
using Nefarius.Utilities.DeviceManagement.PnP;
using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;
using PadForge.Common.Input.WinUsbKeyboards;

namespace PadForge.Services;

/// <summary>
/// Finds the keyboards and miniature mice PadForge drives over WinUSB, by the same interface path the other
/// vendor devices take (Services/VendorUsbDriverInstaller.cs), and builds the boxes that bind them or give them back.
/// </summary>
internal static class WinUsbKeyboardBinding
{
    /// <summary>The driver a bound keyboard or mouse is taken from and given back to.</summary>
    internal static readonly string[] From = new string[] { "HidUsb" };

    /// <summary>
    /// The keyboards and mice that are bound to WinUSB right now and have a saved takeover, or null when the
    /// access is refused or the bus's interfaces cannot be read.
    /// </summary>
    internal static List<WinUsbKeyboard> FindBound()
    {
        // Read-only: once access has been refused, nothing is read.
        if (RealTouchSenseAccess.Refused) return null;

        // Read Windows's own picture, and when it sees no bus, drop the view rather than keep a stale one.
        var active = VendorUsbDriverInstaller.ActiveInterfacePaths(VendorUsbDriverInstaller.InterfaceGuid);
        // A null result means the bus could not be read, while an empty list means nothing is
        // bound. Callers rely on this difference.
        return active == null ? null : BoundKeyboards(active, KeyboardTakeovers.Current);
    }

    /// <summary>
    /// The bound roster from what is ACTIVE right now, matched to her saved takeovers. Split out from <see cref="FindBound"/>
    /// so it can be tested without a bus.
    ///
    /// An interface path that is active but has NO valid saved row is skipped.
    /// </summary>
    internal static List<WinUsbKeyboard> BoundKeyboards(
        IEnumerable<string> interfacePaths,
        IReadOnlyList<KeyboardTakeoverEntry> takeovers)
    {
        List<WinUsbKeyboard> bound = new();
        // Inputs that are missing or have no rows give an empty list, not null, so null stays
        // reserved for the read failures in FindBound.
        if (interfacePaths == null || takeovers == null || takeovers.Count == 0) return bound;
        foreach (string path in interfacePaths)
        {
            KeyboardTakeoverEntry taken = KeyboardTakeovers.ForInterfacePath(takeovers, path);
            if (taken == null || !KeyboardTakeovers.IsValid(taken)) continue;
            bound.Add(new WinUsbKeyboard(path, taken.VendorId, taken.ProductId, taken.Row, taken.Name, taken.IsMouse));
        }
        return bound;
    }

    /// <summary>
    /// The box that asks whether to put a vendor device on WinUSB, given the devnodes, or null when there is none.
    ///
    /// A BOUND device resolves by its interface path: when its devnode is on WinUSB and is ours, the box carries
    /// no bind plan.
    ///
    /// An UNBOUND one resolves from the parent devnode of the path she is reading: when that devnode is on HidUsb,
    /// the box carries a plan to bind it to WinUSB.
    /// </summary>
    internal static VendorUsbDriverInstaller.OptInOffer QueryOffer(
        string devicePath,
        IReadOnlyList<VendorUsbDriverInstaller.UsbNode> nodes,
        Func<string, string> parentOf = null,
        Func<string, bool> ours = null,
        VendorUsbDriverInstaller.OptInKind kind = VendorUsbDriverInstaller.OptInKind.Keyboard)
    {
        if (string.IsNullOrEmpty(devicePath) || nodes == null) return null;
        parentOf ??= TouchSenseBinding.ParentOf;
        ours ??= VendorUsbDriverInstaller.HasActiveInterface;

        // A bound device's interface path names its own devnode.
        if (TryParseInterfacePath(devicePath, out string boundId))
        {
            foreach (var node in nodes)
            {
                // The first devnode with this id decides. Later duplicates are never looked at.
                if (!string.Equals(node.InstanceId, boundId, StringComparison.OrdinalIgnoreCase)) continue;
                if (string.Equals(node.Service, "WINUSB", StringComparison.OrdinalIgnoreCase) && ours(node.InstanceId))
                    return new VendorUsbDriverInstaller.OptInOffer(kind, null, From, node.InstanceId, true);
                return null; // not on WinUSB, or not ours
            }
            return null; // the devnode is not present
        }

        string unboundParent;
        // A throwing parent lookup is treated as no parent, so a bad path yields no offer instead
        // of an exception.
        try { unboundParent = parentOf(devicePath); } catch { unboundParent = null; }
        if (string.IsNullOrEmpty(unboundParent)) return null; // nothing to parse: no offer, never a throw
        foreach (var node in nodes)
        {
            if (!string.Equals(node.InstanceId, unboundParent, StringComparison.OrdinalIgnoreCase)) continue;
            // Only the first devnode with the parent's id decides the offer. A null Service is
            // treated as empty, so it is not HidUsb and gets no offer.
            if (!string.Equals(node.Service ?? string.Empty, "HidUsb", StringComparison.OrdinalIgnoreCase)) return null;

            return new VendorUsbDriverInstaller.OptInOffer(
                kind,
                new VendorUsbDriverInstaller.BindPlan(
                    VendorUsbDriverInstaller.BindId(in node),
                    VendorUsbDriverInstaller.NameOf(kind),
                    VendorUsbDriverInstaller.BindDriver.WinUsb),
                From, node.InstanceId, false);
        }
        return null;
    }

    /// <summary>
    /// The restore box for a bound takeover, or null when there is none. The box stands while the takeover's
    /// devnode is on WinUSB or not present; a devnode present on any other driver gets no box.
    /// </summary>
    internal static VendorUsbDriverInstaller.OptInOffer RestoreOffer(
        KeyboardTakeoverEntry takeover,
        IReadOnlyList<VendorUsbDriverInstaller.UsbNode> nodes)
    {
        if (takeover == null || nodes == null || !KeyboardTakeovers.IsValid(takeover)) return null;
        foreach (var node in nodes)
        {
            if (!string.Equals(node.InstanceId, takeover.NodeId, StringComparison.OrdinalIgnoreCase)) continue;
            // A null Service also returns null here, so a present devnode with no driver gets no
            // box. A devnode that is not found falls through and still gets one.
            if (!string.Equals(node.Service, "WINUSB", StringComparison.OrdinalIgnoreCase)) return null;
            break;
        }
        var kind = takeover.IsMouse ? VendorUsbDriverInstaller.OptInKind.Mouse : VendorUsbDriverInstaller.OptInKind.Keyboard;
        return new VendorUsbDriverInstaller.OptInOffer(kind, null, From, takeover.NodeId, true);
    }

    /// <summary>
    /// The keyboards and mice that are on WinUSB right now and are not ours, for the scan's cleanup pass.
    /// "Not ours" means: no saved takeover row for the interface, not claimed by a table, and not among the
    /// given opt-ins. Null when access is refused or the bus's interfaces cannot be read.
    /// </summary>
    internal static List<KeyboardTakeoverEntry> FindOrphans(System.Collections.Generic.IEnumerable<string> optIns)
    {
        // Read-only: once access has been refused, nothing is read.
        if (RealTouchSenseAccess.Refused) return null;

        // Read the bus's own picture; when it cannot be read, do not guess at orphans.
        var active = VendorUsbDriverInstaller.ActiveInterfacePaths(VendorUsbDriverInstaller.InterfaceGuid);
        if (active == null) return null;

        var takeovers = KeyboardTakeovers.Current;

        // Every active interface already has a saved row: there is nothing to look up.
        if (active.All(path => KeyboardTakeovers.ForInterfacePath(takeovers, path) != null)) return new List<KeyboardTakeoverEntry>();
        return Orphans(active, VendorUsbDriverInstaller.ListPresentUsbNodes(), takeovers, optIns, NameInTheTree);
    }

    /// <summary>
    /// The orphan rows for the given interface paths, pure given the devnodes, the saved takeovers, the opt-ins
    /// and a name lookup. Each row is named by the devnode's bus-reported name, or by the kind's own name when
    /// the lookup gives none.
    /// </summary>
    internal static List<KeyboardTakeoverEntry> Orphans(
        IEnumerable<string> interfacePaths,
        IReadOnlyList<VendorUsbDriverInstaller.UsbNode> nodes,
        IReadOnlyList<KeyboardTakeoverEntry> takeovers,
        IEnumerable<string> optIns,
        Func<string, string> nameOf)
    {
        List<KeyboardTakeoverEntry> orphans = new();
        if (interfacePaths == null || nodes == null) return orphans;
        foreach (string path in interfacePaths)
        {
            if (KeyboardTakeovers.ForInterfacePath(takeovers, path) != null) continue; // already bound
            if (!TryParseInterfacePath(path, out var instance)) continue;

            VendorUsbDriverInstaller.UsbNode? match = null;
            foreach (var n in nodes)
            {
                if (string.Equals(n.InstanceId, instance, StringComparison.OrdinalIgnoreCase))
                {
                    match = n;
                    break;
                }
            }
            if (match == null) continue;
            var node = match.Value;
            // These checks run from cheapest to costliest, and each one drops the path: it must be
            // on WinUSB, HID-class, not claimed by a table, and not opted in.
            if (!string.Equals(node.Service, "WINUSB", StringComparison.OrdinalIgnoreCase)) continue;
            if (!VendorUsbDriverInstaller.HasCompatibleId(node, HidClassId)) continue;
            if (VendorUsbDriverInstaller.IsClaimedByATable(node)) continue; // claimed by a table
            if (optIns != null && optIns.Any(id => VendorUsbDriverInstaller.Names(node, id))) continue; // opted in

            // Mouse or keyboard by the devnode's compatible ids: a mouse protocol id (&Prot_02) makes it a mouse.
            bool mouse = node.CompatibleIds.Any(c => c.EndsWith("&Prot_02", StringComparison.OrdinalIgnoreCase));
            VendorUsbDriverInstaller.OptInKind sealedKind = mouse
                ? VendorUsbDriverInstaller.OptInKind.Mouse : VendorUsbDriverInstaller.OptInKind.Keyboard;
            // With no lookup given, or when the lookup gives nothing, the name falls back to the
            // kind's own name.
            string devnodeName = nameOf?.Invoke(node.InstanceId);
            orphans.Add(new KeyboardTakeoverEntry
            {
                NodeId = node.InstanceId,
                BindId = VendorUsbDriverInstaller.BindId(node),
                RowId = (mouse ? WinUsbMouseDevice.IdentityFor(path) : WinUsbKeyboardDevice.IdentityFor(path)).ToString(),
                Name = string.IsNullOrWhiteSpace(devnodeName) ? VendorUsbDriverInstaller.NameOf(sealedKind) : devnodeName,
                VendorId = node.Vid,
                ProductId = node.Pid,
                Kind = mouse ? "Mouse" : null,
            });
        }
        return orphans;
    }

    /// <summary>The devnode's bus-reported device description, or null when it cannot be read.</summary>
    private static string NameInTheTree(string instanceId)
    {
        // Any failure while reading the property becomes null, which makes Orphans fall back to
        // the kind's name.
        try
        {
            return PnPDevice.GetDeviceByInstanceId(instanceId).GetProperty<string>(
                DevicePropertyKey.Device_BusReportedDeviceDesc);
        }
        catch { return null; }
    }


    /// <summary>
    /// The valid pending takeovers whose devnode is not present on any driver other than WinUSB, i.e. that are
    /// still to be given back.
    /// </summary>
    internal static List<KeyboardTakeoverEntry> PendingToRestore(
        IEnumerable<KeyboardTakeoverEntry> takeovers,
        IReadOnlyList<VendorUsbDriverInstaller.UsbNode> nodes)
    {
        List<KeyboardTakeoverEntry> waiting = new();
        if (takeovers == null || nodes == null) return waiting;
        foreach (var takeover in takeovers)
        {
            if (takeover == null || !takeover.Pending || !KeyboardTakeovers.IsValid(takeover)) continue;
            bool windows = false;
            foreach (var node in nodes)
            {
                if (!string.Equals(node.InstanceId, takeover.NodeId, StringComparison.OrdinalIgnoreCase)) continue;
                // A matching devnode whose Service is null also sets windows, because null never
                // equals "WINUSB". So a devnode with no driver is not waiting, while one that is
                // not present at all is.
                if (!string.Equals(node.Service, "WINUSB", StringComparison.OrdinalIgnoreCase)) windows = true;
            }
            if (!windows) waiting.Add(takeover);
        }
        return waiting;
    }

    /// <summary>
    /// Splits a WinUSB interface PATH of the shape \\?\usb#&lt;device&gt;#&lt;instance&gt;#{guid} into its devnode's
    /// instance id usb\&lt;device&gt;\&lt;instance&gt;. The guid must be the installer's interface guid and the result
    /// must parse as a USB instance id. Returns false for anything else.
    /// </summary>
    internal static bool TryParseInterfacePath(string path, out string instanceId)
    {
        instanceId = null;
        const string Prefix = "\\\\?\\";
        if (string.IsNullOrEmpty(path) || !path.StartsWith(Prefix, StringComparison.Ordinal)) return false;
        string[] parts = path[Prefix.Length..].Split('#');
        if (parts.Length != 4 || !parts[0].Equals("usb", StringComparison.OrdinalIgnoreCase)) return false;

        // The GUID level is what makes this an INTERFACE path rather than a device id.
        if (!Guid.TryParse(parts[3], out Guid guid) || guid != VendorUsbDriverInstaller.InterfaceGuid) return false;

        string candidate = parts[0] + "\\" + parts[1] + "\\" + parts[2];
        // instanceId is assigned only when the candidate parses, so on every false return it stays
        // null. The "usb" segment keeps the casing it had in the path, which is why every
        // comparison against it ignores case.
        return VendorUsbDriverInstaller.TryParseUsbInstanceId(candidate, out _, out _, out _) ? (instanceId = candidate) is not null : false;
    }

    /// <summary>
    /// A HID-class USB device's compatible id, for the orphan check.
    /// </summary>
    internal const string HidClassId = "USB\\Class_03";

    /// <summary>
    /// What the devnode's HID collections serve besides the kind being offered, read from the present HID
    /// collections. None when HID access is refused, the node id is empty, or the read fails.
    /// </summary>
    internal static Takes WhatLeaves(string nodeId, VendorUsbDriverInstaller.OptInKind kind = VendorUsbDriverInstaller.OptInKind.Keyboard)
    {
        // Both a refused read and a failed read give None, the same answer as no other intents.
        if (RealHidAccess.Refused || string.IsNullOrEmpty(nodeId)) return Takes.None;
        try
        {
            return WhatLeaves(nodeId,
                HidCollectionRuntime.Enumerate(),
                TouchSenseBinding.ParentOf,
                kind);
        }
        catch { return Takes.None; }
    }

    /// <summary>
    /// The intents of the given collections whose parent is the devnode, summed. Collections whose parent cannot
    /// be read are skipped.
    /// </summary>
    internal static Takes WhatLeaves(string nodeId,
        System.Collections.Generic.IReadOnlyList<PadForge.Common.Input.HidCollectionInfo> collections,
        System.Func<string, string> parentOf,
        VendorUsbDriverInstaller.OptInKind kind = VendorUsbDriverInstaller.OptInKind.Keyboard)
    {
        Takes intents = Takes.None;
        if (string.IsNullOrEmpty(nodeId) || collections == null || parentOf == null) return intents;
        foreach (var c in collections)
        {
            if (c == null || string.IsNullOrEmpty(c.Path)) continue;
            string parent;
            // A collection whose parent lookup throws is skipped, and the others still count.
            try { parent = parentOf(c.Path); } catch { continue; }
            if (!string.Equals(parent, nodeId, StringComparison.OrdinalIgnoreCase)) continue;
            // The intents are OR'ed together, so repeated collections of one kind add nothing.
            intents |= Classify(c.UsagePage, c.Usage, kind);
        }
        return intents;
    }

    /// <summary>
    /// One HID collection's usage to the intent it is. The kind being offered counts as nothing: a keyboard
    /// collection is only reported when a mouse is offered, and a mouse collection only when a keyboard is.
    /// </summary>
    internal static Takes Classify(ushort usagePage, ushort usage, VendorUsbDriverInstaller.OptInKind kind = VendorUsbDriverInstaller.OptInKind.Keyboard)
    {
        // Every kind other than Mouse is classified as for a keyboard.
        bool forMouse = kind == VendorUsbDriverInstaller.OptInKind.Mouse;
        // For example, offering a keyboard whose devnode also has a Consumer collection gives
        // MediaKeys. Offering a mouse whose devnode has a Keyboard collection (0x0001/0x06) gives
        // Keyboard.
        if (usagePage == 0x0001) // Generic Desktop
            return usage switch
            {
                0x06 or 0x07 => forMouse ? Takes.Keyboard : Takes.None,          // Keyboard, Keypad
                0x01 or 0x02 => forMouse ? Takes.None : Takes.Mouse,             // Pointer, Mouse
                0x04 or 0x05 => Takes.GameController,                            // Joystick, Gamepad
                0x80 => Takes.SystemKeys,                                        // System Control
                _ => Takes.Other
            };
        if (usagePage == 0x000C) return Takes.MediaKeys;                         // Consumer
        // Usage pages 0xFF00 through 0xFFFF are the HID vendor-defined range.
        if (usagePage >= 0xFF00) return Takes.VendorControls;                    // vendor-defined
        return Takes.Other;
    }

    /// <summary>
    /// Each value is a single bit so that WhatLeaves can OR the collections together. None is the
    /// empty sum.
    /// </summary>
    [Flags]
    internal enum Takes
    {
        None = 0,
        Mouse = 1 << 0,
        MediaKeys = 1 << 1,
        SystemKeys = 1 << 2,
        GameController = 1 << 3,
        VendorControls = 1 << 4,
        Other = 1 << 5,
        Keyboard = 1 << 6
    }

    /// <summary>
    /// True when every takeover's devnode is present on HidUsb.
    /// </summary>
    internal static bool AllOnWindowsDriver(IEnumerable<KeyboardTakeoverEntry> takeovers, IReadOnlyList<VendorUsbDriverInstaller.UsbNode> nodes)
    {
        foreach (var takeover in takeovers)
        {
            bool onHid = false;
            foreach (var node in nodes)
            {
                // Both arguments must be non-null here. An empty takeovers list returns true,
                // since there is nothing to disprove.
                if (string.Equals(node.InstanceId, takeover.NodeId, StringComparison.OrdinalIgnoreCase) && string.Equals(node.Service, "HidUsb", StringComparison.OrdinalIgnoreCase))
                    onHid = true;
            }
            if (!onHid) return false;
        }
        return true;
    }

    /// <summary>
    /// Clears the pending mark on every takeover with the given bind id.
    /// </summary>
    internal static void ConfirmKept(IEnumerable<KeyboardTakeoverEntry> takeovers, string bindId)
    {
        // Takeovers must be non-null. Matching ignores case, and a null bindId matches only rows
        // whose BindId is null.
        foreach (var takeover in takeovers)
        {
            if (string.Equals(takeover.BindId, bindId, StringComparison.OrdinalIgnoreCase))
                takeover.Pending = false;
        }
    }

    /// <summary>
    /// Every valid takeover whose devnode the sweep found on a driver other than WinUSB. A devnode with no
    /// driver yet counts only when its takeover is pending.
    /// </summary>
    internal static List<KeyboardTakeoverEntry> MovedBack(
        IEnumerable<KeyboardTakeoverEntry> takeovers,
        IReadOnlyList<VendorUsbDriverInstaller.UsbNode> nodes)
    {
        List<KeyboardTakeoverEntry> moved = new();
        if (takeovers == null || nodes == null) return moved;

        foreach (var takeover in takeovers)
        {
            if (!KeyboardTakeovers.IsValid(takeover)) continue;
            foreach (var node in nodes)
            {
                if (!string.Equals(node.InstanceId, takeover.NodeId, StringComparison.OrdinalIgnoreCase)) continue;

                // WinUSB is the keep. A device with no driver yet is not counted unless its takeover is pending.
                string driver = node.Service ?? string.Empty;
                // Only the first devnode with the takeover's id is judged, because every path out
                // of this loop breaks. A takeover whose devnode is absent is never listed.
                if (string.Equals(driver, "WINUSB", StringComparison.OrdinalIgnoreCase)) break;
                // A devnode with no driver counts as moved only while its takeover is pending.
                // Otherwise it is left for a later sweep.
                if (driver.Length <= 0 && !takeover.Pending)
                    break;

                moved.Add(takeover);
                break;
            }
        }
        return moved;
    }
}
