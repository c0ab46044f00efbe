using PadForge.Engine;

namespace PadForge.Common.Input.Peripherals;

internal sealed partial class PeripheralUnitRow
{
    private readonly CustomInputStatePool _statePool = new();
    private volatile bool _disposed;

    /// <summary>The backend family the unit belongs to.</summary>
    public OutputFamily Family { get; }

    /// <summary>The unit's key within its family (a path, serial or SDK id).</summary>
    public string Key { get; }

    /// <summary>The name the device list shows; <see cref="Rename"/> takes up a new one.</summary>
    public string Name { get; private set; }

    public string DevicePath { get; }
    public Guid InstanceGuid { get; }
    public Guid ProductGuid { get; }
    public uint SdlInstanceId { get; }

    /// <summary>Nothing to open: the row is ready while it is attached.</summary>
    public bool Open() => IsAttached;
}
