using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace PadForge.Services;

/// <summary>
/// HidHide's control device: reads and writes its list of hidden device instances, its list of the
/// programs that still see them, and its on/off switch.
/// </summary>
internal static class HidHideController
{
    private const string ControlDevice = @"\\.\HidHide";

    // CTL_CODE(32769, 2048…2053, METHOD_BUFFERED, FILE_READ_DATA)
    private const uint IoctlGetWhitelist = 0x80016000;
    private const uint IoctlSetWhitelist = 0x80016004;
    private const uint IoctlGetBlacklist = 0x80016008;
    private const uint IoctlSetBlacklist = 0x8001600C;
    private const uint IoctlSetActive = 0x80016014;

    /// <summary>
    /// Opens the control device. False with the Windows error in <paramref name="error"/> when it does not
    /// open; 2 (file not found) means no HidHide driver answers.
    /// </summary>
    internal static bool TryProbe(out int error)
    {
        error = Probe();
        return error == 0;
    }

    /// <summary>Opens the control device once: 0 when it opens, else the Windows error. A test stands its own in.</summary>
    internal static Func<int> Probe = () =>
    {
        using SafeFileHandle handle = Open(out int error);
        return handle != null ? 0 : error == 0 ? -1 : error;
    };

    /// <summary>
    /// Takes the given instance ids off the hidden list; <paramref name="withdrawn"/> lists those that were on it.
    /// False when the list could not be read or written.
    /// </summary>
    internal static bool RemoveFromBlacklist(IEnumerable<string> instanceIds, out List<string> withdrawn) =>
        EditBlacklist(Array.Empty<string>(), instanceIds, out withdrawn);

    /// <summary>
    /// Puts <paramref name="hide"/> on the hidden list and takes <paramref name="unhide"/> off it in one
    /// write (ids compared ignoring case); <paramref name="withdrawn"/> lists those taken off. Nothing is
    /// written when the list stays as it was. False when the list could not be read or written.
    /// </summary>
    internal static bool EditBlacklist(IEnumerable<string> hide, IEnumerable<string> unhide, out List<string> withdrawn) =>
        EditList(ReadBlacklist, WriteBlacklist, hide, unhide, out withdrawn);

    /// <summary>
    /// Puts <paramref name="allow"/> on the list of programs that see hidden devices and takes
    /// <paramref name="revoke"/> off it, as <see cref="EditBlacklist"/> does; each is a program's full
    /// path (<see cref="DeviceNotation"/> turns it into the form HidHide keeps).
    /// </summary>
    internal static bool EditWhitelist(IEnumerable<string> allow, IEnumerable<string> revoke) =>
        EditList(ReadWhitelist, WriteWhitelist, allow.Select(DeviceNotation), revoke.Select(DeviceNotation), out _);

    private static bool EditList(Func<List<string>> read, Func<List<string>, bool> write,
        IEnumerable<string> hide, IEnumerable<string> unhide, out List<string> withdrawn)
    {
        withdrawn = new List<string>();
        List<string> listed = read();
        if (listed == null) return false;

        var drop = new HashSet<string>(unhide ?? Array.Empty<string>(), StringComparer.OrdinalIgnoreCase);
        withdrawn = listed.Where(drop.Contains).ToList();
        List<string> next = listed.Where(id => !drop.Contains(id)).ToList();
        foreach (string id in hide ?? Array.Empty<string>())
            if (!string.IsNullOrEmpty(id) && !drop.Contains(id) && !next.Contains(id, StringComparer.OrdinalIgnoreCase))
                next.Add(id);
        return next.SequenceEqual(listed) || write(next);
    }

    /// <summary>The hidden list as the control device holds it, or null when it cannot be read; a test stands its own in.</summary>
    internal static Func<List<string>> ReadBlacklist = () =>
    {
        using SafeFileHandle handle = Open(out _);
        return handle != null && TryGetList(handle, IoctlGetBlacklist, out List<string> listed) ? listed : null;
    };

    /// <summary>Writes the whole hidden list to the control device; false when it refuses. A test stands its own in.</summary>
    internal static Func<List<string>, bool> WriteBlacklist = list =>
    {
        using SafeFileHandle handle = Open(out _);
        return handle != null && TrySetList(handle, IoctlSetBlacklist, list);
    };

