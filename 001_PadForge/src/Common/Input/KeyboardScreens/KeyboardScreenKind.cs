namespace PadForge.Common.Input.KeyboardScreens;

/// <summary>The kinds of keyboard screen a picture is drawn for.</summary>
internal enum KeyboardScreenKind
{
    /// <summary>The 160x43 one-bit display (G15, G510, G13, Z-10).</summary>
    Monochrome,

    /// <summary>The G19's 320x240 colour display.</summary>
    Color,

    /// <summary>The Arx screen on a phone.</summary>
    Arx,

    /// <summary>The on-screen overlay drawn in place of a hardware screen.</summary>
    Overlay,

    /// <summary>The Strike 7's touch screen.</summary>
    Strike7,
}
