/*
 * Drives Razer ARGB strip controllers, which expose a control HID interface and a separate ARGB
 * interface. Match records the ARGB interface's usage page for each product id, then builds and
 * caches a model for the control interface that names the ARGB interface as its one sibling. The
 * model's BeginWith starts a Session only when exactly one sibling channel is supplied. The
 * Session reads the stored effect and each channel's brightness at start and sends a size report
 * when strip counts change. Each Paint sends six 80-LED packets on the ARGB channel, the first
 * full paint raises every channel's brightness, and HandBack replays the saved frames.
 */
using System;
using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Razer HID ARGB lighting family.
/// </summary>
internal sealed class RazerArgbLighting : IHidLightingFamily
{
    internal const string Detector = "DetectRazerARGBControllers";

    internal const int ArgbInterface = 1;
    /// <summary>
    /// Size of one colour packet: 6 header bytes plus 80 LEDs of 3 bytes fill 246 bytes, and the
    /// rest stays zero. Begin refuses an ARGB channel whose feature report is shorter than this.
    /// </summary>
    internal const int PacketLength = 321;
    /// <summary>
    /// Where the channel's colours start in a packet.
    /// </summary>
    internal const int ColorsAt = 6;
    /// <summary>
    /// Six channels of 80 LEDs cover light addresses 0 to 479: address / 80 gives the channel and
    /// address % 80 the LED within it.
    /// </summary>
    internal const int Channels = 6;
    internal const int ChannelLeds = 80;
    /// <summary>
    /// Packet type byte: channels 0 through 4 send <c>0x04</c>, channel 5 sends <c>0x84</c>.
    /// </summary>
    internal const byte PacketLow = 0x04;

    internal const byte PacketHigh = 0x84;
    /// <summary>
    /// Passed to the wait callback before each channel packet and once more after the last one.
    /// </summary>
    internal const int PacketWaitMs = 1;
    /// <summary>
    /// LED id of the first channel's brightness.
    /// </summary>
    internal const byte FirstChannelLed = 0x1A;

    /// <summary>
    /// LED whose stored effect is read when a session begins.
    /// </summary>
    internal const byte EffectLed = 0x05;

    internal const byte MaxBrightness = 0xFF;
    internal const int RepaintMs = 50;

    /// <summary>
    /// Shared instance, so every model caches into the same two dictionaries.
    /// </summary>
    public static readonly RazerArgbLighting Instance = new RazerArgbLighting();

    // ARGB usage page per product id, learnt from the ARGB interface.
    private readonly Dictionary<ushort, ushort> _pages = [];
    /// <summary>
    /// The key includes the usage page, so a model built before the ARGB page was learnt is kept
    /// apart from one built after.
    /// </summary>
    private readonly Dictionary<(string Name, ushort ProductId, ushort Page), HidLightingModel> _models = [];

    public string Name => "Razer ARGB";

    /// <summary>
    /// An ARGB interface only records its page and returns null. A control collection matches when
    /// it has a registration and feature reports of at least 91 bytes.
    /// </summary>
    public HidLightingModel? Match(HidCollectionInfo collection)
    {
        if (collection?.Path == null)
            return null;

        if (IsArgbInterface(collection))
        {
            // The lock on _models also guards _pages, which is only touched inside it.
            lock (_models)
                _pages[collection.ProductId] = collection.UsagePage;
            return null;
        }

        OpenRgbRegistration? entry = RazerHidTable.Match(collection, Detector);
        if (entry == null || collection.FeatureReportLength < 91)
            return null;

        lock (_models)
        {
            // If the ARGB interface has not been enumerated yet for this product, the control
            // collection's own usage page is used for the sibling.
            ushort page = _pages.TryGetValue(collection.ProductId, out ushort argbPage)
                ? argbPage : collection.UsagePage;
            (string, ushort, ushort) key = (entry.Name, collection.ProductId, page);
            if (!_models.TryGetValue(key, out HidLightingModel? model))
                _models[key] = model = Model(entry.Name, collection.ProductId, page);
            return model;
        }
    }

    /// <summary>
    /// True only when the collection sits on interface 1 and its vendor and product ids appear
    /// among this detector's registrations.
    /// </summary>
    internal static bool IsArgbInterface(HidCollectionInfo collection)
    {
        if (OpenRgbRegistrations.InterfaceOf(collection, OpenRgbRegistrations.BusOf(collection)) != ArgbInterface)
            return false;
        foreach (OpenRgbRegistration entry in RazerHidTable.Of(Detector))
        {
            if (entry.VendorId == collection.VendorId && entry.ProductId == collection.ProductId)
                return true;
        }
        return false;
    }

    internal HidLightingModel Model(string name, ushort productId, ushort argbPage)
    {
        RazerHidDevice? device = RazerHidTable.Device(productId);
        // Products missing from the device table use transaction id 0x3F.
        byte transaction = device?.TransactionId ?? 0x3F;
        return new HidLightingModel
        {
            Family = this,
            Name = name,
            Programs = VendorPrograms.Razer,
            Map = StripMap(productId, null),
            RepaintMs = RepaintMs,
            Siblings = [new HidSibling(ArgbInterface, argbPage)],
            BeginWith = (control, siblings, wait) => siblings?.Count == 1
                ? Session.Begin(control, siblings[0], wait, transaction, productId) : null,
        };
    }

