/*
 * Finds Corsair devices of vendor 0x1B1C and drives their lighting through the iCUE V2 frame
 * protocol. Match resolves a registration from the OpenRGB tables, or from the plugin tables when
 * none matches, and caches one lighting model per detector and product id. The model's Begin
 * builds a Link whose fields (write command, light control, packet size, handle, skip-reads) are
 * set once and then shape every later frame. Begin also resolves the product behind a receiver,
 * probes the endpoint, switches render mode and reads the layout. It then returns a Session that
 * packs colours with PictureData, splits them with DataFrames and uploads them through
 * Link.SendData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Corsair keyboards, mice, mousemats and headsets that speak the iCUE firmware vocabulary
/// "CorsairPeripheralV2". Detection follows OpenRGB's CorsairPeripheralV2 controller. Devices that
/// OpenRGB lacks come from the SignalRGB plugin tables.
///
/// Every frame starts with the write command. It is 8 for a wired device and 9 for a device behind
/// a receiver. It is 128 for the K57 over USB, which gives no answers. Property reads are command 2
/// and property writes are command 1. A colour upload opens the endpoint (13) and sends one begin
/// frame (6). It then sends as many continue frames (7) as the data needs and closes the endpoint (5).
///
/// Receivers are asked for the product id behind them. Keyboards are asked for their layout.
/// Hand back puts the device in its own render mode again.
/// </summary>
internal sealed class CorsairPeripheralV2Lighting : IHidLightingFamily
{
    internal const string OpenRgbFamily = "CorsairPeripheralV2Controller";
    internal const string DetectHardware = "DetectCorsairV2HardwareControllers";
    internal const int RepaintMs = 33;
    internal const int AnswerMs = 50;
    /// <summary>
    /// Read timeout for the drain reads before an upload and for the optional answer after a begin
    /// frame.
    /// </summary>
    internal const int ShortAnswerMs = 3;
    internal const int PaceMs = 2;
    /// <summary>
    /// GetRetry makes at most 8 attempts with 7 pauses of 120 ms between them, so about 840 ms of
    /// waiting plus the read timeouts.
    /// </summary>
    internal const int PidRetries = 8;
    internal const int PidRetryMs = 120;
    internal const int KeepAliveMs = 30000;
    internal const byte WriteWired = 8;
    internal const byte WriteWireless = 9;
    internal const byte WriteK57 = 128;
    internal const byte LightCtrl1 = 1;
    internal const byte LightCtrl2 = 34;
    /// <summary>
    /// Get returns this when the answer's status byte is non-zero; GetRetry treats it, like 0, as
    /// "no answer yet".
    /// </summary>
    internal const uint NoValue = 0xFFFFFFFFu;
    /// <summary>
    /// Cap on the reads that empty pending input before an upload with handle 0, so the loop ends
    /// even if the device keeps answering.
    /// </summary>
    internal const int MaxClearReads = 64;
    internal const ushort LaptopReceiver = 3329;
    internal const byte LightCtrlMonochrome = 16;
    internal const ushort K57Wired = 7022;
    /// <summary>
    /// Full frame length; Frame leaves byte 0 at zero and puts the payload from byte 1.
    /// </summary>
    internal const int DefaultPacketSize = 1025;

    /// <summary>
    /// Keyed by (detector, product id); every access in Match holds _gate.
    /// </summary>
    private readonly Dictionary<(string, int), HidLightingModel> _models = new Dictionary<(string, int), HidLightingModel>();
    private readonly object _gate = new object();

    public static readonly CorsairPeripheralV2Lighting Instance = new CorsairPeripheralV2Lighting();

    /// <summary>
    /// Match looks these product ids up in the OpenRGB tables under 7087; the plugin fallback still
    /// receives the collection's own id.
    /// </summary>
    internal static readonly Dictionary<ushort, ushort> OtherIds = new Dictionary<ushort, ushort>
    {
        [7119] = 7087,
        [7107] = 7087,
        [7101] = 7087,
    };

    /// <summary>
    /// Built once on first use. It takes the plugin rows that are not receivers and are not already
    /// in CorsairLights.V2Devices. It then adds a monochrome copy of the K60 RGB PRO entry with
    /// product 7043 and picture handle 0.
    /// </summary>
    internal static readonly Lazy<CorsairV2Device[]> PluginDevices = new Lazy<CorsairV2Device[]>(() =>
        PluginCorsairTables.Devices
            .Where(d => !IsReceiver(d.Product) && CorsairLights.V2Devices.All(v => v.ProductId != d.Product))
            .Select(PluginDevice)
            .Append(CorsairLights.K60RgbProDevice with { Name = "Corsair K60 PRO", ProductId = 7043, Monochrome = true, PictureHandle = 0 })
            .ToArray());

    public CorsairPeripheralV2Lighting()
    {
    }

    public string Name => "Corsair (V2 peripherals)";

    /// <summary>
    /// For these ids Begin always switches to the wireless write command and must get an answer to
    /// property 18 to go on.
    /// </summary>
    internal static bool IsReceiver(uint productId)
    {
        switch (productId)
        {
            case 3329:
            case 7013:
            case 7014:
            case 7078:
            case 7132:
            case 11008:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// For these ids Begin skips the endpoint probe that can fall back from light control 34 to 1.
    /// </summary>
    internal static bool KeepsResource22(uint productId)
    {
        return productId == 7036u || productId == 7037u || productId == 7087u || productId == 7109u;
    }

    public HidLightingModel Match(HidCollectionInfo collection)
    {
        if (collection == null || collection.VendorId != 0x1B1C)
        {
            return null;
        }

        // Only the lookup uses the mapped id; the cache key comes from whatever registration is
        // found.
        HidCollectionInfo lookup = OtherIds.TryGetValue(collection.ProductId, out ushort otherId)
            ? collection with { ProductId = otherId }
            : collection;

        List<OpenRgbRegistration> registrations = OpenRgbRegistrations.Match(OpenRgbFamily, lookup, -1);
        // The first OpenRGB registration wins; the plugin path runs only when none matched.
        OpenRgbRegistration registration = registrations.Count > 0 ? registrations[0] : PluginRegistration(collection);
        if (registration == null)
        {
            return null;
        }

        lock (_gate)
        {
            // Collections with the same detector and product id share one model instance.
            var key = (registration.Detector, registration.ProductId);
            if (!_models.TryGetValue(key, out HidLightingModel model))
            {
                _models[key] = model = Model(registration);
            }
            return model;
        }
    }

    private HidLightingModel Model(OpenRgbRegistration registration)
    {
        ushort productId = (ushort)registration.ProductId;
        string product = CorsairLights.Product(productId);
        // Only registrations with this detector can later upload in the triplet picture format.
        bool hardware = registration.Detector == DetectHardware;
        CorsairV2Device device = DeviceOf(productId);

        LightMap map;
        // With no table entry the model starts with an empty map; Begin builds the real one once
        // it knows the product and layout.
        if (device == null)
        {
            map = new LightMap(Array.Empty<LightInfo>(), "OpenRGB CorsairPeripheralV2Devices.cpp, device not asked yet")
            {
                Product = product,
            };
        }
        else
        {
            // ANSI is assumed here because the layout answer only arrives in Begin.
            map = MapOf(device, KeyboardLayout.AnsiQwerty, out _);
        }

        return new HidLightingModel
        {
            Family = this,
            Name = registration.Name,
            Map = map,
            Programs = new VendorProgram[] { VendorPrograms.CorsairIcue },
            RepaintMs = RepaintMs,
            KeepAliveMs = KeepAliveMs,
            KeepAliveIdleMs = KeepAliveMs,
            Begin = (io, wait) => Begin(io, wait, hardware, product, productId),
            Owed = path => CorsairSession.Owed(KeyboardProfileBackups.DeviceKey(product, path)),
            Repair = (io, wait) => CorsairSession.Repair(io, wait, KeyboardProfileBackups.DeviceKey(product, io?.Path), 0),
        };
    }

    /// <summary>
    /// Built-in entries are searched first, so they win over a plugin row with the same id; returns
    /// null if neither list has it.
    /// </summary>
    internal static CorsairV2Device DeviceOf(uint productId)
    {
        foreach (CorsairV2Device device in CorsairLights.V2Devices)
        {
            if (device.ProductId == productId)
            {
                return device;
            }
        }
        foreach (CorsairV2Device device in PluginDevices.Value)
        {
            if (device.ProductId == productId)
            {
                return device;
            }
        }
        return null;
    }

    private static CorsairV2Device PluginDevice(PluginCorsairDevice row)
    {
        // This product reuses the built-in K70 RGB PRO definition instead of the plugin key table.
        if (row.Product == 7124)
        {
            return CorsairLights.K70RgbProDevice with { Name = "Corsair K70 RGB PRO", ProductId = 7124, PictureHandle = 0 };
        }

        PluginKeyTable table = row.Table();
        // Without usages, each name is paired by position with the address in Indexes; otherwise
        // PluginKeyNames builds the lights from the table.
        IReadOnlyList<LightInfo> lights = table.Usages == null
            ? table.Names.Select((name, i) => PluginKeyNames.Named(table.Indexes[i], name)).ToArray()
            : PluginKeyNames.Lights(table, 0, null);

        CorsairDeviceType type;
        switch (row.Kind)
        {
            case PluginCorsairKind.Keyboard:
                type = CorsairDeviceType.Keyboard;
                break;
            case PluginCorsairKind.Headset:
                type = CorsairDeviceType.Headset;
                break;
            // Any kind other than keyboard or headset is treated as a mouse.
            default:
                type = CorsairDeviceType.Mouse;
                break;
        }

        // With no zones, Lights takes OwnLights directly. OwnBuffer (the row's spacing) sets a
        // minimum buffer length, and OwnInterface is the interface a collection must be on.
        return new CorsairV2Device(row.Name, row.Product, type, 1, table.Names.Length, Array.Empty<CorsairV2Zone>(), null)
        {
            OwnLights = lights,
            OwnBuffer = row.Spacing,
            OwnInterface = row.Interface,
        };
    }

    internal static OpenRgbRegistration PluginRegistration(HidCollectionInfo collection)
    {
        // Looked up before the usage-page test; only the product id matters for the lookup.
        CorsairV2Device device = PluginDevices.Value.FirstOrDefault(d => d.ProductId == collection.ProductId);
        // Only collections on vendor usage page 0xFF42 qualify.
        if (collection.UsagePage != 0xFF42)
        {
            return null;
        }

        // Products missing from the plugin list are rejected, except the laptop receiver id, which
        // gets a fixed name and interface 1.
        string name = device?.Name ?? (collection.ProductId == LaptopReceiver ? "Corsair Laptop Slipstream Dongle" : null);
        if (name == null)
        {
            return null;
        }

        int iface = device?.OwnInterface ?? 1;
        // Other interfaces of the same product return null, so only one collection per device
        // registers.
        if (OpenRgbRegistrations.InterfaceOf(collection, OpenRgbRegistrations.BusOf(collection)) != iface)
        {
            return null;
        }

        // Registered with DetectHardware, so Model marks these as hardware and triplet uploads
        // become possible.
        return new OpenRgbRegistration(OpenRgbFamily, name, DetectHardware, "SignalRGB", OpenRgbTransport.Hid,
            0x1B1C, collection.ProductId, iface, 0xFF42, -1, -1, true, false, "signal-plugins Corsair_Bragi_Device.js");
    }

    /// <summary>
    /// True for any plugin-table product. Begin then tries the wireless command and keeps it only
    /// if the answered id is a known device.
    /// </summary>
    internal static bool MayBeReceiver(uint productId)
    {
        return PluginDevices.Value.Any(d => d.ProductId == productId);
    }

    /// <summary>
    /// Answer 2 gives ISO and 4 gives JIS; anything else, including NoValue and 0, falls back to
    /// ANSI.
    /// </summary>
    internal static KeyboardLayout LayoutOf(uint answer)
    {
        switch (answer)
        {
            case 2:
                return KeyboardLayout.IsoQwerty;
            case 4:
                return KeyboardLayout.Jis;
            default:
                return KeyboardLayout.AnsiQwerty;
        }
    }

    /// <summary>
    /// bufferLength is the number of colour slots uploaded, one per address from 0 up.
    /// </summary>
    internal static List<LightInfo> Lights(CorsairV2Device device, KeyboardLayout layout, out int bufferLength)
    {
        if (device.OwnLights != null)
        {
            // Example: highest OwnLights address 9 with OwnBuffer 12 gives 12; highest address 20
            // with OwnBuffer 12 gives 21.
            bufferLength = Math.Max(device.OwnLights.Max(l => l.Address) + 1, device.OwnBuffer);
            return device.OwnLights.ToList();
        }

        var lights = new List<LightInfo>();
        uint buffer = 0u;
        foreach (CorsairV2Zone zone in device.Zones)
        {
            // Matrix keys take their addresses from the layout recipe; buffer follows the highest
            // key value, and the increment below turns it into a length (highest key 104 gives
            // 105).
            if (zone.Type == CorsairZoneType.Matrix)
            {
                KeyboardLayoutRecipe recipe = KeyboardLayouts.Recipe(device.Layout);
                // With no recipe or a zero size no keys are added, yet the increment below still
                // runs.
                if (recipe != null && recipe.Size != default)
                {
                    foreach (KeyboardLed key in recipe.Build(layout).Keys)
                    {
                        LightInfo light = CorsairLights.Light((int)key.Value, key.Name, LightKind.Other);
                        light.X = key.Col;
                        light.Y = key.Row;
                        light.Width = 1f;
                        light.Height = 1f;
                        light.HasPosition = true;
                        lights.Add(light);
                        buffer = Math.Max(buffer, key.Value);
                    }
                }
                buffer++;
            }
            else
            {
                // Each LED of other zones uses the next list index as its address. Example: a 2x3
                // zone after 4 lights gets addresses 4 to 9, and buffer becomes at least 10.
                LightKind kind = device.Type == CorsairDeviceType.Mousemat ? LightKind.Edge : LightKind.Zone;
                int count = zone.Rows * zone.Cols;
                for (int n = 0; n < count; n++)
                {
                    lights.Add(CorsairLights.Light(lights.Count, zone.Name + " " + n.ToString(CultureInfo.InvariantCulture), kind));
                }
                buffer = Math.Max(buffer, (uint)lights.Count);
            }
        }

        bufferLength = (int)buffer;
        return CorsairLights.NumberZones(lights);
    }

    internal static LightMap MapOf(CorsairV2Device device, KeyboardLayout layout, out int bufferLength)
    {
        return new LightMap(Lights(device, layout, out bufferLength), $"OpenRGB CorsairPeripheralV2Devices.cpp {device.Name}, {layout}")
        {
            Product = CorsairLights.Product(device.ProductId),
        };
    }

    /// <summary>
    /// Colours are first placed by light address; only the shorter of the two lists is used, null
    /// lists count as empty, out-of-range addresses are dropped and unset slots stay 0 (black).
    /// </summary>
    internal static byte[] PictureData(bool triplets, int bufferLength, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
    {
        var byAddress = new int[bufferLength];
        int count = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
        for (int i = 0; i < count; i++)
        {
            int address = lights[i].Address;
            if ((uint)address < (uint)bufferLength)
            {
                byAddress[address] = colors[i];
            }
        }

        // Triplet form is a two-byte header (18, 0) followed by R, G, B per slot. Example:
        // bufferLength 2 with 0x112233 at address 1 gives 18,0,0,0,0,0x11,0x22,0x33.
        if (triplets)
        {
            var data = new byte[2 + bufferLength * 3];
            data[0] = 18;
            data[1] = 0;
            for (int i = 0; i < bufferLength; i++)
            {
                data[2 + i * 3] = (byte)(byAddress[i] >> 16);
                data[3 + i * 3] = (byte)(byAddress[i] >> 8);
                data[4 + i * 3] = (byte)byAddress[i];
            }
            return data;
        }

        // Planar form puts all reds, then all greens, then all blues; with bufferLength 2 the reds
        // fill bytes 0-1, greens 2-3 and blues 4-5.
        var planes = new byte[bufferLength * 3];
        for (int i = 0; i < bufferLength; i++)
        {
            planes[i] = (byte)(byAddress[i] >> 16);
            planes[bufferLength + i] = (byte)(byAddress[i] >> 8);
            planes[2 * bufferLength + i] = (byte)byAddress[i];
        }
        return planes;
    }

    internal static byte[] Frame(int packetSize, params byte[] bytes)
    {
        var frame = new byte[packetSize];
        // Payload longer than packetSize - 1 is cut off.
        Array.Copy(bytes, 0, frame, 1, Math.Min(bytes.Length, packetSize - 1));
        return frame;
    }

    /// <summary>
    /// The begin frame (6) carries the 16-bit length, low byte first, and data from byte 8. Each
    /// continue frame (7) carries data from byte 4. Example: packetSize 65 and 200 bytes give a
    /// begin frame with 57 bytes and continue frames with 61, 61 and 21.
    /// </summary>
    internal static List<byte[]> DataFrames(byte writeCmd, byte handle, int packetSize, byte[] data)
    {
        var frames = new List<byte[]>();
        byte[] first = Frame(packetSize, writeCmd, 6, handle, (byte)data.Length, (byte)(data.Length >> 8));
        int firstCount = Math.Min(data.Length, packetSize - 8);
        Array.Copy(data, 0, first, 8, firstCount);
        frames.Add(first);

        for (int offset = firstCount; offset < data.Length; offset += packetSize - 4)
        {
            byte[] next = Frame(packetSize, writeCmd, 7, handle);
            Array.Copy(data, offset, next, 4, Math.Min(data.Length - offset, packetSize - 4));
            frames.Add(next);
        }
        return frames;
    }

    private HidLightingSession Begin(IHidReportChannel io, Action<int> wait, bool hardware, string product, ushort productId)
    {
        var link = new Link(io, wait);
        uint pid = productId;

        // For a receiver, a null answer means the write failed. If retries run out, the last value
        // (NoValue or 0) becomes pid and the device lookup below rejects it.
        if (IsReceiver(pid))
        {
            link.WriteCmd = WriteWireless;
            uint? answer = link.GetRetry(18);
            if (!answer.HasValue)
            {
                return null;
            }
            pid = answer.Value;
        }
        else if (MayBeReceiver(pid))
        {
            link.WriteCmd = WriteWireless;
            uint? answer = link.GetRetry(18);
            if (answer.HasValue && DeviceOf(answer.Value) != null)
            {
                pid = answer.Value;
            }
            else
            {
                link.WriteCmd = WriteWired;
            }
        }
        else if (pid == K57Wired)
        {
            link.WriteCmd = WriteK57;
            link.LightCtrl = LightCtrl1;
            link.SkipReads = true;
        }

        CorsairV2Device device = DeviceOf(pid);
        if (device == null)
        {
            return null;
        }

        link.PacketSize = device.PacketSize;
        link.Handle = device.PictureHandle;

        // Monochrome devices use light control 16 and skip the probe.
        if (device.Monochrome)
        {
            link.LightCtrl = LightCtrlMonochrome;
        }
        else if (link.LightCtrl == LightCtrl2 && !KeepsResource22(pid))
        {
            int status = link.Start(0);
            if (status < 0)
            {
                return null;
            }
            if (status > 0)
            {
                link.LightCtrl = LightCtrl1;
                if (link.Start(0) < 0)
                {
                    return null;
                }
            }
            if (!link.Stop(0))
            {
                return null;
            }
        }

        // Render mode 2 is set before painting; hand back later sends mode 1.
        if (!link.Exchange(link.RenderMode(2)))
        {
            return null;
        }
        // Property read of the device's light-control register; Exchange discards the reply, so
        // only a write failure stops Begin.
        if (!link.Exchange(link.Frame(link.WriteCmd, 2, device.LightCtrlReg)))
        {
            return null;
        }

        // Layout property; null only when the write fails, since a missing reply reads as 0 and
        // maps to ANSI.
        uint? layoutAnswer = link.Get(65);
        if (!layoutAnswer.HasValue)
        {
            return null;
        }

        LightMap map = MapOf(device, LayoutOf(layoutAnswer.Value), out int bufferLength);
        // Triplets are used only for hardware-detected devices still on light control 34 after the
        // probe.
        bool triplets = hardware && link.LightCtrl == LightCtrl2;
        return new Session(KeyboardProfileBackups.SessionKey(product, io.Path), link, device, map, bufferLength, triplets);
    }

    /// <summary>
    /// Per-session protocol state plus the raw report I/O; Begin sets the public fields before the
    /// first upload and Session reads them afterwards.
    /// </summary>
    internal sealed class Link
    {
        private readonly IHidReportChannel _io;
        private readonly Action<int> _wait;

        public bool SkipReads;
        public byte WriteCmd = WriteWired;
        public byte LightCtrl = LightCtrl2;
        public int PacketSize = DefaultPacketSize;
        public byte Handle = 1;

        public Link(IHidReportChannel io, Action<int> wait)
        {
            _io = io;
            _wait = wait;
        }

        public bool Write(byte[] frame)
        {
            return _io.WriteOutput(frame, 1000);
        }

        public byte[] Frame(params byte[] bytes)
        {
            return CorsairPeripheralV2Lighting.Frame(PacketSize, bytes);
        }

        public int Read(byte[] buffer, int ms)
        {
            return _io.ReadInput(buffer, ms);
        }

        /// <summary>
        /// Sized to the larger of packet size and input report length so a full reply fits.
        /// </summary>
        public byte[] Buffer()
        {
            return new byte[Math.Max(PacketSize, _io.InputReportLength)];
        }

        /// <summary>
        /// Any reply is read and thrown away; a missing reply is not treated as failure.
        /// </summary>
        public bool Exchange(byte[] frame)
        {
            if (!Write(frame))
            {
                return false;
            }
            if (!SkipReads)
            {
                Read(Buffer(), AnswerMs);
            }
            return true;
        }

        public uint? Get(byte property)
        {
            if (!Write(Frame(WriteCmd, 2, property)))
            {
                return null;
            }

            // A failed read zeroes the buffer, so it yields 0 rather than NoValue; a read that
            // returns nothing leaves zeros as well.
            byte[] answer = Buffer();
            if (Read(answer, AnswerMs) < 0)
            {
                Array.Clear(answer);
            }
            if (answer[3] > 0)
            {
                return NoValue;
            }
            // Little-endian value from bytes 4 to 7; for example 0x34,0x12,0,0 gives 0x1234.
            return answer[4] | (uint)answer[5] << 8 | (uint)answer[6] << 16 | (uint)answer[7] << 24;
        }

        /// <summary>
        /// Returns null only when a write fails; 0 and NoValue cause a retry, and the last such
        /// value is returned after all attempts.
        /// </summary>
        public uint? GetRetry(byte property)
        {
            uint value = NoValue;
            for (int attempt = 0; attempt < PidRetries; attempt++)
            {
                uint? answer = Get(property);
                if (!answer.HasValue)
                {
                    return null;
                }
                value = answer.Value;
                if (value != NoValue && value != 0u)
                {
                    return value;
                }
                if (attempt + 1 < PidRetries)
                {
                    _wait(PidRetryMs);
                }
            }
            return value;
        }

        /// <summary>
        /// Returns -1 on a write failure, 13 when reads are skipped or nothing arrives, and
        /// otherwise the status byte, where 0 means the endpoint opened.
        /// </summary>
        public int Start(byte option)
        {
            byte[] frame = Frame(WriteCmd, 13, option, LightCtrl);
            if (!Write(frame))
            {
                return -1;
            }
            if (SkipReads)
            {
                return 13;
            }
            byte[] answer = Buffer();
            if (Read(answer, AnswerMs) <= 0)
            {
                return 13;
            }
            return answer[3];
        }

        /// <summary>
        /// Closes the endpoint (5); the reply is consumed through Exchange.
        /// </summary>
        public bool Stop(byte option)
        {
            return Exchange(Frame(WriteCmd, 5, 1, option));
        }

        /// <summary>
        /// Property write (1) of property 3 with the given mode; 2 takes the lights and 1 returns
        /// them.
        /// </summary>
        public byte[] RenderMode(byte mode)
        {
            return Frame(WriteCmd, 1, 3, 0, mode);
        }

        public bool SendData(byte[] data)
        {
            // With handle 0, pending input is read off first, at most 64 reads of 3 ms each, so
            // older replies are not left in front of the upload.
            if (Handle == 0 && !SkipReads)
            {
                byte[] drain = Buffer();
                for (int i = 0; i < MaxClearReads && Read(drain, ShortAnswerMs) > 0; i++)
                {
                }
            }

            if (Start(Handle) < 0)
            {
                return false;
            }

            List<byte[]> frames = DataFrames(WriteCmd, Handle, PacketSize, data);
            for (int i = 0; i < frames.Count; i++)
            {
                if (!Write(frames[i]))
                {
                    return false;
                }
                // After the begin frame, a short read is tried and the 2 ms pause is used only if
                // nothing came back; every continue frame is followed by the pause.
                if (i == 0)
                {
                    if (!SkipReads && Read(Buffer(), ShortAnswerMs) <= 0)
                    {
                        _wait(PaceMs);
                    }
                }
                else
                {
                    _wait(PaceMs);
                }
            }
            // The endpoint is closed only when every frame was written; a write failure returns
            // early.
            return Stop(0);
        }
    }

    /// <summary>
    /// Ties a Link and the resolved device to CorsairSession's paint cycle; the base gets a
    /// render-mode-1 property frame built with the link's write command.
    /// </summary>
    internal sealed class Session : CorsairSession
    {
        private readonly Link _link;

        public Session(string key, Link link, CorsairV2Device device, LightMap map, int bufferLength, bool triplets)
            : base(key, CorsairLights.Frame(new byte[] { link.WriteCmd, 1, 3, 0, 1 }), 1, 0)
        {
            _link = link;
            Device = device;
            Map = map;
            BufferLength = bufferLength;
            Triplets = triplets;
        }

        public CorsairV2Device Device { get; }

        public int BufferLength { get; }

        public bool Triplets { get; }

        public byte WriteCmd => _link.WriteCmd;

        public byte LightCtrl => _link.LightCtrl;

        public bool SkipReads => _link.SkipReads;

        public override LightMap Map { get; }

        protected override bool Send(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            // Monochrome devices get Mono applied to each colour and then only the first plane,
            // BufferLength bytes, is uploaded.
            return _link.SendData(Device.Monochrome
                ? PictureData(false, BufferLength, lights, colors.Select(CorsairLights.Mono).ToList()).Take(BufferLength).ToArray()
                : PictureData(Triplets, BufferLength, lights, colors));
        }

        protected override bool SendHandBack(IHidReportChannel io, Action<int> wait)
        {
            // Sends render mode 1 to give the lights back to the device.
            return _link.Exchange(_link.RenderMode(1));
        }
    }
}
