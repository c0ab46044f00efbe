using static PadForge.Services.VendorUsbDriverInstaller;
using PadForge.Common.Input.KeyboardScreens;

namespace PadForge.Common.Input;

/// <summary>
/// The G19's seam over IG19Link: find the link's device interface path for an instance id, open the
/// link, bind the driver, and read the device's current driver provider. <see cref="Real"/> wires the
/// system implementations.
/// </summary>
internal sealed class G19Io
{
    public required Func<string, string?> FindPath { get; init; }
    public required Func<string, IG19Link?> Open { get; init; }
    public required Func<BindPlan, string, List<UsbNode>?, Action<string>, CancellationToken, bool> Bind { get; init; }
    public required Func<string, string?> ProviderOf { get; init; }

    /// <summary>
    /// Any lookup or property failure yields null, the same as an absent provider.
    /// </summary>
    private static string? DriverProviderOf(string instanceId)
    {
        try
        {
            return Nefarius.Utilities.DeviceManagement.PnP.PnPDevice
                .GetDeviceByInstanceId(instanceId)
                .GetProperty<string>(Nefarius.Utilities.DeviceManagement.PnP.DevicePropertyKey
                    .Device_DriverProvider);
        }
        catch (Exception) { return null; }
    }

    public static readonly G19Io Real = new()
    {
        ProviderOf = DriverProviderOf,
        FindPath = instanceId =>
            ActiveInterfacePaths(InterfaceGuid) is { } interfacePaths
                ? interfacePaths.FirstOrDefault(p => NamesNode([p], instanceId))
                : null,
        Open = WinUsbG19Link.TryOpen,
        Bind = (plan, instanceId, nodes, log, ct) => PadForge.Services.VendorUsbDriverInstaller.Bind(
            plan, instanceId, nodes, log, ct),
    };
}
