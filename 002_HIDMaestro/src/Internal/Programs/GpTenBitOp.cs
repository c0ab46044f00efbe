namespace HIDMaestro.Internal.Programs;

/// <summary>
/// Maps a gamepad source value from its source resolution onto the target
/// resolution and writes the result at a byte offset.
/// </summary>
/// <param name="Src">The gamepad source (axis).</param>
/// <param name="Resolution">Target resolution in bits.</param>
/// <param name="SourceResolution">The source value's bit-range width.</param>
/// <param name="Center">Center offset of the mapped value.</param>
/// <param name="Invert">When true, the mapped value is inverted.</param>
/// <param name="Dst">Byte offset to write the mapped value.</param>
internal sealed record GpTenBitOp(
    GpRaw Src,
    int Resolution,
    int SourceResolution,
    int Center,
    bool Invert,
    int Dst) : Op
{
}
