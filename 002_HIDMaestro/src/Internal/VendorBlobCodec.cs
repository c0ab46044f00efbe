namespace HIDMaestro.Internal;

/// <summary>
/// The codec of a profile's vendor report fields: encodes a gamepad state into the input
/// report's field bytes and named values into an output report.
/// </summary>
internal static class VendorBlobCodec
{
    /// <summary>
    /// The D-pad as four directions, from the state's hat: a diagonal holds both of its
    /// directions, and any value outside the eight directions holds none.
    /// </summary>
    public static void ResolveDpad(in HMGamepadState st, out bool up, out bool down, out bool left, out bool right)
    {
        HMHat h = st.Hat;
        up = h is HMHat.North or HMHat.NorthEast or HMHat.NorthWest;
        down = h is HMHat.South or HMHat.SouthEast or HMHat.SouthWest;
        left = h is HMHat.West or HMHat.NorthWest or HMHat.SouthWest;
        right = h is HMHat.East or HMHat.NorthEast or HMHat.SouthEast;
    }
}