    /// <summary>
    /// The product's light map with each channel's lights cut to the strip's LED count; a
    /// channel whose count is zero keeps all of its lights.
    /// </summary>
    internal static LightMap StripMap(ushort productId, IReadOnlyList<int>? counts)
    {
        LightMap full = RazerHidTable.MapOf(productId);
        var strips = new LightStrip[Channels];
        for (int c = 0; c < Channels; ++c)
            strips[c] = new LightStrip(c + 1, ChannelLeds, Math.Min(StripCounts.At(counts, c + 1), ChannelLeds));

        var lights = new List<LightInfo>(full.Lights.Count);
        foreach (LightInfo light in full.Lights)
        {
            // Example: channel 2 sized to 30 gives strips[1].Leds = 30. Address 85 is LED 5 of
            // that channel and is kept, while address 115 is LED 35 and is dropped. Addresses of
            // 480 and above are always kept.
            int channel = light.Address / ChannelLeds;
            if (channel < Channels && strips[channel].Leds != 0 && light.Address % ChannelLeds >= strips[channel].Leds)
                continue;
            lights.Add(light);
        }
        return new LightMap(lights, full.Source) { Product = full.Product, Strips = strips };
    }

    /// <summary>
    /// The 13-byte strip-size report: the channel count, then a status byte and an LED count
    /// per channel.
    /// </summary>
    internal static byte[] SizeReport(byte transaction, IReadOnlyList<int>? counts)
    {
        Span<byte> arguments = stackalloc byte[13];
        arguments[0] = (byte)Channels;
        for (int c = 0; c < Channels; ++c)
        {
            // Example: an unset count of 0 on the first channel writes status 1 (its channel
            // number) and count 0. A count of 120 is capped and writes status 25 and count 80.
            int n = Math.Min(StripCounts.At(counts, c + 1), ChannelLeds);
            arguments[1 + 2 * c] = (byte)(n == 0 ? c + 1 : 25);
            arguments[2 + 2 * c] = (byte)n;
        }
        return RazerDirectProtocol.Report(transaction, 0x0F, 0x08, 13, arguments);
    }

    /// <summary>
    /// One channel of raw RGB, zero when a light has no colour yet so a strip the engine has
    /// not filled paints black.
    /// </summary>
    internal static byte[] Packet(int channel, IReadOnlyList<int>? colors, int first)
    {
        var packet = new byte[PacketLength];
        // Bytes 0 and 4 stay zero, bytes 2 and 3 both carry the channel, and byte 5 is 79, the
        // last LED index.
        packet[1] = channel < 5 ? PacketLow : PacketHigh;
        packet[2] = (byte)channel;
        packet[3] = (byte)channel;
        packet[5] = (byte)(ChannelLeds - 1);
        for (int i = 0; i < ChannelLeds; ++i)
        {
            // first is the offset of this channel in colors; for channel 2 it is 160. LEDs past
            // the end of colors are sent black.
            int led = first + i;
            int color = colors != null && led < colors.Count ? colors[led] : 0;
            // Colours are 0xRRGGBB: 0x123456 is written as 0x12, 0x34, 0x56.
            packet[ColorsAt + 3 * i + 0] = (byte)((color >> 16) & 0xFF);
            packet[ColorsAt + 3 * i + 1] = (byte)((color >> 8) & 0xFF);
            packet[ColorsAt + 3 * i + 2] = (byte)(color & 0xFF);
        }
        return packet;
    }

    internal static unsafe byte[] BrightnessWrite(byte transaction, byte led, byte brightness)
    {
        Span<byte> arguments = stackalloc byte[3];
        arguments[0] = 0;
        arguments[1] = led;
        arguments[2] = brightness;
        return RazerDirectProtocol.Report(transaction, 0x0F, 0x04, 3, arguments);
    }

    /// <summary>
    /// One frame per channel, setting brightness LEDs 0x1A to 0x1F to 0xFF.
    /// </summary>
    internal static byte[][] FullBrightness(byte transaction)
    {
        var frames = new byte[Channels][];
        for (int c = 0; c < Channels; ++c)
            frames[c] = BrightnessWrite(transaction, (byte)(FirstChannelLed + c), MaxBrightness);
        return frames;
    }

    internal sealed class Session : HidLightingSession
    {
        private readonly IHidReportChannel _control;
        private readonly IHidReportChannel _argb;
        private readonly byte _transaction;
        /// <summary>
        /// Frames captured in Begin. The first Paint exposes them as CrashFrames, and they stay
        /// there until HandBack succeeds.
        /// </summary>
        private readonly byte[][] _handBack;
        private bool _direct;
        private readonly ushort _productId;
        /// <summary>
        /// Assigned only by SizeStrips.
        /// </summary>
        private LightMap _map;

