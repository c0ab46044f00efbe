using System;
using HIDMaestro;
using PadForge.Engine;

namespace PadForge.Common.Input;

/// <summary>
/// One slot's virtual controller over HIDMaestro: the slot's type presented as its HIDMaestro
/// profile. The engine submits the slot's mapped <see cref="Gamepad"/>; rumble the host writes to
/// the controller comes back through <see cref="RumbleReceived"/>.
/// </summary>
public sealed class HMaestroVirtualController : IDisposable
{
    private HMController? _controller;

    public HMaestroVirtualController(VirtualControllerType type, HMProfile profile, int padIndex)
    {
        Type = type;
        Profile = profile ?? throw new ArgumentNullException(nameof(profile));
        PadIndex = padIndex;
    }

    public VirtualControllerType Type { get; }

    /// <summary>The HIDMaestro profile the controller presents.</summary>
    public HMProfile Profile { get; }

    /// <summary>The slot the controller belongs to.</summary>
    public int PadIndex { get; }

    public bool IsConnected => _controller != null;

    /// <summary>The last state submitted.</summary>
    public Gamepad LastState { get; private set; }

    /// <summary>
    /// Raised when the host sets the rumble motors: the low-frequency (left, strong) and the
    /// high-frequency (right, weak) motor, 0..65535. Raised on the device's thread.
    /// </summary>
    public event Action<HMaestroVirtualController, ushort, ushort>? RumbleReceived;

    /// <summary>
    /// Raised when the host sets the trigger motors (left, right, 0..65535), just before
    /// <see cref="RumbleReceived"/> of the same report. Raised on the device's thread.
    /// </summary>
    public event Action<HMaestroVirtualController, ushort, ushort>? TriggerRumbleReceived;

    /// <summary>Creates the virtual device; an error of the device host propagates.</summary>
    public void Connect()
    {
        if (_controller != null) return;
        var controller = HMController.Create(Profile);
        controller.OutputReceived += OnOutput;
        _controller = controller;
        SdlDiagLog.WriteLine($"Virtual controller {PadIndex + 1}: {Profile.Id} connected");
    }

    /// <summary>Sends the slot's state to the virtual device; nothing while it is not connected.</summary>
    public void Submit(in Gamepad gamepad)
    {
        LastState = gamepad;
        var controller = _controller;
        if (controller == null) return;
        var state = ToState(in gamepad);
        controller.SubmitState(in state);
    }

    /// <summary>Removes the virtual device.</summary>
    public void Disconnect()
    {
        var controller = _controller;
        if (controller == null) return;
        _controller = null;
        controller.OutputReceived -= OnOutput;
        controller.Dispose();
        SdlDiagLog.WriteLine($"Virtual controller {PadIndex + 1}: {Profile.Id} disconnected");
    }

    public void Dispose() => Disconnect();

    /// <summary>Removes HIDMaestro's devices and driver from the machine (the engine is stopped first by the caller).</summary>
    public static HMUninstallReport RemoveHIDMaestro(HMUninstallOptions options) => HMUninstall.Run(options);

    private void OnOutput(HMController controller, HMOutputPacket packet)
    {
        if (!TryDecodeRumble(Profile, packet, out ushort low, out ushort high, out var triggers)) return;
        if (triggers is var (left, right))
            TriggerRumbleReceived?.Invoke(this, left, right);
        RumbleReceived?.Invoke(this, low, high);
    }

