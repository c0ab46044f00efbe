using System;

namespace HIDMaestro;

/// <summary>A profile that cannot be used, with the place in its file that says why.</summary>
public sealed class HMProfileException : Exception
{
    /// <summary>The profile's id.</summary>
    public string ProfileId { get; }
    /// <summary>The file the profile was read from; null for a profile given as text.</summary>
    public string? File { get; }
    /// <summary>The JSON path of the defect.</summary>
    public string JsonPath { get; }
    /// <summary>The reason, without the path.</summary>
    public string Reason { get; }

    public HMProfileException(string profileId, string? file, string jsonPath, string reason, Exception? inner)
        : base($"Profile '{profileId}'{(file is null ? "" : $" ({file})")}: {jsonPath}: {reason}", inner)
    {
        ProfileId = profileId;
        File = file;
        JsonPath = jsonPath;
        Reason = reason;
    }
}

/// <summary>
/// A layout description breaks a rule. The message reads "layout/&lt;path&gt;: reason".
/// </summary>
public sealed class HMLayoutValidationException : Exception
{
    public HMLayoutValidationException(string message) : base(message) { }
}
