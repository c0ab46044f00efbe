namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// A TouchSense mouse opened over WinUSB so buzz frames can be written to it
/// directly.
///
/// The endpoints come from the device's configuration descriptor and the
/// reports from its report descriptor.
///
/// This class is the WinUSB half of the driver and
/// <see cref="TouchSenseBackend"/> is the worker. It never throws out of
/// <see cref="Open"/>: a mouse that has gone away between discovery and opening
/// is the ordinary case, not an error.
/// </summary>
internal sealed class TouchSenseChannel : ITouchSenseChannel, IWinUsbChannel
{
    /// <summary>The HID interface class the channel accepts.</summary>
    internal const byte HidInterfaceClass = 3;
    internal const byte ControlPipe = 0;
    /// <summary>Control-transfer timeout.</summary>
    internal const int ControlTimeoutMs = 1000;

    /// <summary>Upper bound on any one write.</summary>
    internal const int WriteTimeoutMs = 1000;

    /// <summary>Bounds the worker's read so it can poll its own stop flag.</summary>
    internal const int ReadTimeoutMs = 100;
    internal const int ReadBufferLength = 8;

    /// <summary>Largest configuration descriptor read.</summary>
    internal const int MaxConfigurationLength = 512;

    /// <summary>Faulted reads in a row before the unit is written off.</summary>
    internal const int MaxReadFaults = 500;

    /// <summary>Pause between faulted reads.</summary>
    internal const int ReadFaultPauseMs = 2;

    // Win32 error codes that mean the device is gone.
    private const int ERROR_FILE_NOT_FOUND = 2;
    private const int ERROR_INVALID_HANDLE = 6;
    private const int ERROR_GEN_FAILURE = 31;
    private const int ERROR_NO_SUCH_DEVICE = 433;
    private const int ERROR_OPERATION_ABORTED = 995;
    private const int ERROR_DEVICE_NOT_CONNECTED = 1167;

    /// <summary>
    /// The SET_REPORT setup packet buzz frames are sent with.
    /// </summary>
    private readonly byte[] _setReport = TouchSenseProtocol.SetReportSetup(7);

    private readonly ITouchSenseUsb _usb;
    private readonly byte _inPipe;
    private readonly byte _outPipe;
    private readonly int _maxReadFaults, _readFaultPauseMs;
    private readonly byte[] _readBuffer = new byte[ReadBufferLength];

    // Read through Volatile: senders and readers poll this while Dispose flips
    // it from another thread.
    private int _closed;

    /// <summary>
    /// True once Dispose has finished, so a second Dispose does nothing.
    /// </summary>
    private bool _freed;

    // Set once SET_REPORT has failed and a write on the output endpoint worked;
    // from then on frames go out the endpoint. Written and read under _sendLock.
    private bool _useInterruptOut;

    /// <summary>
    /// Counted and reset only under _readLock.
    /// </summary>
    private int _readFaults;

    // Sends and reads each take their own lock; Dispose takes all three.
    private readonly object _closeLock = new();
    private readonly object _sendLock = new();
    private readonly object _readLock = new();

    private TouchSenseChannel(string path, ITouchSenseUsb usb, byte inPipe, byte outPipe, bool readsPointer,
        int maxReadFaults, int readFaultPauseMs)
    {
        Path = path;
        _usb = usb;
        _inPipe = inPipe;
        _outPipe = outPipe;
        ReadsPointer = readsPointer;
        _maxReadFaults = maxReadFaults;
        _readFaultPauseMs = readFaultPauseMs;
    }

    public string Path { get; }

    public bool ReadsPointer { get; }

    /// <summary>
    /// True until <see cref="Dispose"/>.
    /// </summary>
    public bool IsOpen => Volatile.Read(ref _closed) == 0;

    /// <summary>True once the output endpoint has had to stand in for SET_REPORT (diagnostic).</summary>
    internal bool UsesInterruptOut { get { lock (_sendLock) return _useInterruptOut; } }

    /// <summary>
    /// Opens the channel for the mouse at <paramref name="path"/>, or returns
    /// null when access is refused or the device does not qualify.
    /// </summary>
    public static TouchSenseChannel Open(string path)
    {
        if (RealTouchSenseAccess.Refused) return null;
        // A refused access answers null before the device is opened at all.
        return Open(path, WinUsbTouchSenseUsb.Open(path));
    }

