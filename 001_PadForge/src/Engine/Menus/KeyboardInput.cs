namespace PadForge.Engine.Menus;

/// <summary>
/// The input bound to one keyboard-menu action: one input, or two pressed together (the "And"
/// half), each on its own device (empty for the menu's device).
/// </summary>
public struct KeyboardInput
{
    /// <summary>No input.</summary>
    public static readonly KeyboardInput None = new();

    public string Descriptor { get; set; }
    public string DeviceGuid { get; set; }
    public string AndDescriptor { get; set; }
    public string AndDeviceGuid { get; set; }

    /// <summary>Press threshold of an analog input in percent; 0 keeps the default.</summary>
    public int Threshold { get; set; }

    /// <summary>The press threshold in effect: <see cref="Threshold"/>, or 50 when unset.</summary>
    public readonly int ThresholdPercent => Threshold > 0 ? Threshold : 50;

    public readonly bool IsEmpty => string.IsNullOrEmpty(Descriptor);
    public readonly bool HasAnd => !string.IsNullOrEmpty(AndDescriptor);

    public KeyboardInput(string descriptor, string deviceGuid = "", string andDescriptor = "", string andDeviceGuid = "")
    {
        Descriptor = descriptor;
        DeviceGuid = deviceGuid;
        AndDescriptor = andDescriptor;
        AndDeviceGuid = andDeviceGuid;
        Threshold = 0;
    }

    /// <summary>Whether both name the same inputs on the same devices; the threshold is ignored.</summary>
    public readonly bool SameAs(ref KeyboardInput other)
        => Same(Descriptor, other.Descriptor) && Same(DeviceGuid, other.DeviceGuid)
           && Same(AndDescriptor, other.AndDescriptor) && Same(AndDeviceGuid, other.AndDeviceGuid);

    private static bool Same(string? a, string? b)
        => string.Equals(a ?? "", b ?? "", System.StringComparison.OrdinalIgnoreCase);
}
