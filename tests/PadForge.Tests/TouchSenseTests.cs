/*
 * Tests run the TouchSense backend and channel against MemoryUsb, a WinUSB device held in memory,
 * and against PointerChannel for the mouse row. The backend finds the mouse through its find
 * delegate and opens a channel on it through channelOf. It then sends a buzz or a stop frame that
 * follows the amplitude PeripheralOutputs holds for a row linked to the mouse's path. MemoryUsb
 * records each report frame, so tests wait for the expected frame to appear. PeripheralOutputs is
 * static, so tests reset it and share an xUnit collection to avoid running alongside other tests
 * that use it.
 */
using PadForge.Common.Input.Peripherals;

namespace PadForge.Tests;

/// <summary>
/// The TouchSense backend playing a linked row's rumble on a mouse reached through an in-memory
/// WinUSB device, and the channel's checks of what it opens.
/// </summary>
[Collection("PeripheralOutputs")]
public sealed class TouchSenseTests
{
    // One vendor output field of seven bytes and nothing else: the buzz report.
    private static readonly byte[] BuzzDescriptor =
    {
        0x06, 0x00, 0xFF, 0x09, 0x01, 0xA1, 0x01,
        0x75, 0x08, 0x95, 0x07, 0x09, 0x02, 0x91, 0x02,
        0xC0,
    };

    // Configuration, HID interface 0 and its HID descriptor naming a report descriptor of n bytes.
    private static byte[] Configuration(int n) => new byte[]
    {
        0x09, 0x02, 27, 0, 1, 1, 0, 0x80, 50,
        0x09, 0x04, 0, 0, 2, 3, 0, 0, 0,
        0x09, 0x21, 0x11, 0x01, 0, 1, 0x22, (byte)n, (byte)(n >> 8),
    };

    /// <summary>A WinUSB device in memory: it describes itself, answers the descriptor reads and records each SET_REPORT.</summary>
    private sealed class MemoryUsb : ITouchSenseUsb
    {
        /// <summary>
        /// Class 3 is accepted by TouchSenseChannel.Open. The test setting 0xFF shows another class
        /// is refused.
        /// </summary>
        public byte InterfaceClass = 3;
        public byte[] Descriptor = BuzzDescriptor;
        /// <summary>
        /// When set, every report write fails, as a mouse refusing the buzz would.
        /// </summary>
        public bool Refuses;
        /// <summary>
        /// Set by Dispose, so tests can see that a refused or failed device was closed.
        /// </summary>
        public bool Disposed;
        /// <summary>
        /// The backend's worker adds frames while the test thread reads them, hence the lock in
        /// both places.
        /// </summary>
        private readonly List<byte[]> _frames = new();

        /// <summary>
        /// The array is copied under the lock, so callers get a stable copy while the worker keeps
        /// writing.
        /// </summary>
        public byte[][] Frames() { lock (_frames) return _frames.ToArray(); }

        public void SetTimeout(byte pipe, int timeoutMs) { }

        public bool Describe(out byte interfaceClass, out byte inPipe, out byte outPipe)
        {
            interfaceClass = InterfaceClass; inPipe = 0x81; outPipe = 0;
            return true;
        }

        public int ReadConfiguration(byte[] buffer)
        {
            // The configuration is built from the current Descriptor's length, so a test that
            // swaps the descriptor keeps the two consistent.
            var c = Configuration(Descriptor.Length);
            c.CopyTo(buffer, 0);
            return c.Length;
        }

        public bool ControlIn(byte[] setup, byte[] buffer, out int read)
        {
            // The setup packet is ignored. The descriptor is returned, cut to the buffer's size.
            read = Math.Min(buffer.Length, Descriptor.Length);
            Descriptor.AsSpan(0, read).CopyTo(buffer);
            return true;
        }

        public bool ControlOut(byte[] setup, byte[] data)
        {
            // Only request 0x09 is recorded. Other control writes succeed silently, so Frames
            // holds only reports.
            if (setup[1] != 0x09) return true;          // SET_IDLE
            if (Refuses) return false;
            // The data is cloned, so a caller that reuses its buffer cannot alter what was
            // recorded.
            lock (_frames) _frames.Add((byte[])data.Clone());
            return true;
        }

        /// <summary>
        /// Pipe writes always fail and pipe reads return no bytes, so output goes only through
        /// ControlOut.
        /// </summary>
        public bool WritePipe(byte pipe, byte[] data) => false;
        public int ReadPipe(byte pipe, byte[] buffer, out int error) { error = 0; return 0; }
        public void CancelIo() { }
        public void Dispose() => Disposed = true;
    }

