using System.Linq;
using PadForge.Common.Input.Peripherals;
using PadForge.Engine;
using PadForge.ViewModels;

namespace PadForge.Common.Input.ScreenColor;

/// <summary>
/// The screen-reading light source shared by all devices. Each config reads its own
/// crop of one grab per screen, with its own colour curve and its own smoothing.
/// </summary>
internal static class ScreenColorSource
{
    /// <summary>
    /// A result unused this long is dropped the next time a new one is made.
    /// </summary>
    private const long ForgetMs = 10000;

    /// <summary>The largest grid of cells a picture is cut into.</summary>
    internal const int PictureMaxCols = 32;
    internal const int PictureMaxRows = 16;

    /// <summary>
    /// With this set and no GrabberSeam, WorkerFor returns null, so no capture starts and every
    /// result stays at its starting value.
    /// </summary>
    internal static bool OffLimitsForTest;
    internal static Func<string, IScreenGrabber> GrabberSeam;
    internal static Func<string, bool> ListedSeam;
    internal static Func<string, bool> ResolvesSeam;
    internal static Func<long> ClockSeam;
    internal static Action<ScreenCaptureWorker> StartSeam;

    /// <summary>
    /// ClockSeam replaces the system tick count for the whole class, including the clock handed to
    /// each worker.
    /// </summary>
    private static long Now => ClockSeam != null ? ClockSeam() : Environment.TickCount64;

    // Everything a config's result depends on.
    private readonly record struct ResultKey(string Display, ScreenRect Area, ScreenColorMethod Method,
        int Saturation, int Brightness, int Smoothing);

    /// <summary>
    /// Guards s_workers, s_colors and s_pictures together; Retire takes it from the worker's side
    /// too.
    /// </summary>
    private static readonly object s_gate = new();
    /// <summary>
    /// Display names match case-insensitively, so "\\.\display1" and "\\.\DISPLAY1" share one
    /// worker.
    /// </summary>
    private static readonly Dictionary<string, ScreenCaptureWorker> s_workers =
        new(StringComparer.OrdinalIgnoreCase);
    private static readonly Dictionary<ResultKey, ColorResult> s_colors = [];
    private static readonly Dictionary<ResultKey, PictureResult> s_pictures = [];

    /// <summary>
    /// A null display becomes the empty string. Configs equal in every field share one result, and
    /// so one eased colour.
    /// </summary>
    private static ResultKey KeyOf(DeviceSlotConfig cfg) =>
        new(cfg.ScreenColorDisplay ?? string.Empty,
            ScreenColorMath.RectOf(cfg.ScreenColorArea, cfg.ScreenColorLeft, cfg.ScreenColorTop,
                cfg.ScreenColorWidth, cfg.ScreenColorHeight),
            cfg.ScreenColorMethod, cfg.ScreenColorSaturation, cfg.ScreenColorBrightness,
            cfg.ScreenColorSmoothing);

    /// <summary>The one colour this result settles on for the config, eased toward `Target`.</summary>
    public static (byte R, byte G, byte B) ColorFor(DeviceSlotConfig cfg)
    {
        var key = KeyOf(cfg);
        var now = Now;
        lock (s_gate)
        {
            var latest = WorkerFor(key.Display)?.Latest;
            // Stale entries are swept only when a new key is added, so an unused result can
            // outlive ForgetMs until then.
            if (!s_colors.TryGetValue(key, out var result))
            {
                Forget(s_colors, now, r => r.LastMs);
                // Starting at now makes the first step's elapsed time zero. Until a frame arrives,
                // Target is 0 and the colour returned is (0, 0, 0).
                result = new ColorResult { LastMs = now };
                s_colors[key] = result;
            }
            // Only a new frame object recomputes the target; between frames the same target keeps
            // being eased toward.
            if (latest != null && !ReferenceEquals(latest, result.Frame))
            {
                // The first colour is shown as it is; later ones are eased toward.
                result.Frame = latest;
                result.Target = Process(in key, Pick(latest, in key));
                if (!result.HasColor)
                {
                    (result.HasColor, result.R, result.G, result.B) =
                        (true, result.Target >> 16 & 0xFF, result.Target >> 8 & 0xFF, result.Target & 0xFF);
                }
            }
            var factor = ScreenColorMath.SmoothingStep(now - result.LastMs, key.Smoothing);
            result.LastMs = now;
            // With factor 0.25, R at 100 and a target of 200, R becomes 125.
            result.R += ((result.Target >> 16 & 0xFF) - result.R) * factor;
            result.G += ((result.Target >> 8 & 0xFF) - result.G) * factor;
            result.B += ((result.Target & 0xFF) - result.B) * factor;
            return (ToByte(result.R), ToByte(result.G), ToByte(result.B));
        }
    }

