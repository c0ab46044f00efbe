/*
 * Tests the lightbar colour rules through Show, which calls ResolveLightbarRgb with one moment's
 * inputs and packs the result as 0xRRGGBB. Config builds a mode with a colour and a 1000 ms
 * period, and Audio builds an audio mode with red C8 and sensitivity 2, so audio levels count
 * double. PeripheralLightingColor.Resolve decides between the game's fresh colour, its last colour
 * and the mode's own colour. The bass test feeds synthetic 48 kHz stereo tones to the static
 * AudioBassDetector and resets it on both sides.
 */
using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;
using PadForge.Engine;
using PadForge.ViewModels;

namespace PadForge.Tests;

/// <summary>
/// The lightbar effects' rules: the colour each lightbar mode and each audio mode shows at a
/// moment, the input-reactive flash and a macro's colour laid over it, which of the game's colours
/// win (<see cref="PeripheralLightingColor"/>), and the bass level the audio modes read.
/// </summary>
public sealed class LightbarEffectsTests
{
    /// <summary>
    /// The defaults are time 0, no audio, no flash, a full battery and player 1.
    /// </summary>
    private static int Show(DeviceSlotConfig cfg, long nowMs = 0, float audio = 0, uint random = 0, uint pulse = 0,
        float intensity = 0, byte battery = 100, int player = 1)
    {
        Ds4EffectSynthesizer.ResolveLightbarRgb(cfg, audio, nowMs, random, pulse, intensity, battery, player, out var r, out var g, out var b);
        return r << 16 | g << 8 | b;
    }

    private static DeviceSlotConfig Config(LightbarMode mode, int rgb = 0x204080) => new()
    {
        LightbarMode = mode, LightbarRed = (byte)(rgb >> 16), LightbarGreen = (byte)(rgb >> 8), LightbarBlue = (byte)rgb,
        LightbarPeriodMs = 1000,
    };

    [Fact]
    public void StaticShowsTheColour_OffAndInputReactiveShowBlack()
    {
        Assert.Equal(0x204080, Show(Config(LightbarMode.Static)));
        Assert.Equal(0, Show(Config(LightbarMode.Off)));
        Assert.Equal(0, Show(Config(LightbarMode.InputReactive)));
    }

    [Fact]
    public void Breathing_IsDarkAtEachPeriodsStart_AndFullAtItsMiddle()
    {
        // The samples 0, 0x64 and 0xC8 at 0, 250 and 500 ms into the period rise linearly to the
        // full 0xC8 at the middle; 2000 ms is the start of the third period.
        var cfg = Config(LightbarMode.Breathing, 0xC8C8C8);
        Assert.Equal(0, Show(cfg, 2000));
        Assert.Equal(0x646464, Show(cfg, 2250));
        Assert.Equal(0xC8C8C8, Show(cfg, 2500));
    }

    [Fact]
    public void Strobe_IsOnForTheFirstHalfOfEachPeriod()
    {
        var cfg = Config(LightbarMode.Strobe);
        // 1100 ms is 100 ms into its period and so lit; 1600 ms is 600 ms in and so dark.
        Assert.Equal(0x204080, Show(cfg, 1100));
        Assert.Equal(0, Show(cfg, 1600));
    }

    [Fact]
    public void Rainbow_GoesRoundTheHuesOncePerPeriod_AtItsBrightness()
    {
        var cfg = Config(LightbarMode.Rainbow);
        // Brightness 50 gives 0x80 on the lit channel, at 0 ms red, a third of the way through the
        // next period green, and two thirds of the way through blue.
        cfg.LightbarRainbowBrightness = 50;
        Assert.Equal(0x800000, Show(cfg, 0));
        Assert.Equal(0x008000, Show(cfg, 1000 + 333));
        Assert.Equal(0x000080, Show(cfg, 1000 + 667));
    }

    [Fact]
    public void ColorCycle_HoldsEachPaletteColourAPeriod_OrSlidesIntoTheNext_AndUsesTheDefaultPaletteWhenEmpty()
    {
        var cfg = Config(LightbarMode.ColorCycle);
        cfg.LightbarColorCycleSmooth = false;
        // With an empty palette, 1500 ms falls in period 1 and shows DefaultPalette[1].
        Assert.Equal(Ds4EffectSynthesizer.DefaultPalette[1], Show(cfg, 1500));
        cfg.LightbarPalette.Add(new LightbarPaletteEntry(200, 0, 0));
        cfg.LightbarPalette.Add(new LightbarPaletteEntry(0, 0, 200));
        // With two entries, period 2 wraps to entry 0 (red) and period 3 to entry 1 (blue).
        Assert.Equal(0xC80000, Show(cfg, 2500));
        Assert.Equal(0x0000C8, Show(cfg, 3500));
        cfg.LightbarColorCycleSmooth = true;
        // Smooth mode at 2500 ms is halfway from red to blue, giving 0x64 in both channels.
        Assert.Equal(0x640064, Show(cfg, 2500));
    }

