using PadForge.Engine.Data;

namespace PadForge.Common.Input;

/// <summary>
/// How the parameterised source kinds (Incremental, Ramped, InvertOnHold) resolve their parameter
/// rows: each row (up, down, modifier) is a key read on a device of its own.
/// </summary>
public static class SourceKindRuntime
{
    /// <summary>
    /// The device a parameter row's key is read on: the row's own device id when it has one, else
    /// the source's device.
    /// </summary>
    public static string KeyDevice(string? rowDevice, MappingSource source)
        => !string.IsNullOrEmpty(rowDevice) ? rowDevice : source.DeviceGuid;
}
