using System.Runtime.InteropServices;

using PadForge.Services;

namespace PadForge.Common.Input.KeyboardScreens;

/// <summary>A G19's display on its own USB interface, driven over plain WinUSB bulk pipes. The display
/// is interface 0. The key report is one byte of eight buttons followed by a 0x80 marker, and the
/// image is the G19's 512 byte header before 320x240 pixels in little-endian RGB565.</summary>
internal sealed class G19UsbScreen : IDisposable
{
    internal const ushort Vid = KeyboardScreenDevices.LogitechVid;
    internal const ushort Pid = KeyboardScreenDevices.G19;

    /// <summary>How often a closed screen looks for its device.</summary>
    internal const int LookMs = 5000;

    /// <summary>How long a failed bind is left alone before trying again.</summary>
    internal const int BindRetryMs = 60000;

    /// <summary>How many binds may fail in one session. Once this is reached the screen stops trying
    /// until the keyboard is plugged in again.</summary>
    internal const int MaxBindFailures = 3;

    private const string KeysSource = "g19";
    private readonly Action<string> _log;
    private readonly string _instanceId;
    private readonly G19Io _io;
    private readonly CancellationToken _stopping;

    private volatile IG19Link? _link;
    private Thread? _reader;
    private volatile bool _open;

    // Set by the key thread when the device stops answering, so the pump closes the device and looks
    // again. The key thread does not close it itself.
    private volatile IG19Link? _lostLink;
    private volatile bool _binding;
    private long _nextLook;
    private long _nextBind;
    private int _bindFailures;
    private string? _providerService;
    private string? _provider;

    /// <summary>Where the screen stands now, as of the last pass that looked at the device.</summary>
    public State Current { get; private set; }

    /// <summary>The service holding the device when the screen could not open it, and empty until
    /// then.</summary>
    public string OtherDriver { get; private set; } = string.Empty;

    // The version of the frame on screen, -1 when none.
    private long _written = -1;

    public G19UsbScreen(string instanceId, Action<string> log, G19Io? io = null,
        CancellationToken stopping = default)
    {
        _instanceId = instanceId;
        _log = log ?? (_ => { });
        _io = io ?? G19Io.Real;
        _stopping = stopping;
        Info = KeyboardScreenInfo.G19(instanceId);
    }

    public KeyboardScreenInfo Info { get; }

    /// <summary>The last bind started, if any.</summary>
    internal Task? BindTask { get; private set; }

    /// <summary>One pass over the device. <paramref name="frame"/> is null when nothing should be on
    /// it. <paramref name="nodes"/> is the shared host query, null when it could not be run this pass.</summary>
    public void Step(byte[]? frame, long version, bool mayBind, long now,
        List<VendorUsbDriverInstaller.UsbNode>? nodes)
    {
        // Only a loss reported for the link now held closes it. Open clears _lostLink, so a mark
        // left by an earlier link's key thread cannot close a newer one.
        if (_open && _lostLink is not null && _lostLink == _link)
        {
            Close();
        }

        if (!_open)
        {
            // While a bind runs on the pool, the pump leaves the device alone. The bind's finally
            // sets _nextLook to 0, so the next pass looks at once.
            if (_binding || now < _nextLook)
            {
                return;
            }

            _nextLook = now + LookMs;
            Look(mayBind, now, nodes);
            if (!_open)
            {
                return;
            }
        }

        byte[]? image = frame;
        long imageVersion = version;
        if (image is null)
        {
            // Nothing to show: a screen holding a picture is blanked once.
            if (_written < 0)
            {
                return;
            }

            // An all-zero BGRA canvas of 320x240x4 bytes gives a black frame.
            image = new byte[KeyboardScreenFormats.ColorWidth * KeyboardScreenFormats.ColorHeight * 4];
            // -2 marks the blank frame. It is written once, and any later real version differs
            // from it, so that frame is written again.
            imageVersion = -2;
        }

        if (_written == imageVersion)
        {
            return;
        }

        byte[] wire = KeyboardScreenFormats.ToG19Frame(image);
        // _open being true implies a link, because Open sets _link before it sets _open.
        if (!_link!.WriteFrame(wire, out int error))
        {
            _log($"G19 screen: a frame write failed ({error}), closing the screen");
            Close();
            return;
        }

        _written = imageVersion;
    }

