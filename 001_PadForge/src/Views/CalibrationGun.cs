using System;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Resources.Strings;

namespace PadForge.Views;

/// <summary>
/// The gun-specific inputs and prompts of the guided calibration picker,
/// so the same wizard calibrates a GunCon 2 and a Wii remote alike.
/// </summary>
internal sealed class CalibrationGun
{
    /// <summary>
    /// Returns whether the shot is valid, the raw aim coordinates, whether the
    /// shot lands on screen and the device's pitch;
    /// see <see cref="SdlDeviceWrapper.TryGetWiiPointerShot"/>.
    /// </summary>
    public required Func<(bool Valid, short X, short Y, bool OnScreen, int Pitch)> LatestShot { get; init; }
    /// <summary>
    /// True while cancel is held. For GunCon 2 that is button 1 or 2; missing input state or fewer
    /// than three buttons reads as false.
    /// </summary>
    public required Func<bool> CancelHeld { get; init; }

    /// <summary>
    /// The captured device's own wrapper (nullable: the picker has an idle
    /// state with no device, and the ForX factories always pass it).
    /// </summary>
    public SdlDeviceWrapper? Wrapper { get; init; }
    /// <summary>
    /// Prompt texts are read once, when a factory builds the instance.
    /// </summary>
    public required string Instruction { get; init; }
    public required string OffScreen { get; init; }
    public required string Cancel { get; init; }

    public static CalibrationGun ForGunCon2(UserDevice device, SdlDeviceWrapper gun) => new()
    {
        Wrapper = gun,
        LatestShot = () =>
        {
            bool valid = gun.TryGetGunCon2Pull(out short x, out short y, out int pitch);
            // GunCon 2 reports no on-screen flag, so it is derived from the raw coordinates,
            // passed on even when the pull is invalid.
            return (valid, x, y, SdlDeviceWrapper.GunCon2OnScreen(x, y), pitch);
        },
        CancelHeld = () => device.InputState is { Buttons: { Length: > 2 } s } && (s[1] || s[2]),
        Instruction = Strings.Instance.GunCalibration_Instruction,
        OffScreen = Strings.Instance.GunCalibration_OffScreen,
        Cancel = Strings.Instance.GunCalibration_Cancel
    };

    /// <summary>
    /// Needs no UserDevice: cancel comes from the remote's own Home button.
    /// </summary>
    public static CalibrationGun ForWiiRemote(SdlDeviceWrapper remote) => new()
    {
        Wrapper = remote,
        LatestShot = () =>
        {
            bool valid = remote.TryGetWiiPointerShot(out short x, out short y, out bool onScreen, out int pitch);
            return (valid, x, y, onScreen, pitch);
        },
        // Holding Home cancels.
        CancelHeld = () => remote.WiiHomeHeld,
        Instruction = Strings.Instance.GunCalibration_WiiInstruction,
        OffScreen = Strings.Instance.GunCalibration_WiiOffScreen,
        Cancel = Strings.Instance.GunCalibration_WiiCancel
    };
}
