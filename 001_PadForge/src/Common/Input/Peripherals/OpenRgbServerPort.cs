using System.Linq;
using System.Text.Json;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Where the OpenRGB server is listening. It is configurable, so every source
/// the server itself reads is tried, in its order: the command line beats its
/// settings, and the default port is the fallback.
/// </summary>
internal static class OpenRgbServerPort
{
    /// <summary>
    /// True inside a test that would otherwise read the whole machine's process
    /// list and command lines.
    /// </summary>
    internal static bool OffLimitsForTest;

    /// <summary>The switch OpenRGB's own argument parser reads.</summary>
    private const string PortOption = "--server-port";

    /// <summary>The switch that says where the settings come from, which has to be known to say where they are.</summary>
    private const string ConfigOption = "--config";

    /// <summary>Settings in the executable's own directory, taken from argument 0.</summary>
    private const string LocalConfigOption = "--localconfig";

    /// <summary>The address the server binds.</summary>
    private const string HostOption = "--server-host";

    // Another process's command line, read through NtQueryInformationProcess.
    private const uint ProcessQueryLimitedInformation = 0x1000;
    private const int ProcessCommandLineInformation = 60;
    /// <summary>
    /// The status returned when the buffer given is too small to hold the answer.
    /// </summary>
    private const int StatusInfoLengthMismatch = unchecked((int)0xC0000004);

