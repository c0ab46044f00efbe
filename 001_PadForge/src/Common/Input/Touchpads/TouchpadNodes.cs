/*
 * Finds the touchpad node that goes with a controller's HID node among its PnP siblings, and lists
 * the mouse nodes that share a parent with a touchpad. Both entry points read the sibling tree
 * through a TreeReader, which defaults to ReadTree. ReadTree queries PnP and yields null whenever
 * the tree cannot be read. An unreadable tree, or one without exactly one touchpad, makes the
 * lookup return nothing rather than guess.
 */
using System.Diagnostics.CodeAnalysis;
using Nefarius.Utilities.DeviceManagement.PnP;

namespace PadForge.Common.Input.Touchpads;

/// <summary>
/// Selects the one touchpad node mirrored by each controller and the matching
/// mouse nodes. The single-node rule leaves ambiguous trees unclaimed.
/// </summary>
internal static class TouchpadNodes
{
    internal const string TouchpadHardwareId = "HID_DEVICE_UP:000D_U:0005";
    internal const string MouseHardwareId = "HID_DEVICE_UP:0001_U:0002";

    internal static string? TouchpadOf(string instanceId)
        => TouchpadOf(instanceId, ReadTree);

    [SuppressMessage("Style", "IDE0011:Add braces to 'if' statement",
        Justification = "Expression form keeps the extracted tree-selection rule testable without DualShock state.")]
    [SuppressMessage("Maintainability", "CA1508:Avoid dead conditional code",
        Justification = "The null-ID guard propagates early when this pure helper is exercised directly; callers in production always hold a non-null HID path.")]
    internal static string? TouchpadOf(string instanceId, TreeReader read)
    {
        // An empty id or an unreadable tree short-circuits to null instead of falling back to a
        // guess.
        var tree = string.IsNullOrEmpty(instanceId) ? null : read(instanceId);
        if (tree is null) return null;
        var (_, children) = tree.Value;

        var self = Enumerable.FirstOrDefault(children,
            c => string.Equals(c.InstanceId, instanceId, StringComparison.OrdinalIgnoreCase));
        // The given node is itself the touchpad, so it is returned directly.
        if (self.InstanceId is not null && Has(self.HardwareIds, TouchpadHardwareId))
            return self.InstanceId;
        // Only a mouse node may look sideways; a node that is missing from its own sibling list,
        // or that carries neither ID, gets nothing.
        if (self.InstanceId is null || !Has(self.HardwareIds, MouseHardwareId))
            return null;

        // A touchpad sibling is claimed only when there is exactly one; zero, or two or more,
        // leave the tree unclaimed.
        var touchpads = children.Where(c => Has(c.HardwareIds, TouchpadHardwareId)).ToList();
        return touchpads.Count == 1 ? touchpads[0].InstanceId : null;
    }

    /// <summary>Mouse nodes beside this touchpad.</summary>
    internal static List<string> MiceBeside(string touchpadId)
        => MiceBeside(touchpadId, ReadTree);

    internal static List<string> MiceBeside(string touchpadId, TreeReader read)
    {
        var tree = string.IsNullOrEmpty(touchpadId) ? null : read(touchpadId);
        if (tree is null) return [];
        // Returns every mouse sibling of the touchpad; an unreadable tree yields an empty list.
        return [.. tree.Value.Children.Where(c => Has(c.HardwareIds, MouseHardwareId)).Select(c => c.InstanceId)];
    }

    private static bool Has(IReadOnlyList<string>? ids, string id)
        => ids is not null && ids.Any(h => string.Equals(h, id, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Own instance id, shared parent, and every sibling with its hardware IDs.
    /// <c>null</c> whenever Device.Children is unreadable — the caller must then
    /// know nothing rather than substitute a single-node view that could claim
    /// the one physical touchpad for the controller.
    /// </summary>
    internal delegate (string Parent, IReadOnlyList<(string InstanceId, IReadOnlyList<string> HardwareIds)> Children)? TreeReader(string instanceId);

    private static (string Parent, IReadOnlyList<(string InstanceId, IReadOnlyList<string> HardwareIds)> Children)? ReadTree(string instanceId)
    {
        // When RealHidAccess.Refused is set, PnP is not queried at all.
        if (string.IsNullOrEmpty(instanceId) || RealHidAccess.Refused) return null;

        try
        {
            var node = PnPDevice.GetDeviceByInstanceId(instanceId);
            var parent = node.GetProperty<string?>(DevicePropertyKey.Device_Parent);
            if (string.IsNullOrEmpty(parent)) return null;

            var siblings = PnPDevice.GetDeviceByInstanceId(parent).GetProperty<string[]?>(DevicePropertyKey.Device_Children);
            if (siblings is null) return null;

            var children = new List<(string InstanceId, IReadOnlyList<string> HardwareIds)>(siblings.Length);
            foreach (var id in siblings)
            {
                string[]? hardwareIds = null;
                // A sibling whose IDs cannot be read gets an empty list, so it matches neither
                // constant but still appears in the tree; any other PnP failure voids the whole
                // tree through the outer catch.
                try { hardwareIds = PnPDevice.GetDeviceByInstanceId(id).GetProperty<string[]?>(DevicePropertyKey.Device_HardwareIds); }
                catch { /* unreadable sibling contributes no identity */ }
                children.Add((id, hardwareIds ?? []));
            }
            return (parent, children);
        }
        catch { return null; }
    }
}
