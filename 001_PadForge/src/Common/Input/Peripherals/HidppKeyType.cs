using System;

namespace PadForge.Common.Input.Peripherals;

/// <summary>A key type and the keys that carry it.</summary>
internal sealed record HidppKeyType(ushort Type, byte[] Keys)
{
    /// <summary>
    /// Compares key bytes by content and in order. A null key array matches an empty one.
    /// </summary>
    public bool SameAs(HidppKeyType other) =>
        other != null && Type == other.Type && Keys.AsSpan().SequenceEqual(other.Keys);
}
