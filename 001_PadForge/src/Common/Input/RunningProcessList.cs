using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace PadForge.Common.Input;

/// <summary>
/// The processes running now, from one system snapshot: each one's id, its executable's file name
/// ("lgs.exe") and that name without the extension ("lgs").
/// </summary>
internal static class RunningProcessList
{
    internal readonly record struct Entry(uint Id, string Name, string FileName);

    /// <summary>The running processes, or null when the snapshot fails.</summary>
    public static List<Entry>? Read() => OperatingSystem.IsWindows() ? ReadSnapshot() : ReadProcesses();

    /// <summary>Every running process id, or null when the snapshot fails.</summary>
    public static uint[]? Ids() => Read()?.Select(entry => entry.Id).ToArray();

    private static List<Entry>? ReadSnapshot()
    {
        nint snapshot;
        try
        {
            snapshot = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
        }
        catch (Exception)
        {
            return null;
        }

        if (snapshot == InvalidHandle)
            return null;

        try
        {
            var list = new List<Entry>();
            var entry = new PROCESSENTRY32W { dwSize = (uint)Marshal.SizeOf<PROCESSENTRY32W>() };
            for (bool more = Process32FirstW(snapshot, ref entry); more; more = Process32NextW(snapshot, ref entry))
            {
                string file = entry.szExeFile ?? string.Empty;
                list.Add(new Entry(entry.th32ProcessID, Path.GetFileNameWithoutExtension(file), file));
            }

            return list;
        }
        finally
        {
            CloseHandle(snapshot);
        }
    }

    private static List<Entry>? ReadProcesses()
    {
        Process[] processes;
        try
        {
            processes = Process.GetProcesses();
        }
        catch (Exception)
        {
            return null;
        }

        var list = new List<Entry>(processes.Length);
        foreach (Process process in processes)
        {
            using (process)
            {
                try
                {
                    list.Add(new Entry((uint)process.Id, process.ProcessName, process.ProcessName));
                }
                catch (InvalidOperationException)
                {
                    // The process ended while the list was read.
                }
            }
        }

        return list;
    }

    private const uint TH32CS_SNAPPROCESS = 0x00000002;
    private static readonly nint InvalidHandle = new(-1);

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct PROCESSENTRY32W
    {
        public uint dwSize;
        public uint cntUsage;
        public uint th32ProcessID;
        public nint th32DefaultHeapID;
        public uint th32ModuleID;
        public uint cntThreads;
        public uint th32ParentProcessID;
        public int pcPriClassBase;
        public uint dwFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szExeFile;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern nint CreateToolhelp32Snapshot(uint flags, uint processId);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool Process32FirstW(nint snapshot, ref PROCESSENTRY32W entry);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool Process32NextW(nint snapshot, ref PROCESSENTRY32W entry);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CloseHandle(nint handle);
}
