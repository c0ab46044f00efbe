using System;

namespace PadForge.Common.Input;

/// <summary>
/// Seam for the input library's direct device access so tests can prove that no
/// physical controller is read or written: with <see cref="OffLimitsForTest"/>
/// armed, device paths are refused before any Windows handle is opened.
/// </summary>
internal static class DirectDeviceAccess
{
    /// <summary>
    /// Test-only. When armed, every library-initiated access to a physical device
    /// is refused as if the connection failed. Never set by production code.
    /// </summary>
    internal static bool OffLimitsForTest;

    /// <summary>
    /// The guard for a path about to be opened. True when access is off-limits and
    /// the path is a device path.
    /// </summary>
    internal static bool Refuses(string path)
    {
        // The flag is checked first, so paths are never inspected unless tests have armed it.
        return OffLimitsForTest && IsDevicePath(path);
    }

    /// <summary>True for any library-initiated input access while off-limits.</summary>
    internal static bool RefusesAll => OffLimitsForTest;

    /// <summary>
    /// True for paths under <c>\\?\</c> or <c>\\.\</c>, except named pipes, UNC paths
    /// and drive paths.
    /// </summary>
    internal static bool IsDevicePath(string path)
    {
        // A bare four-character prefix such as \\?\ names nothing, so at least one character must
        // follow it.
        if (string.IsNullOrEmpty(path) || path.Length < 5)
        {
            return false;
        }

        if (!path.StartsWith(@"\\?\", StringComparison.Ordinal)
            && !path.StartsWith(@"\\.\", StringComparison.Ordinal))
        {
            return false;
        }

        // For example, \\.\pipe\x leaves "pipe\x" and \\?\C:\x leaves "C:\x", and both are
        // allowed. Anything else under either prefix is refused.
        string rest = path[4..];
        // Pipes are named-pipe endpoints (not device interfaces) and must keep
        // behaving normally while device access is off-limits.
        if (rest.StartsWith(@"pipe\", StringComparison.OrdinalIgnoreCase)
            || rest.StartsWith(@"UNC\", StringComparison.OrdinalIgnoreCase)
            || (rest.Length >= 2 && rest[1] == ':' && char.IsAsciiLetter(rest[0])))
        {
            return false;
        }

        return true;
    }
}
