namespace PadForge.Engine;

/// <summary>
/// One axis of a condition effect (spring, damper, inertia, friction) as the game sent it; every value is
/// in ten-thousandths of full scale, as DirectInput and HID PID give them.
/// </summary>
public struct ConditionAxisData
{
    public int Offset;
    public int DeadBand;
    public int PositiveCoefficient;
    public int NegativeCoefficient;
    public int PositiveSaturation;
    public int NegativeSaturation;
}
