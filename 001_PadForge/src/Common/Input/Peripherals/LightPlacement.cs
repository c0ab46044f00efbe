using System.Runtime.CompilerServices;
using PadForge.Views;

namespace PadForge.Common.Input.Peripherals
{
    // Positions in the 0 to 1 square for every light of a map: from the lights' own
    // positions where the device gives them, else from the keyboard layout its keys
    // best match, and what is still unplaced is spread along a row by zone or edge.
    internal static class LightPlacement
    {
        // The HID usage page of keyboard keys.
        private const int KeyboardUsagePage = 7;

        // The keyboard layouts a map is matched against.
        private static readonly LayoutKey[][] Layouts =
        {
            KeyboardFamilies.FullsizeAnsi, KeyboardFamilies.FullsizeIso,
            KeyboardFamilies.FullsizeExtended, KeyboardFamilies.Tkl,
            KeyboardFamilies.SeventyFive, KeyboardFamilies.SixtyFive,
            KeyboardFamilies.SixtyFiveBlocker, KeyboardFamilies.Sixty,
            KeyboardFamilies.Hhkb, KeyboardFamilies.HhkbJis,
            KeyboardFamilies.KeychronQ6,
        };

        /// <summary>The layout the map belongs in.</summary>
        /// <remarks>The one holding the most of the map's keyboard page usages, the
        /// smaller layout on a tie; none when the map has no keys or nothing matches.</remarks>
        internal static LayoutKey[] BestLayout(LightMap map)
        {
            if (map.KeyCount == 0)
                return null;

            var usages = new HashSet<ushort>(map.Usages);

            LayoutKey[] best = null;
            int bestMatch = 0;

            foreach (LayoutKey[] layout in Layouts)
            {
                int match = layout.Count(k => k.Page == KeyboardUsagePage && usages.Contains(k.Id));
                // The match > 0 test means a tie is only weighed once best is set, so best.Length
                // is never read while best is null. On a tie the layout with fewer keys wins.
                if (match > bestMatch || (match == bestMatch && match > 0 && layout.Length < best.Length))
                {
                    best = layout;
                    bestMatch = match;
                }
            }

            // Null when no layout holds any of the map's keyboard usages.
            return best;
        }

        // Built once per map.
        private static readonly ConditionalWeakTable<LightMap, float[]> s_places = new();

        /// <summary>One normalized x, y pair per light, in the order of LightMap.Lights.</summary>
        /// <remarks>NaN where none is known.</remarks>
        public static float[] Of(LightMap map) => s_places.GetValue(map, Build);

        /// <summary>
        /// Runs once per map, and the entry goes when the map is collected. Callers of Of share the
        /// returned array.
        /// </summary>
        private static float[] Build(LightMap map)
        {
            var lights = map.Lights;
            var places = new float[lights.Count * 2];
            // NaN marks a light as unplaced. The fallback below fills only lights whose x is still
            // NaN.
            Array.Fill(places, float.NaN);

            // One light with a position is enough to skip layout matching. Lights without one are
            // then left to the zone and edge fallback.
            if (lights.Any(l => l.HasPosition))
                PlaceByPosition(lights, places);
            else
                PlaceByLayout(map, places);

            int zones = 0, edges = 0;
            for (int i = 0; i < lights.Count; i++)
            {
                if (!float.IsNaN(places[i * 2]))
                    continue;

                var light = lights[i];
                if (light.Kind == LightKind.Zone && map.ZoneCount > 0)
                {
                    // A light's own zone is taken as 1-based. Zone 0 takes the next count instead.
                    // With ZoneCount 4, zone 2 sits at (2 - 0.5) / 4 = 0.375.
                    int zone = light.Zone > 0 ? light.Zone : ++zones;
                    places[i * 2] = (zone - 0.5f) / map.ZoneCount;
                    places[i * 2 + 1] = 0.5f;
                }
                else if (light.Kind == LightKind.Edge && map.EdgeCount > 0)
                {
                    edges++;
                    // Edges go left to right in list order. With EdgeCount 3 they sit at about
                    // 0.17, 0.5 and 0.83.
                    places[i * 2] = (edges - 0.5f) / map.EdgeCount;
                    places[i * 2 + 1] = 0.5f;
                }
            }

            return places;
        }

        private static void PlaceByPosition(IReadOnlyList<LightInfo> lights, float[] places)
        {
            // The bounding box is what becomes the square, so a device does not
            // have to start at its own origin.
            float minX = float.MaxValue, minY = float.MaxValue;
            float maxX = float.MinValue, maxY = float.MinValue;
            foreach (var l in lights)
            {
                if (!l.HasPosition)
                    continue;
                minX = Math.Min(minX, l.X);
                minY = Math.Min(minY, l.Y);
                maxX = Math.Max(maxX, l.X + l.Width);
                maxY = Math.Max(maxY, l.Y + l.Height);
            }
            // A zero span, from a single point or lights stacked in one line, puts every light at
            // 0.5 on that axis.
            float spanX = maxX - minX, spanY = maxY - minY;

            for (int i = 0; i < lights.Count; i++)
            {
                var l = lights[i];
                if (!l.HasPosition)
                    continue;
                // Light centres against the box: with minX 10, maxX 110, X 20 and Width 10, the
                // centre 25 gives 0.15.
                places[i * 2] = spanX > 0f ? (l.X + l.Width / 2f - minX) / spanX : 0.5f;
                places[i * 2 + 1] = spanY > 0f ? (l.Y + l.Height / 2f - minY) / spanY : 0.5f;
            }
        }

        private static void PlaceByLayout(LightMap map, float[] places)
        {
            var layout = BestLayout(map);
            if (layout == null)
                return;

            // The layout's extent is the furthest edge of its keys; each key's
            // centre is normalized against it.
            double width = layout.Max(k => k.X + k.W);
            // With a width of 15 units, a key at X 0 and W 1 is centred at 0.5 / 15, about 0.033.
            double height = layout.Max(k => k.Y + k.H);

            var drawn = new HashSet<ushort>();
            foreach (var key in layout)
            {
                // Only keyboard-page keys are placed. A usage listed twice in a layout is placed
                // by its first entry.
                if (key.Page != KeyboardUsagePage || !drawn.Add(key.Id))
                    continue;
                // Every light carrying this usage gets the same spot.
                foreach (int i in map.IndexesOf(key.Id))
                {
                    places[i * 2] = (float)((key.X + key.W / 2d) / width);
                    places[i * 2 + 1] = (float)((key.Y + key.H / 2d) / height);
                }
            }
            return;
        }
    }
}
