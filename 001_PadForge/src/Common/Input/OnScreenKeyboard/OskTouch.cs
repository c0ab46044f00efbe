namespace PadForge.Common.Input.OnScreenKeyboard;

/// <summary>
/// One finger on a controller touch surface, in normalized surface coordinates.
/// </summary>
/// <remarks>
/// A record so that snapshots holding it compare by value.
/// </remarks>
/// <param name="Down">The finger is currently touching the surface.</param>
/// <param name="X">Horizontal position on the surface, 0 to 1, left to right.</param>
/// <param name="Y">Vertical position on the surface, 0 to 1, measured from the top.</param>
/// <param name="Click">The controller reported the surface as physically pressed.</param>
public readonly record struct OskTouch(bool Down, float X, float Y, bool Click);
