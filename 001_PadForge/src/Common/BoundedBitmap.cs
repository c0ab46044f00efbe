using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace PadForge.Common;

/// <summary>
/// Decodes an image that will go on screen into a <see cref="BitmapSource"/>, sized and frozen
/// so that it can be built on a background thread.
/// </summary>
internal static class BoundedBitmap
{
    /// <summary>
    /// Decodes image bytes no larger than <paramref name="maxWidth"/> × <paramref name="maxHeight"/>
    /// (scaling up when the image is smaller, unless <paramref name="scaleUp"/> is false).
    /// Returns null when the bytes cannot be decoded.
    ///
    /// The pixels are copied into a new <see cref="BitmapSource"/> and the result is frozen,
    /// so it can be used from any thread.
    /// </summary>
    internal static BitmapSource? FromBytes(byte[] bytes, int maxWidth, int maxHeight, bool scaleUp = true)
    {
        if (bytes is null || bytes.Length == 0 || maxWidth <= 0 || maxHeight <= 0)
            return null;

        try
        {
            long nativeWidth;
            long nativeHeight;

            // Reads the native size first.
            using (var stream = new MemoryStream(bytes, writable: false))
            {
                // DelayCreation reads the header for the size without decoding pixels.
                var sizeDecoder = BitmapDecoder.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);

                if (sizeDecoder.Frames.Count == 0)
                    return null;

                nativeWidth = sizeDecoder.Frames[0].PixelWidth;
                nativeHeight = sizeDecoder.Frames[0].PixelHeight;
            }

            // A zero side would divide by zero in the scaling below.
            if (nativeWidth <= 0 || nativeHeight <= 0)
                return null;

            // Without scaling up, an image that already fits keeps its native size.
            if (!scaleUp && nativeWidth <= maxWidth && nativeHeight <= maxHeight)
            {
                maxWidth = (int)nativeWidth;
                maxHeight = (int)nativeHeight;
            }

            // Constrain the longer dimension to the bound so the other one follows
            // the image's own aspect ratio.
            long width;
            long height;

            // Compares the two aspect ratios by cross-multiplying in long, which avoids both
            // division and int overflow. For 400×200 into 100×100, 20000 is not above 40000, so
            // width is 100 and height is 200×100/400 = 50.
            if (nativeHeight * maxWidth > nativeWidth * maxHeight)
            {
                height = maxHeight;
                width = Math.Max(1, nativeWidth * maxHeight / nativeHeight);
            }
            else
            {
                width = maxWidth;
                // Math.Max keeps very thin images at least one pixel: 10000×1 into 100×100 would
                // otherwise get height 0.
                height = Math.Max(1, nativeHeight * maxWidth / nativeWidth);
            }

            var decoded = new BitmapImage();

            using (var stream = new MemoryStream(bytes, writable: false))
            {
                decoded.BeginInit();
                decoded.StreamSource = stream;
                // OnLoad reads all pixels during EndInit, so the stream can be disposed right
                // after.
                decoded.CacheOption = BitmapCacheOption.OnLoad;
                // Both decode sizes come from the computed pair, which already keeps the aspect
                // ratio.
                decoded.DecodePixelWidth = (int)width;
                decoded.DecodePixelHeight = (int)height;
                decoded.EndInit();
            }

            // Copied into an unbound BitmapSource.
            int stride = (decoded.PixelWidth * decoded.Format.BitsPerPixel + 7) / 8;
            // Stride rounds bits up to whole bytes: 100 pixels give 400 at 32 bpp and 13 at 1 bpp.
            // The long cast keeps stride × height from overflowing int.
            var pixels = new byte[(long)stride * decoded.PixelHeight];
            decoded.CopyPixels(pixels, stride, 0);

            var bitmap = BitmapSource.Create(
                decoded.PixelWidth,
                decoded.PixelHeight,
                decoded.DpiX,
                decoded.DpiY,
                decoded.Format,
                decoded.Palette,
                pixels,
                stride);

            // Freezing is what lets the result be handed to the interface thread.
            bitmap.Freeze();
            return bitmap;
        }
        catch (Exception exception) when (
#pragma warning disable CA1031 // A bad image must not stop the others loading.
            exception is IOException or NotSupportedException or ArgumentException or InvalidOperationException
            or FileFormatException or OverflowException or OutOfMemoryException or ExternalException)
#pragma warning restore CA1031
        {
            // Every listed failure returns null, the same as undecodable bytes.
            return null;
        }
    }
}
