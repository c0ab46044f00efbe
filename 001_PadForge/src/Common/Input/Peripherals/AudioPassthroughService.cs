using System;
using Nefarius.Utilities.DeviceManagement.PnP;

namespace PadForge.Common.Input.Peripherals;

/// <summary>Finds which physical device a device interface belongs to.</summary>
internal static class AudioPassthroughService
{
    /// <summary>
    /// The container id of the device behind a device interface path (every function of one
    /// physical device shares it); empty when it cannot be read.
    /// </summary>
    internal static Guid DevicePathContainerId(string path)
    {
        if (string.IsNullOrEmpty(path) || !OperatingSystem.IsWindows() || RealHidAccess.Refused) return Guid.Empty;
        try
        {
            var device = PnPDevice.GetDeviceByInterfaceId(path, DeviceLocationFlags.Phantom);
            return device?.GetProperty<Guid>(DevicePropertyKey.Device_ContainerId) ?? Guid.Empty;
        }
        catch (Exception) { return Guid.Empty; }
    }
}
