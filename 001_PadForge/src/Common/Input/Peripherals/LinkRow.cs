using System;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// One device row for the vendor pages: the device, its capability type, its vendor and product ids,
/// its container and the vendor row it belongs to.
/// </summary>
internal readonly record struct LinkRow(
    Guid Device, int CapType, ushort VendorId, ushort ProductId, Guid Container, PeripheralRowKind? VendorRow)
{
    /// <summary>The output assigned to this row; null when none is assigned.</summary>
    public OutputPath? Unit { get; init; }
}
