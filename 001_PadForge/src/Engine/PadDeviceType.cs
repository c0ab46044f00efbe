namespace PadForge.Engine;

/// <summary>
/// Device types of PadForge's own rows. They continue the numbering of <see cref="SdlDeviceType"/>, so one
/// number tells every device's type and its glyph.
/// </summary>
public enum PadDeviceType
{
    GameController = 43,
    GameTelemetry = 44,
    /// <summary>The Twitch chat row (<c>TwitchChatDevice</c>).</summary>
    TwitchChat = 45,
}