    [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
    private static extern System.IntPtr OpenProcess(
        uint access, bool inherit, uint processId);

    [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CloseHandle(System.IntPtr handle);

    [System.Runtime.InteropServices.DllImport("ntdll.dll")]
    private static extern int NtQueryInformationProcess(
        System.IntPtr process, int informationClass,
        System.IntPtr information, int length, out int returnLength);

    [System.Runtime.InteropServices.DllImport("shell32.dll",
        CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
    private static extern System.IntPtr CommandLineToArgvW(string commandLine, out int count);

    [System.Runtime.InteropServices.DllImport("kernel32.dll")]
    private static extern System.IntPtr LocalFree(System.IntPtr memory);

    /// <summary>
    /// The port given on the command line, or null when there isn't one — or
    /// when what there is is not a number from 1024 to 65535.
    /// </summary>
    public static int? PortFromArguments(System.Collections.Generic.IReadOnlyList<string> args)
    {
        if (args == null)
        {
            return null;
        }
        int? port = null;
        // A switch in last place has no value and is skipped. A later valid port replaces an
        // earlier one, and an invalid one is skipped: "--server-port 7000 --server-port 80" gives
        // 7000.
        for (var i = 0; i + 1 < args.Count; i++)
        {
            if (string.Equals(args[i], PortOption, System.StringComparison.Ordinal)
                && int.TryParse(args[i + 1], System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out var numeric)
                && numeric >= 1024 && numeric <= 65535)
            {
                port = numeric;
            }
        }
        return port;
    }

    /// <summary>
    /// Where the server's settings are: <c>--config</c> wherever it points, else
    /// the executable's directory under <c>--localconfig</c>, else null.
    /// </summary>
    public static string ConfigFromArguments(
        System.Collections.Generic.IReadOnlyList<string> args)
    {
        if (args == null)
        {
            return null;
        }
        string config = null;
        // Argument 0 is the executable's path, not a switch.
        for (var i = 1; i < args.Count; i++)
        {
            if (string.Equals(args[i], LocalConfigOption, System.StringComparison.Ordinal))
            {
                // Whichever of --localconfig and --config comes last wins.
                config = System.IO.Path.GetDirectoryName(args[0]);
            }
            else if (i + 1 < args.Count && string.Equals(args[i], ConfigOption, System.StringComparison.Ordinal))
            {
                // The value is skipped over, so a path spelled like a switch is never taken as
                // one.
                config = args[++i];
            }
        }
        // A blank result becomes null, so the caller falls back to %APPDATA%.
        return string.IsNullOrWhiteSpace(config) ? null : config;
    }

    /// <summary>
    /// Which address the server binds, as given on the command line, or null
    /// when there isn't one.
    /// </summary>
    public static string HostFromArguments(
        System.Collections.Generic.IReadOnlyList<string> args)
    {
        if (args == null)
        {
            return null;
        }
        string host = null;
        // The last --server-host wins, and a switch in last place with no value is ignored.
        for (var i = 0; i + 1 < args.Count; i++)
        {
            if (string.Equals(args[i], HostOption, System.StringComparison.Ordinal))
            {
                host = args[i + 1];
            }
        }
        return string.IsNullOrWhiteSpace(host) ? null : host;
    }

    /// <summary>
    /// The bind address from <c>OpenRGB.json</c>: <c>Server</c>.<c>default_host</c>.
    /// </summary>
    public static string HostFromSettings(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }
        try
        {
            using var document = JsonDocument.Parse(json);
            if (document.RootElement.ValueKind == JsonValueKind.Object
                && document.RootElement.TryGetProperty("Server", out var server)
                && server.ValueKind == JsonValueKind.Object
                && server.TryGetProperty("default_host", out var host)
                && host.ValueKind == JsonValueKind.String)
            {
                // A blank host is treated as none, so the default applies.
                return string.IsNullOrWhiteSpace(host.GetString()) ? null : host.GetString();
            }
        }
        catch (JsonException)
        {
            // A configuration we cannot read is one we don't read — not a reason
            // to refuse the port, or the plugin, over.
        }
        return null;
    }

    /// <summary>
    /// What to connect to for a server bound to <paramref name="host"/>. A
    /// wildcard bind is reached on loopback, this machine's name on its first
    /// IPv4 address, and a literal address only when it is loopback or one of
    /// this machine's own; anything else falls back to loopback.
    /// </summary>
    /// <param name="host">The configured bind address, or null when there isn't one.</param>
    /// <param name="own">This machine's addresses; injected so a test has a plausible one.</param>
    /// <param name="machineName">This machine's name.</param>
    public static System.Net.IPAddress HostToConnect(
        string host,
        System.Func<System.Collections.Generic.IReadOnlyList<System.Net.IPAddress>> own,
        string machineName)
    {
        // No host, or "localhost" in any case, connects to IPv4 loopback without asking for this
        // machine's addresses.
        if (string.IsNullOrWhiteSpace(host) || string.Equals(host, "localhost", System.StringComparison.OrdinalIgnoreCase))
        {
            return System.Net.IPAddress.Loopback;
        }
        // A null supplier counts as a machine with no addresses.
        var addresses = own?.Invoke() ?? System.Array.Empty<System.Net.IPAddress>();
        if (string.Equals(host, machineName, System.StringComparison.OrdinalIgnoreCase))
        {
            // When this machine has no IPv4 address, loopback is used.
            return addresses.FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                ?? System.Net.IPAddress.Loopback;
        }
        // Other host names are not resolved; they fall back to loopback.
        if (!System.Net.IPAddress.TryParse(host, out var literal))
        {
            return System.Net.IPAddress.Loopback;
        }
        if (literal.Equals(System.Net.IPAddress.Any))
        {
            return System.Net.IPAddress.Loopback;
        }
        // The IPv6 wildcard maps to IPv6 loopback, keeping the connection in the family the server
        // bound.
        if (literal.Equals(System.Net.IPAddress.IPv6Any))
        {
            return System.Net.IPAddress.IPv6Loopback;
        }
        // A literal that is neither loopback nor one of this machine's own addresses falls back to
        // loopback.
        if (!System.Net.IPAddress.IsLoopback(literal) && !addresses.Contains(literal))
        {
            return System.Net.IPAddress.Loopback;
        }
        return literal;
    }

    /// <summary>
    /// <c>Server</c>.<c>default_port</c> from <c>OpenRGB.json</c>, or null when
    /// it is missing or not a port from 1 to 65535.
    /// </summary>
    public static int? PortFromSettings(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }
        try
        {
            using var document = JsonDocument.Parse(json);
            // The settings accept any port from 1 to 65535, while the command line accepts only
            // 1024 to 65535.
            if (document.RootElement.ValueKind == JsonValueKind.Object
                && document.RootElement.TryGetProperty("Server", out var server)
                && server.ValueKind == JsonValueKind.Object
                && server.TryGetProperty("default_port", out var port)
                && port.ValueKind == JsonValueKind.Number
                && port.TryGetInt32(out var numeric)
                && numeric > 0 && numeric <= 65535)
            {
                return numeric;
            }
        }
        catch (JsonException)
        {
            // A configuration we cannot read is one we don't read — not a reason
            // to refuse to find the controllers, or the plugin, over.
        }
        return null;
    }

    /// <summary>
    /// The address <paramref name="commandLine"/> means, on port 6742 unless told otherwise.
    /// </summary>
    /// <param name="commandLine">The running server's arguments, as Windows means them.</param>
    /// <param name="appData">
    /// <c>%APPDATA%</c>, which is where the host's own configuration is when
    /// there is no <c>--config</c>.
    /// </param>
    /// <param name="readFile">
    /// Reads the settings when one is named; injected so tests supply their own.
    /// Null reads nothing.
    /// </param>
    public static OpenRgbServerAddress Resolve(
        string commandLine,
        string appData,
        System.Func<string, string> readFile,
        System.Func<System.Collections.Generic.IReadOnlyList<System.Net.IPAddress>> own = null,
        string machineName = null)
    {
        var args = Split(commandLine);
        // --config beats %APPDATA%\OpenRGB; with neither, no settings are read.
        var config = ConfigFromArguments(args)
            ?? (string.IsNullOrEmpty(appData) ? null : System.IO.Path.Combine(appData, "OpenRGB"));
        string settings = null;
        if (config != null)
        {
            try
            {
                // A null reader, or one that throws, leaves the settings null.
                settings = readFile?.Invoke(System.IO.Path.Combine(config, "OpenRGB.json"));
            }
            catch
            {
                // An unreadable settings file is as good as none.
            }
        }
        // Port and host each fall back on their own: an argument, then the settings, then the
        // default.
        var port = PortFromArguments(args) ?? PortFromSettings(settings) ?? OpenRgbProtocol.DefaultPort;
        return new OpenRgbServerAddress(
            HostToConnect(HostFromArguments(args) ?? HostFromSettings(settings), own, machineName),
            port);
    }

    /// <summary>
    /// What <c>CommandLineToArgvW</c> means by <paramref name="commandLine"/>.
    /// </summary>
    public static System.Collections.Generic.List<string> Split(string commandLine)
    {
        var parts = new System.Collections.Generic.List<string>();
        // Blank input returns an empty list without calling into shell32.
        if (string.IsNullOrWhiteSpace(commandLine))
        {
            return parts;
        }
        // The returned array must be released with LocalFree, done in the finally below.
        var argv = CommandLineToArgvW(commandLine, out var count);
        if (argv == System.IntPtr.Zero)
        {
            return parts;
        }
        try
        {
            for (var i = 0; i < count; i++)
            {
                // argv is an array of pointers, so entry i sits i·IntPtr.Size bytes in.
                parts.Add(System.Runtime.InteropServices.Marshal.PtrToStringUni(
                    System.Runtime.InteropServices.Marshal.ReadIntPtr(argv, i * System.IntPtr.Size)) ?? string.Empty);
            }
        }
        finally
        {
            LocalFree(argv);
        }
        return parts;
    }

    /// <summary>
    /// Where the server the user actually has open is listening, asking it of
    /// the process list instead of assuming 6742. Falls back to the default
    /// wherever the question cannot be asked.
    /// </summary>
    internal static OpenRgbServerAddress Find()
    {
        if (OffLimitsForTest)
        {
            return OpenRgbServerAddress.Default;
        }
        // Without a process list, the default address is returned.
        var processes = RunningProcessList.Read();
        if (processes == null)
        {
            return OpenRgbServerAddress.Default;
        }
        foreach (var process in processes)
        {
            // The first matching process decides the address; any later ones are not looked at.
            if (VendorPrograms.OpenRgb.Owns(process.Name))
            {
                return Resolve(
                    CommandLineOf(process.Id),
                    System.Environment.GetEnvironmentVariable("APPDATA"),
                    ReadSettings,
                    OwnAddresses,
                    System.Environment.MachineName);
            }
        }
        return OpenRgbServerAddress.Default;
    }

    /// <summary>
    /// Every IPv4 and IPv6 unicast address on this machine's interfaces.
    /// </summary>
    private static System.Collections.Generic.IReadOnlyList<System.Net.IPAddress> OwnAddresses()
    {
        try
        {
            // On any failure this returns no addresses, after which only loopback, wildcard and
            // localhost binds are honoured.
            return System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .Where(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
                    || a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                .ToList();
        }
        catch
        {
            return System.Array.Empty<System.Net.IPAddress>();
        }
    }

    /// <summary>
    /// The settings file's text, or null when there isn't one to look at.
    /// </summary>
    internal static string ReadSettings(string path)
    {
        if (OffLimitsForTest)
        {
            return null;
        }
        try
        {
            // A missing file, or one that fails to read, gives null.
            return System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The command line another process was started with, as Windows means it —
    /// the same string <c>CommandLineToArgvW</c> takes.
    /// </summary>
    internal static string CommandLineOf(uint processId)
    {
        if (OffLimitsForTest)
        {
            return null;
        }
        var process = OpenProcess(ProcessQueryLimitedInformation, false, processId);
        if (process == System.IntPtr.Zero)
        {
            return null;
        }
        try
        {
            // The first call, with no buffer, only asks how many bytes the answer needs. Success
            // is accepted as well as a length mismatch.
            var status = NtQueryInformationProcess(process,
                ProcessCommandLineInformation, System.IntPtr.Zero, 0, out var needed);
            // The size is capped at 1 MiB before anything is allocated for it.
            if (needed <= 0 || needed > 1024 * 1024
                || (status != StatusInfoLengthMismatch && status != 0))
            {
                return null;
            }
            var buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(needed);
            try
            {
                status = NtQueryInformationProcess(
                    process, ProcessCommandLineInformation, buffer, needed, out _);
                if (status != 0)
                {
                    return null;
                }
                // A UNICODE_STRING: Length (bytes, no terminator), then Buffer.
                var length = (ushort)System.Runtime.InteropServices.Marshal.ReadInt16(buffer);
                // Buffer follows the two 16-bit lengths, padded out to pointer alignment, so it
                // sits at IntPtr.Size.
                var text = System.Runtime.InteropServices.Marshal.ReadIntPtr(buffer, System.IntPtr.Size);
                return text == System.IntPtr.Zero
                    ? null
                    : System.Runtime.InteropServices.Marshal.PtrToStringUni(text, length / 2);
            }
            finally
            {
                // Freed on every path, including the early return on a failed second call.
                System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
            }
        }
        catch
        {
            return null;
        }
        finally
        {
            // Once OpenProcess succeeds, the handle is closed on every path, including the returns
            // and the catch.
            CloseHandle(process);
        }
    }
}
