namespace PadForge.ViewModels;

/// <summary>
/// One selectable entry for the mic-LED "follow device" picker. <see cref="Id"/> is the value that gets
/// persisted. <see cref="Display"/> is the text the picker shows.
/// </summary>
public sealed class MicLedDeviceItem
{
    public string Id { get; }

    public string Display { get; }

    /// <summary>
    /// Neither argument is checked, so null or empty values are stored as passed.
    /// </summary>
    public MicLedDeviceItem(string id, string display)
    {
        Id = id;
        Display = display;
    }
}
