using System;
using System.IO;

namespace PadForge.Services;

/// <summary>
/// Paths of the files the settings point at (pictures, icon packages, vendor libraries). A file inside the
/// program's folder is stored relative to it, so a program folder that is moved keeps its files.
/// </summary>
internal static class IconPackageManager
{
    private static string BaseFolder => AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>The form a picked path is stored in: relative inside the program's folder, full elsewhere.</summary>
    internal static string MakeStoredPath(string path)
    {
        if (string.IsNullOrWhiteSpace(path)) return path;
        string full = Path.GetFullPath(path);
        string relative = Path.GetRelativePath(BaseFolder, full);
        return relative.StartsWith("..", StringComparison.Ordinal) || Path.IsPathRooted(relative) ? full : relative;
    }

    /// <summary>The full path of a stored path.</summary>
    internal static string ResolvePath(string storedPath)
    {
        if (string.IsNullOrWhiteSpace(storedPath) || Path.IsPathRooted(storedPath)) return storedPath;
        return Path.GetFullPath(Path.Combine(BaseFolder, storedPath));
    }
}
