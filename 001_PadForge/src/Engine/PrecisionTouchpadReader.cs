using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace PadForge.Engine;

/// <summary>
/// Reads the precision touchpads PadForge has captured (taken from Windows, so only PadForge sees
/// them) straight from their HID touchpad collection, and turns the fingers into pointer motion:
/// one finger moves the pointer, two fingers moving together scroll, and the pad's buttons click.
/// Motion piles up per touchpad until its mouse row takes it with <see cref="ConsumeCapturedPointer"/>.
/// Off Windows, or when the collection cannot be opened, nothing is captured.
/// </summary>
public sealed class PrecisionTouchpadReader : IDisposable
{
    /// <summary>One finger of a touchpad report, in the pad's logical units.</summary>
    internal readonly record struct Contact(int Id, bool Tip, int X, int Y);

    /// <summary>One captured touchpad: its pending motion and the fingers of the last report.</summary>
    private sealed class Pad
    {
        public readonly object Lock = new();
        public readonly Dictionary<int, (int X, int Y)> Last = new();
        public int Dx, Dy, Scroll, Buttons;
        public volatile bool Live = true;
        public SafeFileHandle? Handle;
        public Thread? Thread;
    }

    private readonly object _lock = new();
    private readonly Dictionary<string, Pad> _pads = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Opens the touchpad collection at <paramref name="path"/> and starts reading it. True when it
    /// is captured, already or now.
    /// </summary>
    public bool Capture(string path)
    {
        if (string.IsNullOrEmpty(path) || !OperatingSystem.IsWindows())
            return false;
        lock (_lock)
        {
            if (_pads.TryGetValue(path, out var open) && open.Live)
                return true;
        }
        SafeFileHandle handle = CreateFileW(path, GenericRead | GenericWrite, FileShareRead | FileShareWrite,
            nint.Zero, OpenExisting, 0, nint.Zero);
        if (handle.IsInvalid)
        {
            handle.Dispose();
            SdlDiagLog.WriteLine($"Touchpad: {path} could not be opened ({Marshal.GetLastPInvokeError()})");
            return false;
        }
        var pad = new Pad { Handle = handle };
        pad.Thread = new Thread(() => ReadLoop(path, pad)) { IsBackground = true, Name = "PadForge.Touchpad" };
        lock (_lock)
            _pads[path] = pad;
        pad.Thread.Start();
        return true;
    }

    /// <summary>Marks <paramref name="path"/> captured with no device behind it, for tests that feed reports.</summary>
    internal void CaptureForTest(string path)
    {
        lock (_lock)
            _pads[path] = new Pad();
    }

    /// <summary>Stops reading the touchpad at <paramref name="path"/>.</summary>
    public void Release(string path)
    {
        Pad? pad;
        lock (_lock)
        {
            if (!_pads.Remove(path ?? string.Empty, out pad))
                return;
        }
        Close(pad);
    }

    /// <summary>
    /// The motion gathered on the touchpad at <paramref name="path"/> since the last call, and the
    /// buttons held now (bit 0 left, bit 1 right, bit 2 middle). False when the pad is not captured
    /// or its reading has stopped.
    /// </summary>
    public bool ConsumeCapturedPointer(string path, out int dx, out int dy, out int scroll, out int buttons)
    {
        dx = dy = scroll = buttons = 0;
        Pad? pad;
        lock (_lock)
            _pads.TryGetValue(path ?? string.Empty, out pad);
        if (pad is null || !pad.Live)
            return false;
        lock (pad.Lock)
        {
            dx = pad.Dx;
            dy = pad.Dy;
            scroll = pad.Scroll;
            buttons = pad.Buttons;
            pad.Dx = pad.Dy = pad.Scroll = 0;
        }
        return true;
    }

    /// <summary>
    /// One report of the touchpad at <paramref name="path"/>: the fingers touching now and the
    /// buttons. A finger that was down in the last report moves the pointer by its travel; two
    /// such fingers scroll by their mean vertical travel, upward travel scrolling up.
    /// </summary>
    internal void Feed(string path, ReadOnlySpan<Contact> contacts, int buttons)
    {
        Pad? pad;
        lock (_lock)
            _pads.TryGetValue(path, out pad);
        if (pad is null)
            return;
        lock (pad.Lock)
        {
            int moving = 0, sumX = 0, sumY = 0, touching = 0;
            foreach (var c in contacts)
            {
                if (!c.Tip)
                    continue;
                touching++;
                if (pad.Last.TryGetValue(c.Id, out var was))
                {
                    moving++;
                    sumX += c.X - was.X;
                    sumY += c.Y - was.Y;
                }
            }
            if (touching == 1 && moving == 1)
            {
                pad.Dx += sumX;
                pad.Dy += sumY;
            }
            else if (touching == 2 && moving == 2)
            {
                pad.Scroll -= sumY / 2;
            }
            pad.Last.Clear();
            foreach (var c in contacts)
                if (c.Tip)
                    pad.Last[c.Id] = (c.X, c.Y);
            pad.Buttons = buttons;
        }
    }

    public void Dispose()
    {
        Pad[] pads;
        lock (_lock)
        {
            pads = [.. _pads.Values];
            _pads.Clear();
        }
        foreach (var pad in pads)
            Close(pad);
    }

