using Nefarius.Utilities.DeviceManagement.PnP;

namespace PadForge.Engine.Touchpads;

/// <summary>
/// A touchpad taken for PadForge alone, and given back to Windows.
/// </summary>
internal static class TouchpadCapture
{
    /// <summary>
    /// Restarts the touchpad's devnode so Windows opens it again once it is no longer hidden. False when the
    /// devnode cannot be found or does not restart.
    /// </summary>
    internal static Task<bool> RestartForWindows(string instanceId) => Task.Run(() =>
    {
        try
        {
            PnPDevice.GetDeviceByInstanceId(instanceId).Restart();
            return true;
        }
        catch
        {
            return false;
        }
    });
}
