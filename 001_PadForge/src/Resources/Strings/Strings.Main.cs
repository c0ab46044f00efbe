namespace PadForge.Resources.Strings;

public partial class Strings
{
    /// <summary>The status line of the starter-profile entry, whose gallery is not built.</summary>
    public string Status_StartersUnavailable => Get("Status_StartersUnavailable");

    /// <summary>The status line of the Workshop and community entries, whose service is not built.</summary>
    public string Status_WorkshopUnavailable => Get("Status_WorkshopUnavailable");

    /// <summary>The Settings page's choice of the pad pages' 2D controller picture.</summary>
    public string Settings_Use2DControllerView => Get("Settings_Use2DControllerView");
}