    private static void Close(Pad pad)
    {
        pad.Live = false;
        if (pad.Handle is { } handle)
        {
            try { CancelIoEx(handle, nint.Zero); } catch (Exception) { }
            handle.Dispose();
        }
        if (pad.Thread is { } thread && thread != Thread.CurrentThread)
            thread.Join(100);
    }

    /// <summary>Reads reports until the pad goes or is released; each becomes one <see cref="Feed"/>.</summary>
    private void ReadLoop(string path, Pad pad)
    {
        nint preparsed = nint.Zero;
        try
        {
            if (!HidD_GetPreparsedData(pad.Handle!, out preparsed) || HidP_GetCaps(preparsed, out var caps) != HidpStatusSuccess)
                return;
            var report = new byte[caps.InputReportByteLength];
            var fingers = new List<ushort>();
            for (ushort node = 0; node < caps.NumberLinkCollectionNodes; node++)
            {
                if (HidP_GetUsageValue(HidpInput, PageGeneric, node, UsageX, out _, preparsed, report, report.Length) != HidpStatusUsageNotFound)
                    fingers.Add(node);
            }
            var contacts = new Contact[fingers.Count];
            var usages = new ushort[32];
            while (pad.Live)
            {
                if (!ReadFile(pad.Handle!, report, report.Length, out int read, nint.Zero) || read == 0)
                    break;
                int n = 0;
                foreach (ushort node in fingers)
                {
                    if (HidP_GetUsageValue(HidpInput, PageGeneric, node, UsageX, out uint x, preparsed, report, report.Length) != HidpStatusSuccess
                        || HidP_GetUsageValue(HidpInput, PageGeneric, node, UsageY, out uint y, preparsed, report, report.Length) != HidpStatusSuccess)
                        continue;
                    HidP_GetUsageValue(HidpInput, PageDigitizer, node, UsageContactId, out uint id, preparsed, report, report.Length);
                    int count = usages.Length;
                    bool tip = HidP_GetUsages(HidpInput, PageDigitizer, node, usages, ref count, preparsed, report, report.Length) == HidpStatusSuccess
                        && Array.IndexOf(usages, UsageTipSwitch, 0, count) >= 0;
                    contacts[n++] = new Contact((int)id, tip, (int)x, (int)y);
                }
                int buttons = 0;
                int pressed = usages.Length;
                if (HidP_GetUsages(HidpInput, PageButton, 0, usages, ref pressed, preparsed, report, report.Length) == HidpStatusSuccess)
                    for (int i = 0; i < pressed; i++)
                        if (usages[i] is >= 1 and <= 3)
                            buttons |= 1 << (usages[i] - 1);
                Feed(path, contacts.AsSpan(0, n), buttons);
            }
        }
        catch (Exception ex) when (ex is ObjectDisposedException or DllNotFoundException or EntryPointNotFoundException)
        {
        }
        finally
        {
            if (preparsed != nint.Zero)
                HidD_FreePreparsedData(preparsed);
            pad.Live = false;
        }
    }

    private const uint GenericRead = 0x80000000, GenericWrite = 0x40000000;
    private const uint FileShareRead = 1, FileShareWrite = 2, OpenExisting = 3;
    private const int HidpInput = 0;
    private const uint HidpStatusSuccess = 0x00110000, HidpStatusUsageNotFound = 0xC0110004;
    private const ushort PageGeneric = 0x01, PageButton = 0x09, PageDigitizer = 0x0D;
    private const ushort UsageX = 0x30, UsageY = 0x31, UsageTipSwitch = 0x42, UsageContactId = 0x51;

    [StructLayout(LayoutKind.Sequential)]
    private struct HidpCaps
    {
        public ushort Usage, UsagePage, InputReportByteLength, OutputReportByteLength, FeatureReportByteLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)] public ushort[] Reserved;
        public ushort NumberLinkCollectionNodes, NumberInputButtonCaps, NumberInputValueCaps, NumberInputDataIndices,
            NumberOutputButtonCaps, NumberOutputValueCaps, NumberOutputDataIndices,
            NumberFeatureButtonCaps, NumberFeatureValueCaps, NumberFeatureDataIndices;
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern SafeFileHandle CreateFileW(string fileName, uint access, uint share, nint security, uint creation, uint flags, nint template);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool ReadFile(SafeFileHandle handle, [Out] byte[] buffer, int toRead, out int read, nint overlapped);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CancelIoEx(SafeFileHandle handle, nint overlapped);

    [DllImport("hid.dll")]
    private static extern bool HidD_GetPreparsedData(SafeFileHandle handle, out nint preparsed);

    [DllImport("hid.dll")]
    private static extern bool HidD_FreePreparsedData(nint preparsed);

    [DllImport("hid.dll")]
    private static extern uint HidP_GetCaps(nint preparsed, out HidpCaps caps);

    [DllImport("hid.dll")]
    private static extern uint HidP_GetUsageValue(int reportType, ushort usagePage, ushort linkCollection, ushort usage,
        out uint value, nint preparsed, byte[] report, int reportLength);

    [DllImport("hid.dll")]
    private static extern uint HidP_GetUsages(int reportType, ushort usagePage, ushort linkCollection, [Out] ushort[] usages,
        ref int usageLength, nint preparsed, byte[] report, int reportLength);
}
