using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace HIDMaestro.Internal;

/// <summary>
/// Which program owns what on this machine. Every program using HIDMaestro keeps an owner record
/// (its process, its controllers) under HKLM\SOFTWARE\HIDMaestro\Owners and holds a claim named
/// after the record for as long as it runs, so a record whose claim nobody holds is a dead
/// owner's. A controller's identity and index are claimed the same way while a program uses them.
/// A claim is a first-instance named pipe on Windows and an exclusively opened lock file elsewhere;
/// either goes away with its process.
/// </summary>
internal static partial class MachineClaims
{
    internal const string OwnersKey = DriverBuilder.Key + "\\Owners";

    /// <summary>One controller an owner record lists: its identity token, its backend ("umdf2",
    /// "usbip") and its controller or USB/IP port index.</summary>
    internal sealed record ControllerEntry(string Token, string Backend, int TransportIndex);

    /// <summary>One program's owner record, as read.</summary>
    internal sealed class OwnerRecord
    {
        public required string OwnerId { get; init; }
        public int ProcessId { get; init; }
        public string? ImagePath { get; init; }
        /// <summary>True while the program holds its claim.</summary>
        public bool Live { get; init; }
        /// <summary>True for this process's own record.</summary>
        public bool Self { get; init; }
        /// <summary>The USB/IP server port the program served its imports on, 0 for none.</summary>
        public int UsbipPort { get; init; }
        public IReadOnlyList<ControllerEntry> Controllers { get; init; } = [];
    }

    /// <summary>This build's version, written into the records it makes.</summary>
    internal static string SdkVersion { get; } =
        typeof(MachineClaims).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
        ?? typeof(MachineClaims).Assembly.GetName().Version?.ToString() ?? "0";

    private static readonly string s_ownId = $"{Environment.ProcessId}-{Guid.NewGuid():N}";
    private static readonly object s_lock = new();
    private static SafeFileHandle? s_ownClaim;
    private static SafeFileHandle? s_machineOwner;
    /// <summary>This process's controllers, as its owner record lists them.</summary>
    private static readonly List<ControllerEntry> s_controllers = new();

    /// <summary>This process's owner id.</summary>
    internal static string OwnId => s_ownId;

    /// <summary>True when this process holds the machine's owner claim: it was the first running
    /// program to take it, and no other removal contests it.</summary>
    internal static bool HoldsOwnerClaim
    {
        get
        {
            lock (s_lock)
            {
                s_machineOwner ??= TryClaim("Owner");
                return s_machineOwner != null;
            }
        }
    }

