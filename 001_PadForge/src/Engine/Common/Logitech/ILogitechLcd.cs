namespace PadForge.Engine.Common.Logitech;

/// <summary>
/// The Logitech LCD library as the keyboard screens drive it: one session for the console types in
/// use (1 monochrome, 2 colour, OR-ed), full-screen backgrounds, the console buttons and an update
/// pump. <see cref="LogitechLcdLibrary"/> is the library itself.
/// </summary>
internal interface ILogitechLcd
{
    /// <summary>Opens the session under <paramref name="friendlyName"/> for the given console types.</summary>
    bool Init(string friendlyName, int lcdType);

    /// <summary>Whether a console of one type is connected to the session.</summary>
    bool IsConnected(int lcdType);

    /// <summary>Whether a console button (one flag bit) is down.</summary>
    bool IsButtonPressed(int button);

    /// <summary>Pushes the session's content to the consoles.</summary>
    void Update();

    /// <summary>Sets the monochrome background: one byte per pixel, 160x43.</summary>
    bool MonoSetBackground(byte[] monoBitmap);

    /// <summary>Sets the colour background: 320x240 BGRA.</summary>
    bool ColorSetBackground(byte[] colorBitmap);

    /// <summary>Ends the session.</summary>
    void Shutdown();
}
