namespace PadForge.Common.Input.KeyboardScreens;

/// <summary>
/// What kind of screen a <see cref="KeyboardScreenInfo"/> is: a Logitech G15-family monochrome
/// panel, the G19's colour screen, the Arx Control page, a screen overlay, or the Mad Catz
/// S.T.R.I.K.E. 7's touch screen.
/// </summary>
internal enum KeyboardScreenKind
{
    Monochrome,
    Color,
    Arx,
    Overlay,
    Strike7,
}
