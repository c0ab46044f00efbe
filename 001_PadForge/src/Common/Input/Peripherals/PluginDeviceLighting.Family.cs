using System;
using System.Collections.Generic;
using System.Linq;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

// The family itself: the device list, the match, the model, and the frame helpers the
// device builders share.
internal sealed partial class PluginDeviceLighting : IHidLightingFamily
{
    public static readonly PluginDeviceLighting Instance = new();

    public string Name => "Plugin devices";

    /// <summary>Addresses one strip takes: strip s's LED i sits at s * StripSpan + i.</summary>
    internal const int StripSpan = 4096;

    /// <summary>How long a device is given to answer, and the 20-byte report of the Void headsets.</summary>
    internal const int AnswerMs = 20;

    /// <summary>The Rama M65-B's lights: nine reports of nine. 0x51 is also the command byte of the ASUS mice and monitors.</summary>
    internal const int RamaLeds = 0x51;

    /// <summary>The monitors repaint every 200 ms; 200 (0xC8) is also the Void headsets' control report.</summary>
    internal const int AlienwareMonitorRepaintMs = 200;

    /// <summary>The vendor collection the EVision and SONIX keyboards draw on.</summary>
    internal const int SonixPage = 0xFF1C;
    internal const int SonixUsage = 0x92;

    /// <summary>0x87, the byte the Alienware monitor's start report carries where its colour reports do.</summary>
    internal const int OriosKeyboardSlots = 0x87;

    private static readonly VendorProgram[] s_icue = [VendorPrograms.CorsairIcue];

    /// <summary>Every device this family paints, in the order they are tried.</summary>
    internal static readonly IReadOnlyList<PluginDevice> Devices =
    [
        .. Glorious(), .. StripControllers(), .. QmkBoards(), .. RamaM65B(),
        .. AlienwareDevices(), .. AsusDevices(), .. AsusMice(),
        .. CorsairHeadsetPlugins(), .. HyperxPlugins(), .. MountainPlugins(),
    ];

    private readonly KeyboardLedNames.ModelCache _models = new();

    public HidLightingModel? Match(HidCollectionInfo collection)
    {
        if (collection is null)
            return null;
        // The first device that fits wins, as the families do in the registry.
        foreach (var device in Devices)
            if (Fits(device, collection))
                return _models.Get($"{device.Name}:{device.VendorId:X4}:{device.ProductId:X4}:{device.Interface}:{device.UsagePage}",
                    () => Model(device));
        return null;
    }

    /// <summary>The plugin row a QMK board is painted through, or null when none fits.</summary>
    internal static PluginDevice? QmkRowOf(HidCollectionInfo collection)
        => collection is null ? null : Devices.FirstOrDefault(d => d.QmkFirmware && Fits(d, collection));

    /// <summary>How often a row's picture must go out again to stay shown; 0 when once is enough.</summary>
    internal static int PictureAgainMsOf(PluginDevice row) => row.KeepAliveMs;

    /// <summary>A session for a board flashed with the plugin firmware, or null when it does not answer as one.</summary>
    internal static HidLightingSession? BeginIfFlashed(PluginDevice row, IHidReportChannel io, Action<int> wait)
    {
        if (row.Answers is not null && !row.Answers(io, wait))
            return null;
        return Begin(row, io, [], wait);
    }

    /// <summary>
    /// Vendor and product, the interface (one or a list), the usage page and usage where the row
    /// names them, and a report of the kind the row writes.
    /// </summary>
    private static bool Fits(PluginDevice device, HidCollectionInfo collection)
    {
        if (collection.VendorId != device.VendorId || collection.ProductId != device.ProductId)
            return false;
        if (device.UsagePage >= 0 && collection.UsagePage != device.UsagePage)
            return false;
        if (device.Usage >= 0 && collection.Usage != device.Usage)
            return false;
        if (device.Interface >= 0 || device.Interfaces is { Length: > 0 })
        {
            int number = OpenRgbRegistrations.InterfaceOf(collection, OpenRgbRegistrations.BusOf(collection));
            if (device.Interface >= 0 ? number != device.Interface : !device.Interfaces.Contains(number))
                return false;
        }
        if (device.Feature ? collection.FeatureReportLength <= 0 : collection.OutputReportLength <= 0)
            return false;
        return device.OnlyWhen?.Invoke() != false;
    }

    private HidLightingModel Model(PluginDevice device) => new()
    {
        Family = this,
        Name = device.Name,
        Map = MapOf(device, device.Lights, StripCounts.None),
        Programs = device.Programs,
        HeldByWindows = device.HeldByWindows,
        RepaintMs = device.RepaintMs,
        HoldMs = device.HoldMs,
        KeepAliveMs = device.KeepAliveMs,
        KeepAliveIdleMs = device.KeepAliveMs,
        Siblings = device.Siblings,
        Begin = (io, wait) => Begin(device, io, [], wait),
        BeginWith = (io, siblings, wait) => Begin(device, io, siblings, wait),
    };