    /// <summary>The downsampled image the screen found, eased the same way the colour is.</summary>
    public static ScreenPicture? PictureFor(DeviceSlotConfig cfg)
    {
        var key = KeyOf(cfg);
        var now = Now;
        lock (s_gate)
        {
            var latest = WorkerFor(key.Display)?.Latest;
            if (!s_pictures.TryGetValue(key, out var result))
            {
                Forget(s_pictures, now, r => r.LastMs);
                result = new PictureResult { LastMs = now };
                s_pictures[key] = result;
            }
            if (latest != null && !ReferenceEquals(latest, result.Frame))
            {
                result.Frame = latest;
                Crop(latest, in key, out var cols, out var rows, out var target);
                // Now holds three floats per cell, so a changed grid shape cannot reuse it.
                if (result.Now == null || cols != result.Cols || rows != result.Rows)
                {
                    // A new shape starts where it already is; there is nothing to
                    // ease it from.
                    (result.Cols, result.Rows) = (cols, rows);
                    result.Now = new float[target.Length * 3];
                    for (var i = 0; i < target.Length; i++)
                    {
                        result.Now[i * 3] = target[i] >> 16 & 0xFF;
                        result.Now[i * 3 + 1] = target[i] >> 8 & 0xFF;
                        result.Now[i * 3 + 2] = target[i] & 0xFF;
                    }
                }
                result.Target = target;
            }
            // Null until the first frame reaches this key.
            if (result.Target == null)
            {
                return null;
            }
            var factor = ScreenColorMath.SmoothingStep(now - result.LastMs, key.Smoothing);
            result.LastMs = now;
            var cells = new int[result.Target.Length];
            for (var i = 0; i < cells.Length; i++)
            {
                var t = result.Target[i];
                // Now is non-null here because it is filled on the same frame that first sets
                // Target.
                var r = result.Now![i * 3] += ((t >> 16 & 0xFF) - result.Now[i * 3]) * factor;
                var g = result.Now[i * 3 + 1] += ((t >> 8 & 0xFF) - result.Now[i * 3 + 1]) * factor;
                var b = result.Now[i * 3 + 2] += ((t & 0xFF) - result.Now[i * 3 + 2]) * factor;
                cells[i] = ToByte(r) << 16 | ToByte(g) << 8 | ToByte(b);
            }
            // An unchanged grid hands back the same ScreenPicture instance instead of a new one.
            if (result.Picture == null || !result.Picture.SameCells(result.Cols, result.Rows, cells))
            {
                result.Picture = new ScreenPicture(result.Cols, result.Rows, cells);
            }
            return result.Picture;
        }
    }

    /// <summary>What the screen's capture is doing now; idle when it has no worker.</summary>
    public static ScreenCaptureState StateOf(string display)
    {
        lock (s_gate)
        {
            return s_workers.TryGetValue(display ?? string.Empty, out var worker) ? worker.State : ScreenCaptureState.Idle;
        }
    }

    private static ScreenCaptureWorker WorkerFor(string display)
    {
        // Tests can block capture entirely unless they supply a grabber.
        if (OffLimitsForTest && GrabberSeam == null) return null;
        if (!s_workers.TryGetValue(display, out var worker))
        {
            worker = new ScreenCaptureWorker(
                display,
                GrabberSeam ?? MakeGrabber,
                () => Now,
                Retire,
                CanReadAgain);
            s_workers[display] = worker;
            // Tests can take over starting so no capture thread runs.
            if (StartSeam != null)
            {
                StartSeam(worker);
            }
            else
            {
                worker.Start();
            }
        }
        // Done under s_gate, so it cannot interleave with Retire's idle check.
        worker.Touch();
        return worker;
    }

    /// <summary>
    /// Removes the worker only while it is still idle. The lock keeps this from
    /// racing the `Touch` that `WorkerFor` gives it under the same lock.
    /// </summary>
    private static bool Retire(ScreenCaptureWorker worker)
    {
        lock (s_gate)
        {
            if (!worker.IsIdle) return false;
            // A newer worker stored under the same name is left in place. Retiring still succeeds
            // when this one is no longer listed.
            if (s_workers.TryGetValue(worker.Display, out var seen) && ReferenceEquals(seen, worker))
            {
                s_workers.Remove(worker.Display);
            }
            return true;
        }
    }

    /// <summary>True once the screen shows again with an output that will open, which is when a grab that was waiting or came up unsupported is owed another read.</summary>
    private static bool CanReadAgain(string display)
    {
        // The attached check runs first, so the DXGI lookup in Resolves is skipped for a screen
        // Windows does not list.
        if (!(ListedSeam ?? ScreenDxgi.IsAttached)(display)) return false;
        return (ResolvesSeam ?? ScreenDxgi.Resolves)(display);
    }

