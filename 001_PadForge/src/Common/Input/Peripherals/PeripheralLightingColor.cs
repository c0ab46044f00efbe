using PadForge.ViewModels;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Resolves the RGB a bus model actually shows: the fresh game colour first, then the remembered game
/// colour where the slot's settings leave the lightbar to the game, then the configured effect.
/// </summary>
internal static class PeripheralLightingColor
{
    /// <summary>
    /// The colour for this frame. <paramref name="freshGame"/> wins; <paramref name="lastGame"/> is
    /// used when there is no config, or when no macro override is active, the lightbar follows the
    /// player number and input-reactive mode is off. Otherwise the lightbar effect decides.
    /// </summary>
    internal static void Resolve(DeviceSlotConfig cfg, int? freshGame, int? lastGame,
        float audioPeak, long nowMs, uint randomColor, uint pulseColor, float pulseIntensity,
        byte batteryPercent, int playerNumber,
        out byte r, out byte g, out byte b)
    {
        // FIRST: the game's own value this frame.
        if (freshGame.HasValue) { Unpack(freshGame.Value, out r, out g, out b); return; }

        // SECOND: the remembered game value, unless the config chooses an effect of its own.
        if ((cfg is null || cfg.ComputeMacroOverrideIntensity() <= 0f
            && cfg.LightbarMode == LightbarMode.PlayerNumber
            && cfg.InputReactiveMode == InputReactiveMode.Off) && lastGame.HasValue)
        {
            // && binds tighter than ||, so this branch runs when lastGame is present and either
            // cfg is null or all three settings hold.
            Unpack(lastGame.Value, out r, out g, out b);
            return;
        }

        // Reached with no game colour at all, or when cfg chooses its own effect.
        Ds4EffectSynthesizer.ResolveLightbarRgb(cfg, audioPeak, nowMs, randomColor, pulseColor,
            pulseIntensity, batteryPercent, playerNumber, out r, out g, out b);
    }

    private static void Unpack(int rgb, out byte r, out byte g, out byte b)
    {
        // The top byte is dropped. For example, 0x00FF8040 gives r 0xFF, g 0x80 and b 0x40.
        r = (byte)(rgb >> 16);
        g = (byte)(rgb >> 8);
        b = (byte)rgb;
    }
}
