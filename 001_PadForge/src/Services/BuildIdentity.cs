using System.Reflection;

namespace PadForge.Services;

/// <summary>The build's version as the About section shows it.</summary>
internal static class BuildIdentity
{
    /// <summary>The assembly's informational version without source metadata ("+hash"), else its version.</summary>
    internal static string Display { get; } = Read(typeof(BuildIdentity).Assembly);

    internal static string Read(Assembly assembly)
    {
        string? info = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        if (!string.IsNullOrEmpty(info))
        {
            int plus = info.IndexOf('+');
            return plus >= 0 ? info[..plus] : info;
        }
        return assembly.GetName().Version?.ToString() ?? string.Empty;
    }
}
