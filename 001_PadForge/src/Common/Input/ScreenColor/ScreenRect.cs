namespace PadForge.Common.Input.ScreenColor;

/// <summary>
/// A rectangle inside the sampled screen, in fractions of the whole screen. Pure data, so the
/// math behind it can be unit-tested without any D3D stack.
/// </summary>
internal readonly record struct ScreenRect(float Left, float Top, float Right, float Bottom);