    /// <summary>
    /// A row with a handshake that the device does not answer goes to the row's other session;
    /// a row that asks the device which board it is gets nothing when the board is not known.
    /// </summary>
    private static HidLightingSession? Begin(PluginDevice device, IHidReportChannel io,
        IReadOnlyList<IHidReportChannel> siblings, Action<int> wait)
    {
        if (io is null)
            return null;
        if (device.Answers is not null && !device.Answers(io, wait))
            return device.Otherwise?.Invoke(io, wait);
        PluginVariant? variant = null;
        if (device.AskVariant is not null)
        {
            variant = device.AskVariant(io, siblings ?? [], wait);
            if (variant is null)
                return null;
        }
        return new Session(device, variant, siblings ?? []);
    }

    /// <summary>
    /// The lights a row shows: its own, and for a strip row one light per LED of each sized strip,
    /// or one zone light per strip not sized yet.
    /// </summary>
    internal static LightMap MapOf(PluginDevice device, IReadOnlyList<LightInfo>? lights, IReadOnlyList<int> counts)
    {
        var all = new List<LightInfo>(lights ?? []);
        var strips = new LightStrip[device.StripMaxLeds.Count];
        for (int strip = 0; strip < strips.Length; strip++)
        {
            int count = Math.Min(StripCounts.At(counts, strip + 1), device.StripMaxLeds[strip]);
            strips[strip] = new LightStrip(strip + 1, device.StripMaxLeds[strip], count);
            if (count == 0)
                all.Add(new LightInfo(strip * StripSpan, LightKind.Zone, 0, LightKeySource.None) { Zone = strip + 1 });
            for (int led = 0; led < count; led++)
                all.Add(new LightInfo(strip * StripSpan + led, LightKind.Edge, 0, LightKeySource.None) { Zone = strip + 1 });
        }
        return new LightMap(all, "plugin " + device.Plugin)
        {
            Product = $"plugin:{device.VendorId:X4}:{device.ProductId:X4}",
            Strips = strips,
        };
    }

    /// <summary>
    /// One strip's colours from the address table. A sized strip reads its own LEDs; a strip not
    /// sized shows its zone colour on all <paramref name="leds"/>.
    /// </summary>
    internal static int[] StripColors(int[] byAddress, int strip, int leds, bool sized)
    {
        var colors = new int[leds];
        for (int i = 0; i < leds; i++)
        {
            int address = strip * StripSpan + (sized ? i : 0);
            colors[i] = address < byAddress.Length ? byAddress[address] : 0;
        }
        return colors;
    }

    /// <summary>The variant a key table stands for: its lights, one slot per index up to the highest.</summary>
    internal static PluginVariant VariantOf(PluginKeyTable table, Func<int[], IEnumerable<PluginStep>> picture)
        => new(table.Lights(), table.Indexes.Length == 0 ? 0 : table.Indexes.Max() + 1, picture, false);

    /// <summary>XOR of bytes 3 through 88 of a 91-byte Chroma report.</summary>
    internal static byte RazerCrc(byte[] report)
    {
        byte crc = 0;
        for (int i = 3; i < 89; i++)
            crc ^= report[i];
        return crc;
    }

    /// <summary>A zeroed report of <paramref name="length"/> bytes starting with <paramref name="bytes"/>.</summary>
    internal static byte[] Frame(int length, params byte[] bytes)
    {
        var frame = new byte[length];
        Array.Copy(bytes, frame, Math.Min(bytes.Length, length));
        return frame;
    }

    /// <summary>A zeroed report of <paramref name="length"/> bytes with each value at its index.</summary>
    internal static byte[] Frame(int length, params ValueTuple<int, byte>[] bytes)
    {
        var frame = new byte[length];
        foreach (var (index, value) in bytes)
            frame[index] = value;
        return frame;
    }

    /// <summary>Red, green and blue of <paramref name="color"/> (0xRRGGBB) at <paramref name="at"/>.</summary>
    internal static void PutRgb(byte[] frame, int at, int color)
    {
        frame[at] = R(color);
        frame[at + 1] = G(color);
        frame[at + 2] = B(color);
    }

    internal static byte R(int color) => (byte)(color >> 16);
    internal static byte G(int color) => (byte)(color >> 8);
    internal static byte B(int color) => (byte)color;

    /// <summary>Light <paramref name="address"/> as numbered zone <paramref name="zone"/>.</summary>
    internal static LightInfo Zone(int address, int zone)
        => new(address, LightKind.Zone, 0, LightKeySource.None) { Zone = zone };

    /// <summary>Zones 1 to <paramref name="count"/> at addresses 0 to count - 1.</summary>
    internal static LightInfo[] Zones(int count) => Enumerable.Range(0, count).Select(i => Zone(i, i + 1)).ToArray();

    internal static LightInfo Logo(int address)
        => new(address, LightKind.Logo, 0, LightKeySource.None) { Label = LightLabel.Logo };

    internal static LightInfo Edge(int address) => new(address, LightKind.Edge, 0, LightKeySource.None);

    internal static LightInfo Status(int address) => new(address, LightKind.Status, 0, LightKeySource.None);

    internal static LightInfo Wheel(int address)
        => new(address, LightKind.Other, 0, LightKeySource.None) { Label = LightLabel.ScrollWheel };
}
