/*
 * Describes a refusal by its keys, where a null Keys array, as in Everything, makes it blanket.
 * Same compares two refusals by content.
 */
using System;

namespace PadForge.Common.Input.Peripherals;

internal sealed record ProgramRefusal(string[] Keys, bool SettingOff = false)
{
    public static readonly ProgramRefusal Everything = new(Keys: null);

    public static bool Same(ProgramRefusal a, ProgramRefusal b)
    {
        if (ReferenceEquals(a, b))
            return true;
        if (a == null || b == null || a.SettingOff != b.SettingOff)
            return false;
        // Keys are compared element by element in order, because the record's generated equality
        // would compare only the array references.
        return a.Keys != null && b.Keys != null
            ? a.Keys.AsSpan().SequenceEqual(b.Keys)
            : Equals(a.Keys, b.Keys); // both blanket
    }
}
