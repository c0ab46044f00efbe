namespace PadForge.Common.Input.OnScreenKeyboard;

/// <summary>Which controller family's button glyphs the keyboard's hints show.</summary>
public enum OskFamily
{
    Xbox,
    PlayStation,
    Nintendo,
    GameCube,
}
