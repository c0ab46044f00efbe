namespace PadForge.Views;

/// <summary>
/// Folder picker: the system's folder dialog with the members the main window uses.
/// </summary>
public sealed class OpenFolderDialog
{
    /// <summary>The folder the dialog opens in.</summary>
    public string? InitialDirectory { get; set; }

    /// <summary>The dialog's title.</summary>
    public string? Title { get; set; }

    /// <summary>The chosen folder, once <see cref="ShowDialog"/> returned true.</summary>
    public string FolderName { get; private set; } = string.Empty;

    /// <summary>Shows the picker over <paramref name="owner"/>; true when a folder was chosen.</summary>
    public bool? ShowDialog(System.Windows.Window? owner)
    {
        var dialog = new Microsoft.Win32.OpenFolderDialog { Multiselect = false };
        if (!string.IsNullOrEmpty(InitialDirectory)) dialog.InitialDirectory = InitialDirectory;
        if (!string.IsNullOrEmpty(Title)) dialog.Title = Title;
        var result = owner is null ? dialog.ShowDialog() : dialog.ShowDialog(owner);
        if (result == true) FolderName = dialog.FolderName;
        return result;
    }
}
