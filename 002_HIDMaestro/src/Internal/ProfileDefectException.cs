using System;

namespace HIDMaestro.Internal;

/// <summary>
/// A profile defect.
/// </summary>
internal sealed class ProfileDefectException : InvalidOperationException
{
    /// <summary>The profile field the defect is in.</summary>
    public string JsonPath { get; }

    /// <summary>The stated reason for the defect, without the path prefix.</summary>
    public string Reason { get; }

    /// <summary>
    /// The message joins path and reason. For example, "$.ports" and "too long" give "$.ports: too
    /// long".
    /// </summary>
    public ProfileDefectException(string jsonPath, string reason) : base(jsonPath + ": " + reason)
    {
        JsonPath = jsonPath;
        Reason = reason;
    }
}
