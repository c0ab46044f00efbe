using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace PadForge.Common.Input;

/// <summary>
/// A report channel over a device-interface handle this process opened itself.
/// </summary>
/// <remarks>
/// Two load-bearing details:
/// <list type="bullet">
///   <item><description>
///   The access ladder falls back to <c>dwDesiredAccess == 0</c> on
///   <c>ERROR_ACCESS_DENIED</c>/<c>ERROR_SHARING_VIOLATION</c>.
///   </description></item>
///   <item><description>
///   The handle is opened with <c>FILE_FLAG_OVERLAPPED</c>, so transfers are overlapped
///   and waited on through an event with a bounded timeout.
///   </description></item>
/// </list>
/// </remarks>
internal sealed class HidReportChannel : IHidReportChannel, IConnectedChannel, IHidInputReportReader
{
    // GetLastWin32Error values the open ladder reads.
    internal const int ErrorAccessDenied = 5;
    internal const int ErrorSharingViolation = 32;

    /// <summary>
    /// IOCTL_HID_GET_FEATURE. Issued directly so the transferred byte count is kept,
    /// where <c>HidD_GetFeature</c> discards it.
    /// </summary>
    internal const uint IoctlHidGetFeature = 0x000B0192;

    /// <summary>Maximum length of a HID string in UTF-16 code units.</summary>
    internal const int MaxStringChars = 256;

    /// <summary>Default bound for an output write.</summary>
    internal const int WriteTimeoutMs = 1000;

    private readonly SafeFileHandle _handle;
    /// <summary>Lazily-allocated scratch reports, sized to the channel's declared report lengths.</summary>
    private byte[] _featureScratch;
    private byte[] _outputScratch;
    private byte[] _readScratch;
    private ManualResetEvent _ioEvent;
    private IntPtr _overlapped;
    /// <summary>
    /// An int rather than a bool so Interlocked.Exchange and Volatile.Read can act on it.
    /// </summary>
    private int _disposed;

    [DllImport("kernel32.dll", EntryPoint = "WriteFile", SetLastError = true)]
    private static extern bool WriteFile(SafeFileHandle handle, IntPtr buffer, uint bytesToWrite, out uint bytesWritten, IntPtr overlapped);

