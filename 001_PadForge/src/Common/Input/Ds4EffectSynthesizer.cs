using PadForge.ViewModels;

namespace PadForge.Common.Input;

/// <summary>
/// The lightbar's own effects: the colour a slot device's lighting settings show at a moment. The
/// lightbar mode gives the base colour; with audio lighting on, the audio mode takes its place; an
/// input-reactive flash is laid over it, and a macro's colour over that.
/// </summary>
internal static class Ds4EffectSynthesizer
{
    /// <summary>The palette a colour cycle steps through when the settings keep none, and the one a reset puts back: red, yellow, green, cyan, blue, magenta.</summary>
    internal static readonly int[] DefaultPalette = [0xFF0000, 0xFFFF00, 0x00FF00, 0x00FFFF, 0x0000FF, 0xFF00FF];

    /// <summary>
    /// The colour for this frame.
    /// </summary>
    /// <param name="audioPeak">The bass level heard (0 to 1), before the settings' sensitivity.</param>
    /// <param name="nowMs">The clock the periods run on.</param>
    /// <param name="randomColor">The random colour drawn last (0xRRGGBB).</param>
    /// <param name="pulseColor">The colour an input flashes (0xRRGGBB).</param>
    /// <param name="pulseIntensity">How much of the flash shows (0 to 1).</param>
    /// <param name="batteryPercent">The pad's charge.</param>
    /// <param name="playerNumber">The slot's number as the user sees it, from 1.</param>
    internal static void ResolveLightbarRgb(DeviceSlotConfig? cfg, float audioPeak, long nowMs, uint randomColor,
        uint pulseColor, float pulseIntensity, byte batteryPercent, int playerNumber,
        out byte r, out byte g, out byte b)
    {
        cfg ??= new DeviceSlotConfig();
        int rgb = cfg.AudioLightbarEnabled
            ? Audio(cfg, Math.Clamp(audioPeak * (float)cfg.AudioLightbarSensitivity, 0f, 1f), nowMs, (int)randomColor)
            : Base(cfg, nowMs, batteryPercent, playerNumber);
        rgb = Mix(rgb, (int)pulseColor, pulseIntensity);
        rgb = Mix(rgb, Rgb(cfg.MacroOverrideR, cfg.MacroOverrideG, cfg.MacroOverrideB), cfg.ComputeMacroOverrideIntensity());
        r = (byte)(rgb >> 16);
        g = (byte)(rgb >> 8);
        b = (byte)rgb;
    }

    /// <summary>The lightbar mode's colour.</summary>
    private static int Base(DeviceSlotConfig cfg, long nowMs, byte batteryPercent, int playerNumber)
    {
        int own = Rgb(cfg.LightbarRed, cfg.LightbarGreen, cfg.LightbarBlue);
        long period = Math.Max(1, cfg.LightbarPeriodMs);
        double phase = (double)(((nowMs % period) + period) % period) / period;
        switch (cfg.LightbarMode)
        {
            case LightbarMode.Off:
            case LightbarMode.InputReactive:
                return 0;
            case LightbarMode.Breathing:
                // Dark at the start of each period, full at its middle.
                return Scale(own, 0.5 - 0.5 * Math.Cos(2 * Math.PI * phase));
            case LightbarMode.Strobe:
                return phase < 0.5 ? own : 0;
            case LightbarMode.Rainbow:
                return Scale(Hue(phase), Math.Clamp(cfg.LightbarRainbowBrightness, 0, 100) / 100.0);
            case LightbarMode.ColorCycle:
            {
                // Each colour of the palette a period long, sliding into the next when smooth.
                var palette = Palette(cfg);
                long step = ((nowMs / period) % palette.Length + palette.Length) % palette.Length;
                int from = palette[step], to = palette[(step + 1) % palette.Length];
                return cfg.LightbarColorCycleSmooth ? Mix(from, to, (float)phase) : from;
            }
            case LightbarMode.Battery:
                return Mix(Rgb(cfg.LightbarBatteryLowR, cfg.LightbarBatteryLowG, cfg.LightbarBatteryLowB),
                    Rgb(cfg.LightbarBatteryHighR, cfg.LightbarBatteryHighG, cfg.LightbarBatteryHighB), Math.Min(batteryPercent, (byte)100) / 100f);
            case LightbarMode.PlayerNumber:
                // The palette's colour for the player; the lightbar colour while the palette is empty.
                return cfg.LightbarPalette.Count > 0 ? Palette(cfg)[(Math.Max(1, playerNumber) - 1) % cfg.LightbarPalette.Count] : own;
            default:
                return own;
        }
    }

