using System.Runtime.InteropServices;

namespace HIDMaestro.Internal.Usbip;

/// <summary>
/// The USB/IP transport's UDE client driver this build may carry: the resources it is made of
/// per architecture.
/// </summary>
internal static class UsbipDriverInstaller
{
    /// <summary>The INF the UDE client driver is installed from; its name is this build's choice,
    /// since no file names it.</summary>
    internal const string InfName = "hmusbip.inf";

    /// <summary>The resources a build must embed to carry the transport for <paramref name="architecture"/>:
    /// the INF, under this build's resource prefix.</summary>
    internal static IReadOnlyList<string> UdeResourcesFor(Architecture architecture)
    {
        string prefix = "HIDMaestro.Usbip." + (architecture == Architecture.Arm64 ? "arm64" : "x64") + ".";
        return [prefix + InfName];
    }
}
