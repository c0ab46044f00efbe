/*
 * Represents one device step as a kind plus data. The factories choose what Bytes and Value carry
 * for each kind.
 */
using System;

namespace PadForge.Common.Input.Peripherals;

internal readonly record struct PluginStep(PluginStepKind Kind, byte[] Bytes, int Value,
    byte[] Ask = null, Func<byte[], bool> Settled = null)
{
    public static PluginStep Output(byte[] frame) => new(PluginStepKind.Output, frame, 0);

    public static PluginStep Feature(byte[] frame) => new(PluginStepKind.Feature, frame, 0);

    public static PluginStep ReadInput(int ms = 20) => new(PluginStepKind.ReadInput, null, ms);

    /// <summary>
    /// For this kind, Value holds the report id, not a time in ms.
    /// </summary>
    public static PluginStep ReadFeature(byte id = 0) => new(PluginStepKind.ReadFeature, null, id);

    public static PluginStep Wait(int ms) => new(PluginStepKind.Wait, null, ms);
    /// <summary>
    /// This is the only factory that sets Ask and Settled. Value carries ms, and Bytes is the
    /// frame.
    /// </summary>
    public static PluginStep OutputUnlessRead(byte[] ask, int ms, Func<byte[], bool> settled, byte[] frame)
        => new(PluginStepKind.OutputUnlessRead, frame, ms, ask, settled);
}
