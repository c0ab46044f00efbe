using System.Diagnostics;

namespace PadForge.Common.Input;

/// <summary>The processes running now, by id and name (the name without ".exe").</summary>
internal static class RunningProcessList
{
    internal readonly record struct Entry(uint Id, string Name);

    /// <summary>The running processes, or null when the system listing fails.</summary>
    public static List<Entry>? Read()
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
                    list.Add(new Entry((uint)process.Id, process.ProcessName));
                }
                catch (InvalidOperationException)
                {
                    // The process ended while the list was read.
                }
            }
        }

        return list;
    }
}
