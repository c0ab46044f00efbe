using PadForge.Engine.Data;

namespace PadForge.Common.Input;

/// <summary>
/// The steering-rotation limits for supported wheel families, and whether a
/// range is sent to the wheel at all.
/// </summary>
internal static class WheelRangeLimits
{
    /// <summary>Absolute limits for any wheel's rotation range.</summary>
    public const int AnyMin = 40;
    public const int AnyMax = 2520;

    /// <summary>
    /// Whether a range is written to the wheel: true unless
    /// RotationRangeEnabled is "0".
    /// </summary>
    public static bool SendsRange(PadSetting? ps) => ps?.RotationRangeEnabled != "0";

    /// <summary>
    /// The family's limits, or null for a device from no known wheel family.
    /// </summary>
    public static (int Min, int Max)? For(ushort vendorId, ushort productId)
    {
        // Families are tried in this order, and the first match decides the limits.
        if (LogitechRawHidWriter.IsLogitechWheel(vendorId, productId))
            return LogitechRawHidWriter.RangeLimits(productId);
        if (FanatecRawHidWriter.IsFanatecWheel(vendorId, productId))
            return FanatecRawHidWriter.RangeLimits(productId);
        if (ThrustmasterRawHidWriter.IsThrustmasterWheel(vendorId, productId))
            return ThrustmasterRawHidWriter.RangeLimits(productId);
        return null;
    }
}
