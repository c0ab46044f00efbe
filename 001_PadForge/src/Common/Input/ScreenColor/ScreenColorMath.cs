using System;
using System.Runtime.InteropServices;
using PadForge.ViewModels;

namespace PadForge.Common.Input.ScreenColor;

/// <summary>
/// The pure math behind the screen-color lights effect, kept free of GDI, DXGI and the
/// emulation stack so it can be unit-tested on any platform.
/// </summary>
internal static class ScreenColorMath
{
    // Perceived-luminance weights used to find a color's own gray when changing its saturation.
    private const float RedWeight = 0.3086f;
    /// <summary>
    /// The three weights sum to 1.0, so a pure gray or white keeps its own level.
    /// </summary>
    private const float GreenWeight = 0.6094f;
    private const float BlueWeight = 0.082f;

    // Colors below this saturation are "neutral" (greys, whites, blacks) and all count in one
    // bucket per cell instead of one per hue; mixed in at a low weight so they only win when the
    // screen really is grey.
    private const float NeutralSaturation = 0.2f;
    private const float NeutralValue = 0.1f;
    private const float NeutralWeight = 0.05f;
    private const int HueBuckets = 12;

    /// <summary>Milliseconds per percent of the smoothing time constant.</summary>
    internal const float SmoothingMsPerPercent = 1f;

    /// <summary>The screen rectangle a color area occupies; <see cref="ScreenColorArea.Custom"/>
    /// uses the caller's percentages (a <paramref name="widthPercent"/> of 100 is the full
    /// screen), everything else its fixed fraction of the screen.</summary>
    public static ScreenRect RectOf(ScreenColorArea area, int leftPercent, int topPercent, int widthPercent, int heightPercent) => area switch
    {
        ScreenColorArea.TopLeft => new ScreenRect(0f, 0f, 1f / 3f, 1f / 3f),
        ScreenColorArea.Top => new ScreenRect(1f / 3f, 0f, 2f / 3f, 1f / 3f),
        ScreenColorArea.TopRight => new ScreenRect(2f / 3f, 0f, 1f, 1f / 3f),
        ScreenColorArea.Left => new ScreenRect(0f, 1f / 3f, 1f / 3f, 2f / 3f),
        ScreenColorArea.Center => new ScreenRect(1f / 3f, 1f / 3f, 2f / 3f, 2f / 3f),
        ScreenColorArea.Right => new ScreenRect(2f / 3f, 1f / 3f, 1f, 2f / 3f),
        ScreenColorArea.BottomLeft => new ScreenRect(0f, 2f / 3f, 1f / 3f, 1f),
        ScreenColorArea.Bottom => new ScreenRect(1f / 3f, 2f / 3f, 2f / 3f, 1f),
        ScreenColorArea.BottomRight => new ScreenRect(2f / 3f, 2f / 3f, 1f, 1f),
        ScreenColorArea.Custom => CustomRect(leftPercent, topPercent, widthPercent, heightPercent),
        _ => new ScreenRect(0f, 0f, 1f, 1f),
    };

    private static ScreenRect CustomRect(int leftPercent, int topPercent, int widthPercent, int heightPercent)
    {
        int left = Math.Clamp(leftPercent, 0, 99);
        int top = Math.Clamp(topPercent, 0, 99);
        // A zero or negative size counts as 1 percent, and the edge stops at 100, e.g. left 99
        // with width 50 gives right 100.
        int right = Math.Clamp(left + Math.Max(widthPercent, 1), left + 1, 100);
        int bottom = Math.Clamp(top + Math.Max(heightPercent, 1), top + 1, 100);
        return new ScreenRect(left / 100f, top / 100f, right / 100f, bottom / 100f);
    }

    /// <summary>The cell range [<paramref name="left"/>,<paramref name="right"/>) x
    /// [<paramref name="top"/>,<paramref name="bottom"/>) a rectangle covers, never empty even
    /// for a rectangle smaller than one cell. The small epsilons keep a rectangle on the
    /// thirds' boundaries (the fixed 3x3 areas) from bleeding into the neighboring cell row.</summary>
    public static void CellRange(ScreenFrame frame, in ScreenRect rect, out int left, out int top, out int right, out int bottom)
    {
        // The epsilons absorb float error on the thirds: (1/3)*3 can come out just under 1 and
        // floor to 0, and (2/3)*3 just over 2 and ceil to 3, pulling in a neighboring cell.
        left = Math.Clamp((int)MathF.Floor((rect.Left * frame.Cols) + 0.0001f), 0, frame.Cols - 1);
        top = Math.Clamp((int)MathF.Floor((rect.Top * frame.Rows) + 0.0001f), 0, frame.Rows - 1);
        // Clamping right to at least left + 1 (and bottom to top + 1) keeps the range at one cell
        // or more, so Average never divides by zero.
        right = Math.Clamp((int)MathF.Ceiling((rect.Right * frame.Cols) - 0.0001f), left + 1, frame.Cols);
        bottom = Math.Clamp((int)MathF.Ceiling((rect.Bottom * frame.Rows) - 0.0001f), top + 1, frame.Rows);
    }

