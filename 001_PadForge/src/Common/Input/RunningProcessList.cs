using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace PadForge.Common.Input;

/// <summary>The processes running now, read in one snapshot.</summary>
internal static class RunningProcessList
{
    /// <summary>One process: its name (the image without <c>.exe</c>), its image file name and its id.</summary>
    internal sealed record Entry(string Name, string FileName, uint Id);

    private const uint Th32csSnapProcess = 0x00000002;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct PROCESSENTRY32W
    {
        public uint dwSize;
        public uint cntUsage;
        public uint th32ProcessID;
        public IntPtr th32DefaultHeapID;
        public uint th32ModuleID;
        public uint cntThreads;
        public uint th32ParentProcessID;
        public int pcPriClassBase;
        public uint dwFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szExeFile;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr CreateToolhelp32Snapshot(uint flags, uint processId);

    [DllImport("kernel32.dll", EntryPoint = "Process32FirstW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool Process32First(IntPtr snapshot, ref PROCESSENTRY32W entry);

    [DllImport("kernel32.dll", EntryPoint = "Process32NextW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool Process32Next(IntPtr snapshot, ref PROCESSENTRY32W entry);

    [DllImport("kernel32.dll")]
    private static extern bool CloseHandle(IntPtr handle);

    /// <summary>Every process; null when the snapshot could not be taken.</summary>
    internal static List<Entry>? Read()
    {
        try { return OperatingSystem.IsWindows() ? Snapshot() : FromProcesses(); }
        catch (Exception) { return null; }
    }

    /// <summary>The ids of every process, ascending; null when they could not be read.</summary>
    internal static uint[]? Ids()
    {
        var entries = Read();
        if (entries == null) return null;
        var ids = entries.Select(e => e.Id).ToArray();
        Array.Sort(ids);
        return ids;
    }

    private static List<Entry>? Snapshot()
    {
        var snapshot = CreateToolhelp32Snapshot(Th32csSnapProcess, 0);
        if (snapshot == IntPtr.Zero || snapshot == new IntPtr(-1)) return null;
        try
        {
            var entries = new List<Entry>();
            var entry = new PROCESSENTRY32W { dwSize = (uint)Marshal.SizeOf<PROCESSENTRY32W>() };
            if (!Process32First(snapshot, ref entry)) return null;
            do
            {
                var file = entry.szExeFile ?? string.Empty;
                entries.Add(new Entry(Path.GetFileNameWithoutExtension(file), file, entry.th32ProcessID));
            }
            while (Process32Next(snapshot, ref entry));
            return entries;
        }
        finally { CloseHandle(snapshot); }
    }

    private static List<Entry> FromProcesses()
    {
        var entries = new List<Entry>();
        foreach (var process in Process.GetProcesses())
            using (process)
                entries.Add(new Entry(process.ProcessName, process.ProcessName, (uint)process.Id));
        return entries;
    }
}
