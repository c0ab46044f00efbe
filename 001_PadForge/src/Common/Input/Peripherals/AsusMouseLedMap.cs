using System.Runtime.CompilerServices;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Per product LED ordinal per zone, used by the direct aura packet. Source: OpenRGB
/// AuraMouseControllerDetect.cpp, last argument after control flags.
/// </summary>
internal sealed record AsusMouseLedMap(int ProductId, int LedCount, (byte Zone, byte[] Leds)[] Zones)
{
    /// <summary>
    /// First matching zone wins; an unknown zone gives an empty array, not null, so callers can
    /// iterate without checks.
    /// </summary>
    public byte[] LedsOf(int zone)
    {
        for (var i = 0; i < Zones.Length; i++)
            if (Zones[i].Zone == zone) return Zones[i].Leds;

        return [];
    }
}
