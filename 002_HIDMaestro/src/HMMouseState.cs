namespace HIDMaestro;

/// <summary>
/// One mouse frame: the held buttons and the motion since the last frame. Motion past what one
/// report holds goes out in further reports.
/// </summary>
public struct HMMouseState
{
    public HMMouseButtons Buttons;
    public int X;
    public int Y;
    public int Wheel;
    public int Pan;
}
