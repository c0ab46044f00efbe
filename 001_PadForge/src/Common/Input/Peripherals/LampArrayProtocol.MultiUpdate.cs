using System;

namespace PadForge.Common.Input.Peripherals;

internal static partial class LampArrayProtocol
{
    /// <summary>
    /// Report ID, the lamp count, the update flags, then every slot's lamp ID as a little-endian
    /// 16-bit value, followed by every slot's red, green, blue and intensity, one byte a channel a
    /// slot. Slots past the lamps given stay zero; the count says how many are meant.
    /// </summary>
    public static byte[] MultiUpdate(byte reportId, int slots, bool complete, ReadOnlySpan<LampValues> lamps)
    {
        var count = Math.Min(lamps.Length, slots);
        var frame = new byte[3 + slots * 6];
        frame[0] = reportId;
        frame[1] = (byte)count;
        frame[2] = complete ? LampUpdateComplete : (byte)0;
        var ids = 3;
        var red = ids + slots * 2;
        var green = red + slots;
        var blue = green + slots;
        var intensity = blue + slots;
        for (var i = 0; i < count; i++)
        {
            frame[ids + i * 2] = (byte)lamps[i].LampId;
            frame[ids + i * 2 + 1] = (byte)(lamps[i].LampId >> 8);
            frame[red + i] = lamps[i].Red;
            frame[green + i] = lamps[i].Green;
            frame[blue + i] = lamps[i].Blue;
            frame[intensity + i] = lamps[i].Intensity;
        }
        return frame;
    }
}
