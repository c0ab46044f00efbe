using System;
using System.Threading;
using PadForge.Engine;

namespace PadForge.Common.Input.WinUsbKeyboards
{
    /// <summary>
    /// What a keyboard's and a mouse's WinUSB rows share: the row the takeover names, and a reader
    /// thread that hands each report of the open channel to <see cref="Feed"/> until the channel
    /// stops reading. The row is attached while that lasts.
    /// </summary>
    internal abstract class WinUsbInputRow : ISdlInputDevice
    {
        private readonly Thread? _reader;
        private volatile bool _stop;
        private volatile bool _ended;

        /// <summary>With start false no reader thread runs, so reports arrive only through Feed.</summary>
        protected WinUsbInputRow(WinUsbKeyboard device, IKeyboardChannel channel, string kind, bool start)
        {
            Channel = channel ?? throw new ArgumentNullException(nameof(channel));
            DevicePath = device.Path ?? string.Empty;
            Name = string.IsNullOrWhiteSpace(device.Name) ? kind : device.Name;
            // The row the takeover names, so the device keeps the settings it had before.
            InstanceGuid = device.RowId;
            ProductGuid = SdlKeyboardWrapper.BuildGuid(kind);
            SdlInstanceId = SyntheticInstanceId.From(DevicePath);
            VendorId = device.VendorId;
            ProductId = device.ProductId;
            if (start)
            {
                _reader = new Thread(ReadLoop) { IsBackground = true, Name = "WinUSB " + kind };
                _reader.Start();
            }
        }

        internal IKeyboardChannel Channel { get; }

        public string Name { get; }
        public string DevicePath { get; }
        public Guid InstanceGuid { get; }
        public Guid ProductGuid { get; }
        public uint SdlInstanceId { get; }
        public ushort VendorId { get; }
        public ushort ProductId { get; }
        public string SerialNumber => string.Empty;
        public string SdlGuid => string.Empty;
        public abstract int NumAxes { get; }
        public abstract int NumButtons { get; }
        public int RawButtonCount => 0;
        public int NumHats => 0;
        public abstract int[]? SupportedButtonIndices { get; }
        public nint GamepadHandle => nint.Zero;
        public bool HasRumble => false;
        public bool HasRumbleTriggers => false;
        public bool HasHaptic => false;
        public bool HasGyro => false;
        public bool HasAccel => false;
        public bool HasTouchpad => false;
        public HapticEffectStrategy HapticStrategy => HapticEffectStrategy.None;
        public nint HapticHandle => nint.Zero;
        public uint HapticFeatures => 0;
        public int NumHapticAxes => 0;

        public bool IsAttached => !_stop && !_ended && Channel.IsOpen;

        public abstract int GetInputDeviceType();
        public abstract DeviceObjectItem[] GetDeviceObjects();
        public abstract CustomInputState? GetCurrentState(bool forceRaw = false);

        /// <summary>Nothing to open: the channel is open already. False once it has closed or ended.</summary>
        public bool Open() => IsAttached;

        public bool SetRumble(ushort low, ushort high, uint durationMs = uint.MaxValue) => false;
        public bool StopRumble() => false;

        /// <summary>One input report as the channel read it.</summary>
        internal abstract void Feed(ReadOnlySpan<byte> report);

        private void ReadLoop()
        {
            var buffer = new byte[Channel.ReadLength];
            try
            {
                // A failed read ends the loop; the row is then detached and the channel closed.
                while (!_stop && Channel.TryRead(buffer, out int length))
                    if (length > 0) Feed(buffer.AsSpan(0, length));
            }
            catch
            {
            }
            finally
            {
                _ended = true;
                try { Channel.Dispose(); } catch { }
            }
        }

        /// <summary>Closing the channel stops a read in progress, so the reader ends.</summary>
        public void Dispose()
        {
            _stop = true;
            try { Channel.Dispose(); } catch { }
        }
    }
}
