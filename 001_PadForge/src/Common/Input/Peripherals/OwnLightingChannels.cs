using System.Buffers.Binary;
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Concrete <see cref="IAtkAcpiChannel"/>, <see cref="IHpBiosChannel"/> and <see cref="ISerialLineChannel"/>
/// handles plus the host facts the lighting models match against. The handle is opened here and the
/// writer gets what comes back, not a path. An instance is never shared across threads.
/// </summary>
internal static class OwnLightingChannels
{
    /// <summary>
    /// Test-only gate. When <c>true</c> every <c>Open*</c> returns null and no OS object is created,
    /// so a test cannot send a byte to hardware.
    /// </summary>
    internal static bool OffLimitsForTest;

    /// <summary>The ATK ACPI driver.</summary>
    internal const string AtkAcpiPath = @"\\.\ATKACPI";
    /// <summary>
    /// Passed unchanged as the control code of every DeviceIoControl in AtkAcpiChannel.Call.
    /// </summary>
    internal const uint AtkIoctl = 0x0022240C;
    internal const string AtkWmiInstance = @"ACPI\PNP0C14\ATK";

    /// <summary>HP BIOS WMI class names and call shape.</summary>
    internal const string HpNamespace = @"ROOT\WMI";
    internal const string HpMethodClass = "hpqBIntM";
    internal const string HpDataClass = "hpqBDataIn";
    internal const string HpMethod = "hpqBIOSInt128";
    internal const string HpInstance = @"hpqBIntM.InstanceName='ACPI\PNP0C14\0_0'";

    /// <summary>Lenovo WMI class and method that hand over the keyboard light owner.</summary>
    internal const string LenovoNamespace = @"ROOT\WMI";
    internal const string LenovoGameZoneQuery = "SELECT * FROM LENOVO_GAMEZONE_DATA";
    internal const string LenovoLightOwnerMethod = "SetLightControlOwner";

    /// <summary>The signature every HP BIOS call carries.</summary>
    internal static readonly byte[] HpSign = "SECU"u8.ToArray();
    /// <summary>
    /// While SerialReadPerByteMs is zero, this is the whole read bound whatever the length:
    /// SerialReadBoundMs(10) = 100 + 10 * 0 = 100.
    /// </summary>
    internal const uint SerialReadTotalMs = 100;

    // ReadTotalTimeoutMultiplier is a per-byte budget, so SerialReadTotalMs + n * mult caps a read of
    // n bytes. It is zero, so SerialReadTotalMs is the whole bound.
    internal const uint SerialReadPerByteMs = 0;

    /// <summary>
    /// Win32 ERROR_ACCESS_DENIED, which an open reports when another handle already holds the port.
    /// OpenSerial uses it to tell a held port from an absent one.
    /// </summary>
    private const int ErrorAccessDenied = 5;
    /// <summary>
    /// CONFIGRET CR_SUCCESS; any other cfgmgr32 result counts as a failure here.
    /// </summary>
    private const int StatusSuccess = 0;

    /// <summary>
    /// Set on the thread that fails a serial open because the port is denied rather than absent.
    /// </summary>
    [ThreadStatic] internal static bool SerialDenied;

    private const uint GenericReadWrite = 0xC0000000;
    private const uint OpenExisting = 3;
    /// <summary>
    /// FILE_SHARE_READ | FILE_SHARE_WRITE, used only for the ATK open; serial opens pass 0 for
    /// exclusive access.
    /// </summary>
    private const uint FileShareReadWrite = 3;
    private const uint DcbOutxCtsFlow = 0x4;   // honor CTS on the way out
    private const uint DcbOutxDsrFlow = 0x8;   // honor DSR on the way out