    [DllImport("kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
    private static extern bool DeviceIoControl(SafeFileHandle handle, uint code, IntPtr inBuffer, uint inLength, IntPtr outBuffer, uint outLength, out uint returned, IntPtr overlapped);

    [DllImport("hid.dll", EntryPoint = "HidD_GetInputReport")]
    private static extern bool HidD_GetInputReport(SafeFileHandle handle, byte[] buffer, uint bufferLength);

    [DllImport("hid.dll", EntryPoint = "HidD_SetOutputReport")]
    private static extern bool HidD_SetOutputReport(SafeFileHandle handle, byte[] buffer, uint bufferLength);

    [DllImport("hid.dll", EntryPoint = "HidD_GetManufacturerString")]
    private static extern bool HidD_GetManufacturerString(SafeFileHandle handle, byte[] buffer, uint bufferLength);

    [DllImport("hid.dll", EntryPoint = "HidD_GetSerialNumberString")]
    private static extern bool HidD_GetSerialNumberString(SafeFileHandle handle, byte[] buffer, uint bufferLength);

    public string Path { get; }
    public bool FeatureOnly { get; }
    public int InputReportLength { get; }
    public int OutputReportLength { get; }
    public int FeatureReportLength { get; }

    /// <summary>
    /// False once the channel is disposed or the attributes query on its own handle fails.
    /// </summary>
    public bool StillConnected
    {
        get
        {
            if (Volatile.Read(ref _disposed) != 0) return false;

            var attributes = new SonyHeadsetHid.HIDD_ATTRIBUTES { Size = Marshal.SizeOf<SonyHeadsetHid.HIDD_ATTRIBUTES>() };
            // Size must be set to the structure size before the call. Success on this handle is
            // the liveness test.
            return SonyHeadsetHid.HidD_GetAttributes(_handle, ref attributes);
        }
    }

    private HidReportChannel(string path, SafeFileHandle handle, bool featureOnly, SonyHeadsetHid.HIDP_CAPS caps)
    {
        Path = path;
        _handle = handle;
        FeatureOnly = featureOnly;
        InputReportLength = caps.InputReportByteLength;
        OutputReportLength = caps.OutputReportByteLength;
        FeatureReportLength = caps.FeatureReportByteLength;
    }

    /// <summary>
    /// Opens the device at <paramref name="path"/> and resolves its report lengths from
    /// the preparsed capabilities, or returns null when the node cannot be opened.
    /// </summary>
    public static HidReportChannel Open(string path) => Open(path, featureOnly: false);

    /// <summary>
    /// Opens a handle with <c>dwDesiredAccess == 0</c>. The instance then reports
    /// <see cref="FeatureOnly"/>.
    /// </summary>
    public static HidReportChannel OpenFeatureOnly(string path) => Open(path, featureOnly: true);

    private static HidReportChannel Open(string path, bool featureOnly)
    {
        if (string.IsNullOrEmpty(path)) return null;
        // The one hard gate (see RealHidAccess): the open is refused before any OS call.
        if (RealHidAccess.Refused) return null;

        SafeFileHandle handle;
        if (featureOnly)
        {
            // An explicit feature-only open tries access 0 once and skips the ladder.
            handle = OpenHandle(path, 0).Handle;
        }
        else
        {
            handle = OpenLadder(access =>
            {
                var (opened, error) = OpenHandle(path, access);
                return (Handle: opened, Error: error);
            }, out featureOnly);
        }

        if (handle == null) return null;

        var preparsed = IntPtr.Zero;
        try
        {
            // The preparsed data is needed only for the lengths and is freed on every path,
            // success included.
            if (SonyHeadsetHid.HidD_GetPreparsedData(handle, out preparsed)
                && SonyHeadsetHid.HidP_GetCaps(preparsed, out var caps) == 0x00110000) // HIDP_STATUS_SUCCESS
            {
                return new HidReportChannel(path, handle, featureOnly, caps);
            }
        }
        catch
        {
            // A marshal failure drops this interface.
        }
        finally
        {
            if (preparsed != IntPtr.Zero) SonyHeadsetHid.HidD_FreePreparsedData(preparsed);
        }

        // Reached when the caps query fails or throws. The handle is closed here because no
        // channel took ownership.
        handle.Dispose();
        return null;
    }

    /// <summary>
    /// Wraps a handle something else already opened. The channel adopts the handle —
    /// call <see cref="IDisposable.Dispose"/> even when the caps are blank, or the handle leaks.
    /// </summary>
    internal static HidReportChannel ForHandle(
        string path, SafeFileHandle handle, bool featureOnly, ushort inputLength, ushort outputLength, ushort featureLength)
        => new(path, handle, featureOnly, new SonyHeadsetHid.HIDP_CAPS
        {
            InputReportByteLength = inputLength,
            OutputReportByteLength = outputLength,
            FeatureReportByteLength = featureLength,
        });

    // Shared read/write, open existing, overlapped.
    private static (SafeFileHandle Handle, int Error) OpenHandle(string path, uint access)
    {
        // Sharing read and write lets other processes keep their own handles to the device open.
        var handle = SonyHeadsetHid.CreateFile(path, access, 3 /* FILE_SHARE_READ | FILE_SHARE_WRITE */, IntPtr.Zero,
            3 /* OPEN_EXISTING */, 0x40000000 /* FILE_FLAG_OVERLAPPED */, IntPtr.Zero);
        if (!handle.IsInvalid) return (handle, 0);

        // Read right after CreateFile and before Dispose, so the ladder sees this call's error
        // code.
        var error = Marshal.GetLastWin32Error();
        handle.Dispose();
        return (null, error);
    }

    /// <summary>
    /// Resolves the access ladder over an arbitrary opener, generic so a test handle type
    /// flows through unchanged.
    /// </summary>
    internal static THandle OpenLadder<THandle>(Func<uint, (THandle Handle, int Error)> open, out bool featureOnly)
        where THandle : class
    {
        featureOnly = false;

        var (handle, error) = open(0xC0000000); // GENERIC_READ | GENERIC_WRITE
        if (handle != null) return handle;

        // Only these two errors lead to the zero-access retry. Any other error returns null with
        // featureOnly false.
        if (error != HidReportChannel.ErrorAccessDenied && error != HidReportChannel.ErrorSharingViolation)
            return null;

        (handle, _) = open(0);
        // featureOnly is true only when the zero-access retry produced a handle.
        featureOnly = handle != null;
        return handle;
    }

    /// <summary>
    /// Pads a report to the declared full length, reusing <paramref name="scratch"/>
    /// (reallocated only if <c>length</c> changed).
    /// </summary>
    internal static byte[] Pad(byte[] report, int length, ref byte[] scratch)
    {
        // A report already at full length goes to the driver as the caller's own array, with no
        // copy. Otherwise 5 bytes into length 8 gives 5 copied plus 3 zeros, and 10 bytes into 8
        // is cut to 8.
        if (report.Length == length) return report;

        // WriteOutput and SetOutputReport share _outputScratch, so a padded buffer is valid only
        // until the next output call on this channel.
        if (scratch == null || scratch.Length != length) scratch = new byte[length];
        var copied = Math.Min(report.Length, length);
        Array.Copy(report, scratch, copied);
        Array.Clear(scratch, copied, length - copied);
        return scratch;
    }

    public bool SetFeature(byte[] report)
    {
        // There is no FeatureOnly check, because feature transfers are the ones a zero-access
        // handle can still make.
        if (report == null || report.Length == 0 || FeatureReportLength == 0) return false;
        if (Volatile.Read(ref _disposed) != 0) return false;

        var buffer = Pad(report, FeatureReportLength, ref _featureScratch);
        try
        {
            return SonyHeadsetHid.HidD_SetFeature(_handle, buffer, (uint)buffer.Length);
        }
        catch
        {
            return false;
        }
    }

    public bool GetFeature(byte reportId, byte[] buffer)
    {
        if (buffer == null || buffer.Length == 0 || FeatureReportLength == 0) return false;
        if (Volatile.Read(ref _disposed) != 0) return false;

        // The driver requires the buffer whole and stamps byte 0 with the report ID.
        var raw = _readScratch;
        // One scratch array serves GetFeature, GetFeatureCounted and ReadInput, sized to the
        // larger of the two lengths; feature 64 and input 32 give 64 bytes.
        if (raw == null || raw.Length < FeatureReportLength)
            _readScratch = raw = new byte[Math.Max(FeatureReportLength, InputReportLength)];

        // Only the span handed to the driver is cleared. Bytes past FeatureReportLength may still
        // hold an earlier input report.
        Array.Clear(raw, 0, FeatureReportLength);
        raw[0] = reportId;

        try
        {
            if (!SonyHeadsetHid.HidD_GetFeature(_handle, raw, (uint)FeatureReportLength))
                return false;
        }
        catch
        {
            return false;
        }

        // The caller's layout may differ from the declared wire length: take what fits.
        var copied = Math.Min(FeatureReportLength, buffer.Length);
        Array.Copy(raw, buffer, copied);
        // Zeroing the tail keeps a longer caller buffer free of stale bytes: feature length 33
        // into a 64-byte buffer copies 33 and clears 31.
        if (buffer.Length > copied) Array.Clear(buffer, copied, buffer.Length - copied);

        return true;
    }

    /// <summary>
    /// <c>GetFeature</c> through a direct <c>IOCTL_HID_GET_FEATURE</c> query, keeping the
    /// transferred byte count. Returns -1 when the transfer did not complete.
    /// </summary>
    public int GetFeatureCounted(byte reportId, byte[] buffer)
    {
        if (buffer == null || buffer.Length == 0 || FeatureReportLength == 0) return -1;
        if (Volatile.Read(ref _disposed) != 0) return -1;

        var raw = _readScratch;
        if (raw == null || raw.Length < FeatureReportLength)
            _readScratch = raw = new byte[Math.Max(FeatureReportLength, InputReportLength)];

        Array.Clear(raw, 0, FeatureReportLength);
        raw[0] = reportId;

        var transferred = GetReport(IoctlHidGetFeature, raw, FeatureReportLength);
        if (transferred < 0) return -1;

        // A zero report ID byte counts as one more transferred byte.
        if (raw[0] == 0) transferred++;

        // The caller's layout may differ from the declared wire length: take what fits.
        var copied = Math.Min(FeatureReportLength, buffer.Length);
        Array.Copy(raw, buffer, copied);
        if (buffer.Length > copied) Array.Clear(buffer, copied, buffer.Length - copied);

        return transferred;
    }

    private int GetReport(uint code, byte[] buffer, int length)
    {
        _ioEvent ??= new ManualResetEvent(false);
        if (_overlapped == IntPtr.Zero)
            _overlapped = Marshal.AllocHGlobal(Marshal.SizeOf<NativeOverlapped>());

        var pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        try
        {
            // Same reset-and-rewrite order as Transfer.
            _ioEvent.Reset();
            Marshal.StructureToPtr(new NativeOverlapped { EventHandle = _ioEvent.SafeWaitHandle.DangerousGetHandle() },
                _overlapped, false);

            var address = pin.AddrOfPinnedObject();
            // The same pinned buffer is both input and output, so the driver sees the report ID in
            // byte 0 and overwrites the buffer in place.
            if (!DeviceIoControl(_handle, code, address, (uint)length, address, (uint)length, out var returned, _overlapped)
                && Marshal.GetLastWin32Error() != 997) // ERROR_IO_PENDING
            {
                return -1;
            }

            // Blocks until the IOCTL finishes. The count is what the driver reports, before the
            // zero-ID adjustment.
            return SonyHeadsetHid.GetOverlappedResult(_handle, _overlapped, out returned, bWait: true) ? (int)returned : -1;
        }
        catch
        {
            return -1;
        }
        finally { pin.Free(); }
    }

    /// <summary>
    /// Fetches an input report on demand through <c>HidD_GetInputReport</c>. Not available
    /// on a <see cref="FeatureOnly"/> handle.
    /// </summary>
    public bool GetInputReport(byte reportId, byte[] buffer)
    {
        if (FeatureOnly || buffer == null || buffer.Length == 0 || InputReportLength == 0)
            return false;
        if (Volatile.Read(ref _disposed) != 0) return false;

        // The driver requires the buffer whole and stamps byte 0 with the report ID.
        var raw = new byte[InputReportLength];
        raw[0] = reportId;

        try
        {
            if (!HidD_GetInputReport(_handle, raw, (uint)raw.Length)) return false;
        }
        catch
        {
            return false;
        }

        var copied = Math.Min(raw.Length, buffer.Length);
        Array.Copy(raw, buffer, copied);
        if (buffer.Length > copied) Array.Clear(buffer, copied, buffer.Length - copied);
        return true;
    }

    /// <summary>
    /// Writes an output report via overlapped <c>WriteFile</c>, with
    /// <paramref name="timeoutMs"/> bounding the wait.
    /// </summary>
    public bool WriteOutput(byte[] report, int timeoutMs = WriteTimeoutMs)
    {
        // A zero-access handle cannot read or write, so the output paths refuse it before any OS
        // call.
        if (FeatureOnly || report == null || report.Length == 0 || OutputReportLength == 0)
            return false;
        if (Volatile.Read(ref _disposed) != 0) return false;

        var raw = Pad(report, OutputReportLength, ref _outputScratch);
        // A write counts as done only when bytes moved. A timed-out write gives -1, or the count
        // it reached if it completed before the cancel.
        return Transfer(raw, raw.Length, timeoutMs, write: true) > 0;
    }

    /// <summary>
    /// Writes a report down the HID <c>SET_REPORT(Output)</c> control transfer —
    /// <c>HidD_SetOutputReport</c>. Distinct from <see cref="WriteOutput"/> (the interrupt
    /// <c>WriteFile</c>).
    /// </summary>
    public bool SetOutputReport(byte[] report)
    {
        if (FeatureOnly || report == null || report.Length == 0 || OutputReportLength == 0)
            return false;
        if (Volatile.Read(ref _disposed) != 0) return false;

        var raw = Pad(report, OutputReportLength, ref _outputScratch);
        try
        {
            return HidD_SetOutputReport(_handle, raw, (uint)raw.Length);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Reads one input report into the front of <paramref name="buffer"/> via overlapped
    /// <c>ReadFile</c>, returning the byte count (0 on a zero-length read or timeout).
    /// </summary>
    public int ReadInput(byte[] buffer, int timeoutMs)
    {
        if (FeatureOnly || buffer == null || buffer.Length == 0 || InputReportLength == 0)
            return -1;
        if (Volatile.Read(ref _disposed) != 0) return -1;

        var raw = _readScratch;
        if (raw == null || raw.Length < InputReportLength)
            _readScratch = raw = new byte[Math.Max(FeatureReportLength, InputReportLength)];

        var transferred = Transfer(raw, InputReportLength, timeoutMs, write: false);
        // Timeout (0) and failure (-1) pass through with buffer untouched.
        if (transferred <= 0) return transferred;

        // Unlike GetFeature, bytes of buffer past the copied count are left as they were.
        var copied = Math.Min(transferred, buffer.Length);
        Array.Copy(raw, buffer, copied);
        return copied;
    }

    /// <summary>
    /// One overlapped transfer with a bounded wait (read or write). Returns the byte
    /// count, <c>0</c> when a read times out, or <c>-1</c> when the call fails.
    /// </summary>
    private int Transfer(byte[] buffer, int length, int timeoutMs, bool write)
    {
        // Event and OVERLAPPED are allocated once and reused by every Transfer and GetReport, so
        // one channel carries one overlapped transfer at a time.
        _ioEvent ??= new ManualResetEvent(false);
        if (_overlapped == IntPtr.Zero)
            _overlapped = Marshal.AllocHGlobal(Marshal.SizeOf<NativeOverlapped>());

        // Pinned because the kernel writes into the buffer asynchronously until the transfer
        // completes.
        var pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        try
        {
            // Reset before issuing so a signal left from the previous transfer cannot satisfy this
            // wait. The OVERLAPPED is rewritten each time with zero offsets and this event.
            _ioEvent.Reset();
            Marshal.StructureToPtr(new NativeOverlapped { EventHandle = _ioEvent.SafeWaitHandle.DangerousGetHandle() },
                _overlapped, false);

            var address = pin.AddrOfPinnedObject();
            uint transferred;
            var completed = write
                ? WriteFile(_handle, address, (uint)length, out transferred, _overlapped)
                : SonyHeadsetHid.ReadFile(_handle, address, (uint)length, out transferred, _overlapped);

            // A transfer that completes synchronously still returns true here, with its count
            // already in transferred.
            if (completed) return (int)transferred;

            // 997 is the only failure meaning the transfer is still running; any other code is
            // final.
            if (Marshal.GetLastWin32Error() != 997) // ERROR_IO_PENDING
                return -1;

            // Math.Max turns a negative timeout into an immediate poll, because passing -1
            // straight through would wait forever.
            if (!_ioEvent.WaitOne(Math.Max(0, timeoutMs)))
            {
                // The device did not answer inside the bound: cancel the transfer.
                SonyHeadsetHid.CancelIoEx(_handle, _overlapped);
                // Wait for the cancelled transfer to finish before the finally unpins the buffer,
                // because the driver may still write into it and into the shared OVERLAPPED until
                // completion. If the transfer completed before the cancel landed, its byte count
                // is kept. Otherwise a read reports 0 (timeout) and a write reports -1.
                return SonyHeadsetHid.GetOverlappedResult(_handle, _overlapped, out var cancelled, bWait: true)
                    ? (int)cancelled
                    : (write ? -1 : 0);
            }

            return SonyHeadsetHid.GetOverlappedResult(_handle, _overlapped, out var returned, bWait: false)
                ? (int)returned
                : -1;
        }
        catch
        {
            return -1;
        }
        finally
        {
            pin.Free();
        }
    }

    /// <summary>
    /// Runs <paramref name="call"/> on its own background thread under a caller wait of
    /// at most <paramref name="timeoutMs"/>, returning the call's result when it lands in
    /// time and false otherwise — exceptions inside the call yield false, never reach the
    /// caller.
    /// </summary>
    /// <remarks>
    /// The bound governs the response only: after a timeout the call keeps running and the
    /// device may still apply the write later.
    /// </remarks>
    internal static bool RunBounded(Func<bool> call, int timeoutMs)
    {
        if (call == null) return false;

        var outcome = new BoundedCall();
        var worker = new Thread(() =>
                     {
                         try
                         {
                             // Result is written before Done.Set, and the caller reads it only
                             // after the wait succeeds. A late result therefore never reaches a
                             // caller that already timed out.
                             outcome.Result = call();
                         }
                         catch
                         {
                             // Swallowed by contract: the result stays false.
                         }
                         finally
                         {
                             outcome.Done.Set();
                         }
                     })
                     {
                         // Background, so a call stuck in the driver does not keep the process
                         // alive.
                         IsBackground = true,
                         Name = "PeripheralHidOneShot",
                     };

        try
        {
            worker.Start();
        }
        catch
        {
            return false;
        }

        // A negative timeout becomes 0, so the wait is never infinite. On timeout, false is
        // returned while the worker keeps going.
        return outcome.Done.Wait(Math.Max(0, timeoutMs)) && outcome.Result;
    }

    /// <summary>
    /// The state shared by <see cref="RunBounded"/>'s worker and the caller.
    /// </summary>
    private sealed class BoundedCall
    {
        public volatile bool Result;

        public readonly ManualResetEventSlim Done = new(false);
    }

    /// <summary>One-shot bounded feature-report write.</summary>
    public static bool SetFeatureOnce(string path, byte[] report, int timeoutMs)
        => RunBounded(() =>
        {
            // Open and dispose both run on the worker, so after a timeout the handle is still
            // closed once the call returns.
            using var channel = Open(path);
            return channel != null && channel.SetFeature(report);
        }, timeoutMs);

    /// <summary>One-shot bounded output write.</summary>
    public static bool WriteOutputOnce(string path, byte[] report, int timeoutMs)
        => RunBounded(() =>
        {
            using var channel = Open(path);
            // timeoutMs bounds both the inner write wait and the whole call, open included.
            return channel != null && channel.WriteOutput(report, timeoutMs);
        }, timeoutMs);

    private delegate bool StringRead(SafeFileHandle handle, byte[] buffer, uint length);

    /// <summary>HidD_GetManufacturerString.</summary>
    public string ManufacturerString => ReadString(HidD_GetManufacturerString);

    public string ProductString => ReadString(SonyHeadsetHid.HidD_GetProductString);

    /// <summary>HidD_GetSerialNumberString — see <see cref="IHidReportChannel.SerialNumber"/>.</summary>
    public string SerialNumber => ReadString(HidD_GetSerialNumberString);

    private string ReadString(StringRead read)
    {
        if (Volatile.Read(ref _disposed) != 0) return null;

        // The array is 514 bytes, but only 512 are offered to the driver. The last UTF-16 unit
        // therefore stays zero, and a full 256-char string still ends in a terminator.
        var raw = new byte[(MaxStringChars + 1) * 2];
        try
        {
            if (!read(_handle, raw, (uint)(MaxStringChars * 2)))
                return null;
        }
        catch
        {
            return null;
        }

        // Cut at the first null terminator.
        var text = System.Text.Encoding.Unicode.GetString(raw);
        var end = text.IndexOf('\0');
        return end < 0 ? text : text[..end];
    }

    /// <summary>
    /// Disposes the handle, then frees the overlapped block and its wait event.
    /// </summary>
    public void Dispose()
    {
        // Only the first Dispose proceeds. Every transfer checks this flag before touching the
        // handle.
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;

        // A failure closing the handle must not stop the native block and the event from being
        // freed.
        try { _handle.Dispose(); } catch { }

        if (_overlapped != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(_overlapped);
            _overlapped = IntPtr.Zero;
        }

        _ioEvent?.Dispose();
        _ioEvent = null;
    }
}