    internal static TouchSenseChannel Open(string path, ITouchSenseUsb usb,
        int maxReadFaults = MaxReadFaults, int readFaultPauseMs = ReadFaultPauseMs)
    {
        if (usb == null) return null;

        TouchSenseChannel channel = null;
        try
        {
            // Bounded before any descriptor request.
            usb.SetTimeout(ControlPipe, ControlTimeoutMs);

            // Both endpoints come from the configuration descriptor of the HID
            // interface; anything without an input endpoint is declined.
            if (!usb.Describe(out byte interfaceClass, out byte inPipe, out byte outPipe))
                return null;
            // Only a HID interface with an input endpoint qualifies; the output endpoint may be
            // absent, recorded as zero.
            if (interfaceClass != TouchSenseChannel.HidInterfaceClass || inPipe == 0)
                return null;

            var configuration = new byte[MaxConfigurationLength];
            int length = usb.ReadConfiguration(configuration);
            // A length beyond the 512-byte buffer is treated as a bad read, not truncated.
            if (length <= 0 || length > configuration.Length) return null;

            // The report descriptor length is declared in the configuration.
            int reportLength = TouchSenseProtocol.ReportDescriptorLength(
                System.MemoryExtensions.AsSpan(configuration, 0, length));
            // Zero means no report descriptor length could be taken from the configuration.
            if (reportLength == 0) return null;

            var report = new byte[reportLength];
            // A short read is refused, since the buzz and pointer checks need the whole
            // descriptor.
            if (!usb.ControlIn(TouchSenseProtocol.ReportDescriptorSetup(reportLength), report, out int read)
                || read != reportLength)
            {
                return null;
            }

            // Nothing is built on this handle without a buzz report to ride.
            if (!TouchSenseProtocol.DeclaresBuzzReport(report))
                return null;

            // A descriptor that also declares a pointer report means the
            // interface will be read.
            bool applications = TouchSenseProtocol.DeclaresPointerReport(report);

            // The SET_IDLE result is not checked; a device that rejects it still opens.
            usb.ControlOut(TouchSenseProtocol.SetIdleSetup(), System.Array.Empty<byte>());

            usb.SetTimeout(inPipe, ReadTimeoutMs);
            // Without an output endpoint, sends can only go through SET_REPORT.
            if (outPipe != 0)
                usb.SetTimeout(outPipe, ControlTimeoutMs);

            channel = new TouchSenseChannel(path, usb, inPipe, outPipe, applications, maxReadFaults, readFaultPauseMs);
            return channel;
        }
        catch
        {
            return null;
        }
        finally
        {
            // Anything short of a channel has to release the device itself:
            // nothing else holds a reference to it.
            if (channel == null)
            {
                // Runs on every null return and on exceptions, so each failed open disposes the
                // device once.
                try { usb.Dispose(); }
                catch { }
            }
        }
    }

    public bool Send(byte[] frame)
    {
        // Frames must be exactly 7 bytes, the length the SET_REPORT setup was built for.
        if (frame == null || frame.Length != 7) return false;

        lock (_sendLock)
        {
            // Checked under the send lock that Dispose also takes before freeing the handle, so a
            // send past this check finishes on a live handle.
            if (!IsOpen) return false;

            try
            {
                // Once the SET_REPORT path has proven dead, the output endpoint
                // is the whole protocol.
                if (_useInterruptOut)
                    return _usb.WritePipe(_outPipe, frame);

                // A failed SET_REPORT here may be the cancel from a Dispose in progress, which is
                // why IsOpen is checked again before falling back.
                if (_usb.ControlOut(_setReport, frame))
                    return true;

                // No second chance once closing has started in another thread.
                if (!IsOpen) return false;

                // Fall back to the output endpoint and stay there if it works.
                if (_outPipe == 0 || !_usb.WritePipe(_outPipe, frame)) return false;

                // The switch lasts for the life of the channel; a later endpoint failure is not
                // retried through SET_REPORT.
                _useInterruptOut = true;
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// One input report, for a channel that opened on a descriptor declaring one
    /// (<see cref="ReadsPointer"/>). A read that fails because the device is gone,
    /// or too many failed reads in a row, return false; any other failure pauses
    /// briefly and returns whether the channel is still open.
    /// </summary>
    public bool TryRead(Span<byte> report, out int length)
    {
        length = 0;
        lock (_readLock)
        {
            if (!IsOpen) return false;

            int read, error;
            try { read = _usb.ReadPipe(_inPipe, _readBuffer, out error); }
            catch
            {
                return false;
            }

            if (read >= 0)
            {
                _readFaults = 0;
                // The copy is bounded by the bytes read, the 8-byte buffer and the caller's span;
                // 8 bytes read into a 4-byte span yield 4.
                length = Math.Min(Math.Min(read, _readBuffer.Length), report.Length);
                System.MemoryExtensions.AsSpan(_readBuffer, 0, length).CopyTo(report);
                return true;
            }

            // Gone errors end reading at once; other faults end it on the 500th in a row, and any
            // good read resets the count.
            if (IsGone(error) || ++_readFaults >= _maxReadFaults)
                return false;
        }

        // The pause is outside the lock so Dispose is not held up by it.
        if (_readFaultPauseMs > 0)
            Thread.Sleep(_readFaultPauseMs);
        // True tells the caller to keep reading after a transient fault.
        return IsOpen;
    }

    internal static bool IsGone(int error) => error switch
    {
        ERROR_FILE_NOT_FOUND or ERROR_INVALID_HANDLE or ERROR_GEN_FAILURE or
        ERROR_NO_SUCH_DEVICE or ERROR_OPERATION_ABORTED or ERROR_DEVICE_NOT_CONNECTED => true,
        _ => false,
    };

    public void Dispose()
    {
        lock (_closeLock)
        {
            if (_freed) return;
            // Flagged before waiting on the other locks, and I/O is cancelled next so a blocked
            // pipe call returns instead of holding its lock for the full timeout.
            Volatile.Write(ref _closed, 1);

            // Stops a blocked WritePipe/ReadPipe on this handle.
            try { _usb.CancelIo(); }
            catch { }

            // Waits for a send or read in flight before the handle goes.
            lock (_sendLock) lock (_readLock)
            {
                // Send and TryRead each take one of these locks and only Dispose takes both, so
                // neither can touch the handle as it is freed.
                try { _usb.Dispose(); } catch { }
            }
            _freed = true;
        }
    }
}
