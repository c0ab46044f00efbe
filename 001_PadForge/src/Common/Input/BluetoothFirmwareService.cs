using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using PadForge.Services;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;

namespace PadForge.Common.Input
{
    /// <summary>
    /// The installed firmware revision of a supported controller, read over the Bluetooth
    /// Device Information service. The read runs in the background, once per device instance,
    /// and its answer is reused. A read that fails is retried a few times, thirty seconds apart.
    /// </summary>
    internal static class BluetoothFirmwareService
    {
        /// <summary>
        /// ThreadStatic, so a test answer applies only on the thread that set it.
        /// </summary>
        [ThreadStatic]
        internal static Func<Engine.SdlDeviceWrapper, string> AnswerForTest;

        private const int MaxAttempts    = 3;
        /// <summary>
        /// Each awaited step is bounded. An expired step throws, and RunAsync treats that as
        /// retryable.
        /// </summary>
        private static readonly TimeSpan StepTimeout = TimeSpan.FromSeconds(5);

        /// <summary>Thirty seconds, because a read that answered nothing may have lost a race.</summary>
        private const int RetryMs = 30_000;

        /// <summary>Empty answers come back as empty, so a completed read is never retried.</summary>
        private sealed class Read
        {
            /// <summary>
            /// Null means not finished. Empty means finished with nothing to report.
            /// </summary>
            public string Value;
            public int Attempts;
            /// <summary>
            /// Environment.TickCount64 milliseconds before which no retry starts.
            /// </summary>
            public long NextTick;
            /// <summary>
            /// 1 while a background read owns this entry, otherwise 0.
            /// </summary>
            public int Running;
        }

        /// <summary>
        /// Keyed by SDL instance ID, so each new instance ID is read on its own.
        /// </summary>
        private static readonly ConcurrentDictionary<uint, Read> s_reads = new ConcurrentDictionary<uint, Read>();

        /// <summary>
        /// The firmware revision this instance reported, once a read has finished. Null until
        /// one has, and null where a read finished and was given nothing to say.
        /// </summary>
        public static string TryGet(Engine.SdlDeviceWrapper sdl)
        {
            // The test answer bypasses the cache and the read entirely.
            var seam = AnswerForTest;
            if (seam != null)
                return seam(sdl);
            // Instance 0 gets no entry and never starts a read.
            if (sdl == null || sdl.SdlInstanceId == 0)
                return null;

            var read = s_reads.GetOrAdd(sdl.SdlInstanceId, _ => new Read());
            // Pairs with the Volatile.Write in RunAsync, so a finished value is seen.
            var value = System.Threading.Volatile.Read(ref read.Value);
            if (value != null)
                return value.Length == 0 ? null : value;

            // The Running flag is claimed last, so it is only taken when a read will really start.
            // A caller that loses the exchange returns null and leaves the running read alone.
            if (read.Attempts >= MaxAttempts ||
                Environment.TickCount64 < System.Threading.Volatile.Read(ref read.NextTick) ||
                System.Threading.Interlocked.CompareExchange(ref read.Running, 1, 0) != 0)
                return null;

            // Only the caller holding Running increments this, so no more than MaxAttempts reads
            // ever start for one instance.
            read.Attempts++;
            // These are copied before Task.Run so the background read never touches the wrapper.
            var path     = sdl.SdlDevicePath;
            var vendorId = sdl.VendorId;
            var productId = sdl.ProductId;
            _ = Task.Run(() => RunAsync(read, path, vendorId, productId));
            return null;
        }

