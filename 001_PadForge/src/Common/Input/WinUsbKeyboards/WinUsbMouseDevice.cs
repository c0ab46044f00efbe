using System;
using System.Diagnostics;
using PadForge.Engine;
using PadForge.Engine.Common;

namespace PadForge.Common.Input.WinUsbKeyboards
{
    /// <summary>
    /// The input row of a mouse PadForge reads over WinUSB. Its identity comes from the interface
    /// path alone, so a takeover entry names the row before the row is open. Its reports feed a
    /// mouse-shaped row like the touchpad's: axes 0 and 1 carry pointer speed, axis 2 scroll, and
    /// buttons are left, middle, right, X1 and X2.
    /// </summary>
    internal sealed partial class WinUsbMouseDevice : WinUsbInputRow
    {
        /// <summary>
        /// Built from the upper-cased path, so the same interface path in another letter case keeps
        /// one identity. A null path hashes the same as an empty one.
        /// </summary>
        public static Guid IdentityFor(string interfacePath)
            => SdlKeyboardWrapper.BuildGuid("pfwinusbmouse:" + (interfacePath ?? string.Empty).ToUpperInvariant());

        /// <summary>An axis at rest: no motion.</summary>
        internal const int AxisCenter = 32768;

        /// <summary>One wheel detent in Windows' wheel units (WHEEL_DELTA).</summary>
        internal const int WheelDelta = 120;

        /// <summary>Axis units per wheel unit of scroll summed over the velocity window, as the touchpad row scales it.</summary>
        internal const float ScrollScale = 16f;

        private static readonly int[] s_buttonIndices = [0, 1, 2, 3, 4];
        private readonly object _sync = new();
        private readonly RelativeVelocityWindow _velocity = new();
        private readonly CustomInputStatePool _statePool = new();
        private readonly Func<long> _timestamp;

        // Motion summed since the last poll, and the buttons held now; guarded by _sync.
        private int _dx, _dy, _wheel, _buttons;

        public WinUsbMouseDevice(WinUsbKeyboard mouse, IKeyboardChannel channel, bool start = true, Func<long>? timestamp = null)
            : base(mouse, channel, "Mouse", start) => _timestamp = timestamp ?? Stopwatch.GetTimestamp;

        public override int NumAxes => 3;
        public override int NumButtons => 5;
        public override int[]? SupportedButtonIndices => s_buttonIndices;
        public override int GetInputDeviceType() => (int)SdlDeviceType.Mouse;

        public override DeviceObjectItem[] GetDeviceObjects() => MouseObjects();

        /// <summary>A mouse row's objects: the speed and scroll axes, then left, middle, right, X1 and X2.</summary>
        internal static DeviceObjectItem[] MouseObjects()
        {
            var items = new DeviceObjectItem[8];
            string[] axes = ["Mouse Speed X", "Mouse Speed Y", "Mouse Scroll"];
            Guid[] axisGuids = [ObjectGuid.XAxis, ObjectGuid.YAxis, ObjectGuid.ZAxis];
            for (int i = 0; i < 3; i++)
                items[i] = new DeviceObjectItem
                {
                    InputIndex = i, ObjectTypeGuid = axisGuids[i], Name = axes[i],
                    ObjectType = DeviceObjectTypeFlags.RelativeAxis, Offset = i * 4,
                };
            string[] buttons = ["Left Click", "Middle Click", "Right Click", "X1", "X2"];
            for (int i = 0; i < 5; i++)
                items[3 + i] = new DeviceObjectItem
                {
                    InputIndex = i, ObjectTypeGuid = ObjectGuid.Button, Name = buttons[i],
                    ObjectType = DeviceObjectTypeFlags.PushButton, Offset = (3 + i) * 4,
                };
            return items;
        }

        public override CustomInputState? GetCurrentState(bool forceRaw = false)
        {
            if (!IsAttached) return null;
            int dx, dy, wheel, buttons;
            lock (_sync)
            {
                (dx, dy, wheel, buttons) = (_dx, _dy, _wheel, _buttons);
                _dx = _dy = _wheel = 0; // Consume the motion summed since the last poll.
            }
            // The wheel counts in 1/multiplier of a detent.
            return MouseState(_statePool.Next(), _velocity, _timestamp(), dx, dy, wheel * WheelDelta / Math.Max(1, Channel.WheelMultiplier), buttons);
        }

        /// <summary>
        /// A mouse row's state from the motion summed since the last poll (the wheel in Windows'
        /// wheel units) and the buttons held, by the HID bits left, right, middle, X1, X2.
        /// </summary>
        internal static CustomInputState MouseState(CustomInputState state, RelativeVelocityWindow velocity, long now, int dx, int dy, int wheel, int buttons)
        {
            velocity.Add(now, dx, dy, wheel);
            velocity.CountsPerSecond(out float vx, out float vy, out float sumX);
            state.Axis[0] = Math.Clamp(AxisCenter + (int)(vx * 2.048f), 0, 65535);
            state.Axis[1] = Math.Clamp(AxisCenter + (int)(vy * 2.048f), 0, 65535);
            state.MouseRawDX = dx;
            state.MouseRawDY = dy;
            float sumY = 0, scroll = 0;
            velocity.WindowSums(ref sumX, ref sumY, ref scroll);
            state.Axis[2] = Math.Clamp(AxisCenter + (int)(scroll * ScrollScale), 0, 65535);
            // The report's buttons 1-5 are left, right, middle, X1, X2; the row's order is left, middle, right.
            state.Buttons[0] = (buttons & 0x01) != 0;
            state.Buttons[1] = (buttons & 0x04) != 0;
            state.Buttons[2] = (buttons & 0x02) != 0;
            state.Buttons[3] = (buttons & 0x08) != 0;
            state.Buttons[4] = (buttons & 0x10) != 0;
            return state;
        }

        /// <summary>Motion and wheel add up between polls; the buttons are the latest report's.</summary>
        internal override void Feed(ReadOnlySpan<byte> report)
        {
            lock (_sync)
                Channel.Pointer.Decode(report, ref _dx, ref _dy, ref _wheel, ref _buttons);
        }
    }
}
