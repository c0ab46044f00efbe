namespace HIDMaestro;

/// <summary>Why a file took no part, or only part, in a profile load.</summary>
public enum HMProfileLoadIssueKind
{
    /// <summary>The file was refused: its profile is not loaded.</summary>
    Refused,
    /// <summary>The profile is loaded, but a device model it names does not fit it.</summary>
    ModelProblem,
    /// <summary>The file has no id, so it is not a profile.</summary>
    NotAProfile,
}

/// <summary>
/// One file of a profile load that could not take part as it stands: the file, the profile id
/// when one was read, where in the file (a JSON path) and why.
/// </summary>
public sealed record HMProfileLoadIssue(string File, string? ProfileId, string Path, string Detail, HMProfileLoadIssueKind Kind)
{
    public override string ToString() => $"{File}: {Path}: {Detail}";
}
