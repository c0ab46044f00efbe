// Stands in for the virtual HID device and its driver: on Windows, HIDMaestro presents each
// controller as a device whose UMDF2 driver hands its input reports to the host and the host's
// output and feature reports back. This machine has neither, so this device keeps every input
// report a controller writes and lets its user play the host's side: write an output or feature
// report, read a feature report, or reset the device. Install() plugs it into the library's device seam for this process.
using HIDMaestro.Internal;

namespace HIDMaestro.Device;

/// <summary>One stand-in device: the input reports it received and the host's side of output.</summary>
public sealed class StandInDevice : IVirtualDevice
{
    private readonly IVirtualDeviceOwner _owner;
    private readonly List<byte[]> _inputs = new();
    private readonly object _lock = new();

    internal StandInDevice(HMProfile profile, IVirtualDeviceOwner owner)
    {
        Profile = profile;
        _owner = owner;
    }

    /// <summary>The profile the device presents.</summary>
    public HMProfile Profile { get; }

    /// <summary>True once its controller removed it.</summary>
    public bool Removed { get; private set; }

    /// <summary>Every input report received, oldest first (the id byte first when the descriptor numbers reports).</summary>
    public IReadOnlyList<byte[]> InputReports
    {
        get { lock (_lock) return _inputs.ToArray(); }
    }

    /// <summary>Raised with each input report as it arrives.</summary>
    public event Action<StandInDevice, byte[]>? InputReceived;

    void IVirtualDevice.WriteInput(ReadOnlySpan<byte> report)
    {
        if (Removed) throw new ObjectDisposedException(nameof(StandInDevice));
        byte[] copy = report.ToArray();
        lock (_lock) _inputs.Add(copy);
        InputReceived?.Invoke(this, copy);
    }

    /// <summary>The feature report the device answers with now (a protocol's live feature), or null.</summary>
    public byte[]? Feature { get; private set; }

    void IVirtualDevice.WriteFeature(ReadOnlySpan<byte> report) => Feature = report.ToArray();

    /// <summary>The host writes an output report (id 0 when the descriptor numbers none; data without the id).</summary>
    public void SendOutput(byte reportId, ReadOnlySpan<byte> data) => _owner.OnOutput(HMOutputSource.OutputReport, reportId, data);

    /// <summary>The host sets a feature report.</summary>
    public void SendFeature(byte reportId, ReadOnlySpan<byte> data) => _owner.OnOutput(HMOutputSource.FeatureReport, reportId, data);

    /// <summary>The host reads feature report <paramref name="reportId"/>, asking for up to
    /// <paramref name="length"/> bytes: the controller's answer, else the live feature when it is
    /// that report; null when neither answers (the id byte first when the descriptor numbers reports).</summary>
    public byte[]? GetFeature(byte reportId, int length = 64)
    {
        var answer = new byte[length];
        int n = _owner.OnGetFeature(reportId, answer);
        if (n >= 0) return answer[..n];
        return n == -1 && Feature is { Length: > 0 } live && live[0] == reportId ? live : null;
    }

    /// <summary>The host resets the device.</summary>
    public void Reset() => _owner.OnDeviceReset();

    void IDisposable.Dispose() => Removed = true;
}

/// <summary>Installs stand-in devices as the device host of this process.</summary>
public static class StandInHost
{
    private static readonly List<StandInDevice> s_devices = new();

    /// <summary>Every device created since <see cref="Install"/>, oldest first.</summary>
    public static IReadOnlyList<StandInDevice> Devices
    {
        get { lock (s_devices) return s_devices.ToArray(); }
    }

    /// <summary>From now on every <see cref="HMController.Create(HMProfile)"/> of this process gets a stand-in device.</summary>
    public static void Install() => VirtualDeviceHost.Factory = (profile, owner) =>
    {
        var device = new StandInDevice(profile, owner);
        lock (s_devices) s_devices.Add(device);
        return device;
    };

    /// <summary>Removes the stand-in host; later creates need the real one again.</summary>
    public static void Uninstall() => VirtualDeviceHost.Factory = null;
}
