namespace PadForge.Common;

/// <summary>File-name patterns the window looks for when it lists or resolves files.</summary>
public static class ListFilter
{
    /// <summary>The Strike 7 display library.</summary>
    public const string Strike7LibraryFile = "*.dll";
}
