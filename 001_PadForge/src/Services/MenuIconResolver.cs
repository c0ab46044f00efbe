using System.IO;

namespace PadForge.Services;

/// <summary>
/// Reads the picture files menus and screens show.
/// </summary>
internal static class MenuIconResolver
{
    /// <summary>The largest picture file read; a bigger one is refused rather than decoded.</summary>
    internal const long MaxFileBytes = 16L * 1024 * 1024;

    /// <summary>The file's bytes; an <see cref="IOException"/> when it is larger than <see cref="MaxFileBytes"/>.</summary>
    internal static byte[] ReadCapped(string path)
    {
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        if (stream.Length > MaxFileBytes)
            throw new IOException($"{Path.GetFileName(path)} is larger than {MaxFileBytes} bytes.");
        var bytes = new byte[stream.Length];
        stream.ReadExactly(bytes);
        return bytes;
    }
}