    [Fact]
    public void Battery_RunsFromTheLowColourToTheHighOne()
    {
        var cfg = Config(LightbarMode.Battery);
        Assert.Equal(0xFF0000, Show(cfg, battery: 0));
        // Halfway charged is halfway from red to green, 0x80 in each.
        Assert.Equal(0x808000, Show(cfg, battery: 50));
        Assert.Equal(0x00FF00, Show(cfg, battery: 100));
    }

    [Fact]
    public void PlayerNumber_ShowsThePalettesColourForThePlayer_OrTheLightbarColourWithoutAPalette()
    {
        var cfg = Config(LightbarMode.PlayerNumber);
        // Without a palette the lightbar colour shows; with two entries player 2 takes the second,
        // and player 3 wraps back to the first.
        Assert.Equal(0x204080, Show(cfg, player: 3));
        cfg.LightbarPalette.Add(new LightbarPaletteEntry(1, 1, 1));
        cfg.LightbarPalette.Add(new LightbarPaletteEntry(2, 2, 2));
        Assert.Equal(0x020202, Show(cfg, player: 2));
        Assert.Equal(0x010101, Show(cfg, player: 3));
    }

    [Fact]
    public void AnInputFlash_IsLaidOverTheModesColour_AsFarAsItsIntensity()
    {
        Assert.Equal(0xFF0000, Show(Config(LightbarMode.InputReactive), pulse: 0xFF0000, intensity: 1));
        // The flash is mixed over the mode's colour by its intensity: over InputReactive's black,
        // half of FF gives 0x80, and intensity 0 leaves the static colour untouched.
        Assert.Equal(0x800000, Show(Config(LightbarMode.InputReactive), pulse: 0xFF0000, intensity: 0.5f));
        Assert.Equal(0x204080, Show(Config(LightbarMode.Static), pulse: 0xFF0000, intensity: 0));
    }

    private static DeviceSlotConfig Audio(AudioLightbarMode mode) => new()
    {
        AudioLightbarEnabled = true, AudioLightbarMode = mode, AudioLightbarSensitivity = 2, LightbarPeriodMs = 1000,
        LightbarRed = 0xC8, LightbarGreen = 0, LightbarBlue = 0,
    };

    [Fact]
    public void AudioPulses_ScaleTheLightbarTheRainbowOrARandomColour_ByTheLevelTimesTheSensitivity()
    {
        // 0.25 doubled is 0.5, half of C8 is 0x64; 0.9 doubled is past 1 and shows the full C8.
        Assert.Equal(0x640000, Show(Audio(AudioLightbarMode.Pulse), audio: 0.25f));
        Assert.Equal(0xC80000, Show(Audio(AudioLightbarMode.Pulse), audio: 0.9f));
        // At 333 ms the rainbow is green, and level 0.5 makes it 0x80.
        Assert.Equal(0x008000, Show(Audio(AudioLightbarMode.PulseRainbow), nowMs: 333, audio: 0.25f));
        // The random colour 0x204060 at half level gives 0x102030.
        Assert.Equal(0x102030, Show(Audio(AudioLightbarMode.PulseRandom), audio: 0.25f, random: 0x204060));
    }

    [Fact]
    public void AudioThresholds_PickTheBandsColour_CrossFadeBlendsAtTheEdges_AndGradientSlidesBetweenThem()
    {
        // Bands: low below 33 %, mid below 66 %, high above; the level is doubled by the sensitivity.
        Assert.Equal(0x00FF00, Show(Audio(AudioLightbarMode.Thresholds), audio: 0.1f));
        // 0.2 doubled is 0.4, in the middle band (yellow); 0.4 doubled is 0.8, in the high band
        // (red).
        Assert.Equal(0xFFFF00, Show(Audio(AudioLightbarMode.Thresholds), audio: 0.2f));
        Assert.Equal(0xFF0000, Show(Audio(AudioLightbarMode.Thresholds), audio: 0.4f));

        Assert.Equal(0x00FF00, Show(Audio(AudioLightbarMode.CrossFade), audio: 0.15f));
        Assert.Equal(0x66FF00, Show(Audio(AudioLightbarMode.CrossFade), audio: 0.1625f));
        Assert.Equal(0xFFFF00, Show(Audio(AudioLightbarMode.CrossFade), audio: 0.25f));
        Assert.Equal(0xFF9900, Show(Audio(AudioLightbarMode.CrossFade), audio: 0.3275f));

        // Gradient slides across each band: 0.066 doubled is 0.132, 40 % of the way from green to
        // yellow, so red is 0x66; 0.231 doubled is 0.462, 40 % from yellow to red, so green drops
        // to 0x99.
        Assert.Equal(0x66FF00, Show(Audio(AudioLightbarMode.Gradient), audio: 0.066f));
        Assert.Equal(0xFF9900, Show(Audio(AudioLightbarMode.Gradient), audio: 0.231f));
        Assert.Equal(0xFF0000, Show(Audio(AudioLightbarMode.Gradient), audio: 0.5f));
    }