    private const uint DcbDtrControl = 0x30;  // DTR_CONTROL mask (bits 4-5)
    private const uint DcbRtsControl = 0x3000;   // RTS_CONTROL mask (bits 12-13)
    private const uint DcbOutX = 0x00000100;   // fOutX
    private const uint DcbInX = 0x00000200;   // fInX
    private const uint DcbAbortOnError = 0x00004000;
    /// <summary>
    /// Sequential layout must keep the Win32 COMMTIMEOUTS field order, since SetCommTimeouts reads
    /// it by reference.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct COMMTIMEOUTS
    {
        public uint ReadIntervalTimeout;
        public uint ReadTotalTimeoutMultiplier;
        public uint ReadTotalTimeoutConstant;
        public uint WriteTotalTimeoutMultiplier;
        public uint WriteTotalTimeoutConstant;
    }
    // CM_Locate_DevNodeW resolves a known instance id; CM_Get_DevNode_PropertyW reads its container.
    private const uint CrLocateNormal = 0x00000000;

    /// <summary>
    /// Flags holds the Win32 DCB bitfields as one uint, so the Dcb* masks address them; field order
    /// and sizes must keep the Win32 layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct DCB
    {
        public uint DCBlength;
        public uint BaudRate;
        public uint Flags;
        public ushort wReserved;
        public ushort XonLim;
        public ushort XoffLim;
        public byte ByteSize;
        public byte Parity;
        public byte StopBits;
        public byte XonChar;
        public byte XoffChar;
        public byte ErrorChar;
        public byte EofChar;
        public byte EvtChar;
        public ushort wReserved1;
    }
    /// <summary>
    /// SetLastError lets OpenSerial read the open's own error code through
    /// Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern SafeFileHandle CreateFileW(string fileName, uint access, uint share,
        IntPtr security, uint creation, uint flags, IntPtr template);
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool DeviceIoControl(SafeFileHandle device, uint code, byte[] input, int inputSize,
        byte[] output, int outputSize, out int returned, IntPtr overlapped);
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool SetupComm(SafeFileHandle file, uint inQueue, uint outQueue);
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GetCommState(SafeFileHandle file, ref DCB dcb);
    [DllImport("kernel32.dll", SetLastError = true)] private static extern bool ClearCommError(
        SafeFileHandle file, out uint errors, IntPtr status);
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool SetCommState(SafeFileHandle file, ref DCB dcb);
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool SetCommTimeouts(SafeFileHandle file, ref COMMTIMEOUTS timeouts);
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool WriteFile(SafeFileHandle file, byte[] buffer, int count, out int written, IntPtr overlapped);
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool ReadFile(SafeFileHandle file, byte[] buffer, int count, out int read, IntPtr overlapped);

    /// <summary>
    /// cfgmgr32 reports through its CONFIGRET return value, so no SetLastError is needed.
    /// </summary>
    [DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
    private static extern int CM_Locate_DevNodeW(out uint devInst, string deviceId, uint flags);

    [DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
    private static extern int CM_Get_DevNode_PropertyW(uint devInst, ref DEVPROPKEY key, out uint type,
        [Out] byte[] buffer, ref uint size, uint flags);

    [StructLayout(LayoutKind.Sequential)]
    private struct DEVPROPKEY { public Guid fmtid; public uint pid; }

    // ---------------------------------------------------------------- host facts

    /// <summary>
    /// The system product name, or null when the query fails or does not return exactly one row.
    /// </summary>
    internal static string ProductName()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_ComputerSystemProduct");
            using var result = searcher.Get();
            string name = null;
            int rows = 0;
            foreach (ManagementBaseObject row in result)
            {
                // Each row is disposed as it is read. The last name read is kept, but it is
                // returned only when there was exactly one row.
                using (row) { rows++; name = row["Name"]?.ToString(); }
            }
            // Only a single row is a read; no row or several rows is a failed read.
            return rows == 1 ? name : null;
        }
        catch { return null; }
    }

    /// <summary>
    /// Null or empty returns false without calling cfgmgr32. A normal locate finds only a devnode
    /// that is present.
    /// </summary>
    internal static bool InstancePresent(string instanceId) =>
        !string.IsNullOrEmpty(instanceId) && CM_Locate_DevNodeW(out _, instanceId, CrLocateNormal) == StatusSuccess;

    // --------------------------------------------- owned: ATK driver

    /// <summary>
    /// Opens <c>\\.\ATKACPI</c> and hands the handle to the model, or null when it cannot be opened.
    /// </summary>
    internal static IAtkAcpiChannel OpenAtkAcpi()
    {
        if (OffLimitsForTest) return null;

        // Shared read/write so this handle does not lock other openers out of the driver.
        var handle = CreateFileW(AtkAcpiPath, GenericReadWrite, FileShareReadWrite, nint.Zero, OpenExisting, 0, nint.Zero);
        if (handle.IsInvalid) { handle.Dispose(); return null; }
        return new AtkAcpiChannel(handle);
    }

    /// <summary>
    /// A direct DeviceIoControl on the handle this object holds.
    /// </summary>
    private sealed class AtkAcpiChannel : IAtkAcpiChannel
    {
        private readonly SafeFileHandle _handle;
        public AtkAcpiChannel(SafeFileHandle handle) => _handle = handle;

        public int? Call(uint method, byte[] arguments)
        {
            // Null arguments send just the 8-byte header, with a length of 0.
            arguments ??= [];
            // Layout in host byte order is method, argument length, arguments. For example, 3
            // argument bytes give an 11-byte buffer with 3 in bytes 4-7.
            var send = new byte[8 + arguments.Length];
            BitConverter.TryWriteBytes(send.AsSpan(0, 4), method);
            BitConverter.TryWriteBytes(send.AsSpan(4, 4), (uint)arguments.Length);
            arguments.CopyTo(send, 8);

            var recv = new byte[1024];
            if (!DeviceIoControl(_handle, AtkIoctl, send, send.Length, recv, recv.Length,
                out _, nint.Zero))
                return null;

            // The reply is the first four bytes of the output buffer as an int; null means the
            // ioctl call itself failed.
            return BitConverter.ToInt32(recv, 0);
        }

        public void Dispose() => _handle.Dispose();
    }

    /// <summary>
    /// A serial line over the handle this object holds. One outstanding operation at a time is why no
    /// caller shares it across threads.
    /// </summary>
    private sealed class SerialLineChannel : ISerialLineChannel, IConnectedChannel
    {
        private readonly SafeFileHandle _handle;
        private int _disposed;

        public SerialLineChannel(SafeFileHandle handle) => _handle = handle;

        /// <summary>
        /// Not disposed and <c>ClearCommError</c> still succeeds on the handle.
        /// </summary>
        public bool StillConnected =>
            Volatile.Read(ref _disposed) == 0 && ClearCommError(_handle, out _, nint.Zero);

        public bool Write(byte[] bytes)
        {
            // An empty or null write is a success and makes no system call.
            if (bytes is null || bytes.Length == 0) return true;
            // A short write counts as a failure.
            return WriteFile(_handle, bytes, bytes.Length, out int n, nint.Zero) && n == bytes.Length;
        }

        public int Read(byte[] buffer)
        {
            if (buffer is null || buffer.Length == 0) return 0;
            // -1 marks a failed call, as distinct from 0, which a read that times out with no data
            // returns.
            return ReadFile(_handle, buffer, buffer.Length, out int n, nint.Zero) ? n : -1;
        }

        public void Dispose()
        {
            // Exchange makes the handle close once even when Dispose runs twice or on two threads.
            // StillConnected checks the flag before it touches the handle.
            if (Interlocked.Exchange(ref _disposed, 1) == 0)
                _handle.Dispose();
        }
    }

    /// <summary>
    /// Opens a serial port exclusively, 8N1 at <paramref name="baud"/> with flow control off and the
    /// read bounded by <see cref="SerialReadTotalMs"/>. Null when it cannot be opened or configured;
    /// <see cref="SerialDenied"/> tells a denied port from an absent one.
    /// </summary>
    internal static ISerialLineChannel OpenSerial(string path, int baud)
    {
    if (OffLimitsForTest) return null;
        // Reset so that a true from an earlier open on this thread does not leak into this result.
        // The flag is per thread, so read it on the thread that called OpenSerial. Share mode 0
        // below opens the port exclusively.
        SerialDenied = false;
        // Opened without FILE_FLAG_OVERLAPPED: reads and writes block, bounded by the comm timeouts.
        var handle = CreateFileW(path, GenericReadWrite, 0, nint.Zero, OpenExisting, 0, nint.Zero);
        if (handle.IsInvalid)
        {
            // Read the last error before Dispose, because closing the handle can overwrite it.
            SerialDenied = Marshal.GetLastWin32Error() == ErrorAccessDenied;
            handle.Dispose();
            return null;
        }
    // Recommended driver queue sizes in bytes: 1 for input, 128 for output.
    SetupComm(handle, 1, 128);
        // DCBlength has to be set before GetCommState fills the struct.
        var dcb = new DCB { DCBlength = (uint)Marshal.SizeOf<DCB>() };
        // Read first, so every field not set below keeps the driver's current value.
        GetCommState(handle, ref dcb);
        // Parity 0 is NOPARITY and StopBits 0 is ONESTOPBIT, which gives 8N1.
        dcb.BaudRate = (uint)baud; dcb.Parity = 0; dcb.ByteSize = 8; dcb.StopBits = 0;
        // Software and hardware flow control off, DTR/RTS control disabled, no abort on error.
        dcb.Flags &= ~(DcbOutX | DcbInX | DcbOutxCtsFlow | DcbOutxDsrFlow | DcbDtrControl | DcbRtsControl
                       | DcbAbortOnError);
        if (!SetCommState(handle, ref dcb)) { handle.Dispose(); return null; }
        // TotalTimeout is elapsed since the read started, so the constant bounds a read whatever the
        // stream does.
        var timeouts = new COMMTIMEOUTS
        {
            ReadIntervalTimeout = 50, ReadTotalTimeoutConstant = SerialReadTotalMs,
            ReadTotalTimeoutMultiplier = SerialReadPerByteMs,
            WriteTotalTimeoutConstant = 50, WriteTotalTimeoutMultiplier = 10
        };
        // A gap of more than 50 ms between incoming bytes ends a read early. A write of n bytes is
        // bounded by 50 + 10 * n ms, so 64 bytes gives 690 ms.
        SetCommTimeouts(handle, ref timeouts);

        return new SerialLineChannel(handle);
    }

    /// <summary>
    /// The serial read bound for a read of <paramref name="bytes"/> bytes.
    /// </summary>
    internal static int SerialReadBoundMs(int bytes) => (int)(SerialReadTotalMs + (uint)bytes * SerialReadPerByteMs);

    /// <summary>
    /// Open, write, close, all inside the bounded watchdog.
    /// </summary>
    internal static bool SerialWriteOnce(string path, int baud, byte[] bytes, int timeoutMs)
    {
        if (OffLimitsForTest) return false;
        return HidReportChannel.RunBounded(() =>
        {
            using ISerialLineChannel line = OpenSerial(path, baud);
            // The using disposes the line even when Write fails; a failed open gives false.
            return line is not null && line.Write(bytes);
        }, timeoutMs);
    }

    // ---------------------------------------------------------------- adopted channels

    /// <summary>
    /// True when the HP BIOS method class exists in <c>ROOT\WMI</c>.
    /// </summary>
    internal static bool HpBiosClassPresent()
    {
        try
        {
            using var bios = new ManagementClass(HpNamespace, HpMethodClass, null);
            // Get throws when the class is absent, and the catch turns that into false.
            bios.Get();
            return true;
        }
        catch { return false; }
    }

    /// <summary>
    /// A channel for the HP BIOS WMI call, or null under the test gate.
    /// </summary>
    internal static IHpBiosChannel OpenHpBios()
    {
        if (OffLimitsForTest) return null;
        return new HpBiosChannel();
    }

    /// <summary>
    /// One HP BIOS call inside the bounded watchdog; true when the BIOS answered with data.
    /// </summary>
    internal static bool HpBiosCallOnce(int command, int commandType, byte[] input, int timeoutMs)
    {
        if (OffLimitsForTest) return false;
        return HidReportChannel.RunBounded(() =>
        {
            // A fresh channel per call, so no WMI object outlives the watchdog run.
            using var channel = new HpBiosChannel();
            // True only when Data comes back as a byte array; an empty array still counts.
            return channel.Call(command, commandType, input) is not null;
        }, timeoutMs);
    }

    /// <summary>
    /// Hands the light control to <paramref name="owner"/> through the first Lenovo GameZone instance,
    /// inside the bounded watchdog. False when no instance answers or the call fails.
    /// </summary>
    internal static bool SetLenovoLightControlOwner(int owner, int timeoutMs)
    {
        if (OffLimitsForTest) return false;
        return HidReportChannel.RunBounded(() =>
        {
            try
            {
                using var searcher = new ManagementObjectSearcher(LenovoNamespace, LenovoGameZoneQuery);
                using var results = searcher.Get();
                foreach (ManagementBaseObject row in results)
                {
                    using (row)
                    {
                        // InvokeMethod needs a ManagementObject, so any other row is skipped.
                        if (row is not ManagementObject gameZone) continue;
                        using var inParams = gameZone.GetMethodParameters(LenovoLightOwnerMethod);
                        inParams["Data"] = owner;
                        // Only the first usable instance is invoked. Success means InvokeMethod
                        // returned without throwing, and its result is disposed unread.
                        using (gameZone.InvokeMethod(LenovoLightOwnerMethod, inParams, null))
                            return true;
                    }
                }
                return false;
            }
            catch { return false; }
        }, timeoutMs);
    }

    /// <summary>
    /// The container id of a device instance, or <see cref="Guid.Empty"/> when it cannot be read.
    /// </summary>
    internal static Guid ContainerOfInstance(string instanceId)
    {
        if (string.IsNullOrEmpty(instanceId) || CM_Locate_DevNodeW(out uint devInst, instanceId, CrLocateNormal) != StatusSuccess)
            return Guid.Empty;

        // DEVPKEY_Device_ContainerId
        var key = new DEVPROPKEY { fmtid = new Guid("8C7ED206-3F8A-4827-B3AB-AE9E1FAEFC6C"), pid = 2 };
        // A container id is a GUID, so exactly 16 bytes are expected; any other size gives
        // Guid.Empty.
        var buffer = new byte[16];
        uint size = 16;
        if (CM_Get_DevNode_PropertyW(devInst, ref key, out _, buffer, ref size, 0) != StatusSuccess || size != 16)
            return Guid.Empty;
        return new Guid(buffer);
    }

    private sealed class HpBiosChannel : IHpBiosChannel
    {
        // No long-lived ManagementObject: every call binds, invokes and releases its own objects.
        public byte[] Call(int command, int commandType, byte[] input)
        {
            // Checked again so that a channel created before the gate was set still sends nothing.
            if (OwnLightingChannels.OffLimitsForTest) return null;   // test-only: nothing reaches the BIOS WMI class
            // Null input is sent as an empty array with Size 0.
            input ??= [];
            try
            {
                using var data = new ManagementClass(HpNamespace, HpDataClass, null);
                using var messageIn = data.CreateInstance();

                // Size has to match the length of hpqBData.
                messageIn["Sign"] = HpSign;
                messageIn["Command"] = command;
                messageIn["CommandType"] = commandType;
                messageIn["Size"] = input.Length;
                messageIn["hpqBData"] = input;

                using var bios = new ManagementObject(HpNamespace, HpInstance, null);
                using var methodParams = bios.GetMethodParameters(HpMethod);
                methodParams["InData"] = messageIn;

                using var methodOut = bios.InvokeMethod(HpMethod, methodParams, null);
                var outData = methodOut?["OutData"] as ManagementBaseObject;
                // A missing OutData, or a Data that is not a byte array below, gives null.
                if (outData is null) return null;
                using (outData)
                    return outData["Data"] as byte[];
            }
            catch { return null; }
        }

        public void Dispose() { } // no long-lived ManagementObject on this path -- see above
    }
}
