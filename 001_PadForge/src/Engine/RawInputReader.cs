using System.Buffers.Binary;
using System.Runtime.InteropServices;
using Nefarius.Utilities.DeviceManagement.PnP;

namespace PadForge.Engine;

/// <summary>
/// Windows' Raw Input for the keyboard and mouse rows: a message-only window on a thread of its own
/// takes every keyboard's and mouse's input, also while PadForge is in the background, and hands each
/// WM_INPUT to the row of the device it came from (a mouse's also to the all-mice rows). Its device
/// list (<see cref="ListDevices"/>) gives each device's HID path; a device that comes or goes moves
/// <see cref="Version"/>, so the engine looks at the list again.
/// </summary>
internal sealed class RawInputReader : IDisposable
{
    /// <summary>A keyboard or mouse of Raw Input's list: its handle, HID path and name (null: read when its row opens).</summary>
    internal readonly record struct Entry(nint Handle, string Path, string? Name, bool IsMouse);

    private const uint RIM_TYPEMOUSE = 0, RIM_TYPEKEYBOARD = 1;
    private const uint RIDEV_INPUTSINK = 0x100, RIDEV_DEVNOTIFY = 0x2000;
    private const uint RID_INPUT = 0x10000003, RIDI_DEVICENAME = 0x20000007;
    private const uint WM_INPUT_DEVICE_CHANGE = 0x00FE, WM_INPUT = 0x00FF, WM_QUIT = 0x0012;

    private readonly object _sync = new();
    private readonly Dictionary<nint, RawInputRow> _rows = new();
    private readonly List<RawInputMouseDevice> _allMice = new();
    private Thread? _thread;
    private uint _threadId;
    private int _version = 1;

    /// <summary>Moves when a keyboard or mouse came or went.</summary>
    public int Version => Volatile.Read(ref _version);

    /// <summary>Starts reading on Windows; null elsewhere or when Windows refuses the window or the registration.</summary>
    public static RawInputReader? Start()
    {
        if (!OperatingSystem.IsWindows()) return null;
        var reader = new RawInputReader();
        bool started = false;
        using var ready = new ManualResetEventSlim();
        reader._thread = new Thread(() => reader.Pump(ok => { started = ok; ready.Set(); })) { IsBackground = true, Name = "PadForge Raw Input" };
        reader._thread.Start();
        ready.Wait();
        if (!started) SdlDiagLog.WriteLine("Raw Input: the keyboards and mice could not be registered");
        return started ? reader : null;
    }

    /// <summary>Opens the row of a listed device (the all-mice row for <see cref="RawInputMouseDevice.AllMicePath"/>) and feeds it from now on.</summary>
    public RawInputRow Open(Entry entry)
    {
        string name = entry.Name ?? NameOf(entry.Path);
        RawInputRow row = entry.IsMouse ? new RawInputMouseDevice(entry.Path, name) : new RawInputKeyboardDevice(entry.Path, name);
        row.Closed = Close;
        lock (_sync)
        {
            if (entry.Path == RawInputMouseDevice.AllMicePath) _allMice.Add((RawInputMouseDevice)row);
            else _rows[entry.Handle] = row;
        }
        return row;
    }

    /// <summary>Whether the row is fed from the device with this handle.</summary>
    public bool Feeds(nint handle, RawInputRow row)
    {
        lock (_sync) return _rows.TryGetValue(handle, out var fed) && fed == row;
    }

    private void Close(RawInputRow row)
    {
        lock (_sync)
        {
            if (row is RawInputMouseDevice mouse) _allMice.Remove(mouse);
            foreach (var (handle, fed) in _rows.ToArray())
                if (fed == row) _rows.Remove(handle);
        }
    }

    /// <summary>
    /// One RAWINPUT as GetRawInputData gives it: the header (type, size, device handle, wParam; the
    /// last two pointer-sized), then the RAWMOUSE or RAWKEYBOARD block.
    /// </summary>
    internal void Dispatch(ReadOnlySpan<byte> input)
    {
        int header = 8 + 2 * IntPtr.Size;
        if (input.Length < header) return;
        uint type = BinaryPrimitives.ReadUInt32LittleEndian(input);
        nint device = IntPtr.Size == 8 ? (nint)BinaryPrimitives.ReadInt64LittleEndian(input[8..]) : BinaryPrimitives.ReadInt32LittleEndian(input[8..]);
        var data = input[header..];
        lock (_sync)
        {
            if (_rows.TryGetValue(device, out var row)) row.Feed(data);
            if (type == RIM_TYPEMOUSE)
                foreach (var all in _allMice) all.Feed(data);
        }
    }

    /// <summary>The keyboards and mice Raw Input lists, with their HID paths; null off Windows or when the list cannot be read.</summary>
    public static List<Entry>? ListDevices()
    {
        if (!OperatingSystem.IsWindows()) return null;
        uint count = 0, size = (uint)Marshal.SizeOf<RAWINPUTDEVICELIST>();
        if (GetRawInputDeviceList(null, ref count, size) != 0) return null;
        var list = new RAWINPUTDEVICELIST[count];
        uint got = GetRawInputDeviceList(list, ref count, size);
        if (got == uint.MaxValue) return null;
        var entries = new List<Entry>();
        for (int i = 0; i < got; i++)
        {
            if (list[i].dwType is not (RIM_TYPEMOUSE or RIM_TYPEKEYBOARD)) continue;
            uint length = 0;
            GetRawInputDeviceInfo(list[i].hDevice, RIDI_DEVICENAME, null, ref length);
            var name = new char[length + 1];
            if (length == 0 || (int)GetRawInputDeviceInfo(list[i].hDevice, RIDI_DEVICENAME, name, ref length) <= 0) continue;
            string path = new string(name).TrimEnd('\0');
            entries.Add(new Entry(list[i].hDevice, path, null, list[i].dwType == RIM_TYPEMOUSE));
        }
        return entries;
    }