        private static async Task RunAsync(Read read, string path, ushort vendorId, ushort productId)
        {
            string answer = null;
            bool done;
            try
            {
                var (address, verified) = AddressOf(path, vendorId, productId);
                if (address == 0)
                {
                    // No address: the read settles only where the lookup said no retry can change it.
                    done = verified;
                }
                else
                {
                    (answer, done) = await ReadRevisionAsync(address).ConfigureAwait(false);
                }
            }
            catch
            {
                // Any failure, including a timeout from WaitAsync, counts as worth retrying.
                done = false;
            }

            // The read settles on an answer, on a final "nothing", or on the last attempt.
            // Settling writes empty for nothing, which TryGet reports as null and never retries.
            // Otherwise the next try waits RetryMs, for example now plus 30000 ms.
            if (answer != null || done || read.Attempts >= MaxAttempts)
                System.Threading.Volatile.Write(ref read.Value, answer ?? string.Empty);
            else
                System.Threading.Volatile.Write(ref read.NextTick, Environment.TickCount64 + RetryMs);

            // Cleared after Value or NextTick is written, so whoever claims the flag next sees the
            // updated state.
            System.Threading.Volatile.Write(ref read.Running, 0);
        }

        /// <summary>
        /// The Bluetooth address of the device behind the path. An XInput slot is resolved to the
        /// interface XInput opened it over, which must name the same VID/PID pair; a device interface
        /// path is used as it is. The second flag is false where the read should be tried again.
        /// </summary>
        internal static (ulong Address, bool Verified) AddressOf(string path, ushort vendorId, ushort productId)
        {
            string instanceId;
            if (BluetoothLinkHelper.TryParseXInputSlot(path, out var slot))
            {
                var (xiPath, settled) = XInputInterface(slot);
                if (xiPath == null)
                    return (0, settled);
                // A different VID/PID means the slot no longer holds this pad, so the read is
                // tried again.
                if (!HidHideController.NamesVidPid(xiPath, vendorId, productId))
                    return (0, false);
                instanceId = xiPath;
            }
            else if (path != null && path.StartsWith(@"\\?\", StringComparison.Ordinal))
            {
                instanceId = path;
            }
            else
            {
                // A path that is neither an XInput slot nor an interface path can never yield an
                // address.
                return (0, true);
            }

            instanceId = InterfaceInstanceId(instanceId);
            // Both outcomes are final. A walk that finds no address is not retried.
            return instanceId == null ? (0, true) : (WalkForAddress(instanceId), true);
        }

        [DllImport("xinput1_4.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern uint OpenXInputGetDeviceIdentityV1(
            uint userIndex, ref OpenXInputIdentity identity, [Out] char[] path, uint capacityCch);

        internal struct OpenXInputIdentity
        {
            public uint cbSize;
            public uint requiredCch;
            public ulong generation;
            public uint interfaceIndex;
            public uint interfaceCount;
        }

        /// <summary>
        /// The interface XInput opened this slot over, and whether a missing answer is final:
        /// true means the read is not possible here at all and should settle.
        /// </summary>
        private static (string Path, bool Settled) XInputInterface(uint slot)
        {
            const uint ERROR_NOT_SUPPORTED        = 50;
            const uint ERROR_INSUFFICIENT_BUFFER  = 122;
            try
            {
                var identity = new OpenXInputIdentity
                {
                    cbSize = (uint)Marshal.SizeOf<OpenXInputIdentity>(),
                };
                var buf  = new char[512];
                var rc   = OpenXInputGetDeviceIdentityV1(slot, ref identity, buf, (uint)buf.Length);
                // The buffer grows once, to at most 32768 characters.
                if (rc == ERROR_INSUFFICIENT_BUFFER && identity.requiredCch > buf.Length && identity.requiredCch <= 32768)
                {
                    buf = new char[identity.requiredCch];
                    rc  = OpenXInputGetDeviceIdentityV1(slot, ref identity, buf, (uint)buf.Length);
                }

                // requiredCch counts the terminating null, so 40 yields 39 characters. A count of
                // 1 or less means an empty path. Only ERROR_NOT_SUPPORTED settles; other failures
                // are retried.
                return rc == 0 && identity.requiredCch > 1 && identity.requiredCch <= buf.Length
                    ? (new string(buf, 0, (int)identity.requiredCch - 1), true)
                    : (null, rc == ERROR_NOT_SUPPORTED);
            }
            catch (EntryPointNotFoundException) { return (null, true); }
            catch (DllNotFoundException) { return (null, true); }
        }

        [DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
        private static extern int CM_Locate_DevNodeW(out uint pdnDevInst, [MarshalAs(UnmanagedType.LPWStr)] string pDeviceID, uint ulFlags);
        [DllImport("cfgmgr32.dll")]
        private static extern int CM_Get_Parent(out uint pdnDevInst, uint dnDevInst, uint ulFlags);
        [DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
        private static extern int CM_Get_DevNode_PropertyW(uint dnDevInst, in DEVPROPKEY propertyKey, out uint propertyType, byte[] propertyBuffer, ref uint propertyBufferSize, uint ulFlags);
        [DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
        private static extern int CM_Get_Device_Interface_PropertyW([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceInterface, in DEVPROPKEY propertyKey, out uint propertyType, byte[] propertyBuffer, ref uint propertyBufferSize, uint ulFlags);

        private const int CR_SUCCESS = 0;
        private const uint DEVPROP_TYPE_STRING = 0x12;

        private struct DEVPROPKEY { public Guid fmtid; public uint pid; }

        private static readonly DEVPROPKEY DEVPKEY_Device_InstanceId = new DEVPROPKEY
        { fmtid = new Guid("78C34FC8-104A-4ACA-9EA4-524D52996E57"), pid = 256 };
        private static readonly DEVPROPKEY DEVPKEY_Bluetooth_DeviceAddress = new DEVPROPKEY
        { fmtid = new Guid("2BD67D8B-8BEB-48D5-87E0-6CDA3428040A"), pid = 1 };

        /// <summary>
        /// The device instance ID of the device a device interface belongs to, or null where the
        /// interface does not name one.
        /// </summary>
        private static string InterfaceInstanceId(string iface)
        {
            var buf = new byte[1024];
            var size = (uint)buf.Length;
            if (CM_Get_Device_Interface_PropertyW(iface, DEVPKEY_Device_InstanceId, out var type, buf, ref size, 0) != CR_SUCCESS
                || type != DEVPROP_TYPE_STRING || size < 4)
                return null;
            // size is in bytes of UTF-16 text, including the terminator. Below 4 bytes there is at
            // most a single character.
            var id = Encoding.Unicode.GetString(buf, 0, (int)size).TrimEnd('\0');
            return id.Length == 0 ? null : id;
        }

        internal static ulong ParseAddress(string text)
        {
            if (string.IsNullOrEmpty(text))
                return 0;
            // Six colon- or dash-separated pairs leave 12 hex digits, a 48-bit value. Any other
            // length gives 0, which callers treat as no address.
            var hex = text.Replace(":", "").Replace("-", "").Trim();
            return hex.Length == 12
                && ulong.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var address)
                    ? address
                    : 0UL;
        }

        /// <summary>
        /// The Bluetooth address of the device node or of the nearest of up to eight of its parents
        /// that has one; 0 where none does.
        /// </summary>
        private static ulong WalkForAddress(string instanceId)
        {
            var rc = CM_Locate_DevNodeW(out var node, instanceId, 0);
            if (rc != CR_SUCCESS)
                return 0;

            var buf = new byte[64];
            // Depth 0 is the node itself, and each further step moves one parent up.
            for (int depth = 0; depth < 8; depth++)
            {
                var size = (uint)buf.Length;
                // A property that is missing, too large for 64 bytes, or not a string moves the
                // search to the parent.
                if (CM_Get_DevNode_PropertyW(node, DEVPKEY_Bluetooth_DeviceAddress, out var type, buf, ref size, 0) == CR_SUCCESS
                    && type == DEVPROP_TYPE_STRING)
                    return ParseAddress(Encoding.Unicode.GetString(buf, 0, (int)size).TrimEnd('\0'));
                if (CM_Get_Parent(out var parent, node, 0) != CR_SUCCESS)
                    break;
                node = parent;
            }
            return 0;
        }

        private static async Task<(string Revision, bool Settled)> ReadRevisionAsync(ulong address)
        {
            if (BluetoothLinkHelper.OffLimitsForTest)
                return (null, true);
            var device = await BluetoothLEDevice.FromBluetoothAddressAsync(address).AsTask().WaitAsync(StepTimeout).ConfigureAwait(false);
            // No device object for the address is treated as final.
            if (device == null) return (null, true);
            try
            {
                // A connected device is asked directly first; the cache answers otherwise.
                if (device.ConnectionStatus == BluetoothConnectionStatus.Connected)
                {
                    // A device answer that is not settled falls through to the cache. A settled
                    // one is returned even when it holds no revision.
                    var fromDevice = await ReadRevisionAsync(device, BluetoothCacheMode.Uncached).ConfigureAwait(false);
                    if (fromDevice.Settled)
                        return fromDevice;
                }
                return await ReadRevisionAsync(device, BluetoothCacheMode.Cached).ConfigureAwait(false);
            }
            finally
            {
                device.Dispose();
            }
        }

        private static readonly Guid DeviceInformationService = new Guid("0000180a-0000-1000-8000-00805f9b34fb");
        private static readonly Guid FirmwareRevisionString   = new Guid("00002a26-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// Settled is false where the answer was a failure to obtain one and the caller should ask
        /// again. A missing service or characteristic is settled only when the device itself was
        /// asked; from the cache it is not.
        /// </summary>
        private static async Task<(string Revision, bool Settled)> ReadRevisionAsync(BluetoothLEDevice device, BluetoothCacheMode mode)
        {
            // Only a missing service reported by the device itself is final. The cache may simply
            // not have it yet.
            var fromPad = mode == BluetoothCacheMode.Uncached;
            var services = await device.GetGattServicesForUuidAsync(DeviceInformationService, mode)
                                       .AsTask().WaitAsync(StepTimeout).ConfigureAwait(false);
            if (services.Status != GattCommunicationStatus.Success)
                return (null, false);
            try
            {
                // Only the first matching service and characteristic are read.
                if (services.Services.Count == 0)
                    return (null, fromPad);
                var characteristics = await services.Services[0]
                                                    .GetCharacteristicsForUuidAsync(FirmwareRevisionString, mode)
                                                    .AsTask().WaitAsync(StepTimeout).ConfigureAwait(false);
                if (characteristics.Status != GattCommunicationStatus.Success)
                    return (null, false);
                if (characteristics.Characteristics.Count == 0)
                    return (null, fromPad);
                var value = await characteristics.Characteristics[0].ReadValueAsync(mode)
                                                 .AsTask().WaitAsync(StepTimeout).ConfigureAwait(false);
                if (value.Status != GattCommunicationStatus.Success || value.Value == null)
                    return (null, false);
                var bytes = new byte[value.Value.Length];
                using (var reader = DataReader.FromBuffer(value.Value))
                    reader.ReadBytes(bytes);
                return (Clean(bytes), true);
            }
            finally
            {
                // The services are disposed on every return path, including the early ones.
                foreach (var service in services.Services)
                    service.Dispose();
            }
        }

        /// <summary>
        /// The characteristic's value as UTF-8 text, trimmed; null where it is empty, longer than
        /// 64 characters, or holds control or replacement characters.
        /// </summary>
        internal static string Clean(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0) return null;
            // Trailing nulls and spaces are padding and are trimmed before the length check.
            var text = Encoding.UTF8.GetString(bytes).TrimEnd('\0', ' ').Trim();
            if (text.Length == 0 || text.Length > 64) return null;
            foreach (var c in text)
            {
                // U+FFFD appears where the bytes were not valid UTF-8.
                if (char.IsControl(c) || c == '\uFFFD') return null;
            }
            return text;
        }
    }
}