    /// <summary>Finds the device in the shared query and opens it when it is on WinUSB, or starts a
    /// bind to WinUSB when it is on HidUsb or no driver and binding is allowed.</summary>
    private void Look(bool mayBind, long now, List<VendorUsbDriverInstaller.UsbNode>? nodes)
    {
        // UsbNode is a struct, so a missing node or a null query comes back as default. Its empty
        // InstanceId reads as no device.
        VendorUsbDriverInstaller.UsbNode node = nodes?.FirstOrDefault(
            n => string.Equals(n.InstanceId, _instanceId, StringComparison.OrdinalIgnoreCase)) ?? default;
        if (string.IsNullOrEmpty(node.InstanceId))
        {
            Current = State.None;
            return;
        }

        string service = node.Service ?? string.Empty;
        if (service.Equals("WINUSB", StringComparison.OrdinalIgnoreCase))
        {
            string? path = _io.FindPath(node.InstanceId);
            if (path is not null && Open(path))
            {
                Current = State.Open;
                return;
            }

            // WinUSB with no interface path is named by its provider; one that would not open is still binding.
            Current = path is null ? DriverState(node.InstanceId, service) : State.Binding;
            OtherDriver = service;
            return;
        }

        // An empty service means no driver. Like HidUsb, it falls through to the bind below.
        if (service.Length != 0 && !service.Equals("HidUsb", StringComparison.OrdinalIgnoreCase))
        {
            // Not WinUSB, and not the HID driver either: a third party's or Logitech's own, and
            // PadForge must not take either from it.
            Current = DriverState(node.InstanceId, service);
            OtherDriver = service;
            return;
        }

        // The device needs binding to WinUSB; attempts are throttled and capped.
        Current = State.Binding;

        // _nextBind is set before the task starts, so even a bind that fails at once waits
        // BindRetryMs. The failure count is only reset by a successful bind, or by G19UsbScreens
        // dropping this screen when the device leaves the host query.
        if (!mayBind || now < _nextBind || _bindFailures >= MaxBindFailures)
        {
            return;
        }

        _nextBind = now + BindRetryMs;
        _binding = true;

        // Under the driver lock and off the pump's thread.
        VendorUsbDriverInstaller.BindPlan plan = new VendorUsbDriverInstaller.BindPlan(
            VendorUsbDriverInstaller.BindId(in node), "Logitech G19 screen",
            VendorUsbDriverInstaller.BindDriver.WinUsb);
        // node is a struct copy taken before the task starts. nodes is non-null here because node
        // was found in it.
        BindTask = Task.Run(() =>
        {
            try
            {
                // Binds and Restore share s_driverGate, so no bind runs while drivers are being
                // restored.
                lock (s_driverGate)
                {
                    // Checked under the lock, so a bind queued behind a restore at shutdown does
                    // nothing.
                    if (_stopping.IsCancellationRequested)
                    {
                        return;
                    }

                    if (_io.Bind(plan, node.InstanceId, nodes!, _log, _stopping))
                    {
                        _bindFailures = 0;
                    }
                    else
                    {
                        Failed();
                    }
                }
            }
            catch (Exception ex)
            {
                _log($"G19 screen: bind failed: {ex.Message}");
                Failed();
            }
            finally
            {
                // Look again straight away rather than after LookMs.
                _nextLook = 0;
                _binding = false;
            }
        });
    }

    /// <summary>What a device that will not bind is named as. The provider is looked up only when the
    /// service changes.</summary>
    private State DriverState(string instanceId, string service)
    {
        // The provider lookup is cached per service name. A null provider, or no ProviderOf at
        // all, names the device OtherDriver. So does a Logitech provider; any other provider names
        // it ForeignDriver.
        if (!string.Equals(service, _providerService, StringComparison.OrdinalIgnoreCase))
        {
            _providerService = service;
            _provider = _io.ProviderOf?.Invoke(instanceId);
        }

        return _provider is not null
            && !_provider.Contains("Logitech", StringComparison.OrdinalIgnoreCase)
                ? State.ForeignDriver : State.OtherDriver;
    }

