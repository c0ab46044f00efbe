using System;
using System.Globalization;
using System.Text.RegularExpressions;
using PadForge.Common;

namespace PadForge.Common.Input.Peripherals;

// The matcher's helpers: the direct mode, the path carrying the HID identity, the receiver
// marker that holds an identity not worth claiming, the built-in keyboards a serial key can
// resolve onto, and the LED map of a controller.
internal static class OpenRgbDevices
{
    internal const string DirectModeName = "Direct";
    private const string HidPrefix = "HID: ";
    private const string InterfacePrefix = @"\\?\";
    private const string ReceiverMarker = "Wireless Index:";
    private const string SerialPrefix = "COM: ";
    private const int KindNone = 0;
    private const int KindKeyboard = 1;
    private const int KindMouse = 2;
    private const uint FlagSingleLed = 1;
    private const int ZoneTypeMatrix = 2;
    private static readonly Regex UsbIds = new(@"vid_([0-9a-f]{4})&pid_([0-9a-f]{4})", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    private static readonly Regex BluetoothIds = new(@"_vid&[0-9a-f]{4}([0-9a-f]{4})_pid&([0-9a-f]{4})", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    // The first mode named "Direct" in colour mode 1 (per-LED), or -1.
    public static int DirectMode(OpenRgbController? controller)
    {
        if (controller?.Modes == null)
            return -1;

        for (int i = 0; i < controller.Modes.Count; i++)
        {
            var mode = controller.Modes[i];
            if (mode != null && mode.Name == DirectModeName && mode.ColorMode == 1)
                return i;
        }

        return -1;
    }

    // The HID path behind a controller location. Only HID locations carry the VID/PID/serial
    // that identify the physical device; anything else returns null.
    public static string? HidPath(string? location)
    {
        if (location == null)
            return null;

        string rest;
        // A "HID: " location has its prefix stripped. A bare interface path starting with \\?\ is
        // already the path itself.
        if (location.StartsWith(HidPrefix, StringComparison.Ordinal))
            rest = location.Substring(HidPrefix.Length);
        else if (location.StartsWith(InterfacePrefix, StringComparison.Ordinal))
            rest = location;
        else
            return null;

        // The path ends at the first whitespace. A prefix followed by a space or nothing yields
        // null.
        int end = 0;
        while (end < rest.Length && !char.IsWhiteSpace(rest[end]))
            end++;

        return end == 0 ? null : rest.Substring(0, end);
    }

    // A wireless receiver's downlink carries the marker: every slot on it shares the one HID
    // identity whether or not something paired, so it identifies no single device.
    public static bool OnReceiver(string? location)
        => location != null && location.Contains(ReceiverMarker, StringComparison.Ordinal);

    // The built-in laptop keyboards, by their full location strings.
    public static bool BuiltInKeyboard(string? location)
        => location == @"\\.\ATKACPI" || location == @"ROOT\\WMI:hpqBIntM";

    // The built-in key a location can hold a serial key for (WMI rows pass through as their
    // full names); null for locations that cannot be held directly.
    public static string? HeldKey(string? location)
    {
        if (BuiltInKeyboard(location))
            return location;

        if (location != null && location.StartsWith(SerialPrefix, StringComparison.Ordinal))
        {
            // Example: "COM: COM3 " becomes \\.\COM3. An empty port name gives null.
            string port = location.Substring(SerialPrefix.Length).Trim();
            return port.Length == 0 ? null : @"\\.\" + port;
        }

        return null;
    }

    // VID and PID off a HID path in its USB or Bluetooth shape; (0, 0) when neither matches.
    public static (ushort Vid, ushort Pid) IdsOf(string? path)
    {
        if (string.IsNullOrEmpty(path))
            return (0, 0);

        // The USB shape is tried first. Example: "vid_1a2b&pid_3c4d" gives (0x1A2B, 0x3C4D). The
        // Bluetooth shape keeps only the last four digits of its eight-digit vendor field. Each
        // group is exactly four hex digits, so Parse cannot overflow a ushort.
        var match = UsbIds.Match(path);
        if (!match.Success)
            match = BluetoothIds.Match(path);

        return match.Success
            ? (ushort.Parse(match.Groups[1].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture),
               ushort.Parse(match.Groups[2].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture))
            : ((ushort)0, (ushort)0);
    }

    // How the device type reads for the matcher: keyboards (5), keypads (18) and laptops (19)
    // are keyboards, mice (6) are mice, the rest are none of the matcher's business.
    public static int KindOf(int type) => type switch
    {
        5 or 18 or 19 => KindKeyboard,
        6 => KindMouse,
        _ => KindNone,
    };

    // A zone's addressable LEDs; a zone flagged as one physical LED counts 1.
    public static int LedsIn(OpenRgbZone? zone)
    {
        if (zone == null)
            return 0;

        uint count = zone.LedsCount;
        // Example: a flagged zone reporting 12 LEDs counts 1, while a zone reporting 0 stays 0.
        if ((zone.Flags & FlagSingleLed) != 0 && count > 1)
            count = 1;

        // Clamped so the cast can never turn a huge count negative.
        return (int)Math.Min(count, int.MaxValue);
    }

    // One light per LED: a name that resolves to a key or a label keeps it, a logo stays a
    // logo, and the rest fall into numbered zones, placed by their zone's matrix when it has one.
    public static LightMap Map(OpenRgbController? controller)
    {
        if (controller == null)
            return LightMap.Empty;

        // The colour array sets the light count. Names past the end of Leds read as null.
        int count = controller.Colors?.Length ?? 0;
        var lights = new LightInfo[count];
        var positioned = new bool[count];
        var at = new (int Row, int Column)[count];
        bool memory = KindOf(controller.Type) == KindKeyboard;

        int zoneIndex = 0;
        int zoneNumber = 0;
        var zones = controller.Zones ?? Array.Empty<OpenRgbZone>();

        // Which part of the device each LED belongs to, in controller order: names carry no
        // zone ("Logo Lighting"), so which zone an LED sits in is only knowable from the
        // shape, and there may be any number of zones.
        var zoneOf = new int[count];
        // LEDs past the last zone keep -1, meaning no owner.
        Array.Fill(zoneOf, -1);
        for (int z = 0; z < zones.Count; z++)
        {
            var zone = zones[z];
            int leds = LedsIn(zone);
            // Zones consume LEDs in order: sizes 3 and 5 put LEDs 0–2 in zone 0 and 3–7 in zone 1.
            // A zone that overruns count is cut at count.
            int end = Math.Min(count, zoneIndex + leds);
            for (int j = zoneIndex; j < end; j++)
                zoneOf[j] = z;

            if (zone != null && zone.Matrix.Length > 0 && zone.MatrixWidth > 0)
            {
                for (int i = 0; i < zone.Matrix.Length; i++)
                {
                    uint led = zone.Matrix[i];
                    // uint.MaxValue marks an empty cell. Entries are zone-relative and must fall
                    // inside the zone.
                    if (led == uint.MaxValue || led >= leds)
                        continue;

                    long global = zoneIndex + led;
                    if (global >= count)
                        continue;

                    positioned[global] = true;
                    // Cells run row by row: with width 4, cell 6 is row 1, column 2.
                    at[global] = ((int)(i / zone.MatrixWidth), (int)(i % zone.MatrixWidth));
                }
            }

            // Advances by the adjusted size, so a single-LED zone takes one slot.
            zoneIndex += leds;
        }

        int[] zoneNumbers = new int[zones.Count];
        for (int i = 0; i < count; i++)
        {
            string? name = controller.Leds != null && i < controller.Leds.Count ? controller.Leds[i] : null;
            int owner = zoneOf[i];
            var zone = owner >= 0 ? zones[owner] : null;
            LightInfo info;
            // Order matters: key usage, then named label, then logo, then keyboard matrix, then
            // zone. A name found in the label table, such as "Key: ROG", stays Other with a Logo
            // label and never becomes a Logo light.
            if (OpenRgbKeys.TryGet(name, out ushort usage, out LightLabel label, out int number) && usage != 0)
                info = new LightInfo(i, LightKind.Key, usage, LightKeySource.Generated);
            else if (name != null
                && OpenRgbKeys.TryGet(name, out ushort _, out LightLabel namedLabel, out int namedNumber))
            {
                info = new LightInfo(i, LightKind.Other)
                {
                    Label = namedLabel,
                    LabelNumber = namedNumber,
                };
            }
            else if (NamesLogo(name) || NamesLogo(zone?.Name))
                info = new LightInfo(i, LightKind.Logo);
            else if (memory && zone != null && zone.Type == ZoneTypeMatrix)
            {
                // A keyboard's matrix LEDs that name no key stay unlabelled.
                info = new LightInfo(i, LightKind.Other);
            }
            else
            {
                int z = Math.Max(owner, 0);
                // A zone is numbered from 1 on its first unmatched LED. Zones made entirely of
                // keys or labels get no number, so numbering stays dense: if zone 0 is all keys,
                // zone 1 becomes 1.
                if (owner >= 0 && zoneNumbers[owner] == 0)
                    zoneNumbers[owner] = ++zoneNumber;

                // LEDs outside any zone share the highest number given so far, or 1 if none has
                // been given.
                info = new LightInfo(i, LightKind.Zone)
                {
                    Zone = owner >= 0 ? zoneNumbers[z] : Math.Max(1, zoneNumber),
                };
            }

            // Only matrix cells get a position, each 1×1. Other LEDs stay unplaced.
            if (positioned[i])
            {
                info.X = at[i].Column;
                info.Y = at[i].Row;
                info.Width = 1;
                info.Height = 1;
                info.HasPosition = true;
            }

            lights[i] = info;
        }

        return new LightMap(lights, "OpenRGB SDK server: " + controller.Name);
    }

    // A logo LED, known by its own name or by its zone's.
    private static bool NamesLogo(string? name)
        => name != null && name.Contains("Logo", StringComparison.OrdinalIgnoreCase);
}
