namespace PadForge.Common.Input.KeyboardScreens;

/// <summary>
/// The keyboard screens the running <see cref="KeyboardScreenHost"/> last found, for readers outside
/// the host's worker. The host replaces the array whole and empties it when it stops.
/// </summary>
internal static class KeyboardScreensRuntime
{
    private static KeyboardScreenInfo[] s_screens = [];

    /// <summary>The last published listing; never null.</summary>
    public static KeyboardScreenInfo[] Screens
    {
        get => Volatile.Read(ref s_screens);
        set => Volatile.Write(ref s_screens, value ?? []);
    }
}