    private void Failed()
    {
        // The check is ==, not >=, so the message is logged once. Look stops starting binds once
        // the cap is reached.
        if (++_bindFailures == MaxBindFailures)
        {
            _log($"G19 screen: {MaxBindFailures} binds of {_instanceId} failed, so this screen stops"
                + " trying until the G19 is plugged in again.");
        }
    }

    private bool Open(string path)
    {
        IG19Link? link = _io.Open(path);
        if (link is null)
        {
            return false;
        }

        // _link and _lostLink are set before _open becomes true. The key thread and the pump then
        // never see an open screen with a stale link.
        _link = link;
        _written = -1;
        _lostLink = null;
        _open = true;

        if (link.HasKeys)
        {
            _reader = new Thread(ReadKeys) { IsBackground = true, Name = "PadForge.G19Keys" };
            _reader.Start();
        }

        _log($"G19 screen: open on {path}");
        return true;
    }

    private void ReadKeys()
    {
        IG19Link link = _link!;
        // Two bytes is the length DecodeG19Keys accepts. Reads of other lengths decode to -1 and
        // are skipped.
        byte[] scratch = new byte[Math.Max(link.KeyPacket, 2)];
        while (_open && _link == link)
        {
            G19Read result = link.ReadKeys(scratch, out int got);
            // The link may have been closed or replaced during the read. Nothing from the old link
            // is reported then.
            if (_link != link)
            {
                break;
            }

            if (result == G19Read.Ok)
            {
                var span = scratch.AsSpan(0, Math.Clamp(got, 0, scratch.Length));
                int keys = KeyboardScreenFormats.DecodeG19Keys(span);
                if (keys >= 0)
                {
                    KeyboardScreenKeys.Report(Info.Id, KeysSource, keys);
                }
            }
            else if (result != G19Read.Timeout)
            {
                // Gone: a reset or an unplug. Leave it to the pump rather than touching the device here.
                _lostLink = link;
                break;
            }
        }

        // A thread left over from an older link must not clear the keys the current link reports.
        if (_link == link)
        {
            KeyboardScreenKeys.Clear(Info.Id, KeysSource);
        }
    }

    private void Close()
    {
        if (!_open)
        {
            return;
        }

        // _open is cleared before the join, so the key loop ends after its current read. With
        // WinUsbG19Link that read lasts at most 100 ms.
        _open = false;
        Thread? reader = _reader;
        _reader = null;

        // If the key thread is still in a read after a second, the link is not disposed under it
        // and this call ends here.
        if (reader is not null && !reader.Join(1000))
        {
            return;
        }

        _link!.Dispose();
        _link = null;
        _lostLink = null;

        // Look again at once rather than after LookMs.
        _nextLook = 0;
        Current = State.None;
        KeyboardScreenKeys.Clear(Info.Id, KeysSource);
    }

    public void Dispose() => Close();

    // One lock for every driver change made here.
    private static readonly object s_driverGate = new();

    /// <summary>Restores the original driver on every G19 display still bound to WinUSB.</summary>
    public static void Restore(Action<string>? log)
        => Restore(log, VendorUsbDriverInstaller.ListPresentUsbNodes, VendorUsbDriverInstaller.HasActiveInterface,
            (instanceId, l) => VendorUsbDriverInstaller.Restore(instanceId, l, CancellationToken.None));

