namespace HIDMaestro.Internal.Usbip;

/// <summary>
/// The USB/IP backend's side of a sweep: the imports its server's devices have on this machine's
/// USB/IP client. The server and the client's control channel are not in this library's files,
/// so this process never holds an import; the sweep's view is empty and every detach finds
/// nothing attached.
/// </summary>
internal static class UsbipBackend
{
    /// <summary>The imports one sweep sees, read once and shared by every detach of the sweep.</summary>
    internal sealed class SweepView
    {
        /// <summary>The imports seen: the server port and the transport index of each.</summary>
        public IReadOnlyList<(int ServerPort, int TransportIndex)> Imports { get; } = [];
    }

    /// <summary>Detaches a dead owner's import; true when it is no longer attached.</summary>
    internal static bool DetachDeadImport(int usbipPort, int transportIndex, SweepView view) =>
        !view.Imports.Contains((usbipPort, transportIndex));

    /// <summary>Detaches every import whose server is gone.</summary>
    internal static void DetachImportsOfDeadServers(SweepView view)
    {
        foreach (var import in view.Imports)
            DeviceOrchestrator.LogDiag($"    usbip import on port {import.ServerPort} index {import.TransportIndex} left attached: no client channel");
    }

    /// <summary>Detaches the imports this process holds: none.</summary>
    internal static void DetachOwn()
    {
    }
}
