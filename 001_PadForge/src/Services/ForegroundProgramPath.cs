/*
 * Reads the full path of the program that owns the foreground window, in four Win32 steps: find
 * the foreground window, find its process id, open that process for limited queries, and query its
 * image name. A failure at any step returns null, and the process handle is closed in a finally
 * block.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace PadForge.Services;

/// <summary>The program whose window is in the foreground, as Windows reports it.</summary>
internal static class ForegroundProgramPath
{
    /// <summary>
    /// Limited query access is enough for the image-name query, and it can open more processes than
    /// full query access.
    /// </summary>
    private const uint ProcessQueryLimitedInformation = 0x1000;

    [DllImport("user32.dll")]
    private static extern nint GetForegroundWindow();

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(nint window, out uint processId);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern nint OpenProcess(uint access, bool inherit, uint processId);

    [DllImport("kernel32.dll", EntryPoint = "QueryFullProcessImageNameW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool QueryFullProcessImageName(nint process, uint flags, StringBuilder name, ref uint size);

    [DllImport("kernel32.dll")]
    private static extern bool CloseHandle(nint handle);

    /// <summary>The full path of the foreground window's program; null off Windows or when it can't be read.</summary>
    internal static string? Read()
    {
        if (!OperatingSystem.IsWindows()) return null;
        var window = GetForegroundWindow();
        // GetWindowThreadProcessId returns 0 when the window is gone, and a process id of 0 is
        // treated as unreadable too.
        if (window == 0 || GetWindowThreadProcessId(window, out uint id) == 0 || id == 0) return null;
        var process = OpenProcess(ProcessQueryLimitedInformation, false, id);
        if (process == 0) return null;
        try
        {
            var name = new StringBuilder(1024);
            // The size goes in as the buffer's capacity in characters and comes back as the path's
            // length without its NUL, so ToString(0, size) takes exactly the path. Flag 0 asks for
            // a Win32-form path.
            uint size = (uint)name.Capacity;
            return QueryFullProcessImageName(process, 0, name, ref size) ? name.ToString(0, (int)size) : null;
        }
        finally
        {
            // The handle is closed even when the query fails or throws.
            CloseHandle(process);
        }
    }
}