    /// <summary>The plain average color over the cells a rectangle covers.</summary>
    public static int Average(ScreenFrame frame, in ScreenRect rect)
    {
        CellRange(frame, rect, out var left, out var top, out var right, out var bottom);
        long r = 0, g = 0, b = 0;
        for (int row = top; row < bottom; row++)
        for (int col = left; col < right; col++)
        {
            var cell = frame.Cells[(row * frame.Cols) + col];
            r += (cell >> 16) & 0xFF;
            g += (cell >> 8) & 0xFF;
            b += cell & 0xFF;
        }

        long count = (right - left) * (bottom - top);
        // Adding count / 2 rounds to nearest instead of truncating, e.g. a red sum of 5 over 2
        // cells gives 3.
        return Pack((int)((r + (count / 2)) / count), (int)((g + (count / 2)) / count), (int)((b + (count / 2)) / count));
    }

    /// <summary>The most common color: each cell votes for its hue bucket weighted by
    /// saturation x value, the winning bucket averages its own cells and gets returned as an
    /// averaged color. Neutral (grey/black/white) cells vote in a single shared bucket at a low
    /// weight, so a mostly-grey screen still reads grey but it loses to a real hue cluster even
    /// when the hue cluster is smaller in raw cell count.</summary>
    public static int MostCommon(ScreenFrame frame, in ScreenRect rect)
    {
        CellRange(frame, rect, out var left, out var top, out var right, out var bottom);
        // One slot per hue bucket plus a final slot at index HueBuckets for neutral cells.
        Span<float> winnerWeight = stackalloc float[HueBuckets + 1];
        Span<float> winnerR = stackalloc float[HueBuckets + 1];
        Span<float> winnerG = stackalloc float[HueBuckets + 1];
        Span<float> winnerB = stackalloc float[HueBuckets + 1];
        // Cleared explicitly so the sums start at zero even if locals are not zero-initialized.
        winnerWeight.Clear();
        winnerR.Clear();
        winnerG.Clear();
        winnerB.Clear();

        for (int row = top; row < bottom; row++)
        for (int col = left; col < right; col++)
        {
            var cell = frame.Cells[(row * frame.Cols) + col];
            int r = (cell >> 16) & 0xFF, g = (cell >> 8) & 0xFF, b = cell & 0xFF;
            int max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b));
            float value = max / 255f;
            float saturation = max == 0 ? 0f : (float)(max - min) / max;

            int bucket;
            float weight;
            // The value test catches near-blacks whose saturation is misleadingly high, e.g.
            // (20,0,0) has saturation 1 but value 0.078.
            if (saturation < NeutralSaturation || value < NeutralValue)
            {
                bucket = HueBuckets;
                weight = NeutralWeight;
            }
            else
            {
                // Division by max - min is safe here because saturation is at least 0.2, which
                // requires max > min.
                float hue = max == r
                    ? (float)(g - b) / (max - min)
                    : max == g
                        ? ((float)(b - r) / (max - min)) + 2f
                        : ((float)(r - g) / (max - min)) + 4f;
                if (hue < 0f) hue += 6f;
                // Hue is in sixths (0..6), so doubling gives twelve 30-degree buckets; the 0.25
                // shift centers bucket 0 on red, e.g. hue 5.75 gives (6.0 * 2) % 12 = bucket 0,
                // the same as hue 0.
                bucket = ((int)((hue + 0.25f) * 2f)) % HueBuckets;
                weight = saturation * value;
            }