    internal static void Restore(Action<string>? log,
        Func<List<VendorUsbDriverInstaller.UsbNode>?> listNodes,
        Func<string, bool> hasActiveInterface,
        Func<string, Action<string>, bool> restore)
    {
        lock (s_driverGate)
        {
            List<VendorUsbDriverInstaller.UsbNode>? nodes = listNodes();
            if (nodes is null)
            {
                return;
            }

            foreach (VendorUsbDriverInstaller.UsbNode node in nodes)
            {
                // Only the G19 display interface is restored, and only while it is on WinUSB and
                // its interface is active.
                if (node.Vid == Vid && node.Pid == Pid && node.Interface == 0
                    && !string.IsNullOrEmpty(node.InstanceId)
                    && (node.Service ?? string.Empty).Equals("WINUSB", StringComparison.OrdinalIgnoreCase)
                    && hasActiveInterface(node.InstanceId))
                {
                    restore(node.InstanceId, log ?? (_ => { }));
                }
            }
        }
    }

    public enum State
    {
        None = 0,
        Binding = 1,
        OtherDriver = 2,
        Open = 3,
        ForeignDriver = 4,
    }
}

/// <summary>The G19's display and keys over WinUSB bulk pipes.</summary>
internal sealed class WinUsbG19Link : IG19Link, IDisposable
{
    private nint _dev;
    private nint _ifh;
    private readonly byte _outPipe;
    private readonly byte _inPipe;

    private static readonly nint InvalidHandle = new(-1);

    private WinUsbG19Link(nint dev, nint ifh, byte outPipe, byte inPipe, ushort inPacket)
    {
        _dev = dev;
        _ifh = ifh;
        _outPipe = outPipe;
        _inPipe = inPipe;
        KeyPacket = inPacket;
    }

    /// <summary>True when the device has a key input pipe.</summary>
    public bool HasKeys => _inPipe != 0;
    public int KeyPacket { get; }

    private const uint PIPE_TRANSFER_TIMEOUT = 0x03;
    private const uint GENERIC_READ = 0x8000_0000;
    private const uint GENERIC_WRITE = 0x4000_0000;
    private const uint FILE_SHARE_RW = 0x03;
    private const uint OPEN_EXISTING = 0x03;
    private const uint FILE_FLAG_OVERLAPPED = 0x4000_0000;

    /// <summary>Opens the device, or returns null when it cannot be opened or has no display pipe.</summary>
    public static IG19Link? TryOpen(string path)
    {
        if (DirectDeviceAccess.Refuses(path))
        {
            return null;
        }

        // WinUSB needs the file handle opened with FILE_FLAG_OVERLAPPED, even though the pipe
        // calls here pass no OVERLAPPED and block.
        nint dev = CreateFile(path, GENERIC_READ | GENERIC_WRITE, FILE_SHARE_RW, IntPtr.Zero,
            OPEN_EXISTING, FILE_FLAG_OVERLAPPED, IntPtr.Zero);
        if (dev == InvalidHandle)
        {
            return null;
        }

        if (!WinUsb_Initialize(dev, out nint ifh))
        {
            CloseHandle(dev);
            return null;
        }

        // The display is the output pipe and the keys the input, both on one interface.
        byte outPipe = 0;
        byte inPipe = 0;
        ushort inPacket = 0;
        if (WinUsb_QueryInterfaceSettings(ifh, 0, out USB_INTERFACE_DESCRIPTOR iface))
        {
            for (byte p = 0; p < iface.bNumEndpoints; p++)
            {
                if (!WinUsb_QueryPipe(ifh, 0, p, out WINUSB_PIPE_INFORMATION pipe))
                {
                    continue;
                }

                // Endpoint 0x02 is the bulk OUT pipe (PipeType 2 is bulk). 0x81 is IN endpoint 1,
                // taken when it is an interrupt pipe (PipeType 3).
                if (pipe.PipeId == 0x02 && pipe.PipeType == 2)
                {
                    outPipe = pipe.PipeId;
                }
                else if (pipe.PipeId == 0x81 && pipe.PipeType == 3)
                {
                    inPipe = pipe.PipeId;
                    inPacket = pipe.MaximumPacketSize;
                }
            }
        }

        // No display pipe means no screen.
        if (outPipe == 0)
        {
            WinUsb_Free(ifh);
            CloseHandle(dev);
            return null;
        }

        // A frame write gives up after a second, and a key read after 100 ms.
        uint frameTimeout = 1000;
        WinUsb_SetPipePolicy(ifh, outPipe, PIPE_TRANSFER_TIMEOUT, sizeof(uint), ref frameTimeout);
        uint keyTimeout = 100;
        if (inPipe != 0)
        {
            WinUsb_SetPipePolicy(ifh, inPipe, PIPE_TRANSFER_TIMEOUT, sizeof(uint), ref keyTimeout);
        }

        // The key packet size is held at two bytes or more, the length of one key report.
        return new WinUsbG19Link(dev, ifh, outPipe, inPipe, Math.Max(inPacket, (ushort)2));
    }

