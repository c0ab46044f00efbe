using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace PadForge.Common.Input;

/// <summary>
/// One game that sends game mod instructions: the process that owns the UDP port its datagrams
/// come from, named after the program. A sender is gone once its process has exited or it has
/// sent nothing for <see cref="SilenceMs"/>; a sender whose process is not known (id 0) can only
/// go silent.
/// </summary>
internal sealed class GameModSender : IDisposable
{
    /// <summary>How long a sender may stay silent before it counts as gone.</summary>
    internal const long SilenceMs = 30000;

    private readonly Process? _process;
    private long _lastMs;

    private GameModSender(int processId, string? name, Process? process, long now)
    {
        ProcessId = processId;
        Name = name;
        _process = process;
        _lastMs = now;
    }

    /// <summary>The process that sends, 0 when it could not be found.</summary>
    public int ProcessId { get; }

    /// <summary>The program's name, null when the process could not be read.</summary>
    public string? Name { get; }

    /// <summary>Records that a datagram arrived at <paramref name="now"/>.</summary>
    public void Touch(long now) => Interlocked.Exchange(ref _lastMs, now);

    /// <summary>Whether the process has exited or the sender has been silent for <see cref="SilenceMs"/>.</summary>
    public bool IsGone(long now)
    {
        if (now - Interlocked.Read(ref _lastMs) >= SilenceMs)
            return true;
        if (_process == null)
            return false;
        try
        {
            return _process.HasExited;
        }
        catch (Exception)
        {
            // A process that can no longer be asked counts as gone.
            return true;
        }
    }

    /// <summary>
    /// The sender of datagrams from <paramref name="port"/>, owned by <paramref name="processId"/>
    /// (0 or less when unknown). Reads the process's name once.
    /// </summary>
    public static GameModSender Identify(int port, int processId, long now)
    {
        if (processId <= 0)
            return new GameModSender(0, null, null, now);

        Process? process = null;
        string? name = null;
        try
        {
            process = Process.GetProcessById(processId);
            name = NameOf(process);
        }
        catch (Exception)
        {
            process?.Dispose();
            process = null;
        }

        return new GameModSender(process != null ? processId : 0, name, process, now);
    }

    /// <summary>The program's description when it has one, else its process name.</summary>
    private static string? NameOf(Process process)
    {
        try
        {
            string? description = process.MainModule?.FileVersionInfo.FileDescription;
            if (!string.IsNullOrWhiteSpace(description))
                return description.Trim();
        }
        catch (Exception)
        {
            // Another user's or a protected process: the name below still works.
        }

        try
        {
            return process.ProcessName;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>The id of the process that owns local UDP port <paramref name="port"/> (IPv4), or 0.</summary>
    public static int FindUdpOwner(int port)
    {
        if (!OperatingSystem.IsWindows())
            return 0;

        try
        {
            int size = 0;
            GetExtendedUdpTable(IntPtr.Zero, ref size, false, AF_INET, UDP_TABLE_OWNER_PID, 0);
            for (int attempt = 0; attempt < 3 && size > 0; attempt++)
            {
                IntPtr table = Marshal.AllocHGlobal(size);
                try
                {
                    uint result = GetExtendedUdpTable(table, ref size, false, AF_INET, UDP_TABLE_OWNER_PID, 0);
                    if (result == ERROR_INSUFFICIENT_BUFFER)
                        continue;
                    if (result != 0)
                        return 0;

                    int rows = Marshal.ReadInt32(table);
                    int rowSize = Marshal.SizeOf<MIB_UDPROW_OWNER_PID>();
                    for (int i = 0; i < rows; i++)
                    {
                        var row = Marshal.PtrToStructure<MIB_UDPROW_OWNER_PID>(table + 4 + i * rowSize);
                        // The port is in network order in the low 16 bits.
                        int localPort = (ushort)IPAddress.NetworkToHostOrder((short)(row.dwLocalPort & 0xFFFF));
                        if (localPort == port)
                            return (int)row.dwOwningPid;
                    }

                    return 0;
                }
                finally
                {
                    Marshal.FreeHGlobal(table);
                }
            }
        }
        catch (Exception)
        {
            // iphlpapi absent or the table unreadable: the owner is unknown.
        }

        return 0;
    }

    public void Dispose() => _process?.Dispose();

    private const int AF_INET = (int)AddressFamily.InterNetwork;
    private const int UDP_TABLE_OWNER_PID = 1;
    private const uint ERROR_INSUFFICIENT_BUFFER = 122;

    [StructLayout(LayoutKind.Sequential)]
    private struct MIB_UDPROW_OWNER_PID
    {
        public uint dwLocalAddr;
        public uint dwLocalPort;
        public uint dwOwningPid;
    }

    [DllImport("iphlpapi.dll", SetLastError = true)]
    private static extern uint GetExtendedUdpTable(IntPtr pUdpTable, ref int pdwSize, bool bOrder, int ulAf,
        int tableClass, uint reserved);
}
