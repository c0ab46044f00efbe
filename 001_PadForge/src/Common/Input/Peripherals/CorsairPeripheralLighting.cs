/*
 * Matches HID collections of one vendor id to cached lighting models and builds the byte frames
 * that drive those devices' lights. Match remaps some product ids, finds the registration, and
 * caches one model per detector, product id and one-colour flag under a lock. Each model's Begin
 * either identifies the device by a query and answer, sends the opening frames and returns a
 * PeripheralSession, or, for the K55 Pro XT detector, sends that board's opening frames and
 * returns a BoardSession. Both sessions turn each picture into frames through the static builders
 * here and write them in order, stopping at the first refused write; the CorsairSession base sends
 * the handback when lighting ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

// Corsair keyboards, mice, mousemats and headset stands, after OpenRGB's RGBController_CorsairPeripheral.cpp,
// and the K55 RGB PRO XT after RGBController_CorsairK55RGBPROXT.cpp.
internal sealed class CorsairPeripheralLighting : IHidLightingFamily
{
    /// <summary>
    /// Shared instance, so every caller shares the one model cache below.
    /// </summary>
    public static readonly CorsairPeripheralLighting Instance = new();

    internal const string OpenRgbFamily = "CorsairPeripheralController";
    internal const string DetectPeripheral = "DetectCorsairPeripheralControllers";
    internal const string DetectK55ProXt = "DetectCorsairK55RGBPROXTControllers";
    /// <summary>
    /// Returned as the model's RepaintMs.
    /// </summary>
    internal const int RepaintMs = 33;
    /// <summary>
    /// Upper bound on query rounds in Identify before the device is treated as not answering.
    /// </summary>
    internal const int IdentifyAttempts = 10;
    /// <summary>
    /// Used as the timeout for every output write and input read in this class, not only for
    /// identification.
    /// </summary>
    internal const int IdentifyReadMs = 1000;

    // The pause between the frames of a keyboard's handback.
    internal const int KeyboardHandBackGapMs = 30;

    /// <summary>
    /// Used for both the keep-alive and the idle keep-alive of K55 Pro XT models; peripheral models
    /// leave both unset.
    /// </summary>
    internal const int BoardKeepAliveMs = 50000;
    /// <summary>
    /// Length of one colour bank in the K55 Pro XT picture; three banks take 411 of the 419
    /// buffered bytes.
    /// </summary>
    internal const int K55ProXtBankSize = 137;
    /// <summary>
    /// Length of each colour bank for the three-bank keyboards; 60 + 60 + 48 covers exactly 168
    /// bytes.
    /// </summary>
    internal const int KeyboardBankSize = 168;
    /// <summary>
    /// Index into the answer buffer of the device-type byte that TypeOfAnswer reads.
    /// </summary>
    internal const int AnswerTypeAt = 21;
    /// <summary>
    /// Index into the answer buffer of the layout byte that PhysicalOf reads.
    /// </summary>
    internal const int AnswerLayoutAt = 24;
    /// <summary>
    /// Zone count for mice and mousemats, both when listing lights and when framing the picture.
    /// </summary>
    internal const int MouseZones = 15;
    internal const int StandStrip = 8;

    // Product ids that are matched under another registered id.
    internal static readonly Dictionary<ushort, ushort> OtherIds = new()
    {
        [0x1B40] = 0x1B3F,
        [0x1B19] = 0x1B2F,
        [0x1B22] = 0x1B2F,
        [0x1B15] = 0x1B20,
        [0x1B14] = 0x1B2F,
        [0x1B3A] = 0x1B49,
    };

    // Product ids that light in a single colour.
    internal static readonly HashSet<ushort> OneColor = [0x1B15, 0x1B36, 0x1B3A, 0x1B3F, 0x1B40, 0x1B44, 0x1BA5];

    /// <summary>
    /// Keyboard light addresses that are listed as keys with fixed scancodes instead of being named
    /// from the tables; address 16 gets scancode 100 and address 114 gets 50.
    /// </summary>
    internal static readonly IReadOnlyDictionary<int, ushort> IsoKeys = new Dictionary<int, ushort>
    {
        [16] = 100,
        [114] = 50,
    };

    /// <summary>
    /// Cache of built models; Grouped is part of the key because a remapped product can share a
    /// registration with an unremapped one yet differ in one-colour status.
    /// </summary>
    private readonly Dictionary<(string Detector, int ProductId, bool Grouped), HidLightingModel> _models = [];
    /// <summary>
    /// Guards _models, so concurrent Match calls build a given model once.
    /// </summary>
    private readonly object _gate = new();

    public string Name => "Corsair (peripherals)";

    public HidLightingModel Match(HidCollectionInfo collection)
    {
        // Only this vendor id is handled; anything else, and a null collection, yields no model.
        if (collection == null || collection.VendorId != 0x1B1C)
        {
            return null;
        }

        string detector = OpenRgbFamily;
        // The remapped id is used only for the registration lookup; the one-colour check below
        // still uses the collection's own id.
        HidCollectionInfo file = OtherIds.TryGetValue(collection.ProductId, out ushort reported)
            ? collection with { ProductId = reported }
            : collection;

        List<OpenRgbRegistration> matches = OpenRgbRegistrations.Match(detector, file, -1);
        if (matches.Count == 0)
        {
            return null;
        }

        // When several registrations match, the first one is used.
        var registration = matches[0];
        lock (_gate)
        {
            // Example: 0x1B3A is looked up as 0x1B49 but is in OneColor, so it gets key (detector,
            // 0x1B49, true), while 0x1B49 itself gets (detector, 0x1B49, false), two separate
            // cached models.
            bool grouped = OneColor.Contains(collection.ProductId);
            var key = (registration.Detector, registration.ProductId, grouped);
            if (!_models.TryGetValue(key, out HidLightingModel model))
            {
                _models[key] = model = Model(registration, grouped);
            }

            return model;
        }
    }

    private HidLightingModel Model(OpenRgbRegistration registration, bool oneColor)
    {
        // The registration's product id, which after remapping may differ from the collection's
        // own id.
        ushort productId = (ushort)registration.ProductId;
        string product = CorsairLights.Product(productId);
        string name = registration.Name;

        // The inner model only chooses map, keep-alive and Begin per detector; the returned model
        // copies those and adds what both kinds share.
        HidLightingModel model = registration.Detector == DetectK55ProXt
            ? new HidLightingModel
            {
                Map = new LightMap(K55ProXtLights(), "OpenRGB RGBController_CorsairK55RGBPROXT.cpp") { Product = product },
                KeepAliveMs = BoardKeepAliveMs,
                KeepAliveIdleMs = BoardKeepAliveMs,
                Begin = (io, wait) => BeginK55ProXt(io, wait, product),
            }
            : new HidLightingModel
            {
                Map = new LightMap(Lights(TypeOf(productId), LogicalOf(productId), name), "OpenRGB RGBController_CorsairPeripheral.cpp") { Product = product },
                Begin = (io, wait) => BeginPeripheral(io, wait, productId, name, product, oneColor),
            };

        // Owed and Repair key the stored backup by product name and device path, so each attached
        // unit has its own pending repair.
        return new HidLightingModel
        {
            Family = this,
            Name = name,
            Map = model.Map,
            Programs = [VendorPrograms.CorsairIcue],
            RepaintMs = RepaintMs,
            KeepAliveMs = model.KeepAliveMs,
            KeepAliveIdleMs = model.KeepAliveIdleMs,
            Begin = model.Begin,
            Owed = path => CorsairSession.Owed(KeyboardProfileBackups.DeviceKey(product, path)),
            Repair = (io, wait) => CorsairSession.Repair(io, wait, KeyboardProfileBackups.DeviceKey(product, io?.Path), KeyboardHandBackGapMs),
        };
    }

    // The device type of a product id, from the group its section is listed under. Any product that is not
    // listed is a keyboard.
    internal static CorsairDeviceType TypeOf(ushort productId)
    {
        // The first section whose product equals the id decides; groups other than the three named
        // ones fall to keyboard.
        foreach ((_, _, ushort product, string group, _) in CorsairLights.V1Sections)
        {
            if (product != productId)
            {
                continue;
            }

            return group switch
            {
                "Mice" => CorsairDeviceType.Mouse,
                "Mousemats" => CorsairDeviceType.Mousemat,
                "Headset Stands" => CorsairDeviceType.HeadsetStand,
                _ => CorsairDeviceType.Keyboard,
            };
        }

        return CorsairDeviceType.Keyboard;
    }

    // Which tables and frames a keyboard takes, matched by product id.
    internal static Logical LogicalOf(ushort productId) => productId switch
    {
        0x1B2D => Logical.K95Platinum,
        0x1B11 => Logical.K95,
        0x1B3D => Logical.K55,
        0x1B33 => Logical.K70LuxRgb,
        0x1B38 or 0x1B48 or 0x1B49 or 0x1B55 or 0x1B6B => Logical.K70Mk2,
        0x1B4F => Logical.K68,
        _ => Logical.Normal,
    };

    internal enum Logical
    {
        Normal = 0,
        K95Platinum = 1,
        K95 = 2,
        K55 = 3,
        K70Mk2 = 4,
        K68 = 5,
        K70LuxRgb = 6,
    }

    // The physical layout a keyboard answers with.
    internal enum Physical
    {
        Ansi,
        Iso,
        Abnt,
        Jis,
        Dubeolsik,
    }

    /// <summary>
    /// A byte from 0 to 4 maps to the enum in declaration order; any larger value is read as Ansi.
    /// </summary>
    internal static Physical PhysicalOf(byte value) => value <= 4 ? (Physical)value : Physical.Ansi;

    // The lights of a device, by its type and keyboard tables.
    internal static List<LightInfo> Lights(CorsairDeviceType type, Logical logical, string name)
    {
        var lights = new List<LightInfo>();
        switch (type)
        {
            case CorsairDeviceType.Keyboard:
                // K55 boards are lit as zones: one light per K55 name, with the address equal to
                // its index.
                if (logical == Logical.K55)
                {
                    for (int address = 0; address < CorsairLights.LedNamesK55.Length; address++)
                    {
                        lights.Add(new LightInfo(address, LightKind.Zone, 0, LightKeySource.None));
                    }
                    break;
                }

                (string[] names, int[] addressOf, CorsairMatrix matrix) = Tables(logical);

                // Each slot's address comes from the address table and its name from the name
                // table at the same index; Placed then positions it through the print matrix at
                // that slot.
                for (int slot = 0; slot < names.Length; slot++)
                {
                    int address = addressOf[slot];

                    LightInfo light = IsoKeys.TryGetValue(address, out ushort scancode)
                        ? new LightInfo(address, LightKind.Key, scancode, LightKeySource.Generated)
                        : CorsairLights.Light(address, names[slot], LightKind.Other);

                    lights.Add(CorsairLights.Placed(light, matrix, slot));
                }
                break;

            case CorsairDeviceType.Mouse:
                // Chosen by exact registration name; every table must hold at least MouseZones
                // entries, since all fifteen are read.
                string[] zones = name is "Corsair M65 RGB Elite" or "Corsair Ironclaw RGB"
                    ? CorsairLights.CorsairM65EliteLeds
                    : name == "Corsair Harpoon RGB PRO"
                        ? CorsairLights.CorsairHarpoonProLeds
                        : name == "Corsair Sabre RGB"
                            ? CorsairLights.CorsairSabreRgbLeds
                            : CorsairLights.CorsairMouseLeds;

                for (int i = 0; i < MouseZones; i++)
                {
                    lights.Add(CorsairLights.Light(i, zones[i], LightKind.Zone));
                }
                break;

            case CorsairDeviceType.Mousemat:
                // Mousemats expose fifteen unnamed edge zones addressed 0 to 14.
                for (int i = 0; i < MouseZones; i++)
                {
                    lights.Add(new LightInfo(i, LightKind.Edge, 0, LightKeySource.None));
                }
                break;

            case CorsairDeviceType.HeadsetStand:
                // The first eight are the edge strip, the rest the logo.
                for (int i = 0; i < CorsairLights.St100.Length; i++)
                {
                    // Addresses come from the St100 table rather than the loop index; the picture
                    // frames use those addresses to place colours.
                    lights.Add(new LightInfo(CorsairLights.St100[i], i < 8 ? LightKind.Edge : LightKind.Logo, 0, LightKeySource.None));
                }
                break;
        }

        return CorsairLights.NumberZones(lights);
    }

    // The names, the addresses and the print matrix of a keyboard's lights.
    internal static (string[] Names, int[] Address, CorsairMatrix Matrix) Tables(Logical logical) => logical switch
    {
        Logical.K95Platinum => (CorsairLights.LedNamesK95Plat, CorsairLights.KeysK95Plat, CorsairLights.MatrixMapK95Platinum),
        Logical.K95 => (CorsairLights.LedNamesK95, CorsairLights.KeysK95, CorsairLights.MatrixMapK95),
        Logical.K70Mk2 => (CorsairLights.LedNamesK70Mk2, CorsairLights.KeysK70Mk2, CorsairLights.MatrixMapK70Mk2),
        Logical.K70LuxRgb => (CorsairLights.LedNamesK70LuxRgb, CorsairLights.KeysK70Mk2, CorsairLights.MatrixMapK70LuxRgb),
        _ => (CorsairLights.LedNames, CorsairLights.Keys, CorsairLights.MatrixMap),
    };

    // The K55 Pro XT's lights.
    internal static List<LightInfo> K55ProXtLights()
    {
        var lights = new List<LightInfo>();
        for (int slot = 0; slot < CorsairLights.K55ProXtKeyNames.Length; slot++)
        {
            LightInfo light = CorsairLights.Light(CorsairLights.K55ProXtKeys[slot], CorsairLights.K55ProXtKeyNames[slot], LightKind.Other);
            lights.Add(CorsairLights.Placed(light, CorsairLights.K55ProXtMatrixMap, slot));
        }

        return lights;
    }

    // The query the device answers with its type and layout.
    internal static byte[] Query() => CorsairLights.Frame([0x0E, 0x01]);

    // The special-function frame: 2 takes the device into software mode, 1 hands it back.
    internal static byte[] SpecialFunction(byte mode) => CorsairLights.Frame([0x07, 0x04, mode]);

    /// <summary>
    /// Software-lighting control frame whose fifth byte picks the device class: mice and mousemats
    /// each have their own value, every other type shares 0x03.
    /// </summary>
    internal static byte[] LightingControl(CorsairDeviceType type) => CorsairLights.Frame([
        0x07, 0x05,
        0x02,
        0x00,
        type switch
        {
            CorsairDeviceType.Mouse => 0x01,
            CorsairDeviceType.Mousemat => 0x04,
            _ => 0x03,                                      // keyboard, headset stand
        },
    ]);

    // Keyboards that take the key-input frames and the special function.
    internal static bool TakesKeyInput(Logical logical) => logical switch
    {
        Logical.K95Platinum or Logical.K55 or Logical.K70Mk2 or Logical.K68 => true,
        _ => false,
    };

    // The frames that program the keys before any lights arrive: one opening frame, then four frames of
    // thirty records each, skipping the addresses the layout's mapping table lists.
    internal static List<byte[]> KeyInputFrames(Logical logical, Physical physical)
    {
        // The opening frame comes first, before the four record frames.
        var frames = new List<byte[]>
        {
            CorsairLights.Frame([0x07, 0x05, 0x08, 0x00, 0x01]),
        };

        // ANSI skip table by default; an ISO answer switches to the K70 table for K70Mk2 and
        // K70LuxRgb and to the K95 table for the rest.
        int[] width = CorsairLights.KeyMappingK95PlatAnsi;
        if (physical == Physical.Iso)
        {
            bool k70 = logical is Logical.K70Mk2 or Logical.K70LuxRgb;
            width = k70 ? CorsairLights.KeyMappingK70Mk2PlatIso : CorsairLights.KeyMappingK95PlatIso;
        }

        // The address runs on across all four frames, so 120 records cover consecutive addresses
        // minus the skipped ones.
        int address = 0;
        for (int frame = 0; frame < 4; frame++)
        {
            byte[] data = CorsairLights.Frame([0x07, 64, 30]);
            for (int i = 0; i < 30; i++)
            {
                // Each table entry is checked once in table order, and a match steps the address
                // by one; example: with 5 listed, the records after address 4 continue at 6.
                foreach (int skip in width)
                {
                    if (address == skip)
                    {
                        address++;
                    }
                }

                // Records start at byte 5 of the frame, two bytes each: the address, then the
                // fixed 0xC0.
                data[5 + 2 * i] = (byte)address++;
                data[6 + 2 * i] = 0xC0;
            }

            frames.Add(data);
        }

        return frames;
    }

    // The frames that take a device into software lighting.
    internal static List<byte[]> OpenFrames(CorsairDeviceType type, Logical logical, Physical physical)
    {
        var frames = new List<byte[]>();

        bool keyboard = type == CorsairDeviceType.Keyboard;
        // Mice, mousemats and stands always get the special-function frame; keyboards get it only
        // when TakesKeyInput holds, so a K95 gets just the lighting-control frame.
        if (type != CorsairDeviceType.Keyboard || TakesKeyInput(logical))
        {
            frames.Add(SpecialFunction(0x02));
        }

        frames.Add(LightingControl(type));

        if (keyboard && TakesKeyInput(logical))
        {
            frames.AddRange(KeyInputFrames(logical, physical));
        }

        return frames;
    }

    // The picture, addressed by each light's own address rather than its place in the list. A keyboard
    // sends one bank per colour, each in three bulk writes and an apply frame; everything else sends one
    // frame.
    internal static List<byte[]> PictureFrames(CorsairDeviceType type, Logical logical, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
    {
        // Only as many lights as there are both lights and colours are painted; null lists paint
        // nothing but still send the empty frames.
        int count = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
        var frames = new List<byte[]>();

        switch (type)
        {
            case CorsairDeviceType.Keyboard:
                if (logical == Logical.K55)
                {
                    byte[] write = CorsairLights.Frame([0x07, 0x25, 0x00, 0x00]);
                    for (int i = 0; i < count; i++)
                    {
                        LightInfo light = lights[i];
                        int address = light.Address;
                        // The K55 frame carries three RGB zones from byte 5, three bytes each;
                        // example: address 2 fills bytes 11 to 13, and other addresses are
                        // ignored.
                        if (address is >= 0 and < 3)
                        {
                            Put(write, 5 + 3 * address, colors[i]);
                        }
                    }
                    frames.Add(write);
                    break;
                }

                var bank1 = new byte[KeyboardBankSize];
                var bank2 = new byte[KeyboardBankSize];
                var bank3 = new byte[KeyboardBankSize];

                for (int i = 0; i < count; i++)
                {
                    LightInfo light = lights[i];
                    int address = light.Address;
                    // Addresses outside the bank are skipped; so are the bank slots no light
                    // names, which stay zero.
                    if (address is < 0 or >= KeyboardBankSize)
                    {
                        continue;
                    }

                    int color = colors[i];
                    // The colour is 0xRRGGBB split across the banks; example: 0x12AB34 puts 0x12
                    // in bank1, 0xAB in bank2 and 0x34 in bank3 at the same address.
                    bank1[address] = (byte)(color >> 16);
                    bank2[address] = (byte)(color >> 8);
                    bank3[address] = (byte)color;
                }

                // The K95 boards send the whole last slice, the others only half of it.
                bool full = logical is Logical.K95Platinum or Logical.K95;
                // 48 bytes cover bank bytes 120 to 167; 24 stop at byte 143.
                byte lastSize = (byte)(full ? 48 : 24);
                // Counts 1, 2, 3 across the banks; the third bank's apply frame carries 0x02 in
                // its last byte, the first two carry 0x01.
                byte direction = 1;

                foreach (byte[] bank in new[] { bank1, bank2, bank3 })
                {
                    frames.Add(Stream(0x01, 60, bank, 0));
                    frames.Add(Stream(0x02, 60, bank, 60));
                    frames.Add(Stream(0x03, lastSize, bank, 120));
                    frames.Add(CorsairLights.Frame([0x07, 0x28, direction, 0x03, (byte)(direction == 3 ? 0x02 : 0x01)]));
                    direction++;
                }

                break;

            case CorsairDeviceType.Mouse:
                // Fifteen records of four bytes from byte 5: the zone index, then three colour
                // bytes.
                byte[] mouse = CorsairLights.Frame([0x07, 0x22, MouseZones, 0x00]);
                for (int i = 0; i < MouseZones; i++)
                {
                    // Every record is given its index even when no colour arrives for it, leaving
                    // that zone black.
                    mouse[5 + 4 * i] = (byte)i;
                }

                for (int i = 0; i < count; i++)
                {
                    LightInfo light = lights[i];
                    int address = light.Address;
                    if (address is < 0 or >= MouseZones)
                    {
                        continue;
                    }

                    // Example: address 3 writes its colour to bytes 18 to 20, after the index byte
                    // at 17.
                    Put(mouse, 6 + 4 * address, colors[i]);
                }

                frames.Add(mouse);
                break;

            default:
                // Mousemats and headset stands use three-byte records from byte 5, with no index
                // byte; a stand has as many zones as the St100 table.
                int leds = type == CorsairDeviceType.HeadsetStand ? CorsairLights.St100.Length : MouseZones;
                byte[] zones = CorsairLights.Frame([0x07, 0x22, (byte)leds, 0x00]);
                for (int i = 0; i < count; i++)
                {
                    LightInfo light = lights[i];
                    int address = light.Address;
                    if (address is < 0 or >= leds)
                    {
                        continue;
                    }

                    PadForge.Common.Input.Peripherals.CorsairPeripheralLighting.Put(zones, 5 + 3 * address, colors[i]);
                }

                frames.Add(zones);
                break;
        }

        return frames;
    }

    // A bulk write of one slice of a colour bank.
    private static byte[] Stream(byte packet, byte size, byte[] bank, int from)
    {
        // The slice is copied from byte 5 of the frame; the caller keeps from + size within the
        // bank.
        byte[] frame = CorsairLights.Frame([0x7F, packet, size]);
        Array.Copy(bank, from, frame, 5, size);
        return frame;
    }

    /// <summary>
    /// Writes a 0xRRGGBB colour as three bytes, red first, starting at the given index.
    /// </summary>
    private static void Put(byte[] frame, int at, int color)
    {
        frame[at] = (byte)(color >> 16);
        frame[at + 1] = (byte)(color >> 8);
        frame[at + 2] = (byte)color;
    }

    // The frames that take the K55 Pro XT into software lighting.
    internal static List<byte[]> K55ProXtOpenFrames() =>
    [
        CorsairLights.Frame([0x08, 0x01, 0x03, 0x00, 0x02]),
        CorsairLights.Frame([0x08, 0x02, 0x5F]),
        CorsairLights.Frame([0x08, 0x0D, 0x00, 0x01]),
    ];

    // The K55 Pro XT's picture: a bank per colour, sent as one opening frame and six continuation frames.
    internal static List<byte[]> K55ProXtPicture(IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
    {
        // The same light and colour bound as PictureFrames.
        int count = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);

        // 53 bytes for the opening frame plus six 61-byte continuations, 419 in all.
        var bytes = new byte[53 + 6 * 61];
        for (int i = 0; i < count; i++)
        {
            int address = lights[i].Address;
            if (address is < 0 or >= K55ProXtBankSize)
            {
                continue;
            }

            // Banks sit back to back in one buffer; example: address 10 puts red at 10, green at
            // 147 and blue at 284.
            bytes[address] = (byte)(colors[i] >> 16);
            bytes[K55ProXtBankSize + address] = (byte)(colors[i] >> 8);
            bytes[2 * K55ProXtBankSize + address] = (byte)colors[i];
        }

        var frames = new List<byte[]>(7);
        byte[] first = CorsairLights.Frame([0x08, 0x06, 0x00, 0x9B, 0x01]);
        // The opening frame carries buffer bytes 0 to 52 from its byte 12.
        Array.Copy(bytes, 0, first, 12, 53);
        frames.Add(first);

        for (int chunk = 0; chunk < 6; chunk++)
        {
            byte[] next = CorsairLights.Frame([0x08, 0x07, 0x00]);
            // Continuation n carries buffer bytes 53 + 61n onward from its byte 4; example: byte
            // 284 lands in continuation 3 at frame byte 52.
            Array.Copy(bytes, 53 + chunk * 61, next, 4, 61);
            frames.Add(next);
        }

        return frames;
    }

    // The frame that puts the board back to hardware lighting.
    internal static byte[] BoardHandBack() => CorsairLights.Frame([0x08, 0x01, 0x03, 0x00, 0x01]);

    // What the answer carries at byte 21: 0xC0 keyboard, 0xC1 mouse, 0xC2 mousemat or, for the ST100,
    // headset stand.
    internal static CorsairDeviceType? TypeOfAnswer(byte type, ushort productId) => type switch
    {
        0xC0 => CorsairDeviceType.Keyboard,
        0xC1 => CorsairDeviceType.Mouse,
        0xC2 => productId == 0x0A34 ? CorsairDeviceType.HeadsetStand : CorsairDeviceType.Mousemat,
        _ => null,
    };

    // Sends the query until the device answers it, reading the answer from the input report and falling
    // back to the feature report, and names the type and layout it answered with.
    internal static (CorsairDeviceType Type, Physical Layout)? Identify(IHidReportChannel io, ushort productId)
    {
        byte[] query = Query();
        // Each round writes the query and reads one answer; a failed write ends the search at once
        // with no result.
        for (int attempt = 0; attempt < IdentifyAttempts; attempt++)
        {
            if (!io.WriteOutput(query, IdentifyReadMs))
            {
                return null;
            }

            // At least 65 bytes, so the reads at indexes 21 and 24 stay in range even if the
            // reported report length is shorter.
            byte[] input = new byte[Math.Max(65, io.InputReportLength)];
            int received = io.ReadInput(input, IdentifyReadMs);
            // No input report arrived, so the query is sent as a feature report and the answer is
            // read from feature report 0.
            if (received == 0)
            {
                input = new byte[Math.Max(65, io.FeatureReportLength)];
                if (!io.SetFeature(query) || !io.GetFeature(0, input))
                {
                    // A failed feature exchange clears the buffer, so byte 21 is zero,
                    // TypeOfAnswer gives null and the loop tries again.
                    Array.Clear(input);
                }
            }
            else if (received < 0)
            {
                // A negative count is treated like a failed read: cleared buffer, another round.
                Array.Clear(input);
            }

            if (TypeOfAnswer(input[AnswerTypeAt], productId) is { } type)
            {
                return (type, PhysicalOf(input[AnswerLayoutAt]));
            }
        }

        return null;
    }

    // A connected peripheral: identify it, take it into software lighting, then paint. A device that never
    // answers, or refuses a frame, is left untouched.
    private HidLightingSession BeginPeripheral(IHidReportChannel io, Action<int> wait, ushort productId, string name, string product, bool oneColor)
    {
        var identified = Identify(io, productId);
        if (identified == null)
        {
            return null;
        }

        (CorsairDeviceType type, Physical layout) = identified.Value;
        // Keyboard tables are chosen by product id; other types use Normal, which their frame
        // builders ignore.
        Logical logical = type == CorsairDeviceType.Keyboard ? LogicalOf(productId) : Logical.Normal;
        foreach (byte[] frame in OpenFrames(type, logical, layout))
        {
            // Frames are written in OpenFrames order; the first refusal ends Begin with no
            // session.
            if (!io.WriteOutput(frame, IdentifyReadMs))
            {
                return null;
            }
        }

        // Named for the type the device answered with.
        var map = new LightMap(Lights(type, logical, name), $"OpenRGB RGBController_CorsairPeripheral.cpp, {type}") { Product = product };

        // A keyboard's handback is sent twice.
        bool keyboard = type == CorsairDeviceType.Keyboard;
        // Passed to the session as the handback count; the base waits the keyboard gap between the
        // two sends.
        int handBacks = keyboard ? 2 : 1;
        return new PeripheralSession(KeyboardProfileBackups.SessionKey(product, io.Path), type, logical, layout, map, handBacks, oneColor);
    }

    private HidLightingSession BeginK55ProXt(IHidReportChannel io, Action<int> wait, string product)
    {
        // This board is not queried; its three opening frames go out directly, and any refusal
        // yields no session.
        foreach (byte[] frame in K55ProXtOpenFrames())
        {
            if (!io.WriteOutput(frame, IdentifyReadMs))
            {
                return null;
            }
        }

        // Handback is the board's hardware-lighting frame, sent once with no gap.
        return new BoardSession(KeyboardProfileBackups.SessionKey(product, io.Path), K55ProXtPicture);
    }

    /// <summary>
    /// Session for devices identified by Identify; its handback is the special-function frame with
    /// mode 1, which returns the device from software mode.
    /// </summary>
    internal sealed class PeripheralSession : CorsairSession
    {
        private readonly bool _oneColor;

        public PeripheralSession(string product, CorsairDeviceType type, Logical logical, Physical physical, LightMap map, int handBacks, bool oneColor = false)
            : base(product, SpecialFunction(1), handBacks, KeyboardHandBackGapMs)
        {
            _oneColor = oneColor;
            Type = type;
            Logical = logical;
            Physical = physical;
            Map = map;
        }

        public CorsairDeviceType Type { get; }

        public Logical Logical { get; }

        public Physical Physical { get; }

        public override LightMap Map { get; }

        protected override bool Send(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            // One-colour devices get each colour passed through Mono before framing; other devices
            // get the colours as given.
            IReadOnlyList<int> sent = _oneColor ? colors.Select(CorsairLights.Mono).ToList() : colors;
            foreach (byte[] frame in PictureFrames(Type, Logical, lights, sent))
            {
                // The first refused frame fails the whole paint, and the remaining frames are not
                // sent.
                if (!io.WriteOutput(frame, IdentifyReadMs))
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Session for the K55 Pro XT; the picture builder is passed in, so this class only writes
    /// whatever frames it returns.
    /// </summary>
    internal sealed class BoardSession : CorsairSession
    {
        private readonly Func<IReadOnlyList<LightInfo>, IReadOnlyList<int>, List<byte[]>> _picture;

        public BoardSession(string product, Func<IReadOnlyList<LightInfo>, IReadOnlyList<int>, List<byte[]>> picture)
            : base(product, BoardHandBack(), 1, 0)
        {
            _picture = picture;
        }

        protected override bool Send(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            // Same stop-at-first-failure rule as PeripheralSession.
            foreach (byte[] frame in _picture(lights, colors))
            {
                if (!io.WriteOutput(frame, IdentifyReadMs))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
