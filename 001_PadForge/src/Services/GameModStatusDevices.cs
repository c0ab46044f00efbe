using PadForge.Common.Input;
using PadForge.Engine.Data;

namespace PadForge.Services;

/// <summary>
/// Builds the device list a Game Mods receiver sends back with every reply, from
/// PadForge's own paired pads.
///
/// <para>Only online Sony pads that are mapped to one of the ordered slots are listed;
/// a slot with no such pad simply produces no entry. Each entry carries the pad's
/// position in the ordered slots as its index, its device and connection type, its
/// battery level and its supported features.</para>
/// </summary>
internal static class GameModStatusDevices
{
    /// <summary>Long enough that a burst of datagrams reads the device table once instead
    /// of once per packet, short enough that a change takes effect quickly.</summary>
    private const long CacheMs = 250;

    private static IReadOnlyList<GameModProtocol.ReplyDevice> s_cached = Array.Empty<GameModProtocol.ReplyDevice>();
    /// <summary>
    /// Halved so that now - s_builtMs cannot overflow, yet is far above CacheMs and forces a build
    /// on the first Read.
    /// </summary>
    private static long s_builtMs = long.MinValue / 2;

    /// <summary>The current list, never older than <see cref="CacheMs"/>. The entries'
    /// indices are positions in <see cref="GameModEffects.OrderedSlots"/>, never physical
    /// slot numbers.</summary>
    internal static IReadOnlyList<GameModProtocol.ReplyDevice> Read()
    {
        long now = Environment.TickCount64;
        if (now - s_builtMs < CacheMs)
            return s_cached;

        s_cached = Build();
        s_builtMs = now;
        return s_cached;
    }

    private static IReadOnlyList<GameModProtocol.ReplyDevice> Build()
    {
        var ordered = GameModEffects.OrderedSlots();
        if (ordered.Length == 0)
            return Array.Empty<GameModProtocol.ReplyDevice>();

        var devices = SettingsManager.UserDevices;
        var settings = SettingsManager.UserSettings;
        if (devices == null || settings == null)
            return Array.Empty<GameModProtocol.ReplyDevice>();

        // Slot → every instance mapped to it, for the ordered slots only.
        var bySlot = new Dictionary<int, List<Guid>>();
        lock (settings.SyncRoot)
        {
            foreach (var setting in settings.Items)
            {
                // Settings mapped to no slot (MapTo < 0) or to a slot outside the ordered list are
                // ignored.
                if (setting == null || setting.MapTo < 0 || Array.IndexOf(ordered, setting.MapTo) < 0)
                    continue;

                if (!bySlot.TryGetValue(setting.MapTo, out var guids))
                    bySlot[setting.MapTo] = guids = new List<Guid>(2);
                guids.Add(setting.InstanceGuid);
            }
        }

        // The device list is matched by GUID, never by physical slot: PadForge's device
        // index and slot index are different numbering spaces.
        var results = new List<GameModProtocol.ReplyDevice>(ordered.Length);
        // Index is the position in ordered, and slots without a pad are skipped, so indices can
        // have gaps. For example, ordered [3, 1, 4] with no pad on slot 1 lists indices 0 and 2.
        for (int index = 0; index < ordered.Length; index++)
        {
            int slot = ordered[index];
            if (!bySlot.TryGetValue(slot, out var instanceGuids))
                continue;

            // The first mapped instance that is an online Sony pad describes the slot.
            UserDevice? pad = null;
            lock (devices.SyncRoot)
            {
                // Instances are tried in settings order, and the first online Sony pad wins even
                // if a later one is also online.
                foreach (var instanceGuid in instanceGuids)
                {
                    foreach (var device in devices.Items)
                    {
                        if (device == null || device.InstanceGuid != instanceGuid || !device.IsOnline)
                            continue;

                        if (!GameModEffects.IsSonyPad(device.VendorId, device.ProdId))
                            continue;

                        pad = device;
                        break;
                    }
                    if (pad != null)
                        break;
                }
            }

            if (pad != null)
                results.Add(Describe(index, slot, pad));
        }

        return results;
    }

    internal static GameModProtocol.ReplyDevice Describe(int index, int slot, UserDevice pad)
    {
        // The trigger, player LED and mic LED flags follow IsDualSense, while the light bar is
        // always reported.
        bool sony = GameModEffects.IsDualSense(pad.VendorId, pad.ProdId);

        // Any product id not listed here maps to 4.
        int deviceType = pad.ProdId switch
        {
            0x0CE6 => 0,
            0x0DF2 => 1,
            0x05C4 => 2,
            0x09CC => 3,
            _ => 4,
        };

        // This product id forces connection type 2 whatever its path. Otherwise a Bluetooth path
        // gives 1 and anything else 0.
        int connectionType = pad.ProdId == 0x0BA0
            ? 2
            : (PlayStationEffectWriter.IsBluetoothPath(pad.DevicePath) ? 1 : 0);

        // With no provider, or a null result, the level is reported as 100; it is clamped to 0–100
        // below.
        int battery = UserEffectsDispatcher.SlotBatteryPercentProvider?.Invoke(slot, pad.InstanceGuid) ?? 100;

        return new GameModProtocol.ReplyDevice
        {
            Index = index,
            MacAddress = pad.SerialNumber ?? "",
            DeviceType = deviceType,
            ConnectionType = connectionType,
            BatteryLevel = Math.Clamp(battery, 0, 100),
            IsSupportAT = sony,
            IsSupportLightBar = true,
            IsSupportPlayerLED = sony,
            IsSupportMicLED = sony,
        };
    }

    /// <summary>Clears the cache, so a test is not handed a list another test read
    /// moments earlier.</summary>
    internal static void ResetForTest()
    {
        // Also resets the timestamp, so the next Read rebuilds instead of serving the empty list.
        s_cached = Array.Empty<GameModProtocol.ReplyDevice>();
        s_builtMs = long.MinValue / 2;
    }
}
