namespace PadForge.Resources.Strings;

public partial class Strings
{
    /// <summary>The status line of the starter-profile entry, whose gallery is not built.</summary>
    public string Status_StartersUnavailable => Get("Status_StartersUnavailable");

    /// <summary>The status line of the Workshop and community entries, whose service is not built.</summary>
    public string Status_WorkshopUnavailable => Get("Status_WorkshopUnavailable");
}