    /// <summary>
    /// The only path channelOf answers for. Any other path gets no channel.
    /// </summary>
    private const string Path = @"\\?\usb#vid_046d&pid_c030#5&11111111&0&1#{dee824ef-729b-4a0e-9c14-b7117d33a817}";

    /// <summary>
    /// Polls every 5 ms until done returns true or ms milliseconds pass. The Twitch chat tests use
    /// it too.
    /// </summary>
    internal static bool WaitFor(Func<bool> done, int ms = 5000)
    {
        var until = Environment.TickCount64 + ms;
        while (!done())
        {
            if (Environment.TickCount64 > until) return false;
            Thread.Sleep(5);
        }
        return true;
    }

    private static TouchSenseBackend Backend(MemoryUsb usb)
    {
        // The channel is kept in the closure and reused while open. A fresh one is opened only
        // when none is open, for example after the backend closed a refusing mouse.
        TouchSenseChannel channel = null;
        return new TouchSenseBackend(null,
            channelOf: p => p == Path ? (channel is { IsOpen: true } ? channel : channel = TouchSenseChannel.Open(p, usb)) : null,
            find: () => new[] { new TouchSenseMouse(Path, TouchSenseProtocol.LogitechVid, TouchSenseProtocol.IFeelMousePid) },
            containerOf: _ => Guid.Empty, activeTickMs: 5, idleTickMs: 10);
    }

    private static Guid LinkRow()
    {
        // A fresh row with one haptics output linked to this mouse's path, so setting the row's
        // amplitude drives it.
        var row = Guid.NewGuid();
        PeripheralOutputs.SetLinks(new LinkTable(new[]
        {
            new DeviceLinks { Device = row, Haptics = new[] { new OutputPath(OutputFamily.TouchSenseUnit, Path) } },
        }));
        return row;
    }

    [Fact]
    public void TouchSense_BuzzesAtTheRowsAmplitude_StopsOnSilence_AndStopsAllOnStop()
    {
        PeripheralOutputs.ResetForTest();
        var usb = new MemoryUsb();
        var row = LinkRow();
        PeripheralOutputs.SetAmplitude(row, 0.5f);
        var backend = Backend(usb);
        // The expected frame is built by the same protocol helpers from the 0.5 amplitude and this
        // product id.
        var buzz = TouchSenseProtocol.Buzz(TouchSenseProtocol.StrengthFor(0.5, TouchSenseProtocol.IFeelMousePid),
            TouchSenseBackend.ActiveTickMs, 30);
        try
        {
            backend.Start();
            // The empty HID list is enough, because the mouse comes from the find delegate.
            backend.Rescan(Array.Empty<PadForge.Common.Input.HidCollectionInfo>());
            Assert.True(WaitFor(() => usb.Frames().Any(f => f.SequenceEqual(buzz))), "buzz");
            Assert.True(WaitFor(() => backend.Snapshot.Units.Any(u => u.ProductId == TouchSenseProtocol.IFeelMousePid && !u.Asleep)), "listed");

            PeripheralOutputs.SetAmplitude(row, 0f);
            // Amplitude 0 must end in a Stop frame, checked as the latest one recorded.
            Assert.True(WaitFor(() => usb.Frames()[^1].SequenceEqual(TouchSenseProtocol.Stop())), "stop on silence");
        }
        finally { backend.Stop(); }

        // After backend.Stop the last frame is StopAll. The one before it is the Stop sent on
        // silence.
        var frames = usb.Frames();
        Assert.Equal(TouchSenseProtocol.StopAll(), frames[^1]);
        Assert.Equal(TouchSenseProtocol.Stop(), frames[^2]);
        // Links and amplitudes are cleared so later tests start empty.
        PeripheralOutputs.ResetForTest();
    }

    [Fact]
    public void TouchSense_AMouseThatRefusesTheBuzz_IsClosedAndListedAsleep()
    {
        PeripheralOutputs.ResetForTest();
        var usb = new MemoryUsb { Refuses = true };
        var row = LinkRow();
        PeripheralOutputs.SetAmplitude(row, 1f);
        var backend = Backend(usb);
        var rescans = 0;
        // Counted with Interlocked because the event is raised on the worker thread.
        backend.RescanRequested += () => Interlocked.Increment(ref rescans);
        try
        {
            backend.Start();
            backend.Rescan(Array.Empty<PadForge.Common.Input.HidCollectionInfo>());
            Assert.True(WaitFor(() => backend.Snapshot.Units.Any(u => u.Asleep)), "asleep");
            // The worker closes the mouse and asks for a rescan on its own thread, around listing it asleep.
            Assert.True(WaitFor(() => usb.Disposed), "disposed");
            Assert.True(WaitFor(() => Volatile.Read(ref rescans) > 0), "rescan");
        }
        finally { backend.Stop(); PeripheralOutputs.ResetForTest(); }
    }

