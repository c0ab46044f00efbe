using System;
using System.IO;

namespace PadForge.Services;

/// <summary>
/// The state an update leaves beside the program while it is being installed.
/// </summary>
internal static class UpdateService
{
    /// <summary>The staged program an update writes beside the running one until it is swapped in.</summary>
    internal static string StagedPath(string exePath) => exePath + ".update";

    /// <summary>Whether an update is being installed over this program.</summary>
    internal static bool IsUpdateInProgress(string exePath)
    {
        if (string.IsNullOrEmpty(exePath)) return false;
        try { return File.Exists(StagedPath(exePath)); }
        catch (IOException) { return false; }
        catch (UnauthorizedAccessException) { return false; }
    }
}
