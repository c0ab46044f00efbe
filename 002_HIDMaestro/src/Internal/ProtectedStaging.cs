namespace HIDMaestro.Internal;

/// <summary>
/// The folder the driver payload is staged in before pnputil reads it: one subfolder per
/// payload under %ProgramData%\HIDMaestro\Staging, named by its manifest hash, so two
/// programs deploying the same build share one copy and never overwrite a copy in use.
/// </summary>
internal static class ProtectedStaging
{
    /// <summary>The staging root.</summary>
    internal static string Root => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "HIDMaestro", "Staging");

    /// <summary>The folder the last <see cref="Stage"/> of this process wrote, kept by the prune.</summary>
    private static string? s_current;

    /// <summary>Writes the payload into its folder (once per manifest) and returns the folder.</summary>
    internal static string Stage(IReadOnlyList<DriverBuilder.PayloadFile> files, string manifestHash)
    {
        string folder = Path.Combine(Root, manifestHash);
        Directory.CreateDirectory(folder);
        foreach (var file in files)
        {
            string target = Path.Combine(folder, file.FileName);
            if (File.Exists(target)) continue;
            using Stream source = typeof(ProtectedStaging).Assembly.GetManifestResourceStream(file.Source)
                ?? throw new InvalidOperationException("The embedded " + file.Source + " is missing from HIDMaestro.Core.dll.");
            string partial = target + ".partial";
            using (var output = File.Create(partial))
                source.CopyTo(output);
            File.Move(partial, target, true);
        }
        s_current = folder;
        return folder;
    }

    /// <summary>Deletes every staged payload but the one this process staged last.</summary>
    internal static void PruneOldVersions()
    {
        if (!Directory.Exists(Root)) return;
        foreach (string dir in Directory.EnumerateDirectories(Root))
        {
            if (string.Equals(dir, s_current, StringComparison.OrdinalIgnoreCase)) continue;
            try { Directory.Delete(dir, true); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // A copy another program's pnputil still reads stays for the next prune.
            }
        }
    }
}