    [Fact]
    public void TouchSenseChannel_DeclinesANonHidInterfaceAndADescriptorWithoutTheBuzzReport()
    {
        var notHid = new MemoryUsb { InterfaceClass = 0xFF };
        Assert.Null(TouchSenseChannel.Open(Path, notHid));
        // Open disposes the device it declines, so nothing is left open.
        Assert.True(notHid.Disposed);

        // Eight-byte output field: not the seven-byte buzz report.
        var noBuzz = new MemoryUsb { Descriptor = new byte[] { 0x06, 0x00, 0xFF, 0x09, 0x01, 0xA1, 0x01, 0x75, 0x08, 0x95, 0x08, 0x09, 0x02, 0x91, 0x02, 0xC0 } };
        // The same descriptor with a count of eight instead of seven must also be declined and
        // disposed.
        Assert.Null(TouchSenseChannel.Open(Path, noBuzz));
        Assert.True(noBuzz.Disposed);

        var good = new MemoryUsb();
        using var channel = TouchSenseChannel.Open(Path, good);
        Assert.NotNull(channel);
        // With only the buzz report in its descriptor, the channel does not read the pointer.
        Assert.False(channel.ReadsPointer);
    }

    /// <summary>A channel in memory for the mouse row: it only says whether it reads the pointer.</summary>
    private sealed class PointerChannel : ITouchSenseChannel
    {
        public string Path => TouchSenseTests.Path;
        /// <summary>
        /// Tests choose whether the row is allowed to take pointer reports.
        /// </summary>
        public bool ReadsPointer { get; init; }
        public bool IsOpen { get; set; } = true;
        public bool Send(byte[] frame) => true;
        /// <summary>
        /// Never yields a report, so the row sees only what Feed hands it.
        /// </summary>
        public bool TryRead(Span<byte> report, out int length) { length = 0; return false; }
        public void Dispose() => IsOpen = false;
    }

    [Fact]
    public void TouchSenseMouseRow_ReadsButtonsAndMotionFromItsReports_OnlyWhereTheChannelReadsThePointer()
    {
        var mouse = new TouchSenseMouse(Path, TouchSenseProtocol.LogitechVid, TouchSenseProtocol.IFeelMousePid);
        long now = 0;
        // With start false no reader runs, so Feed is the only input. Each timestamp call moves
        // the clock on by a hundredth of a second of Stopwatch ticks.
        using var row = new TouchSenseMouseDevice(mouse, new PointerChannel { ReadsPointer = true }, start: false,
            timestamp: () => now += System.Diagnostics.Stopwatch.Frequency / 100);
        // The name is derived from the vendor and product ids passed in.
        Assert.Equal("Logitech iFeel Mouse", row.Name);

        // Right button (bit 1) and X2 (bit 4), moving right and up.
        row.Feed(new byte[] { 0x12, 40, unchecked((byte)-40), 0 });
        // 0x12 sets bits 1 and 4. These appear as Buttons[2] and Buttons[4], with the other three
        // buttons clear.
        var state = row.GetCurrentState()!;
        Assert.True(state.Buttons[2]);
        Assert.True(state.Buttons[4]);
        Assert.False(state.Buttons[0] || state.Buttons[1] || state.Buttons[3]);
        // The dx of 40 puts X above centre. The dy of -40 puts Y below it.
        Assert.True(state.Axis[0] > TouchSenseMouseDevice.AxisCenter);
        Assert.True(state.Axis[1] < TouchSenseMouseDevice.AxisCenter);
        Assert.Equal(40, state.MouseRawDX);

        // A report of the wrong length is not a pointer report.
        row.Feed(new byte[] { 0x01, 5, 5 });
        // That 3-byte report sets bit 0, yet Buttons[0] stays clear, so the report was ignored.
        Assert.False(row.GetCurrentState()!.Buttons[0]);

        using var deaf = new TouchSenseMouseDevice(mouse, new PointerChannel { ReadsPointer = false }, start: false);
        // The same kind of report through a channel that does not read the pointer changes
        // nothing.
        deaf.Feed(new byte[] { 0x01, 40, 0, 0 });
        var still = deaf.GetCurrentState()!;
        Assert.False(still.Buttons[0]);
        Assert.Equal(0, still.MouseRawDX);
    }
}