    // Desktop Duplication first, Windows.Graphics.Capture only where the copy
    // path is refused.
    private static IScreenGrabber MakeGrabber(string display) =>
        FirstThatRuns(display,
            d => new DesktopDuplicationGrabber(d),
            d => new WindowsCaptureGrabber(d));

    /// <summary>
    /// The grab the device gets: `first`, and `second` only where `first` is refused
    /// outright. A grab that is still waiting or comes up later is none of those.
    /// </summary>
    internal static IScreenGrabber FirstThatRuns(string display,
        Func<string, IScreenGrabber> first, Func<string, IScreenGrabber> second)
    {
        try
        {
            // Only ScreenGrabberUnavailable leads to `second`; ScreenGrabberWaiting and any other
            // exception reach the caller.
            return first(display);
        }
        catch (ScreenGrabberUnavailable e)
        {
            SdlDiagLog.WriteLine("SCREEN Desktop Duplication is unavailable: " + e.Message);
            return second(display);
        }
    }

    private static int Pick(ScreenFrame frame, in ResultKey key)
    {
        var area = key.Area;
        // Every method other than MostCommon averages.
        return key.Method switch
        {
            ScreenColorMethod.MostCommon => ScreenColorMath.MostCommon(frame, in area),
            _ => ScreenColorMath.Average(frame, in area),
        };
    }

    /// <summary>
    /// Saturation is applied before dimming.
    /// </summary>
    private static int Process(in ResultKey key, int rgb) =>
        ScreenColorMath.Dim(ScreenColorMath.Saturate(rgb, key.Saturation), key.Brightness);

    /// <summary>
    /// The crop as a grid of cells for the picture, each one the same pick and the
    /// same color curve as a whole-area read. Laid out so every cell covers whole
    /// screen pixels: a cell is never propped up from neighbours that do not exist,
    /// and two cells next to one another never show the same pixel.
    /// </summary>
    private static void Crop(ScreenFrame frame, in ResultKey key,
        out int cols, out int rows, out int[] cells)
    {
        var crop = key.Area;
        ScreenColorMath.CellRange(frame, in crop, out var left, out var top, out var right, out var bottom);
        var width = right - left;
        var height = bottom - top;
        // Columns and rows are capped by the pixel range, so a cell never covers less than one
        // pixel. A 10-pixel-wide range gives 10 columns; an empty range gives no cells.
        cols = Math.Min(width, PictureMaxCols);
        rows = Math.Min(height, PictureMaxRows);
        cells = new int[cols * rows];
        for (var row = 0; row < rows; row++)
        {
            for (var col = 0; col < cols; col++)
            {
                // Integer division makes each cell's right edge the next cell's left edge. For a
                // 50-pixel width and 32 columns, column 0 covers pixels 0 to 1 and column 1 covers
                // 1 to 3, with no gap or overlap.
                var l = left + col * width / cols;
                var r = left + (col + 1) * width / cols;
                var t = top + row * height / rows;
                var b = top + (row + 1) * height / rows;
                // Pixel edges go back to fractions of the frame, the form Pick expects.
                var area = new ScreenRect(
                    (float)l / frame.Cols, (float)t / frame.Rows, (float)r / frame.Cols, (float)b / frame.Rows);
                // Each cell keeps the config's method, saturation and brightness; only its area
                // changes.
                cells[row * cols + col] = Process(in key, Pick(frame, key with { Area = area }));
            }
        }
    }

    private sealed class ColorResult { public ScreenFrame? Frame; public bool HasColor; public int Target; public float R, G, B; public long LastMs; }
    private sealed class PictureResult { public ScreenFrame? Frame; public int Cols, Rows; public int[]? Target; public float[]? Now; public ScreenPicture? Picture; public long LastMs; }

    private static void Forget<T>(Dictionary<ResultKey, T> results, long now, Func<T, long> lastUsed)
    {
        if (results.Count == 0) return;
        // Keys are copied into a list first because the dictionary cannot change while it is being
        // enumerated.
        foreach (var k in results.Where(p => now - lastUsed(p.Value) > ForgetMs).Select(p => p.Key).ToList())
        {
            results.Remove(k);
        }
    }

    /// <summary>
    /// Rounds to the nearest value, then clamps, so easing overshoot cannot wrap past 0 or 255.
    /// </summary>
    private static byte ToByte(float value) => (byte)Math.Clamp((int)MathF.Round(value), 0, 255);

    internal static void ResetForTest()
    {
        lock (s_gate)
        {
            s_workers.Clear();
            s_colors.Clear();
            s_pictures.Clear();
        }
    }

    /// <summary>The worker a display has right now, or null. Only the tests look at one.</summary>
    internal static ScreenCaptureWorker WorkerForTest(string display)
    {
        lock (s_gate)
        {
            return s_workers.TryGetValue(display ?? string.Empty, out var worker) ? worker : null;
        }
    }
}