        /// <summary>
        /// Empty until the first Paint, so HandBack does nothing before that.
        /// </summary>
        private byte[][] _crash = [];

        // The size report goes out only when the strip counts change.
        private IReadOnlyList<int> _sizeSent = StripCounts.None;

        private Session(IHidReportChannel control, IHidReportChannel argb, byte transaction, byte[][] handBack, ushort productId)
        {
            _control = control; _argb = argb; _transaction = transaction; _handBack = handBack; _productId = productId;
        }

        public override LightMap Map => _map;

        /// <summary>
        /// Rebuilds the map on every call. Only a false result fails. On null the counts are not
        /// recorded, so the next call sends the report again.
        /// </summary>
        public override bool SizeStrips(IHidReportChannel io, Action<int>? wait, IReadOnlyList<int>? counts)
        {
            _map = StripMap(_productId, counts);
            if (StripCounts.Same(_sizeSent, counts))
                return true;
            bool? r = RazerFeatureLink.Send(_control, SizeReport(_transaction, counts), 250);
            if (r == true)
                _sizeSent = counts;
            return r != false;
        }

        /// <summary>
        /// Reads the stored effect and the per-channel brightness so the hand-back can restore
        /// them.
        /// </summary>
        internal static Session? Begin(IHidReportChannel control, IHidReportChannel argb, Action<int>? wait, byte transaction, ushort productId)
        {
            if (control == null || argb == null || argb.FeatureReportLength < PacketLength)
                return null;
            var frames = new List<byte[]>();
            byte[]? effect = RazerFeatureLink.Query(control, wait, RazerDirectProtocol.StoredEffectRead(transaction, EffectLed));
            // If the stored effect cannot be read or parsed, a spectrum effect for LED 5 is saved
            // instead, so the hand-back always holds at least one frame.
            frames.Add(effect != null && RazerDirectProtocol.TryStoredEffect(transaction, EffectLed, effect, out byte[]? hold)
                ? hold! : RazerDirectProtocol.ExtendedSpectrum(transaction, EffectLed));
            for (int c = 0; c < Channels; ++c)
            {
                byte led = (byte)(FirstChannelLed + c);
                byte[]? brightness = RazerFeatureLink.Query(
                    control, wait, RazerDirectProtocol.ExtendedBrightnessRead(transaction, led));
                // A reply counts only when byte 10 echoes the LED id. Byte 11 is then the
                // brightness to restore, and a channel without a valid reply is not restored.
                if (brightness != null && brightness[10] == led)
                    frames.Add(BrightnessWrite(transaction, led, brightness[11]));
            }
            return new Session(control, argb, transaction, frames.ToArray(), productId);
        }

        public override bool Feature => true;
        public override byte[][] CrashFrames => _crash;

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int>? wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            if (!_direct)
                _crash = _handBack;
            // All 480 LEDs start black. Only the first min(lights, colors) pairs are used, and the
            // unsigned compare also drops negative addresses.
            var working = new int[Channels * ChannelLeds];
            int n = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
            for (int i = 0; i < n; ++i)
            {
                LightInfo light = lights![i];
                if ((uint)light.Address < (uint)working.Length)
                    working[light.Address] = colors![i];
            }

            for (int ch = 0; ch < Channels; ++ch)
            {
                wait?.Invoke(PacketWaitMs);
                bool? r = RazerFeatureLink.Send(_argb, Packet(ch, working, ch * ChannelLeds), 25);
                // A null result asks for a retry in 25 ms. The next Paint sends all six packets
                // again from channel 0.
                if (r == null)
                    return Later();
                if (r == false)
                    return HidLightingPaint.Failed;
            }
            wait?.Invoke(PacketWaitMs);
            // Brightness is raised only after a complete colour frame has gone out. _direct is set
            // only when all six writes succeed, so a partial failure repeats them on the next
            // Paint.
            if (!_direct)
            {
                foreach (byte[] frame in RazerArgbLighting.FullBrightness(_transaction))
                {
                    bool? b = RazerFeatureLink.Send(_control, frame, 250);
                    if (b == null)
                        return Later();
                    if (b == false)
                        return HidLightingPaint.Failed;
                }
                _direct = true;
            }
            return HidLightingPaint.Sent;
        }

        private HidLightingPaint Later()
        {
            LaterMs = 25;
            return HidLightingPaint.Later;
        }

        /// <summary>
        /// Replays the frames on the control channel, whatever io is passed. It stops at the first
        /// write that is not true and keeps _crash so a later call can retry. On success the next
        /// Paint arms the frames and raises brightness again.
        /// </summary>
        public override bool HandBack(IHidReportChannel io, Action<int>? wait)
        {
            if (_crash.Length == 0)
                return true;
            foreach (byte[] frame in _crash)
            {
                if (RazerFeatureLink.Send(_control, frame, 250) != true)
                    return false;
            }
            _direct = false;
            _crash = [];
            return true;
        }
    }
}