    /// <summary>The programs that see hidden devices, as the control device holds them, or null; a test stands its own in.</summary>
    internal static Func<List<string>> ReadWhitelist = () =>
    {
        using SafeFileHandle handle = Open(out _);
        return handle != null && TryGetList(handle, IoctlGetWhitelist, out List<string> listed) ? listed : null;
    };

    /// <summary>Writes the whole list of programs that see hidden devices; false when it is refused. A test stands its own in.</summary>
    internal static Func<List<string>, bool> WriteWhitelist = list =>
    {
        using SafeFileHandle handle = Open(out _);
        return handle != null && TrySetList(handle, IoctlSetWhitelist, list);
    };

    /// <summary>Switches HidHide's hiding on or off; false when it is refused. A test stands its own in.</summary>
    internal static Func<bool, bool> WriteActive = on =>
    {
        using SafeFileHandle handle = Open(out _);
        // A four-byte BOOLEAN: 1 on, 0 off.
        return handle != null && DeviceIoControl(handle, IoctlSetActive, new[] { on ? '\u0001' : '\0', '\0' }, 4, null, 0, out _, IntPtr.Zero);
    };

    /// <summary>
    /// A program's path in the form HidHide keeps it, its drive letter as the volume's device
    /// ("C:\…" becomes "\Device\HarddiskVolume3\…"); unchanged when the drive names no device.
    /// </summary>
    internal static string DeviceNotation(string path)
    {
        if (!OperatingSystem.IsWindows() || path is not [_, ':', ..]) return path;
        var device = new char[1024];
        int length = QueryDosDevice(path[..2], device, device.Length);
        return length > 0 ? new string(device, 0, Array.IndexOf(device, '\0')) + path[2..] : path;
    }

    /// <summary>Whether a device path or instance id names this vendor and product id.</summary>
    internal static bool NamesVidPid(string path, ushort vendorId, ushort productId)
    {
        if (string.IsNullOrEmpty(path)) return false;
        return path.Contains($"VID_{vendorId:X4}", StringComparison.OrdinalIgnoreCase)
            && path.Contains($"PID_{productId:X4}", StringComparison.OrdinalIgnoreCase);
    }

    private static SafeFileHandle Open(out int error)
    {
        error = 0;
        if (!OperatingSystem.IsWindows())
        {
            error = 2;
            return null;
        }
        // Read and write access, read and write sharing, OPEN_EXISTING.
        SafeFileHandle handle = CreateFile(ControlDevice, 0xC0000000, 3, IntPtr.Zero, 3, 0, IntPtr.Zero);
        if (!handle.IsInvalid) return handle;
        error = Marshal.GetLastWin32Error();
        handle.Dispose();
        return null;
    }

    private static bool TryGetList(SafeFileHandle handle, uint ioctl, out List<string> list)
    {
        list = new List<string>();
        DeviceIoControl(handle, ioctl, null, 0, null, 0, out int needed, IntPtr.Zero);
        if (needed <= 0) return Marshal.GetLastWin32Error() == 0;
        var buffer = new char[(needed + 1) / 2];
        if (!DeviceIoControl(handle, ioctl, null, 0, buffer, buffer.Length * 2, out _, IntPtr.Zero)) return false;
        list = new string(buffer).Split('\0', StringSplitOptions.RemoveEmptyEntries).ToList();
        return true;
    }

    private static bool TrySetList(SafeFileHandle handle, uint ioctl, List<string> list)
    {
        // A multi-string: each entry ends in a NUL, and one more NUL ends the list.
        char[] buffer = (string.Concat(list.Select(id => id + "\0")) + "\0").ToCharArray();
        return DeviceIoControl(handle, ioctl, buffer, buffer.Length * 2, null, 0, out _, IntPtr.Zero);
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern SafeFileHandle CreateFile(string name, uint access, uint share, IntPtr security,
        uint creation, uint flags, IntPtr template);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int QueryDosDevice(string deviceName, char[] targetPath, int max);

    // Unicode, so the char buffers pass as the driver's UTF-16 (Ansi would narrow them to bytes).
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool DeviceIoControl(SafeFileHandle device, uint code, char[] inBuffer, int inSize,
        char[] outBuffer, int outSize, out int returned, IntPtr overlapped);
}
