/*
 * Holds one fixed GUID for each kind of input object: the axes, sliders, buttons and POV hats,
 * built once as static readonly fields.
 */
namespace PadForge.Engine;

/// <summary>The DirectInput object-type GUIDs a <see cref="DeviceObjectItem"/> names its kind by.</summary>
public static class ObjectGuid
{
    /// <summary>
    /// Guid is a value type, so comparing one of these fields with == tests the GUID's value, not a
    /// reference.
    /// </summary>
    public static readonly Guid XAxis = new("a36d02e0-c9f3-11cf-bfc7-444553540000");
    public static readonly Guid YAxis = new("a36d02e1-c9f3-11cf-bfc7-444553540000");
    public static readonly Guid ZAxis = new("a36d02e2-c9f3-11cf-bfc7-444553540000");
    public static readonly Guid RxAxis = new("a36d02f4-c9f3-11cf-bfc7-444553540000");
    public static readonly Guid RyAxis = new("a36d02f5-c9f3-11cf-bfc7-444553540000");
    public static readonly Guid RzAxis = new("a36d02e3-c9f3-11cf-bfc7-444553540000");
    public static readonly Guid Slider = new("a36d02e4-c9f3-11cf-bfc7-444553540000");
    public static readonly Guid Button = new("a36d02f0-c9f3-11cf-bfc7-444553540000");
    public static readonly Guid PovController = new("a36d02f2-c9f3-11cf-bfc7-444553540000");
}
