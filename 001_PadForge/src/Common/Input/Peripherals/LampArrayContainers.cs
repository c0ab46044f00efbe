using System.Runtime.InteropServices;
using System.Text;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Resolves a device interface path to its device <b>container</b>. When the
/// device's own container is missing or is the local-machine container, the
/// devnode located via <c>CM_Locate_DevNodeW</c> is walked up its parents to
/// find the container of the real hardware.
/// </summary>
internal static class LampArrayContainers
{
    [DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
    private static extern int CM_Get_Device_Interface_PropertyW(
        string deviceInterface, ref DEVPROPKEY propertyKey,
        out uint propertyType, byte[] buffer, ref uint bufferSize, uint flags);

    [DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
    private static extern int CM_Locate_DevNodeW(
        out uint devInst, string deviceId, uint flags);

    [DllImport("cfgmgr32.dll")]
    private static extern int CM_Get_Parent(out uint parent, uint devInst, uint flags);

    [DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
    private static extern int CM_Get_Device_IDW(
        uint devInst, StringBuilder buffer, int bufferLength, uint flags);

    [DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
    private static extern int CM_Get_DevNode_PropertyW(
        uint devInst, ref DEVPROPKEY propertyKey,
        out uint propertyType, byte[] buffer, ref uint bufferSize, uint flags);

    /// <summary>
    /// Best container for the device behind <paramref name="path"/>: its own
    /// container when real, else the container of the nearest plain-<c>USB\</c>
    /// ancestor above a Logitech LampArray slot. See <see cref="Decide"/>.
    /// Falls back to the device's own container on every failure.
    /// </summary>
    internal static Guid For(string path) =>
        Decide(AudioPassthroughService.DevicePathContainerId(path), () => Ancestors(path));

    /// <summary>
    /// Pure resolution rule, unit-testable without hardware:
    /// <list type="number">
    /// <item>device's own container when real (not <c>Guid.Empty</c>, not the
    /// local-machine container) — returned verbatim;</item>
    /// <item>otherwise find the nearest Logitech LampArray slot in the ancestor
    /// chain and return the container of the next plain-<c>USB\VID_xxxx&amp;PID_yyyy</c>
    /// node above it (or <paramref name="plain"/> when that node has no container).
    /// <c>MI_xx</c>/<c>&amp;COL</c> composite children do not match and are skipped;</item>
    /// <item>no match → return <paramref name="plain"/>.</item>
    /// </list>
    /// <paramref name="ancestors"/> returning <c>null</c> or throwing models an
    /// ancestor fault (→ return <paramref name="plain"/> unchanged).
    /// </summary>
    internal static Guid Decide(Guid plain, Func<IReadOnlyList<DeviceNode>?>? ancestors)
    {
        // A real container returns before the delegate runs, so no native walk happens in that
        // case.
        if (plain != Guid.Empty && plain != PeripheralLinker.LocalMachineContainer)
            return plain;

        IReadOnlyList<DeviceNode>? chain;
        // A null delegate, a null result and a thrown exception all end in the plain container.
        try { chain = ancestors?.Invoke(); } catch { chain = null; }
        if (chain is null)
            return plain;

        int slot = -1;
        // The "slot < 0" test stops at the first match, so the slot nearest the device wins.
        for (int i = 0; i < chain.Count && slot < 0; i++)
            if (IsLogitechLampArraySlot(chain[i].InstanceId))
                slot = i;

        if (slot < 0)
            return plain;

        // Only nodes above the slot are considered. A plain USB node below it is ignored.
        for (int i = slot + 1; i < chain.Count; i++)
        {
            if (!IsUsbDevice(chain[i].InstanceId))
                continue;
            // The first plain USB node above the slot ends the search even when its container is
            // empty. The walk never climbs further to a higher USB node.
            return chain[i].Container != Guid.Empty ? chain[i].Container : plain;
        }

        return plain;
    }

    /// <summary>One link of the devnode ancestor chain: the device's instance
    /// id (<c>USB\VID_…&amp;PID_…\serial</c>) and its
    /// <c>DEVPKEY_Device_ContainerId</c> (<c>Guid.Empty</c> when absent).</summary>
    internal readonly record struct DeviceNode(string InstanceId, Guid Container);

    /// <summary>True for a <c>USB\</c> instance id whose device id starts with
    /// <c>VID_046D</c> and ends with <c>LAMPARRAY</c> (any serial).</summary>
    internal static bool IsLogitechLampArraySlot(string instanceId)
    {
        string? devId = DeviceIdOf(instanceId, "USB");
        return devId is not null
            && devId.StartsWith("VID_046D", StringComparison.OrdinalIgnoreCase)
            && devId.EndsWith("LAMPARRAY", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>True for a real plain-<c>USB\</c> instance id
    /// (<c>USB\VID_xxxx&amp;PID_yyyy\serial</c>) — exactly eight hex digits,
    /// so the <c>MI_xx</c>/<c>&amp;COL</c> mouse/keyboard composite children
    /// (<c>…&amp;MI_00\…</c>, <c>…&amp;COL01</c>) never match.</summary>
    internal static bool IsUsbDevice(string instanceId)
    {
        string? devId = DeviceIdOf(instanceId, "USB");
        return devId is not null
            && devId.Length == "VID_046D&PID_C537".Length
            && devId.StartsWith("VID_", StringComparison.OrdinalIgnoreCase)
            && string.Compare(devId, 8, "&PID_", 0, 5, StringComparison.OrdinalIgnoreCase) == 0
            && Uri.IsHexDigit(devId[4]) && Uri.IsHexDigit(devId[5])
            && Uri.IsHexDigit(devId[6]) && Uri.IsHexDigit(devId[7])
            && Uri.IsHexDigit(devId[13]) && Uri.IsHexDigit(devId[14])
            && Uri.IsHexDigit(devId[15]) && Uri.IsHexDigit(devId[16]);
    }

    /// <summary>
    /// Device-id (<c>…&amp;PID_xxxx</c>) of an instance id for the given
    /// enumerator, else <c>null</c> (case-insensitive
    /// <c>Enumerator\DeviceId\serial</c>).
    /// </summary>
    private static string? DeviceIdOf(string? instanceId, string enumerator)
    {
        if (string.IsNullOrEmpty(instanceId))
            return null;
        string[] seg = instanceId.Split('\\');
        // The id must have exactly three segments. "USB\VID_1234&PID_5678\ABC" yields
        // "VID_1234&PID_5678". A different enumerator or an extra backslash yields null.
        return seg.Length == 3 && seg[0].Equals(enumerator, StringComparison.OrdinalIgnoreCase)
            ? seg[1] : null;
    }

    /// <summary>
    /// Walks the ancestor chain of the device behind <paramref name="path"/>:
    /// reads the interface's <c>DEVPKEY_Device_InstanceId</c>, locates its
    /// devnode, then takes each parent up to 32 levels, capturing each level's
    /// instance id (<c>CM_Get_Device_IDW</c>) and container
    /// (<c>DEVPKEY_Device_ContainerId</c>, <c>Guid.Empty</c> when unavailable).
    /// The walk stops early when a parent or its id cannot be read.
    /// Returns <c>null</c> when the interface or its devnode cannot be resolved
    /// or on any exception → <see cref="Decide"/> falls back to the plain container.
    /// </summary>
    internal static List<DeviceNode>? Ancestors(string path)
    {
        try
        {
            var instanceIdKey = new DEVPROPKEY
            {
                fmtid = new Guid("78C34FC8-104A-4ACA-9EA4-524D52996E57"),
                pid = 256,
            };

            var buf = new byte[1024];
            uint bufSize = (uint)buf.Length;
            // Any non-zero result, including a buffer that is too small, returns null. This means
            // bufSize is only read after a successful call.
            if (CM_Get_Device_Interface_PropertyW(path, ref instanceIdKey,
                                                  out _, buf, ref bufSize, 0) != 0)
                return null;

            // bufSize counts UTF-16 bytes, including the terminator that TrimEnd strips.
            string devInst = Encoding.Unicode
                .GetString(buf, 0, (int)bufSize).TrimEnd('\0');

            if (CM_Locate_DevNodeW(out uint inst, devInst, 0) != 0)
                return null;

            var chain = new List<DeviceNode>();
            var containerKey = new DEVPROPKEY
            {
                fmtid = new Guid("8C7ED206-3F8A-4827-B3AB-AE9E1FAEFC6C"),
                pid = 2,
            };

            // Level 0 is already the parent, so the device's own node never enters the chain.
            // Index 0 is the nearest ancestor. The cap of 32 bounds the walk when parents keep
            // resolving.
            for (int level = 0; level < 32 && CM_Get_Parent(out uint parent, inst, 0) == 0; level++)
            {
                inst = parent;

                var idBuf = new StringBuilder(256);
                // A failure here stops the walk but keeps the levels already collected.
                if (CM_Get_Device_IDW(inst, idBuf, idBuf.Capacity, 0) != 0)
                    break;

                var cidBuf = new byte[16];
                uint cidSize = 16;
                // The size check admits only a full 16-byte value. Anything else, or a failed
                // read, becomes Guid.Empty.
                Guid container = CM_Get_DevNode_PropertyW(inst, ref containerKey,
                                                          out _, cidBuf, ref cidSize, 0) == 0
                                 && cidSize == 16
                    ? new Guid(cidBuf) : Guid.Empty;

                chain.Add(new DeviceNode(idBuf.ToString(), container));
            }

            return chain;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Field order and the default sequential layout must match the native property key passed by
    /// ref.
    /// </summary>
    private struct DEVPROPKEY
    {
        public Guid fmtid;
        public uint pid;
    }
}
