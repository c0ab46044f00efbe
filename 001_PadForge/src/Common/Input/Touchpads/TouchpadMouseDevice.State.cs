using PadForge.Engine;

namespace PadForge.Common.Input.Touchpads;

internal sealed partial class TouchpadMouseDevice
{
    /// <summary>An axis at rest: no motion.</summary>
    internal const int AxisCenter = 32768;

    /// <summary>Axis units per touchpad unit of scroll summed over the velocity window.</summary>
    internal const float ScrollScale = 16f;

    private readonly CustomInputStatePool _statePool = new();
    private volatile bool _retired;

    /// <summary>The touchpad collection the pointer is read from.</summary>
    public string TouchpadPath { get; }

    public string Name { get; }

    /// <summary>The mouse collection beside the touchpad: the row's own path.</summary>
    public string DevicePath { get; }

    public Guid InstanceGuid { get; }
    public Guid ProductGuid { get; }
    public uint SdlInstanceId { get; }
    public ushort VendorId { get; }
    public ushort ProductId { get; }

    /// <summary>Nothing to open: the reader owns the capture. False once retired or no longer read.</summary>
    public bool Open() => IsAttached;
}