            winnerWeight[bucket] += weight;
            winnerR[bucket] += r * weight;
            winnerG[bucket] += g * weight;
            winnerB[bucket] += b * weight;
        }

        int best = 0;
        // Ties keep the lower index, so the neutral bucket (last) must strictly outweigh every hue
        // bucket to win.
        for (int i = 1; i <= HueBuckets; i++) if (winnerWeight[i] > winnerWeight[best]) best = i;
        float total = winnerWeight[best];
        if (total <= 0f) return 0;
        return Pack(RoundByte(winnerR[best] / total), RoundByte(winnerG[best] / total), RoundByte(winnerB[best] / total));
    }

    /// <summary>Mixes a packed color toward its own perceived gray. <c>0</c> is pure grayscale,
    /// <c>50</c> washed out, <c>100</c> unchanged, above that more colorful than the source.</summary>
    public static int Saturate(int rgb, int percent)
    {
        if (percent == 100) return rgb & 0xFFFFFF;
        // Percents above 100 push channels away from gray and RoundByte clamps the result, e.g. r
        // 200, gray 100 at 150 gives 250.
        float weight = Math.Max(percent, 0) / 100f;
        float r = (rgb >> 16) & 0xFF, g = (rgb >> 8) & 0xFF, b = rgb & 0xFF;
        float gray = (RedWeight * r) + (GreenWeight * g) + (BlueWeight * b);
        return Pack(
            RoundByte(gray + (weight * (r - gray))),
            RoundByte(gray + (weight * (g - gray))),
            RoundByte(gray + (weight * (b - gray))));
    }

    /// <summary>Scales a packed color toward black: <c>100</c> unchanged, <c>0</c> black.</summary>
    public static int Dim(int rgb, int percent)
    {
        // Anything at or above 100 is left unchanged; negative percents give black.
        if (percent >= 100) return rgb & 0xFFFFFF;
        float factor = Math.Max(percent, 0) / 100f;
        return Pack(
            RoundByte((((rgb >> 16) & 0xFF) * factor)),
            RoundByte((((rgb >> 8) & 0xFF) * factor)),
            RoundByte(((rgb & 0xFF) * factor)));
    }

    /// <summary>The exponential-smoothing fraction to apply this tick: <c>0</c> right after a
    /// change, approaching <c>1</c> (snap to the target) the longer the value has been steady;
    /// a smoothing of <c>0</c> or less always returns <c>1</c> (always snap).</summary>
    public static float SmoothingStep(long elapsedMs, int smoothingPercent)
    {
        if (smoothingPercent <= 0) return 1f;
        if (elapsedMs <= 0) return 0f;
        // The time constant is smoothingPercent milliseconds, e.g. smoothing 100 and 100 ms
        // elapsed gives 1 - e^-1, about 0.63.
        return 1f - MathF.Exp(-elapsedMs / (smoothingPercent * SmoothingMsPerPercent));
    }

    /// <summary>A frame's cells re-laid-out into display orientation by undoing whatever the
    /// desktop is rotated by. <c>surface</c> holds the cells <c>(surfaceCols, surfaceRows)</c> in
    /// the surface's own coordinates; the rest of the frame reads in display coordinates (so
    /// <c>Left</c>/<c>Right</c> mean on-screen left/right regardless of the display's rotation).</summary>
    public static ScreenFrame Oriented(int surfaceCols, int surfaceRows, int[] surface, int dxgiRotation) => dxgiRotation switch
    {
        2 => RotateCells(surfaceCols, surfaceRows, surface, (row, col, cols, rows) => (col * cols) + (cols - row - 1), rows: surfaceCols, cols: surfaceRows),
        3 => RotateCells(surfaceCols, surfaceRows, surface, (row, col, cols, rows) => ((rows - row - 1) * cols) + (cols - col - 1), rows: surfaceRows, cols: surfaceCols),
        4 => RotateCells(surfaceCols, surfaceRows, surface, (row, col, cols, rows) => ((rows - col - 1) * cols) + row, rows: surfaceCols, cols: surfaceRows),
        _ => new ScreenFrame(surfaceCols, surfaceRows, surface),
    };

    private static ScreenFrame RotateCells(int surfaceCols, int surfaceRows, int[] surface, Func<int, int, int, int, int> placeOf, int rows, int cols)
    {
        // The length is unchanged, but for 90 and 270 degree rotations the row and column counts
        // swap.
        var oriented = new int[surface.Length];
        for (int row = 0; row < surfaceRows; row++)
        for (int col = 0; col < surfaceCols; col++)
            oriented[placeOf(row, col, cols, rows)] = surface[(row * surfaceCols) + col];
        return new ScreenFrame(cols, rows, oriented);
    }

    /// <summary>A linear-light scRGB color (where 1.0 = 80 nits), scaled so that
    /// <paramref name="sdrWhiteNits"/> becomes full white, converted to a packed gamma-encoded color.</summary>
    public static int ScRgbToRgb(float red, float green, float blue, float sdrWhiteNits)
    {
        // For example, an SDR white of 240 nits gives a factor of 1/3, so scRGB 3.0 reaches full
        // white; the lower bound of 1 avoids dividing by zero or a negative.
        float factor = 80f / Math.Max(sdrWhiteNits, 1f);
        return Pack(Encode(red * factor), Encode(green * factor), Encode(blue * factor));
    }

    private static int Encode(float linear)
    {
        // NaN fails both range comparisons, so it has to be caught explicitly before the power
        // curve.
        if (float.IsNaN(linear) || linear <= 0f) return 0;
        if (linear >= 1f) return 255;
        // The piecewise sRGB transfer curve: linear below the knee, a 1/2.4 power above it.
        float srgb = linear <= 0.0031308f ? 12.92f * linear : (1.055f * MathF.Pow(linear, 1f / 2.4f)) - 0.055f;
        return RoundByte(srgb * 255f);
    }

    private static int RoundByte(float value) => Math.Clamp((int)MathF.Round(value), 0, 255);

    /// <summary>
    /// Expects each channel already in 0..255; larger values would spill into the neighboring
    /// channel.
    /// </summary>
    private static int Pack(int r, int g, int b) => (r << 16) | (g << 8) | b;
}