    internal static string OwnerPipeName(string ownerId) => "Owner." + ownerId;
    internal static string IdentityPipeName(string key) => "Identity." + key;
    internal static string IndexPipeName(int index) => "Index." + index.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>Takes the claim <paramref name="name"/>, or returns null when another holder has it.</summary>
    internal static SafeFileHandle? TryClaim(string name)
    {
        if (OperatingSystem.IsWindows())
        {
            var handle = CreateNamedPipeW(@"\\.\pipe\HIDMaestro." + name,
                PIPE_ACCESS_INBOUND | FILE_FLAG_FIRST_PIPE_INSTANCE, 0, 1, 0, 0, 0, 0);
            if (handle.IsInvalid) { handle.Dispose(); return null; }
            return handle;
        }
        string dir = Path.Combine(Path.GetTempPath(), "HIDMaestro", "claims");
        Directory.CreateDirectory(dir);
        try
        {
            return File.OpenHandle(Path.Combine(dir, name), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
        }
        catch (IOException)
        {
            return null;
        }
    }

    /// <summary>Whether some running program holds the claim <paramref name="name"/>.</summary>
    internal static bool IsHeld(string name)
    {
        using var probe = TryClaim(name);
        return probe == null;
    }

    /// <summary>Makes sure this process has its owner record and holds its claim; false when the
    /// machine cannot keep records for it (no registry, or no right to write it).</summary>
    internal static bool TryEnsureOwner()
    {
        lock (s_lock)
        {
            if (s_ownClaim != null) return true;
            if (!OperatingSystem.IsWindows()) return false;
            try
            {
                using RegistryKey key = Registry.LocalMachine.CreateSubKey(OwnersKey + "\\" + s_ownId);
                key.SetValue("ProcessId", Environment.ProcessId, RegistryValueKind.DWord);
                key.SetValue("ImagePath", Environment.ProcessPath ?? "", RegistryValueKind.String);
                key.SetValue("SdkVersion", SdkVersion, RegistryValueKind.String);
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException or IOException or System.Security.SecurityException)
            {
                return false;
            }
            s_ownClaim = TryClaim(OwnerPipeName(s_ownId));
            return s_ownClaim != null;
        }
    }

    /// <summary>Lists a controller of this process in its owner record, for as long as it runs.</summary>
    internal static void AddController(ControllerEntry entry)
    {
        lock (s_lock)
        {
            s_controllers.Add(entry);
            WriteControllersLocked();
        }
    }

    /// <summary>Takes a controller of this process off its owner record.</summary>
    internal static void RemoveController(string token)
    {
        lock (s_lock)
        {
            s_controllers.RemoveAll(c => c.Token == token);
            WriteControllersLocked();
        }
    }

    /// <summary>Writes this process's controllers into its record, one "token|backend|index" line
    /// each, when the machine keeps records for it.</summary>
    private static void WriteControllersLocked()
    {
        if (!OperatingSystem.IsWindows() || !TryEnsureOwner()) return;
        try
        {
            using RegistryKey key = Registry.LocalMachine.CreateSubKey(OwnersKey + "\\" + s_ownId);
            key.SetValue("Controllers", s_controllers.Select(c => $"{c.Token}|{c.Backend}|{c.TransportIndex}").ToArray(), RegistryValueKind.MultiString);
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException or System.Security.SecurityException)
        {
        }
    }

    /// <summary>Every owner record on the machine, each marked live while its claim is held. A
    /// machine that keeps no records (off Windows) shows this process's own, while it has controllers.</summary>
    internal static List<OwnerRecord> ReadRecords()
    {
        var records = new List<OwnerRecord>();
        if (!OperatingSystem.IsWindows())
        {
            lock (s_lock)
                if (s_controllers.Count > 0)
                    records.Add(new OwnerRecord
                    {
                        OwnerId = s_ownId, ProcessId = Environment.ProcessId, ImagePath = Environment.ProcessPath,
                        Self = true, Live = true, Controllers = [.. s_controllers],
                    });
            return records;
        }
        using RegistryKey? owners = Registry.LocalMachine.OpenSubKey(OwnersKey);
        if (owners == null) return records;
        foreach (string id in owners.GetSubKeyNames())
        {
            using RegistryKey? key = owners.OpenSubKey(id);
            if (key == null) continue;
            var controllers = new List<ControllerEntry>();
            if (key.GetValue("Controllers") is string[] lines)
                foreach (string line in lines)
                    if (line.Split('|') is [var token, var backend, var index] && int.TryParse(index, out int i))
                        controllers.Add(new ControllerEntry(token, backend, i));
            bool self = id == s_ownId;
            records.Add(new OwnerRecord
            {
                OwnerId = id,
                ProcessId = key.GetValue("ProcessId") is int pid ? pid : 0,
                ImagePath = key.GetValue("ImagePath") as string,
                UsbipPort = key.GetValue("UsbipPort") is int port ? port : 0,
                Self = self,
                Live = self ? s_ownClaim != null : IsHeld(OwnerPipeName(id)),
                Controllers = controllers,
            });
        }
        return records;
    }

    /// <summary>Deletes a (dead) owner's record.</summary>
    internal static void DeleteRecord(string ownerId)
    {
        if (!OperatingSystem.IsWindows()) return;
        try { Registry.LocalMachine.DeleteSubKeyTree(OwnersKey + "\\" + ownerId, false); }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException) { }
    }

    /// <summary>Deletes this process's record and lets its claim go.</summary>
    internal static void DeleteOwnRecord()
    {
        lock (s_lock)
        {
            DeleteRecord(s_ownId);
            s_ownClaim?.Dispose();
            s_ownClaim = null;
        }
    }

    private const uint PIPE_ACCESS_INBOUND = 0x00000001;
    private const uint FILE_FLAG_FIRST_PIPE_INSTANCE = 0x00080000;

    [LibraryImport("kernel32.dll", EntryPoint = "CreateNamedPipeW", StringMarshalling = StringMarshalling.Utf16, SetLastError = true)]
    private static partial SafeFileHandle CreateNamedPipeW(string name, uint openMode, uint pipeMode, uint maxInstances,
        uint outBufferSize, uint inBufferSize, uint defaultTimeout, nint securityAttributes);
}
