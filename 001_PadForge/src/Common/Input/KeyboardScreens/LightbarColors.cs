namespace PadForge.Common.Input.KeyboardScreens;

/// <summary>
/// The newest solid gamepad lightbar colors per device, with the slot each targets, process-wide, for
/// the Logitech consoles' player-color backgrounds. Written on the engine thread and read on others,
/// behind one lock.
/// </summary>
internal static class LightbarColors
{
    private static readonly object _lock = new();
    /// <summary>
    /// One entry per device; a newer write replaces the older color and slot.
    /// </summary>
    private static readonly Dictionary<Guid, (int Slot, byte R, byte G, byte B)> _byDevice = new();

    /// <summary>
    /// Records device's latest solid lightbar write.
    /// </summary>
    public static void Record(int slot, Guid device, byte r, byte g, byte b)
    {
        lock (_lock)
            _byDevice[device] = (slot, r, g, b);
    }

    public static void Clear()
    {
        lock (_lock)
            _byDevice.Clear();
    }

    /// <summary>
    /// Returns the stored color of the lowest-numbered slot whose device is still current (null: every
    /// device); colors of devices no longer current are dropped.
    /// </summary>
    public static bool TryGetLowest(Func<Guid, int, bool>? current, out (byte R, byte G, byte B) color) =>
        TryGetLowest(current, null, out color);

    /// <summary>
    /// Same, restricted to slots that pass <paramref name="slots"/> (null: any slot).
    /// </summary>
    public static bool TryGetLowest(Func<Guid, int, bool>? current, Func<int, bool>? slots, out (byte R, byte G, byte B) color)
    {
        // On false, color stays (0, 0, 0).
        color = default;
        int lowest = int.MaxValue;
        List<KeyValuePair<Guid, (int Slot, byte R, byte G, byte B)>>? stale = null;
        List<KeyValuePair<Guid, (int Slot, byte R, byte G, byte B)>> snapshot;

        // Copied under the lock so the callbacks run without holding it.
        lock (_lock)
            snapshot = new(_byDevice);

        foreach (KeyValuePair<Guid, (int Slot, byte R, byte G, byte B)> kv in snapshot)
        {
            (int slot, byte r, byte g, byte b) = kv.Value;

            // A stale device is skipped even when it holds the lowest slot.
            if (current != null && !current(kv.Key, slot))
            {
                (stale ??= []).Add(kv);
            }
            else if (slot < lowest && (slots == null || slots(slot)))
            {
                // Strict less-than: among equal slots, the first one enumerated wins.
                lowest = slot;
                color = (r, g, b);
            }
        }

        if (stale != null)
        {
            // Re-checked under the lock: a device re-recorded since the snapshot keeps its newer value.
            lock (_lock)
            {
                foreach (KeyValuePair<Guid, (int Slot, byte R, byte G, byte B)> kv in stale)
                {
                    // Removed only while the entry still matches the snapshot exactly.
                    if (_byDevice.TryGetValue(kv.Key, out (int Slot, byte R, byte G, byte B) now)
                        && now.Slot == kv.Value.Slot && now.R == kv.Value.R
                        && now.G == kv.Value.G && now.B == kv.Value.B)
                    {
                        _byDevice.Remove(kv.Key);
                    }
                }
            }
        }

        // False when no current device passes the slot filter.
        return lowest != int.MaxValue;
    }
}
