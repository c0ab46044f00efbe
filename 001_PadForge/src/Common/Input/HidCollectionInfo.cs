namespace PadForge.Common.Input;

/// <summary>
/// One present HID top-level collection, as the walk over the HID device interfaces found it.
/// </summary>
internal sealed record class HidCollectionInfo
{
    /// <summary>The device interface path the collection opens by.</summary>
    public string Path { get; init; } = string.Empty;

    public ushort VendorId { get; init; }

    public ushort ProductId { get; init; }

    /// <summary>The top-level collection's usage page.</summary>
    public ushort UsagePage { get; init; }

    /// <summary>The top-level collection's usage.</summary>
    public ushort Usage { get; init; }

    /// <summary>The USB interface number (the path's <c>mi_XX</c>); -1 when the path does not say.</summary>
    public int InterfaceNumber { get; init; } = -1;

    /// <summary>Report lengths as the collection declares them, report id byte included; 0 for none.</summary>
    public int InputReportLength { get; init; }

    public int OutputReportLength { get; init; }

    public int FeatureReportLength { get; init; }

    /// <summary>Windows itself keeps this collection open exclusively (system keyboards and mice).</summary>
    public bool WindowsHolds { get; init; }
}

/// <summary>A channel that can tell whether its device is still attached.</summary>
internal interface IConnectedChannel
{
    bool StillConnected { get; }
}

/// <summary>A channel that fetches an input report on demand.</summary>
internal interface IHidInputReportReader
{
    /// <summary>Reads input report <paramref name="reportId"/> into <paramref name="buffer"/>; false when it could not.</summary>
    bool GetInputReport(byte reportId, byte[] buffer);
}

/// <summary>
/// The one hard gate in front of real HID handles. Under test the process can be kept out, so
/// no handle to a real device is ever opened; an allow scope lifts the keep-out for its lifetime.
/// </summary>
internal static class RealHidAccess
{
    private static int s_keptOut;
    private static int s_allowed;

    /// <summary>Refused only while kept out and no allow scope is open.</summary>
    internal static bool Refused => Volatile.Read(ref s_keptOut) != 0 && Volatile.Read(ref s_allowed) == 0;

    internal static void KeepOutForTest() => Volatile.Write(ref s_keptOut, 1);

    internal static IDisposable AllowForTest()
    {
        Interlocked.Increment(ref s_allowed);
        return new Scope();
    }

    private sealed class Scope : IDisposable
    {
        private int _done;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _done, 1) == 0) Interlocked.Decrement(ref s_allowed);
        }
    }
}
