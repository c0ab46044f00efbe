namespace HIDMaestro.Internal;

/// <summary>
/// The shared memory a controller's driver and its program exchange state through. Its layout is
/// the driver's and is not part of this library's files, so no request is written through it:
/// a removal that would ask the driver goes through PnP instead.
/// </summary>
internal static class SharedMemoryIO
{
    /// <summary>Asks the driver serving <paramref name="index"/> to surprise-remove its device;
    /// false when the request was not made, which sends the removal through PnP.</summary>
    internal static bool RequestSurpriseRemovalOfIndex(int index, int timeoutMs)
    {
        DeviceOrchestrator.LogDiag($"    index {index}: no driver channel in this library, so the removal goes through PnP");
        return false;
    }
}
