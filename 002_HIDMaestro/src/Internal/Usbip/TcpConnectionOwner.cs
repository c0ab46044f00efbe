using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace HIDMaestro.Internal.Usbip;

// Finds the process that owns the other end of an accepted IPv4 TCP connection.
// It reads the IP Helper table of TCP connections and their owning process ids.
internal static partial class TcpConnectionOwner
{
    // Reads the whole IPv4 TCP table, one row per connection with its owning process.
    //   MIB_TCPROW_OWNER_PID(uint32 dwState, uint32 dwLocalAddr, uint32 dwLocalPort,
    //                        uint32 dwRemoteAddr, uint32 dwRemotePort, uint32 dwOwningPid)
    [LibraryImport("iphlpapi.dll")]
    private static unsafe partial uint GetExtendedTcpTable(
        void* table, ref uint size,
        [MarshalAs(UnmanagedType.Bool)] bool order,
        uint af, int tableClass, uint reserved);

    public const int SystemProcessId = 4;

    private const uint AF_INET = 2;

    private const int TCP_TABLE_OWNER_PID_CONNECTIONS = 4;

    // "insufficient buffer": size now holds what the table needs.
    private const uint ERROR_INSUFFICIENT_BUFFER = 122;

    /// <summary>
    /// Six uint32 fields per row.
    /// </summary>
    private const int RowSize = 24;
    private const uint MIB_TCP_STATE_ESTAB = 5;
    private const int SlackRows = 64;

    // Upper bound on retries while the table keeps growing.
    private const int MaxReads = 8;

    // Shared across sockets, so later lookups usually need a single read.
    private static uint s_lastSize;

    // The socket's own addresses are exact, so the lookup matches address and port.
    public static unsafe int OfPeer(Socket accepted)
    {
        try
        {
            // IPv4 only, because the table is read for AF_INET.
            if (accepted.LocalEndPoint is not IPEndPoint local ||
                accepted.RemoteEndPoint is not IPEndPoint remote ||
                local.AddressFamily != AddressFamily.InterNetwork ||
                remote.AddressFamily != AddressFamily.InterNetwork)
                return -1;

            // The table rows are in network order; its ports are 16-bit.
            var remoteAddr = InAddr(remote.Address);
            var localAddr = InAddr(local.Address);
            // Arguments are crossed on purpose. Find looks for the row whose local side is the
            // peer, which is the client's own row and carries the client's pid.
            return Find(remoteAddr, remote.Port, localAddr, local.Port);
        }
        catch
        {
            // Any failure, such as a disposed socket, yields -1, the same as no match.
            return -1;
        }
    }

    // An IPv4 address as the 32-bit value the table rows carry.
    private static uint InAddr(IPAddress address)
    {
        Span<byte> octets = stackalloc byte[4];
        address.TryWriteBytes(octets, out _);
        return MemoryMarshal.Read<uint>(octets);
    }

    private static unsafe int Find(uint localAddr, int localPort, uint remoteAddr, int remotePort)
    {
        var size = Volatile.Read(in s_lastSize);
        // With no remembered size, the first call passes no buffer and gets back the size it
        // needs.
        var table = size > 0 ? NativeMemory.Alloc(size) : null;
        try
        {
            for (var reads = 0;; reads++)
            {
                var result = GetExtendedTcpTable(table, ref size, false, AF_INET,
                    TCP_TABLE_OWNER_PID_CONNECTIONS, 0);
                if (result == 0)
                {
                    // Persisted only after a successful read, with slack for growth.
                    Volatile.Write(ref s_lastSize, size + SlackRows * RowSize);
                    break;
                }

                // reads counts from zero, so this gives up after the ninth failed call.
                if (result != ERROR_INSUFFICIENT_BUFFER || reads == MaxReads)
                    return -1;

                NativeMemory.Free(table);
                // Cleared before Alloc so that if Alloc throws, the finally block does not free
                // the old block a second time.
                table = null;
                // Slack on top of the reported size lets rows added before the next call still
                // fit: 64 rows of 24 bytes is 1536 bytes.
                size += SlackRows * RowSize;
                table = NativeMemory.Alloc(size);
            }
            if (table == null)
                return -1;

            // MIB_TCPTABLE_OWNER_PID is DWORD numEntries then MIB_TCPROW_OWNER_PID[].
            var count = *(uint*)table;
            int pid = -1;

            // Set when the row with the same addresses crossed is present as well.
            var byPeer = false;

            var rows = (byte*)table + sizeof(uint);
            for (uint i = 0; i < count; i++)
            {
                var row = (uint*)rows;
                if (row[0] != MIB_TCP_STATE_ESTAB)
                {
                    // Only established connections are matched.
                }
                else if (row[1] == localAddr && Port(row[2]) == localPort &&
                         row[3] == remoteAddr && Port(row[4]) == remotePort)
                {
                    // If several rows match, the last one wins.
                    pid = (int)row[5];
                }
                else if (row[1] == remoteAddr && Port(row[2]) == remotePort &&
                         row[3] == localAddr && Port(row[4]) == localPort)
                {
                    byPeer = true;
                }
                rows += RowSize;
            }

            // Without the crossed row the match is not trusted.
            return byPeer ? pid : -1;
        }
        finally
        {
            NativeMemory.Free(table);
        }
    }

    // Port bytes are in network order in the table and the socket alike.
    private static int Port(uint value) => (int)((value & 0xFF) << 8 | value >> 8 & 0xFF);
}
