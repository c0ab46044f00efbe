using System.Globalization;
using PadForge;
using PadForge.Common;
using PadForge.Services;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PadForge.Common.Input.KeyboardScreens;

/// <summary>
/// Draws keyboard screen content into a raw 4-bytes-per-pixel BGRA buffer: large bold text (hard-edged
/// on mono screens), a stored picture centered and scaled down to fit (never up) or cropped to a pan
/// window, or one flat color (ordered-dithered on mono screens).
/// </summary>
internal static class KeyboardScreenRenderer
{
    /// <summary>No stored picture is decoded above this many pixels on a side.</summary>
    public const int MaxPictureSide = 2048;

    /// <summary>4x4 Bayer matrix (0-15) behind <see cref="RenderColor"/>'s mono dither.</summary>
    private static readonly int[] Bayer4 =
    [
        0, 8, 2, 10,
        12, 4, 14, 6,
        3, 11, 1, 9,
        15, 7, 13, 5,
    ];

    /// <summary>Renders <paramref name="text"/> with the largest bold size that fits the screen.</summary>
    public static byte[] RenderText(string text, KeyboardScreenKind kind)
    {
        (int width, int height) = KeyboardScreenFormats.SizeOf(kind);
        bool mono = KeyboardScreenFormats.IsMonochrome(kind);
        // Whitespace-only text draws only the background.
        text = (text ?? string.Empty).Trim();

        // Mono renders are black text on white; color screens get white text on black.
        Brush fill = mono ? Brushes.Black : Brushes.White;
        Typeface typeface = new(new FontFamily("Segoe UI"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);
        // A 320-wide color screen gets a 16 px margin, never less than 4. Mono screens use every
        // pixel.
        int margin = mono ? 0 : Math.Max(4, width / 20);
        double maxWidth = width - margin * 2;
        double maxHeight = height - margin * 2;
        FormattedText? layout = null;

        // Sizes step down by one from the full usable height. If nothing fits by size 6, the
        // size-6 probe is drawn anyway. If maxHeight is under 6, the loop never runs and only the
        // background is drawn.
        for (double fontSize = maxHeight; fontSize >= 6; fontSize -= 1)
        {
            FormattedText probe = new(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                typeface, fontSize, fill, pixelsPerDip: 1)
            {
                MaxTextWidth = maxWidth,
                TextAlignment = TextAlignment.Center,
            };

            // Kept before the fit test so the last, smallest probe survives when none fits.
            layout = probe;

            // MinWidth, not Width: Width reports the constraint, so a long word's hard break is
            // refused here.
            if (probe.MinWidth <= maxWidth && probe.Height <= maxHeight)
                break;
        }

        DrawingVisual visual = new();

        if (mono)
        {
            // Hard-edged text: no antialiasing grays for the mono threshold to split.
            TextOptions.SetTextRenderingMode(visual, TextRenderingMode.Aliased);
            // Display formatting snaps glyphs to whole pixels for the threshold.
            TextOptions.SetTextFormattingMode(visual, TextFormattingMode.Display);
            RenderOptions.SetEdgeMode(visual, EdgeMode.Aliased);
        }
        else
        {
            TextOptions.SetTextRenderingMode(visual, TextRenderingMode.Grayscale);
        }

        using (DrawingContext context = visual.RenderOpen())
        {
            context.DrawRectangle(mono ? Brushes.White : Brushes.Black, null, new Rect(0, 0, width, height));

            if (layout != null && text.Length > 0)
                context.DrawText(layout, new Point(margin,
                    margin + Math.Max(0, (maxHeight - layout.Height) / 2)));
        }

        return Pixels(visual, kind);
    }

    /// <summary>Decodes the stored asset for an overlay's <c>TextValue</c>, or null when there is none
    /// (or the file is gone since the key was mapped).</summary>
    public static BitmapSource? LoadPicture(string? storedPath)
    {
        if (string.IsNullOrWhiteSpace(storedPath))
            return null;

        // Only the listed exception types become "no picture"; any other still propagates.
        try
        {
            return BoundedBitmap.FromBytes(MenuIconResolver.ReadCapped(IconPackageManager.ResolvePath(storedPath)),
                MaxPictureSide, MaxPictureSide, false);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or NotSupportedException
                                      or ArgumentException or System.Security.SecurityException
                                      or OutOfMemoryException)
        {
            // A broken asset is just no picture.
            return null;
        }
    }

    /// <summary>How far a picture pans before its edge meets the screen edge: zero when it fits.</summary>
    public static (int X, int Y) PanLimits(BitmapSource? picture, KeyboardScreenKind kind)
    {
        (int width, int height) = KeyboardScreenFormats.SizeOf(kind);

        // A 500x200 picture on a 320x240 screen pans up to (180, 0).
        return picture == null
            ? (0, 0)
            : (Math.Max(0, picture.PixelWidth - width), Math.Max(0, picture.PixelHeight - height));
    }

    /// <summary>
    /// Crops the screen's window out of a picture at <paramref name="panX"/>/<paramref name="panY"/>:
    /// the top-left of the view, clamped onto the picture. Axes the picture fits are centered instead —
    /// there is nothing to pan there.
    /// </summary>
    public static byte[] RenderWindow(BitmapSource picture, KeyboardScreenKind kind, int panX, int panY)
    {
        (int width, int height) = KeyboardScreenFormats.SizeOf(kind);
        (int panLimitX, int panLimitY) = PanLimits(picture, kind);

        // Whole pixels on both origins, so the crop is not resampled.
        double left = picture.PixelWidth > width
            ? -Math.Clamp(panX, 0, panLimitX)
            : (width - picture.PixelWidth) / 2.0;
        // A taller picture is offset upward by the clamped pan. A shorter one is centered, e.g.
        // 200 rows on 240 start at 20.
        double top = picture.PixelHeight > height
            ? -Math.Clamp(panY, 0, panLimitY)
            : (height - picture.PixelHeight) / 2.0;

        // Centering an odd difference gives .5; rounding keeps the origin on whole pixels so
        // nothing is resampled.
        return Draw(picture, kind, new Rect(Math.Round(left), Math.Round(top),
            picture.PixelWidth, picture.PixelHeight));
    }

    /// <summary>
    /// Scales the whole picture down to fit the screen (centered); pictures at or under the screen are
    /// drawn unscaled.
    /// </summary>
    public static byte[] RenderFitted(BitmapSource picture, KeyboardScreenKind kind)
    {
        (int width, int height) = KeyboardScreenFormats.SizeOf(kind);
        // Capped at 1 so small pictures are never enlarged. 640x480 on 320x240 gives 0.5; 100x50
        // gives 1.
        double scale = Math.Min(1d, Math.Min((double)width / picture.PixelWidth,
            (double)height / picture.PixelHeight));
        double outWidth = picture.PixelWidth * scale;
        double outHeight = picture.PixelHeight * scale;

        return Draw(picture, kind,
            new Rect((width - outWidth) / 2, (height - outHeight) / 2, outWidth, outHeight));
    }

    /// <summary>Renders <paramref name="picture"/> at <paramref name="at"/> over the screen-sized back.</summary>
    private static byte[] Draw(BitmapSource picture, KeyboardScreenKind kind, Rect at)
    {
        (int width, int height) = KeyboardScreenFormats.SizeOf(kind);
        bool mono = KeyboardScreenFormats.IsMonochrome(kind);
        DrawingVisual visual = new();

        // A smooth sampler for downscaled pictures; at 1:1 there is nothing to filter.
        RenderOptions.SetBitmapScalingMode(visual, BitmapScalingMode.HighQuality);

        using (DrawingContext context = visual.RenderOpen())
        {
            // White behind mono pictures so letterbox bars threshold to white, matching
            // RenderText's back.
            context.DrawRectangle(mono ? Brushes.White : Brushes.Black, null, new Rect(0, 0, width, height));
            context.DrawImage(picture, at);
        }

        return Pixels(visual, kind);
    }

    /// <summary>A solid RGB frame: mono by ordered-dithered BT.601 luma, color as straight BGRA.</summary>
    public static byte[] RenderColor(byte r, byte g, byte b, KeyboardScreenKind kind)
    {
        (int width, int height) = KeyboardScreenFormats.SizeOf(kind);
        byte[] bgra = new byte[width * height * 4];
        bool mono = KeyboardScreenFormats.IsMonochrome(kind);
        // BT.601 weights in thousandths with integer division; pure red 255 gives luma 76.
        int luma = (r * 299 + g * 587 + b * 114) / 1000;

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int i = (y * width + x) * 4;

                if (mono)
                {
                    // Ordered dither: a luma at or under the pixel's threshold turns black.
                    byte value = luma <= Bayer4[((y & 3) * 4) + (x & 3)] * 16 + 8
                        ? (byte)0 : (byte)0xFF;
                    bgra[i] = value;
                    bgra[i + 1] = value;
                    bgra[i + 2] = value;
                }
                else
                {
                    bgra[i] = b;
                    bgra[i + 1] = g;
                    bgra[i + 2] = r;
                }

                // Alpha is always opaque on both paths.
                bgra[i + 3] = 0xFF;
            }
        }

