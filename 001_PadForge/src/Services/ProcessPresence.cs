using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PadForge.Services;

/// <summary>Which programs are running.</summary>
internal static class ProcessPresence
{
    /// <summary>The names among <paramref name="processNames"/> (without ".exe") that have a running process.</summary>
    internal static IReadOnlyList<string> RunningAmong(params string[] processNames)
    {
        var running = new List<string>();
        foreach (string name in processNames)
        {
            Process[] processes = Process.GetProcessesByName(name);
            if (processes.Length > 0) running.Add(name);
            foreach (Process p in processes) p.Dispose();
        }
        return running;
    }
}
