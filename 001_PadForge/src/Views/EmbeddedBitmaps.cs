using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Media.Imaging;

namespace PadForge.Views;

/// <summary>
/// Reads an image out of the assembly's compiled WPF resources
/// (<c>&lt;AssemblyName&gt;.g.resources</c>) and caches the result per path.
///
/// <para>
/// Resource names are stored <c>/</c>-separated and lowercased, so the
/// requested path is normalised the same way before the lookup.
/// </para>
/// </summary>
internal static class EmbeddedBitmaps
{
    /// <summary>
    /// Keys compare case-insensitively and null results are stored too, so a missing resource is
    /// looked up only once per path.
    /// </summary>
    private static readonly ConcurrentDictionary<string, BitmapImage?> s_cache =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Loads the named embedded resource as a frozen <see cref="BitmapImage"/>,
    /// or <c>null</c> when no resource has that name.
    /// </summary>
    internal static BitmapImage? Load(string resourcePath)
    {
        if (resourcePath is null)
            return null;

        if (s_cache.TryGetValue(resourcePath, out BitmapImage? cached))
            return cached;

        BitmapImage? bitmap = LoadUncached(resourcePath);
        // Concurrent misses may load twice; the later write wins, and freezing makes either image
        // shareable across threads.
        s_cache[resourcePath] = bitmap;
        return bitmap;
    }

    private static BitmapImage? LoadUncached(string resourcePath)
    {
        Assembly assembly = Assembly.GetExecutingAssembly();

        // "<AssemblyName>.g.resources" &mdash; the store WPF compiles Resource items into.
        var rm = new ResourceManager(assembly.GetName().Name + ".g", assembly);
        using UnmanagedMemoryStream? stream = rm.GetStream(
            resourcePath.Replace('\\', '/').ToLowerInvariant());

        return stream is null ? null : FromStream(stream);
    }

    private static BitmapImage FromStream(Stream stream)
    {
        var image = new BitmapImage();
        image.BeginInit();
        image.StreamSource = stream;
        // OnLoad decodes the whole stream inside EndInit; the using in LoadUncached disposes it as
        // soon as this returns.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.EndInit();
        image.Freeze();
        return image;
    }
}
