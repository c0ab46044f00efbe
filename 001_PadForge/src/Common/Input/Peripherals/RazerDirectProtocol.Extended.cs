using System;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The extended (class 0x0F) effect and frame reports, and the Classic colour read.
/// </summary>
internal static partial class RazerDirectProtocol
{
    // Extended effect ids: 1 static, 3 spectrum, 8 custom frame
    internal const byte ExtendedEffectStatic = 0x01;
    internal const byte ExtendedEffectSpectrum = 0x03;
    internal const byte ExtendedEffectCustom = 0x08;

    /// <summary>0x0F 0x02 effect 1: one static colour on one led.</summary>
    internal static byte[] ExtendedStatic(byte transactionId, byte led, int rgb)
        => ExtendedEffect(transactionId, led, ExtendedEffectStatic, 0x00, 0x00,
            stackalloc byte[] { R(rgb), G(rgb), B(rgb) });

    /// <summary>0x0F 0x02 effect 3: the device's own spectrum cycle on one led.</summary>
    internal static byte[] ExtendedSpectrum(byte transactionId, byte led)
        => ExtendedEffect(transactionId, led, ExtendedEffectSpectrum, 0x00, 0x00, ReadOnlySpan<byte>.Empty);

    /// <summary>
    /// 0x0F 0x02 effect 8 on led 0, with a datasize of 12: show the custom frame the
    /// matrix rows wrote.
    /// </summary>
    internal static byte[] ExtendedCustom(byte transactionId)
        => Report(transactionId, 0x0F, 0x02, 12, stackalloc byte[] { 0x00, LedZero, ExtendedEffectCustom });

    /// <summary>
    /// The mode report an ExtendedFrame device takes once before its frame rows: the
    /// custom-frame effect, as <see cref="ExtendedCustom"/>.
    /// </summary>
    internal static byte[] ExtendedFrameMode(byte transactionId) => ExtendedCustom(transactionId);

    /// <summary>
    /// 0x0F 0x03: one matrix row, a colour per column from column 0 on; the header is
    /// two zero bytes, the row, the first and the last column.
    /// </summary>
    internal static byte[] ExtendedMatrixRow(byte transactionId, int row, ReadOnlySpan<int> colors)
        => Report(transactionId, 0x0F, 0x03,
            WithColors(stackalloc byte[] { 0x00, 0x00, (byte)row, 0x00, (byte)(colors.Length - 1) }, colors));

    /// <summary>0x0F 0x03: the single row of an ExtendedFrame device in one colour.</summary>
    internal static byte[] ExtendedFrameRow(byte transactionId, int columns, int rgb)
        => Report(transactionId, 0x0F, 0x03,
            WithColors(stackalloc byte[] { 0x00, 0x00, 0x00, 0x00, (byte)(columns - 1) }, columns, rgb));

    /// <summary>0x03 0x81 with a datasize of 5: the led's colour, at reply bytes 11 to 13.</summary>
    internal static byte[] ClassicColorRead(byte transactionId, byte led)
        => Report(transactionId, 0x03, 0x81, 5, stackalloc byte[] { 0x01, led });
}