    /// <summary>
    /// The gamepad state HIDMaestro takes for an engine state: sticks from -1 to 1 with up
    /// positive (as XInput has it), triggers from 0 to 1, the dpad as a hat and the motion as it is.
    /// </summary>
    public static HMGamepadState ToState(in Gamepad gp)
    {
        var buttons = HMButton.None;
        if (gp.IsButtonPressed(Gamepad.A)) buttons |= HMButton.A;
        if (gp.IsButtonPressed(Gamepad.B)) buttons |= HMButton.B;
        if (gp.IsButtonPressed(Gamepad.X)) buttons |= HMButton.X;
        if (gp.IsButtonPressed(Gamepad.Y)) buttons |= HMButton.Y;
        if (gp.IsButtonPressed(Gamepad.LeftShoulder)) buttons |= HMButton.LeftBumper;
        if (gp.IsButtonPressed(Gamepad.RightShoulder)) buttons |= HMButton.RightBumper;
        if (gp.IsButtonPressed(Gamepad.Back)) buttons |= HMButton.Back;
        if (gp.IsButtonPressed(Gamepad.Start)) buttons |= HMButton.Start;
        if (gp.IsButtonPressed(Gamepad.LeftThumb)) buttons |= HMButton.LeftStick;
        if (gp.IsButtonPressed(Gamepad.RightThumb)) buttons |= HMButton.RightStick;
        if (gp.IsButtonPressed(Gamepad.Guide)) buttons |= HMButton.Guide;
        if (gp.Share) buttons |= HMButton.Share;
        if (gp.LeftPaddle) buttons |= HMButton.LeftPaddle;
        if (gp.RightPaddle) buttons |= HMButton.RightPaddle;
        return new HMGamepadState
        {
            Buttons = buttons,
            Hat = HatOf(gp.Buttons),
            LeftStickX = Stick(gp.ThumbLX),
            LeftStickY = Stick(gp.ThumbLY),
            RightStickX = Stick(gp.ThumbRX),
            RightStickY = Stick(gp.ThumbRY),
            LeftTrigger = gp.LeftTrigger / 65535f,
            RightTrigger = gp.RightTrigger / 65535f,
            MicMuted = gp.MicMute,
            GyroDpsX = gp.GyroX,
            GyroDpsY = gp.GyroY,
            GyroDpsZ = gp.GyroZ,
            AccelGX = gp.AccelX,
            AccelGY = gp.AccelY,
            AccelGZ = gp.AccelZ,
        };
    }

    private static float Stick(short v) => Math.Max(-1f, v / 32767f);

    private static HMHat HatOf(ushort buttons)
    {
        bool up = (buttons & Gamepad.DPadUp) != 0, down = (buttons & Gamepad.DPadDown) != 0;
        bool left = (buttons & Gamepad.DPadLeft) != 0, right = (buttons & Gamepad.DPadRight) != 0;
        if (up && down) up = down = false;
        if (left && right) left = right = false;
        return (up, down, left, right) switch
        {
            (true, _, false, true) => HMHat.NorthEast,
            (true, _, true, false) => HMHat.NorthWest,
            (true, _, _, _) => HMHat.North,
            (_, true, false, true) => HMHat.SouthEast,
            (_, true, true, false) => HMHat.SouthWest,
            (_, true, _, _) => HMHat.South,
            (_, _, _, true) => HMHat.East,
            (_, _, true, _) => HMHat.West,
            _ => HMHat.None,
        };
    }

    /// <summary>
    /// Reads the motors out of a host output report, for the profiles whose descriptor declares
    /// one: the DualShock 4's report 0x05 (flags, two bytes, then the weak and the strong motor)
    /// and the Xbox One S Bluetooth report 0x03 (enable mask, the left and the right trigger motor,
    /// then the strong and the weak motor in percent), which alone gives <paramref name="triggers"/>.
    /// False for any other report.
    /// </summary>
    public static bool TryDecodeRumble(HMProfile profile, HMOutputPacket packet, out ushort low, out ushort high, out (ushort Left, ushort Right)? triggers)
    {
        low = high = 0;
        triggers = null;
        if (packet.Source != HMOutputSource.OutputReport) return false;
        var data = packet.Data.Span;
        if (profile.Id.StartsWith("dualshock-4", StringComparison.OrdinalIgnoreCase) && packet.ReportId == 0x05 && data.Length >= 5)
        {
            if ((data[0] & 0x01) == 0) return false;
            high = (ushort)(data[3] * 257);
            low = (ushort)(data[4] * 257);
            return true;
        }
        if (profile.Id.StartsWith("xbox-one", StringComparison.OrdinalIgnoreCase) && packet.ReportId == 0x03 && data.Length >= 5)
        {
            low = Level(data[3]);
            high = Level(data[4]);
            triggers = (Level(data[1]), Level(data[2]));
            return true;
        }
        return false;
    }

    private static ushort Level(byte percent) => (ushort)(Math.Min((int)percent, 100) * 65535 / 100);
}

/// <summary>The VR controller's side: usable where the SteamVR runtime is installed.</summary>
public static class HMaestroVRController
{
    /// <summary>
    /// Whether an OpenVR runtime is registered for this user: its paths file sits in the local
    /// application data folder.
    /// </summary>
    public static bool IsAvailable()
    {
        string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        return !string.IsNullOrEmpty(local) && System.IO.File.Exists(System.IO.Path.Combine(local, "openvr", "openvrpaths.vrpath"));
    }
}
