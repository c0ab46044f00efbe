namespace PadForge.Engine.Common.ForceDimension;

/// <summary>
/// The Force Dimension haptic API (dhd) as the Falcon row calls it, one device by its id. Calls
/// return a negative number on failure, as the SDK does; <see cref="LastErrorText"/> says why.
/// </summary>
public interface IFalconLink
{
    /// <summary>How many devices the SDK finds on the system.</summary>
    int DeviceCount();

    /// <summary>Opens the device at <paramref name="index"/> among the SDK's devices; its id.</summary>
    int Open(int index);

    /// <summary>The device's serial number.</summary>
    int GetSerialNumber(int id, out ushort serial);

    /// <summary>The handle's position, metres.</summary>
    int GetPosition(int id, ref double x, ref double y, ref double z);

    /// <summary>Applies a force, newtons.</summary>
    int SetForce(int id, double fx, double fy, double fz);

    int EnableForce(int id, bool on);
    int SetGravityCompensation(int id, bool on);

    /// <summary>Caps the force the device applies, newtons.</summary>
    int SetMaxForce(int id, double newtons);

    /// <summary>The gravity the compensation works against, m/s².</summary>
    int SetStandardGravity(int id, double gravity);

    /// <summary>One bit a button.</summary>
    uint ButtonMask(int id);

    /// <summary>The communication rate, kHz.</summary>
    double ComFrequency(int id);

    int Close(int id);

    /// <summary>The SDK's text for the last error.</summary>
    string LastErrorText();
}
