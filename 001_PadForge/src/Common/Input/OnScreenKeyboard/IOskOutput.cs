namespace PadForge.Common.Input.OnScreenKeyboard;

/// <summary>Where the on-screen keyboard's strokes go.</summary>
public interface IOskOutput
{
    /// <summary>Taps the key with this set-1 scan code (extended keys carry 0xE0 in the high byte),
    /// with the modifiers held around it.</summary>
    void TapKey(ushort scan, OskMods mods);

    /// <summary>Types text as characters, independent of the layout.</summary>
    void TypeText(string text);
}
