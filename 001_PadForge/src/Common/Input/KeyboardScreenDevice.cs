using PadForge.Common.Input.KeyboardScreens;
using PadForge.Engine;
using System;
using System.Globalization;

namespace PadForge.Common.Input
{
    /// <summary>
    /// Input source for the Keyboard Screens boards (arx / monochrome / color). Each board
    /// surfaces as a button-only <see cref="ISdlInputDevice"/>, with one button per key.
    /// Key states are read through <see cref="KeyboardScreenKeys"/> and the key count comes
    /// from <see cref="KeyboardScreenFormats"/>.
    /// </summary>
    internal sealed partial class KeyboardScreenDevice : ISdlInputDevice, IDisposable
    {
        public KeyboardScreenDevice(KeyboardScreenInfo screen)
        {
            // Checked before any field is derived, so a null screen leaves nothing half-built.
            Screen = screen ?? throw new ArgumentNullException(nameof(screen));
            Name = screen.Name;
            // SdlInstanceId below is derived from this path, so it must be assigned first. Two
            // screens with the same Id would get the same path and instance id.
            DevicePath = "keyboardscreen://" + screen.Id;
            InstanceGuid = screen.RowGuid;
            // Keyed on kind alone, so every board of one kind shares a ProductGuid, while
            // InstanceGuid stays per screen.
            ProductGuid = KeyboardScreenInfo.RowGuidOf(
                "product|" + screen.Kind.ToString());
            SdlInstanceId = SyntheticInstanceId.From(DevicePath);
        }

        /// <summary>
        /// The USB product id reported for a screen's board, by kind. Vendor id is 0x4B53.
        /// </summary>
        internal static ushort ProductIdOf(KeyboardScreenKind kind) => kind switch
        {
            KeyboardScreenKind.Monochrome => 0x4B4D,
            KeyboardScreenKind.Color => 0x4B43,
            KeyboardScreenKind.Arx => 0x4B41,
            _ => 0x4B37
        };

        // Button-only device: no axes, hats, or rumble. One button per key on every screen.
        public int NumAxes => 0;
        public int NumButtons => KeyboardScreenFormats.KeyCountOf(Screen.Kind);
        public int RawButtonCount => NumButtons;
        public int NumHats => 0;
        public int[] SupportedButtonIndices => null;

        // No gamepad, haptic or motion support.
        public IntPtr GamepadHandle => IntPtr.Zero;
        public bool HasRumble => false;
        public bool HasRumbleTriggers => false;
        public bool HasHaptic => false;
        public bool HasGyro => false;
        public bool HasAccel => false;
        public bool HasTouchpad => false;
        public HapticEffectStrategy HapticStrategy => HapticEffectStrategy.None;
        public IntPtr HapticHandle => IntPtr.Zero;
        public uint HapticFeatures => 0;
        public int NumHapticAxes => 0;

        /// <summary>True while opened and not disposed.</summary>
        public bool IsAttached => _attached && !_disposed;

        // All boards share one vendor id; the product id tells the kinds apart.
        public ushort VendorId => 0x4B53;
        public ushort ProductId => ProductIdOf(Screen.Kind);
        public string SerialNumber => string.Empty;
        public string SdlGuid => string.Empty;

        public int GetInputDeviceType() => 42;

        public bool SetRumble(ushort low, ushort high, uint durationMs = uint.MaxValue) => false;
        public bool StopRumble() => false;

        /// <summary>
        /// The keys this board reports (one button per key), named for the device legend.
        /// Order matches the state's <c>Buttons</c>.
        /// </summary>
        public DeviceObjectItem[] GetDeviceObjects()
        {
            // Sized from NumButtons so that item i and button i name the same key. A kind with no
            // keys yields an empty array.
            var items = new DeviceObjectItem[NumButtons];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = new DeviceObjectItem
                {
                    Name = KeyName(Screen.Kind, i),
                    ObjectType = DeviceObjectTypeFlags.PushButton,
                    ObjectTypeGuid = ObjectGuid.Button,
                    InputIndex = i
                };
            }
            return items;
        }

        /// <summary>
        /// A friendly name for one of a screen's keys by its index: the arx's first four keys
        /// are "Screen Key N" and its fifth the applet key, mono/color keys get their action
        /// names, and anything else falls back to "Button N".
        /// </summary>
        internal static string KeyName(KeyboardScreenKind kind, int button)
        {
            // Invariant culture keeps legend names the same on every system locale.
            CultureInfo i = CultureInfo.InvariantCulture;

            if (kind == KeyboardScreenKind.Arx)
            {
                // Indices 0 to 3 become 1-based, e.g. 2 gives "Screen Key 3". Index 5 and above
                // fall back to "Button 6" and so on.
                return button switch
                {
                    >= 0 and < 4 => string.Format(i, "Screen Key {0}", button + 1),
                    4 => AppletKeyName,
                    _ => string.Format(i, "Button {0}", button + 1)
                };
            }

            // Every non-Arx kind, including any unlisted one, uses these action names. Index 8
            // gives "Button 9".
            return button switch
            {
                0 => "Screen Left",
                1 => "Screen Right",
                2 => "Screen OK",
                3 => "Screen Cancel",
                4 => "Screen Up",
                5 => "Screen Down",
                6 => "Screen Menu",
                7 => "Screen Settings",
                _ => string.Format(i, "Button {0}", button + 1)
            };
        }

        public bool Open()
        {
            // A disposed device can never be reopened.
            if (_disposed)
                return false;
            _attached = true;
            return true;
        }

        public void Dispose()
        {
            // Repeated Dispose calls are no-ops.
            if (_disposed)
                return;
            _disposed = true;
            _attached = false;
        }

        /// <summary>
        /// Reads the board's key states into a pooled <see cref="CustomInputState"/>, so key i
        /// is buttons[i]. <paramref name="forceRaw"/> is accepted for signature parity and
        /// unused. Null when unopened or disposed.
        /// </summary>
        public CustomInputState GetCurrentState(bool forceRaw = false)
        {
            // Both checks are needed because Dispose clears _attached and Open sets it again only
            // when not disposed.
            if (_disposed || !_attached)
                return null;

            CustomInputState state = _statePool.Next();

            // The current tick count is passed with the buffer that Read fills for this screen's
            // keys.
            KeyboardScreenKeys.Read(Screen.Id, state.Buttons, Environment.TickCount64);

            return state;
        }
    }
}