    [Fact]
    public void AMacrosColour_CoversTheEffectWhileHeld_FadesAfter_AndHoldsUntilClearedWhenSticky()
    {
        var cfg = Config(LightbarMode.Static, 0);
        (cfg.MacroOverrideR, cfg.MacroOverrideG, cfg.MacroOverrideB) = ((byte)200, (byte)0, (byte)0);
        var now = DateTime.UtcNow;
        cfg.MacroOverrideStartUtc = now;
        cfg.MacroOverrideHoldEndUtc = now.AddMinutes(1);
        cfg.MacroOverrideExpiresAtUtc = now.AddMinutes(2);
        // Inside the hold the macro's red covers the black static colour.
        Assert.Equal(0xC80000, Show(cfg));

        cfg.MacroOverrideHoldEndUtc = now.AddMinutes(-1);
        cfg.MacroOverrideExpiresAtUtc = now.AddMinutes(1);
        // Halfway between hold end (one minute ago) and expiry (in one minute), so the fade sits
        // near half.
        Assert.InRange(cfg.ComputeMacroOverrideIntensity(), 0.45f, 0.55f);
        cfg.MacroOverrideExpiresAtUtc = now.AddMinutes(-1);
        // After expiry the macro colour is gone and the black static colour shows.
        Assert.Equal(0, Show(cfg));

        cfg.MacroOverrideHoldMode = MacroLightbarHoldMode.Sticky;
        // Sticky keeps the colour despite the past expiry, until a default start time clears it.
        Assert.Equal(0xC80000, Show(cfg));
        cfg.MacroOverrideStartUtc = default;
        Assert.Equal(0, Show(cfg));
    }

    [Fact]
    public void TheGamesColourThisFrameWins_ItsLastColourOnlyWhereTheLightbarFollowsThePlayer()
    {
        static int Resolve(DeviceSlotConfig cfg, int? fresh, int? last)
        {
            PeripheralLightingColor.Resolve(cfg, fresh, last, 0, 0, 0, 0, 0, 100, 1, out var r, out var g, out var b);
            return r << 16 | g << 8 | b;
        }
        var follows = Config(LightbarMode.PlayerNumber);
        // A fresh game colour wins even over Static.
        Assert.Equal(0x010203, Resolve(Config(LightbarMode.Static), 0x010203, 0x0A0B0C));
        // With no fresh colour, a PlayerNumber lightbar follows the player and shows the last game
        // colour.
        Assert.Equal(0x0A0B0C, Resolve(follows, null, 0x0A0B0C));
        // Static never takes the last game colour.
        Assert.Equal(0x204080, Resolve(Config(LightbarMode.Static), null, 0x0A0B0C));
        follows.InputReactiveMode = InputReactiveMode.Fixed;
        // A PlayerNumber config with the Fixed input-reactive mode no longer takes the last colour
        // either.
        Assert.Equal(0x204080, Resolve(follows, null, 0x0A0B0C));
    }

    [Fact]
    public void TheBassLevel_FollowsLowNotesAtOnce_IgnoresHighOnes_AndFallsBackInSilence()
    {
        // 48 samples per millisecond at 48 kHz, each written twice for two interleaved channels,
        // with amplitude 0.8.
        static float[] Tone(double hz, int ms) =>
            Enumerable.Range(0, 48 * ms).SelectMany(i => Enumerable.Repeat((float)(0.8 * Math.Sin(2 * Math.PI * hz * i / 48000)), 2)).ToArray();
        AudioBassDetector.ResetForTest();
        AudioBassDetector.Feed(Tone(5000, 100), 2, 48000);
        Assert.True(AudioBassDetector.Level < 0.02f, "high notes");
        AudioBassDetector.Feed(Tone(50, 100), 2, 48000);
        Assert.True(AudioBassDetector.Level > 0.6f, "a bass note");
        for (int block = 0; block < 50; block++)
            AudioBassDetector.Feed(new float[2 * 48 * 10], 2, 48000);
        Assert.True(AudioBassDetector.Level < 0.2f, "silence");
        AudioBassDetector.ResetForTest();
    }
}
