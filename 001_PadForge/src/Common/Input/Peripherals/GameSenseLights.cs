using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The SteelSeries GameSense addresses that feed PadForge's hardware lighting.
/// </summary>
/// <remarks>
/// The keyboard's per-key addresses come from <see cref="SteelSeriesApexLayouts"/>, so the
/// keyboard preview and the keyboard lights agree on the numbering. One mapping per device
/// type, shared by the dialog preview and the real light, so the two cannot disagree.
/// </remarks>
internal static class GameSenseLights
{
    /// <summary>
    /// Address of the keyboard's logo light.
    /// </summary>
    internal const int LogoAddress = 256;

    /// <summary>The zone names of an rgb-5-zone device.</summary>
    private static readonly string[] ZoneNames = ["one", "two", "three", "four", "five"];

    /// <summary>
    /// Built once on first use; the default Lazy mode makes concurrent first callers share one
    /// build.
    /// </summary>
    private static readonly Lazy<Dictionary<string, (LightMap Map, Handler[] Handlers)>> s_types = new(Build);

    /// <summary>The first address of the five zones.</summary>
    internal const int ZoneBase = 512;

    /// <summary>
    /// The light map for a device type. Null for a type that has no light.
    /// </summary>
    internal static LightMap? MapOf(string? type) =>
        type != null && s_types.Value.TryGetValue(type, out var t) ? t.Map : null;

    /// <summary>
    /// Which device and lamps carry each key of the light's frame, the same keys the light
    /// draws with.
    /// </summary>
    internal static IReadOnlyList<Handler> HandlersOf(string? type) =>
        type != null && s_types.Value.TryGetValue(type, out var t)
            ? t.Handlers : Array.Empty<Handler>();

    /// <summary>
    /// Each device type's light map.
    /// </summary>
    internal static IEnumerable<KeyValuePair<string, LightMap>> Maps
    {
        get { foreach (var kv in s_types.Value) yield return new(kv.Key, kv.Value.Map); }
    }

    private static Dictionary<string, (LightMap Map, Handler[] Handlers)> Build()
    {
        // Keyboard: one rgb-per-key-zones handler per key, plus the logo.
        var pairs = new List<(LightInfo Info, Handler Handler)>();
        foreach (var a in SteelSeriesApexLayouts.Keys)
        {
            if (a == 251)
            {
                continue;
            }

            // Handler and light share the key's address: address 42 gets frame key "key42" and
            // binds custom-zone-keys [42].
            pairs.Add((SteelSeriesApexLayouts.Light(a), new("rgb-per-key-zones", null, a, "key" + a.ToString(CultureInfo.InvariantCulture))));
        }

        // The logo binds by its named zone, so its custom key 0 is never written; its map address
        // stays 256.
        pairs.Add((new(LogoAddress, LightKind.Logo, 0, LightKeySource.None), new("rgb-per-key-zones", "logo", 0, "logo")));

        // The five zones of an rgb-5-zone device.
        for (var i = 0; i < ZoneNames.Length; i++)
        {
            // Zones take addresses 512 to 516, zone numbers 1 to 5 and frame keys "zone1" to
            // "zone5".
            pairs.Add((new(ZoneBase + i, LightKind.Zone, 0, LightKeySource.None) { Zone = i + 1 },
                new("rgb-5-zone", ZoneNames[i], 0, "zone" + (i + 1).ToString(CultureInfo.InvariantCulture))));
        }

        // Sorting the pairs rather than two lists keeps each light and its handler at the same
        // index, in address order.
        pairs.Sort((a, b) => a.Info.Address.CompareTo(b.Info.Address));

        // Mouse: wheel, logo, base.
        var mouse = new List<(LightInfo Info, Handler Handler)>
        {
            new(new(0, LightKind.Zone, 0, LightKeySource.None) { Zone = 1 },
                new("mouse", "wheel", 0, "wheel")),
            new(new(1, LightKind.Logo, 0, LightKeySource.None),
                new("mouse", "logo", 0, "logo")),
            new(new(2, LightKind.Zone, 0, LightKeySource.None) { Zone = 2 },
                new("mouse", "base", 0, "base")),
        };

        // Ordinal lookup is case-sensitive, so "Keyboard" finds nothing and MapOf returns null.
        return new(StringComparer.Ordinal)
        {
            ["keyboard"] = Entry(pairs, "gamesense-sdk rgb-per-key-zones, OpenRGB SteelSeries Apex key codes"),
            ["mouse"] = Entry(mouse, "gamesense-sdk mouse zones"),
        };
    }

