using System.Runtime.InteropServices;
using System.Text;

namespace HIDMaestro.Internal;

/// <summary>
/// The device tree through CfgMgr32: which devnodes are HIDMaestro's and how they leave it.
/// </summary>
internal static partial class DeviceManager
{
    /// <summary>One HIDMaestro device: its devnodes (the root first), the identity token its
    /// create recorded (null when none is readable) and its controller index (-1 when unknown).</summary>
    internal sealed record HmDevice(string? Token, int ControllerIndex, IReadOnlyList<string> InstanceIds);

    /// <summary>Whether an instance id is a HIDMaestro parent devnode: a root device in the
    /// VID_vvvv&amp;PID_dddd&amp;IG_00 form, or a software device in the HIDMAESTRO_ form.</summary>
    internal static bool IsHmParent(string instanceId)
    {
        string[] parts = instanceId.Split('\\');
        if (parts.Length < 3) return false;
        return (parts[0].Equals("ROOT", StringComparison.OrdinalIgnoreCase) && !parts[1].Equals("HIDClass", StringComparison.OrdinalIgnoreCase)
                && PresentationPlan.IsRootParentEnumerator(parts[1]))
            || (parts[0].Equals("SWD", StringComparison.OrdinalIgnoreCase) && PresentationPlan.IsSwdParentEnumerator(parts[1]));
    }

    /// <summary>The vendor and product ids a HIDMaestro instance id carries (VID_vvvv, PID_dddd), or null.</summary>
    internal static (ushort Vid, ushort Pid)? VidPidOf(string instanceId)
    {
        int vid = instanceId.IndexOf("VID_", StringComparison.OrdinalIgnoreCase);
        int pid = vid < 0 ? -1 : instanceId.IndexOf("PID_", vid, StringComparison.OrdinalIgnoreCase);
        if (pid < 0 || instanceId.Length < pid + 8) return null;
        return ushort.TryParse(instanceId.AsSpan(vid + 4, 4), System.Globalization.NumberStyles.AllowHexSpecifier, null, out ushort v)
            && ushort.TryParse(instanceId.AsSpan(pid + 4, 4), System.Globalization.NumberStyles.AllowHexSpecifier, null, out ushort p)
            ? (v, p) : null;
    }

    /// <summary>Every HIDMaestro device in the tree, present or not, each with its children.</summary>
    internal static List<HmDevice> HmDevices()
    {
        var devices = new List<HmDevice>();
        if (!OperatingSystem.IsWindows()) return devices;
        foreach (string id in AllInstanceIds())
        {
            if (!IsHmParent(id)) continue;
            var ids = new List<string> { id };
            ids.AddRange(ChildIdsOf(id));
            devices.Add(new HmDevice(null, -1, ids));
        }
        return devices;
    }

    /// <summary>Every instance id the tree knows, phantoms included.</summary>
    internal static List<string> AllInstanceIds()
    {
        if (!OperatingSystem.IsWindows()) return [];
        if (CM_Get_Device_ID_List_SizeW(out uint length, null, 0) != 0 || length == 0) return [];
        var buffer = new char[length];
        unsafe
        {
            fixed (char* p = buffer)
                if (CM_Get_Device_ID_ListW(null, p, length, 0) != 0) return [];
        }
        return [.. new string(buffer).Split('\0', StringSplitOptions.RemoveEmptyEntries)];
    }

    /// <summary>The instance ids of a devnode's descendants, depth first; none when it is gone.</summary>
    internal static List<string> ChildIdsOf(string instanceId)
    {
        var ids = new List<string>();
        if (!OperatingSystem.IsWindows()) return ids;
        if (CM_Locate_DevNodeW(out uint node, instanceId, CM_LOCATE_DEVNODE_PHANTOM) != 0) return ids;
        void Walk(uint parent)
        {
            if (CM_Get_Child(out uint child, parent, 0) != 0) return;
            do
            {
                string? name = DeviceIdOf(child);
                if (name != null)
                    ids.Add(name);
                Walk(child);
            } while (CM_Get_Sibling(out child, child, 0) == 0);
        }
        Walk(node);
        return ids;
    }

    private static unsafe string? DeviceIdOf(uint node)
    {
        char* name = stackalloc char[MaxDeviceIdLength];
        if (CM_Get_Device_IDW(node, name, MaxDeviceIdLength, 0) != 0) return null;
        return new string(name);
    }

    private const int MaxDeviceIdLength = 201;
    private const uint CM_LOCATE_DEVNODE_NORMAL = 0;
    private const uint CM_LOCATE_DEVNODE_PHANTOM = 1;

    [LibraryImport("cfgmgr32.dll", StringMarshalling = StringMarshalling.Utf16)]
    private static partial uint CM_Get_Device_ID_List_SizeW(out uint length, string? filter, uint flags);

    [LibraryImport("cfgmgr32.dll", StringMarshalling = StringMarshalling.Utf16)]
    private static unsafe partial uint CM_Get_Device_ID_ListW(string? filter, char* buffer, uint length, uint flags);

    [LibraryImport("cfgmgr32.dll", StringMarshalling = StringMarshalling.Utf16)]
    private static partial uint CM_Locate_DevNodeW(out uint devInst, string deviceId, uint flags);

    [LibraryImport("cfgmgr32.dll")]
    private static partial uint CM_Get_Child(out uint child, uint devInst, uint flags);

    [LibraryImport("cfgmgr32.dll")]
    private static partial uint CM_Get_Sibling(out uint sibling, uint devInst, uint flags);

    [LibraryImport("cfgmgr32.dll")]
    private static unsafe partial uint CM_Get_Device_IDW(uint devInst, char* buffer, uint length, uint flags);
}