    /// <summary>The name the device's USB or Bluetooth parent reports, else the node's own; empty when none is read.</summary>
    private static string NameOf(string path)
    {
        if (!OperatingSystem.IsWindows()) return string.Empty;
        try
        {
            var node = PnPDevice.GetDeviceByInterfaceId(path);
            string? parent = node.GetProperty<string>(DevicePropertyKey.Device_Parent);
            string? reported = string.IsNullOrEmpty(parent) ? null
                : PnPDevice.GetDeviceByInstanceId(parent).GetProperty<string>(DevicePropertyKey.Device_BusReportedDeviceDesc);
            return reported ?? node.GetProperty<string>(DevicePropertyKey.Device_FriendlyName)
                ?? node.GetProperty<string>(DevicePropertyKey.Device_DeviceDesc) ?? string.Empty;
        }
        catch { return string.Empty; }
    }

    private void Pump(Action<bool> started)
    {
        _threadId = GetCurrentThreadId();
        nint window = CreateWindowEx(0, "STATIC", "PadForge Raw Input", 0, 0, 0, 0, 0, -3 /* HWND_MESSAGE */, 0, 0, 0);
        var devices = new[]
        {
            new RAWINPUTDEVICE { usUsagePage = 1, usUsage = 2, dwFlags = RIDEV_INPUTSINK | RIDEV_DEVNOTIFY, hwndTarget = window },
            new RAWINPUTDEVICE { usUsagePage = 1, usUsage = 6, dwFlags = RIDEV_INPUTSINK | RIDEV_DEVNOTIFY, hwndTarget = window },
        };
        if (window == 0 || !RegisterRawInputDevices(devices, (uint)devices.Length, (uint)Marshal.SizeOf<RAWINPUTDEVICE>()))
        {
            if (window != 0) DestroyWindow(window);
            started(false);
            return;
        }
        started(true);
        var buffer = new byte[256];
        int headerSize = 8 + 2 * IntPtr.Size;
        // WM_INPUT is posted to this thread, so it is taken here before the window's default handling.
        while (GetMessage(out MSG msg, 0, 0, 0) > 0)
        {
            if (msg.message == WM_INPUT)
            {
                uint size = 0;
                GetRawInputData(msg.lParam, RID_INPUT, null, ref size, (uint)headerSize);
                if (size > buffer.Length) buffer = new byte[size];
                uint read = GetRawInputData(msg.lParam, RID_INPUT, buffer, ref size, (uint)headerSize);
                if (read != uint.MaxValue && read > 0) Dispatch(buffer.AsSpan(0, (int)read));
            }
            else if (msg.message == WM_INPUT_DEVICE_CHANGE)
                Interlocked.Increment(ref _version);
            DispatchMessage(ref msg);
        }
        DestroyWindow(window);
    }

    /// <summary>Stops reading: the window's thread ends and every row is fed no more.</summary>
    public void Dispose()
    {
        if (_thread != null && _threadId != 0)
        {
            PostThreadMessage(_threadId, WM_QUIT, 0, 0);
            _thread.Join(2000);
        }
        lock (_sync)
        {
            _rows.Clear();
            _allMice.Clear();
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct RAWINPUTDEVICELIST { public nint hDevice; public uint dwType; }

    [StructLayout(LayoutKind.Sequential)]
    private struct RAWINPUTDEVICE { public ushort usUsagePage; public ushort usUsage; public uint dwFlags; public nint hwndTarget; }

    [StructLayout(LayoutKind.Sequential)]
    private struct MSG { public nint hwnd; public uint message; public nuint wParam; public nint lParam; public uint time; public int x, y; public uint lPrivate; }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint GetRawInputDeviceList([Out] RAWINPUTDEVICELIST[]? list, ref uint count, uint size);

    [DllImport("user32.dll", EntryPoint = "GetRawInputDeviceInfoW", CharSet = CharSet.Unicode)]
    private static extern uint GetRawInputDeviceInfo(nint device, uint command, [Out] char[]? data, ref uint size);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool RegisterRawInputDevices(RAWINPUTDEVICE[] devices, uint count, uint size);

    [DllImport("user32.dll")]
    private static extern uint GetRawInputData(nint rawInput, uint command, [Out] byte[]? data, ref uint size, uint headerSize);

    [DllImport("user32.dll", EntryPoint = "CreateWindowExW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern nint CreateWindowEx(int exStyle, string className, string windowName, int style,
        int x, int y, int width, int height, nint parent, nint menu, nint instance, nint param);

    [DllImport("user32.dll")]
    private static extern bool DestroyWindow(nint window);

    [DllImport("user32.dll", EntryPoint = "GetMessageW")]
    private static extern int GetMessage(out MSG msg, nint window, uint min, uint max);

    [DllImport("user32.dll", EntryPoint = "DispatchMessageW")]
    private static extern nint DispatchMessage(ref MSG msg);

    [DllImport("user32.dll", EntryPoint = "PostThreadMessageW")]
    private static extern bool PostThreadMessage(uint threadId, uint message, nuint wParam, nint lParam);

    [DllImport("kernel32.dll")]
    private static extern uint GetCurrentThreadId();
}