    /// <summary>The audio mode's colour at <paramref name="level"/> (0 to 1).</summary>
    private static int Audio(DeviceSlotConfig cfg, float level, long nowMs, int randomColor)
    {
        int low = Rgb(cfg.AudioLowR, cfg.AudioLowG, cfg.AudioLowB);
        int mid = Rgb(cfg.AudioMidR, cfg.AudioMidG, cfg.AudioMidB);
        int high = Rgb(cfg.AudioHighR, cfg.AudioHighG, cfg.AudioHighB);
        double percent = level * 100.0, lowToMid = cfg.AudioLowToMidPercent, midToHigh = cfg.AudioMidToHighPercent;
        long period = Math.Max(1, cfg.LightbarPeriodMs);
        switch (cfg.AudioLightbarMode)
        {
            case AudioLightbarMode.PulseRainbow:
                return Scale(Hue((double)(((nowMs % period) + period) % period) / period), level);
            case AudioLightbarMode.PulseRandom:
                return Scale(randomColor & 0xFFFFFF, level);
            case AudioLightbarMode.Gradient:
                // Low at silence, mid at the low-to-mid level, high from the mid-to-high level on.
                return percent < lowToMid
                    ? Mix(low, mid, (float)(percent / Math.Max(lowToMid, 1e-6)))
                    : Mix(mid, high, (float)Math.Clamp((percent - lowToMid) / Math.Max(midToHigh - lowToMid, 1e-6), 0, 1));
            case AudioLightbarMode.Thresholds:
                return percent < lowToMid ? low : percent < midToHigh ? mid : high;
            case AudioLightbarMode.CrossFade:
            {
                // The thresholds' bands, blended across the cross-fade width around each threshold.
                double half = Math.Max(cfg.AudioCrossFadePercent, 0) / 2;
                if (percent < midToHigh - half)
                    return Mix(low, mid, (float)Ramp(percent, lowToMid, half));
                return Mix(mid, high, (float)Ramp(percent, midToHigh, half));
            }
            default:
                return Scale(Rgb(cfg.LightbarRed, cfg.LightbarGreen, cfg.LightbarBlue), level);
        }
    }

    /// <summary>0 below the edge's band, 1 above it, rising across it.</summary>
    private static double Ramp(double value, double edge, double half) =>
        half <= 0 ? (value < edge ? 0 : 1) : Math.Clamp((value - (edge - half)) / (2 * half), 0, 1);

    private static int[] Palette(DeviceSlotConfig cfg) =>
        cfg.LightbarPalette.Count > 0 ? cfg.LightbarPalette.Select(e => Rgb(e.R, e.G, e.B)).ToArray() : DefaultPalette;

    /// <summary>The fully saturated colour at <paramref name="turn"/> of the way round the hue circle, red first.</summary>
    internal static int Hue(double turn)
    {
        double h = (turn - Math.Floor(turn)) * 6;
        int sector = (int)h % 6;
        int rising = (int)Math.Round((h - Math.Floor(h)) * 255), falling = 255 - rising;
        return sector switch
        {
            0 => Rgb(255, (byte)rising, 0),
            1 => Rgb((byte)falling, 255, 0),
            2 => Rgb(0, 255, (byte)rising),
            3 => Rgb(0, (byte)falling, 255),
            4 => Rgb((byte)rising, 0, 255),
            _ => Rgb(255, 0, (byte)falling),
        };
    }

    /// <summary><paramref name="from"/> moved <paramref name="amount"/> (0 to 1) of the way to <paramref name="to"/>.</summary>
    internal static int Mix(int from, int to, float amount)
    {
        if (!(amount > 0)) return from & 0xFFFFFF;
        if (amount >= 1) return to & 0xFFFFFF;
        int Channel(int shift) => (int)Math.Round(((from >> shift) & 0xFF) + (((to >> shift) & 0xFF) - ((from >> shift) & 0xFF)) * amount);
        return Channel(16) << 16 | Channel(8) << 8 | Channel(0);
    }

    private static int Scale(int rgb, double amount) => Mix(0, rgb, (float)amount);

    private static int Rgb(byte r, byte g, byte b) => r << 16 | g << 8 | b;
}