    public bool WriteFrame(byte[] data, out int error)
    {
        error = 0;
        if (WinUsb_WritePipe(_ifh, _outPipe, data, (uint)data.Length, out uint written, IntPtr.Zero)
            && written == (uint)data.Length)
        {
            return true;
        }

        error = Marshal.GetLastWin32Error();
        return false;
    }

    public G19Read ReadKeys(byte[] buffer, out int got)
    {
        got = 0;
        if (WinUsb_ReadPipe(_ifh, _inPipe, buffer, (uint)buffer.Length, out uint read, IntPtr.Zero))
        {
            got = (int)Math.Min(read, (uint)buffer.Length);
            return G19Read.Ok;
        }

        // ERROR_SEM_TIMEOUT is what a read reports when the 100 ms pipe timeout set in TryOpen
        // expires. Any other error is treated by the screen as the device being gone.
        return Marshal.GetLastWin32Error() == ERROR_SEM_TIMEOUT ? G19Read.Timeout : G19Read.Error;
    }

    public void Dispose()
    {
        if (_ifh != IntPtr.Zero)
        {
            WinUsb_Free(_ifh);
        }

        if (_dev != InvalidHandle && _dev != IntPtr.Zero)
        {
            CloseHandle(_dev);
        }

        // Resetting both handles makes a second Dispose a no-op.
        _ifh = IntPtr.Zero;
        _dev = InvalidHandle;
    }

    private const int ERROR_SEM_TIMEOUT = 121;

    [StructLayout(LayoutKind.Sequential)]
    private struct USB_INTERFACE_DESCRIPTOR
    {
        public byte bLength;
        public byte bDescriptorType;
        public byte bInterfaceNumber;
        public byte bAlternateSetting;
        public byte bNumEndpoints;
        public byte bInterfaceClass;
        public byte bInterfaceSubClass;
        public byte bInterfaceProtocol;
        public byte iInterface;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct WINUSB_PIPE_INFORMATION
    {
        public int PipeType;
        public byte PipeId;
        public ushort MaximumPacketSize;
        public byte Interval;
    }

    [DllImport("winusb.dll", SetLastError = true)]
    private static extern bool WinUsb_Initialize(nint dev, out nint ifh);

    [DllImport("winusb.dll", SetLastError = true)]
    private static extern bool WinUsb_Free(nint ifh);

    [DllImport("winusb.dll", SetLastError = true)]
    private static extern bool WinUsb_ReadPipe(nint ifh, byte pipeId, byte[] buf, uint len,
        out uint transferred, nint overlapped);

    [DllImport("winusb.dll", SetLastError = true)]
    private static extern bool WinUsb_WritePipe(nint ifh, byte pipeId, byte[] buf, uint len,
        out uint transferred, nint overlapped);

    [DllImport("winusb.dll", SetLastError = true)]
    private static extern bool WinUsb_QueryInterfaceSettings(nint ifh, byte alt, out USB_INTERFACE_DESCRIPTOR desc);

    [DllImport("winusb.dll", SetLastError = true)]
    private static extern bool WinUsb_QueryPipe(nint ifh, byte alt, byte pipeIndex,
        out WINUSB_PIPE_INFORMATION pipe);

    [DllImport("winusb.dll", SetLastError = true)]
    private static extern bool WinUsb_SetPipePolicy(nint ifh, byte pipeId, uint policyType,
        uint valueLen, ref uint value);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern nint CreateFile(string name, uint access, uint share, nint sa,
        uint disp, uint flags, nint tmpl);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CloseHandle(nint h);
}
