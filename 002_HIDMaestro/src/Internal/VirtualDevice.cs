namespace HIDMaestro.Internal;

/// <summary>
/// The virtual HID device one controller drives: the device's driver takes the input reports
/// the controller writes and hands the host's output and feature reports back through
/// <see cref="IVirtualDeviceOwner"/>. Disposing it removes the device.
/// </summary>
internal interface IVirtualDevice : IDisposable
{
    /// <summary>Delivers one input report to the host; the report id is its first byte when the
    /// descriptor numbers its reports.</summary>
    void WriteInput(ReadOnlySpan<byte> report);

    /// <summary>Sets the feature report the device answers the host's reads of its id with, from
    /// now on (a protocol's live feature); the id is its first byte.</summary>
    void WriteFeature(ReadOnlySpan<byte> report);
}

/// <summary>What a device hands back to the controller that created it.</summary>
internal interface IVirtualDeviceOwner
{
    /// <summary>One report the host wrote: its id (0 when the descriptor numbers none) and its
    /// data without the id byte.</summary>
    void OnOutput(HMOutputSource source, byte reportId, ReadOnlySpan<byte> data);

    /// <summary>The host reads feature report <paramref name="reportId"/> (0 when the descriptor
    /// numbers none) into <paramref name="answer"/>, as long as it asked: the controller writes the
    /// report there, its id first when the descriptor numbers reports, and returns its length; -1
    /// when the profile answers no such read, -2 when the host asked for too few bytes.</summary>
    int OnGetFeature(byte reportId, Span<byte> answer);

    /// <summary>The host reset the device: every output it had set is back at rest.</summary>
    void OnDeviceReset();
}

/// <summary>Creates the device for one controller of <paramref name="profile"/>.</summary>
internal delegate IVirtualDevice VirtualDeviceFactory(HMProfile profile, IVirtualDeviceOwner owner);

/// <summary>
/// Where a controller gets its device. A host that can present devices installs its factory;
/// with none installed, <see cref="HMController.Create"/> asks for the driver payload this
/// build carries.
/// </summary>
internal static class VirtualDeviceHost
{
    private static VirtualDeviceFactory? s_factory;

    /// <summary>The installed factory, or null for the Windows driver host.</summary>
    internal static VirtualDeviceFactory? Factory
    {
        get => Volatile.Read(ref s_factory);
        set => Volatile.Write(ref s_factory, value);
    }
}
