namespace PadForge.Engine;

/// <summary>
/// A controller's state in its own HID layout, for controllers read raw: signed axes, point-of-view hats
/// in hundredths of a degree (-1 centred) and buttons by their raw index.
/// </summary>
public struct RawHidState
{
    public short[] Axes;
    public int[] Povs;
    public bool[] Buttons;

    /// <summary>False for an index the state has no button for.</summary>
    public readonly bool IsButtonPressed(int index) =>
        Buttons != null && index >= 0 && index < Buttons.Length && Buttons[index];
}
