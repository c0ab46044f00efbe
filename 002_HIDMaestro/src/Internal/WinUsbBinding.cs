using HIDMaestro.Internal.Usbip;

namespace HIDMaestro.Internal;

/// <summary>
/// The WinUSB binding a USB/IP-served device is given: its driver package in the driver store,
/// and the per-device keepers a program runs while it serves such devices.
/// </summary>
internal static class WinUsbBinding
{
    /// <summary>The INF of the WinUSB binding package; its name is this build's choice, since no
    /// file names it.</summary>
    internal const string InfName = "hmwinusb.inf";

    /// <summary>Removes the binding package from the driver store; with <paramref name="uninstallDevices"/>
    /// its devices are uninstalled first. The package stays while any device still uses it otherwise.</summary>
    internal static void RemovePackage(bool uninstallDevices)
    {
        if (!OperatingSystem.IsWindows()) return;
        PnputilHelper.Run("/enum-drivers", out string output);
        foreach (var package in PnputilHelper.ParseEnumDrivers(output)
                     .Where(p => string.Equals(p.OriginalName, InfName, StringComparison.OrdinalIgnoreCase)))
            PnputilHelper.Run($"/delete-driver {package.PublishedName}" + (uninstallDevices ? " /uninstall" : ""), out _);
    }

    /// <summary>Stops every keeper this process runs. This library starts none (its USB/IP server
    /// is not in these files), so there is nothing to stop.</summary>
    internal static void StopKeepingAll() => UsbipBackend.DetachOwn();
}
