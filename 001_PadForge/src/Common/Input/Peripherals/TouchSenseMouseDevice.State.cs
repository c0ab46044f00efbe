using PadForge.Engine;
using PadForge.Engine.Common;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// A TouchSense mouse as an input row: its pointer reports, read through the same channel that
/// carries the buzz, feed a mouse-shaped row like the touchpad's.
/// </summary>
internal sealed partial class TouchSenseMouseDevice
{
    /// <summary>An axis at rest: no motion.</summary>
    internal const int AxisCenter = 32768;

    /// <summary>One wheel detent in Windows' wheel units (WHEEL_DELTA).</summary>
    internal const int WheelDelta = 120;

    /// <summary>Axis units per wheel unit of scroll summed over the velocity window, as the touchpad row scales it.</summary>
    internal const float ScrollScale = 16f;

    /// <summary>How long Close waits for the reader thread to end.</summary>
    internal const int ReaderJoinMs = 250;

    private static readonly int[] s_buttonIndices;

    private readonly object _sync;
    private readonly RelativeVelocityWindow _velocity;
    private readonly ITouchSenseChannel _channel;
    private readonly Func<long> _timestamp;
    private readonly CustomInputStatePool _statePool = new();
    private readonly Thread? _reader;
    private volatile bool _stop;
    private volatile bool _ended;

    // Motion summed since the last poll, and the last buttons reported; guarded by _sync.
    private int _dx, _dy, _wheel;
    private byte _buttons;

    public string Name { get; }
    public string DevicePath { get; }
    public Guid InstanceGuid { get; }
    public Guid ProductGuid { get; }
    public uint SdlInstanceId { get; }
    public ushort VendorId { get; }
    public ushort ProductId { get; }

    /// <summary>Nothing to open: the channel is open already. False once it has closed or ended.</summary>
    public bool Open() => IsAttached;
}