        return bgra;
    }

    /// <summary>Renders a visual to the screen's BGRA buffer, thresholded to black and white on mono
    /// screens.</summary>
    private static byte[] Pixels(Visual visual, KeyboardScreenKind kind)
    {
        (int width, int height) = KeyboardScreenFormats.SizeOf(kind);
        // RenderTargetBitmap renders only premultiplied Pbgra32, so the result is converted to
        // straight Bgra32 below.
        RenderTargetBitmap target = new(width, height, 96, 96, PixelFormats.Pbgra32);

        target.Render(visual);

        FormatConvertedBitmap converted = new(target, PixelFormats.Bgra32, null, 0);
        byte[] bgra = new byte[width * height * 4];

        // Stride is one row of 4-byte pixels.
        converted.CopyPixels(bgra, width * 4, 0);

        if (KeyboardScreenFormats.IsMonochrome(kind))
        {
            // Dark pixels go black, the rest white.
            for (int i = 0; i < width * height; i++)
            {
                byte value = KeyboardScreenFormats.IsDark(bgra, i) ? (byte)0x00 : (byte)0xFF;
                int p = i * 4;
                bgra[p] = value;
                bgra[p + 1] = value;
                bgra[p + 2] = value;
                bgra[p + 3] = 0xFF;
            }
        }
        else
        {
            // Color pixels stay opaque.
            for (int i = 0; i < width * height; i++)
                bgra[i * 4 + 3] = 0xFF;
        }

        return bgra;
    }

    /// <summary>A frozen <see cref="BitmapSource"/> of a screen's BGRA buffer: mono dark pixels show dark
    /// green on a pale green back.</summary>
    public static BitmapSource ToBitmap(byte[] bgra, KeyboardScreenKind kind)
    {
        (int width, int height) = KeyboardScreenFormats.SizeOf(kind);
        byte[] buffer = new byte[width * height * 4];
        // A null or wrong-sized buffer previews blank: the pale back on mono, black on color.
        bool valid = bgra != null && bgra.Length == buffer.Length;
        bool mono = KeyboardScreenFormats.IsMonochrome(kind);

        for (int p = 0; p < width * height; p++)
        {
            int o = p * 4;

            if (mono)
            {
                bool lit = valid && KeyboardScreenFormats.IsDark(bgra, p);
                // Preview tints only; the hardware buffer stays black and white.
                buffer[o] = lit ? (byte)28 : (byte)180;
                buffer[o + 1] = lit ? (byte)42 : (byte)208;
                buffer[o + 2] = lit ? (byte)31 : (byte)191;
            }
            else if (valid)
            {
                buffer[o] = bgra[o];
                buffer[o + 1] = bgra[o + 1];
                buffer[o + 2] = bgra[o + 2];
            }

            buffer[o + 3] = 0xFF;
        }

        BitmapSource source = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null,
            buffer, width * 4);
        // Frozen so the bitmap can be handed to and read from other threads.
        source.Freeze();
        return source;
    }
}