    private static (LightMap, Handler[]) Entry(List<(LightInfo Info, Handler Handler)> pairs, string source)
    {
        var infos = new LightInfo[pairs.Count];
        var handlers = new Handler[pairs.Count];
        // Index a of the map and of the handlers name the same light; EventBody's colors rely on
        // that order.
        for (var a = 0; a < pairs.Count; a++)
        {
            infos[a] = pairs[a].Info;
            handlers[a] = pairs[a].Handler;
        }

        return (new(infos, source), handlers);
    }

    /// <summary>
    /// GameSense event name for a device type, uppercased. Names must be
    /// <c>[A-Za-z0-9_-]</c> up to 16 code points, so the type's own name is reusable as-is.
    /// </summary>
    internal static string Event(string type) => "LIGHTS_" + type.ToUpperInvariant();

    /// <summary>
    /// Registers the event's handlers for one device type.
    /// </summary>
    internal static string BindBody(string game, string type)
    {
        var s = new StringBuilder(16 * 1024);
        s.Append("{\"game\":\"").Append(game).Append("\",\"event\":\"").Append(Event(type))
         .Append("\",\"min_value\":0,\"max_value\":100,\"value_optional\":true,\"handlers\":[");
        var handlers = HandlersOf(type);
        for (var a = 0; a < handlers.Count; a++)
        {
            var h = handlers[a];
            if (a > 0)
            {
                s.Append(',');
            }

            s.Append("{\"device-type\":\"").Append(h.DeviceType).Append('"');
            // Each handler binds either a named zone or one custom key, never both.
            if (h.Zone != null)
            {
                s.Append(",\"zone\":\"").Append(h.Zone).Append('"');
            }
            else
            {
                s.Append(",\"custom-zone-keys\":[").Append(h.CustomKey.ToString(CultureInfo.InvariantCulture)).Append(']');
            }

            // The lamp takes its color from the frame entry named FrameKey, which EventBody fills.
            s.Append(",\"mode\":\"context-color\",\"context-frame-key\":\"").Append(h.FrameKey).Append("\"}");
        }

        return s.Append("]}").ToString();
    }

    /// <summary>
    /// Sends one frame for a device type: the 32-bit <c>0x00RRGGBB</c> colors of
    /// <see cref="HandlersOf"/>, in the same order.
    /// </summary>
    internal static string EventBody(string game, string type, int[] colors)
    {
        // An unknown type gives no handlers and an empty frame. colors needs at least one entry
        // per handler; extras are ignored.
        var h = HandlersOf(type);
        var s = new StringBuilder(8192);
        s.Append("{\"game\":\"").Append(game).Append("\",\"event\":\"").Append(Event(type))
         .Append("\",\"data\":{\"value\":100,\"frame\":{");
        for (var a = 0; a < h.Count; a++)
        {
            if (a > 0)
            {
                s.Append(',');
            }

            var c = colors[a];
            // Only the low 24 bits count: 0x00FF8000 gives red 255, green 128, blue 0.
            s.Append('"').Append(h[a].FrameKey).Append("\":{\"red\":").Append(((c >> 16) & 0xFF).ToString(CultureInfo.InvariantCulture))
                .Append(",\"green\":").Append(((c >> 8) & 0xFF).ToString(CultureInfo.InvariantCulture))
                .Append(",\"blue\":").Append((c & 0xFF).ToString(CultureInfo.InvariantCulture)).Append('}');
        }

        return s.Append("}}}").ToString();
    }

    /// <summary>
    /// One GameSense handler: the device type, its named zone or custom key, and the frame
    /// key whose color it shows.
    /// </summary>
    internal readonly record struct Handler(string DeviceType, string? Zone, int CustomKey, string FrameKey);
}
