using Nefarius.Utilities.DeviceManagement.PnP;
using PadForge.Engine;
using PadForge.Engine.Data;

namespace PadForge.Common.Input.Touchpads;

/// <summary>A touchpad taken for PadForge: the mouse row it feeds and its HID touchpad collection.</summary>
internal sealed record TakenTouchpad(Guid RowId, string TouchpadPath, string MousePath, string Name, ushort VendorId, ushort ProductId);

/// <summary>
/// The touchpads taken for PadForge that a slot keeps. A mouse in the roster is a touchpad when
/// its node sits beside exactly one touchpad node (<see cref="TouchpadNodes.TouchpadOf(string)"/>);
/// it is taken while it is hidden (the Devices page's touchpad switch), and kept while a slot reads
/// it (the rows nobody keeps are given back).
/// </summary>
internal static class TakenTouchpads
{
    /// <summary>The HID device interface class.</summary>
    private static readonly Guid HidInterface = new("4D1E55B2-F16F-11CF-88CB-001111000030");

    internal static List<TakenTouchpad> Find() => Find(NodeOf, TouchpadNodes.TouchpadOf, HidPathOf);

    /// <summary>
    /// The taken touchpads, with a mouse's node read from its device path by <paramref name="nodeOf"/>,
    /// the touchpad node beside it by <paramref name="touchpadOf"/> and that node's HID collection
    /// path by <paramref name="hidPathOf"/>; a mouse any of them answers null for is left out.
    /// </summary>
    internal static List<TakenTouchpad> Find(Func<string, string?> nodeOf, Func<string, string?> touchpadOf, Func<string, string?> hidPathOf)
    {
        List<UserDevice> mice;
        lock (SettingsManager.UserDevices.SyncRoot)
            mice = SettingsManager.UserDevices.Items.Where(u => u is { HidHideEnabled: true, CapType: (int)SdlDeviceType.Mouse }
                && !string.IsNullOrEmpty(u.DevicePath)).ToList();
        var taken = new List<TakenTouchpad>();
        foreach (var mouse in mice)
        {
            bool kept;
            lock (SettingsManager.UserSettings.SyncRoot)
                kept = SettingsManager.UserSettings.Items.Any(u => u != null && u.InstanceGuid == mouse.InstanceGuid && u.MapTo >= 0);
            if (!kept) continue;
            string? node = nodeOf(mouse.DevicePath);
            string? touchpad = node == null ? null : touchpadOf(node);
            string? path = touchpad == null ? null : hidPathOf(touchpad);
            if (path != null)
                taken.Add(new TakenTouchpad(mouse.InstanceGuid, path, mouse.DevicePath, mouse.ResolvedName, mouse.VendorId, mouse.ProdId));
        }
        return taken;
    }

    private static string? NodeOf(string devicePath)
    {
        if (RealHidAccess.Refused) return null;
        try { return PnPDevice.GetInstanceIdFromInterfaceId(devicePath); }
        catch { return null; }
    }

    /// <summary>The HID interface path of the node <paramref name="instanceId"/>, which the reader opens.</summary>
    private static string? HidPathOf(string instanceId)
    {
        if (RealHidAccess.Refused) return null;
        try
        {
            for (int i = 0; Devcon.FindByInterfaceGuid(HidInterface, out string path, out string node, i, true); i++)
                if (string.Equals(node, instanceId, StringComparison.OrdinalIgnoreCase))
                    return path;
        }
        catch { }
        return null;
    }
}
