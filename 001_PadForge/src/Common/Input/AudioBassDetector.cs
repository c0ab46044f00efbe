using System.Runtime.InteropServices;
using NAudio.Wave;

namespace PadForge.Common.Input;

/// <summary>
/// The bass of what the computer plays, for the audio-driven lightbar and audio rumble: the default
/// output is captured (WASAPI loopback), low-passed below <see cref="CutoffHz"/> (or the cutoff a
/// setting names, see <see cref="LevelAt"/>), and its peak, taken at once and falling back over
/// <see cref="ReleaseMs"/>, is <see cref="Level"/> (0 to 1). It runs while some slot device's
/// settings turn audio lighting or audio rumble on.
/// </summary>
internal static class AudioBassDetector
{
    /// <summary>Where the bass ends.</summary>
    internal const double CutoffHz = 150;

    /// <summary>How long the level takes to fall to about a third after the bass stops.</summary>
    internal const double ReleaseMs = 250;

    private static readonly object s_sync = new();
    private static WasapiLoopbackCapture? s_capture;
    /// <summary>Per cutoff asked for: the two filter stages and the level.</summary>
    private static readonly Dictionary<double, double[]> s_bands = new();

    /// <summary>The bass level heard last (0 to 1).</summary>
    public static float Level => LevelAt(CutoffHz);

    /// <summary>The level heard last below <paramref name="cutoffHz"/>; a cutoff asked for the first time is filtered from the next block on.</summary>
    public static float LevelAt(double cutoffHz)
    {
        lock (s_sync)
        {
            if (!s_bands.TryGetValue(cutoffHz, out var band)) s_bands[cutoffHz] = band = new double[3];
            return (float)band[2];
        }
    }

    /// <summary>Starts the capture when <paramref name="wanted"/> and it is not running, stops it when not.</summary>
    public static void Sync(bool wanted)
    {
        WasapiLoopbackCapture? stopped = null;
        lock (s_sync)
        {
            if (wanted == (s_capture != null)) return;
            if (!wanted)
            {
                stopped = s_capture!;
                s_capture = null;
                stopped.DataAvailable -= OnData;
                s_bands.Clear();
            }
        }
        // Stopped outside the lock: disposing waits for the capture thread, which may be waiting for the lock in Feed.
        if (stopped != null)
        {
            try { stopped.StopRecording(); } catch (Exception) { }
            stopped.Dispose();
            return;
        }
        lock (s_sync)
        {
            if (wanted == (s_capture != null)) return;
            if (!OperatingSystem.IsWindows()) return;
            try
            {
                var capture = new WasapiLoopbackCapture();
                capture.DataAvailable += OnData;
                capture.StartRecording();
                s_capture = capture;
            }
            catch (Exception ex) { Engine.SdlDiagLog.WriteLine("Audio lightbar: no loopback capture: " + ex.GetType().Name); }
        }
    }

    private static void OnData(object? sender, WaveInEventArgs e)
    {
        if (sender is not WasapiLoopbackCapture { WaveFormat: var format }) return;
        var bytes = e.Buffer.AsSpan(0, e.BytesRecorded);
        if (format.Encoding == WaveFormatEncoding.IeeeFloat || format.BitsPerSample == 32 && format.Encoding == WaveFormatEncoding.Extensible)
            Feed(MemoryMarshal.Cast<byte, float>(bytes), format.Channels, format.SampleRate);
        else if (format.BitsPerSample == 16)
        {
            var shorts = MemoryMarshal.Cast<byte, short>(bytes);
            var samples = new float[shorts.Length];
            for (int i = 0; i < shorts.Length; i++) samples[i] = shorts[i] / 32768f;
            Feed(samples, format.Channels, format.SampleRate);
        }
    }

    /// <summary>One block of interleaved samples: the channels are averaged, low-passed twice over below each cutoff asked for and their peak taken.</summary>
    internal static void Feed(ReadOnlySpan<float> samples, int channels, int sampleRate)
    {
        if (channels <= 0 || sampleRate <= 0) return;
        int frames = samples.Length / channels;
        lock (s_sync)
        {
            foreach (var (cutoffHz, band) in s_bands)
            {
                double a = 1 - Math.Exp(-2 * Math.PI * cutoffHz / sampleRate);
                double peak = 0;
                for (int f = 0; f < frames; f++)
                {
                    double x = 0;
                    for (int c = 0; c < channels; c++) x += samples[f * channels + c];
                    x /= channels;
                    band[0] += a * (x - band[0]);
                    band[1] += a * (band[0] - band[1]);
                    peak = Math.Max(peak, Math.Abs(band[1]));
                }
                double fallen = band[2] * Math.Exp(-1000.0 * frames / sampleRate / ReleaseMs);
                band[2] = Math.Clamp(Math.Max(peak, fallen), 0, 1);
            }
        }
    }

    /// <summary>Forgets what was heard, for a test that starts clean.</summary>
    internal static void ResetForTest()
    {
        lock (s_sync) s_bands.Clear();
    }
}
