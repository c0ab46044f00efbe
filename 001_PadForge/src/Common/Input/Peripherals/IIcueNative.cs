using System.Collections.Generic;

namespace PadForge.Common.Input.Peripherals;

/// <summary>The Corsair iCUE SDK library.</summary>
internal interface IIcueNative
{
    /// <summary>The session state the SDK last reported.</summary>
    int State { get; }

    bool TryLoad(out string detail);

    int Connect();

    int GetDevices(int typeMask, out IReadOnlyList<IcueDeviceInfo> devices);

    int GetLedPositions(string deviceId, out IReadOnlyList<IcueLedPosition> leds);

    int RequestControl(string deviceId, int accessLevel);

    int SetLedColors(string deviceId, IcueLedColor[] colors);

    int Disconnect();

    void Unload();
}
