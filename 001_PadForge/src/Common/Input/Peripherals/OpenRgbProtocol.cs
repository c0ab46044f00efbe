using System;
using System.Buffers.Binary;
using System.Collections.Generic;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The OpenRGB SDK wire format, built and parsed directly over byte spans:
/// a 16-byte header (magic, device, packet id, size) followed by the packet's data.
/// </summary>
internal static class OpenRgbProtocol
{
    /// <summary>The port the OpenRGB server listens on when nothing says otherwise — it may be told to.</summary>
    internal const int DefaultPort = 6742;

    internal const uint ClientVersion = 5;
    internal const int HeaderLength = 16;

    /// <summary>The largest packet we are prepared to allocate for on the strength of a header.</summary>
    internal const uint MaxPacket = 8 * 1024 * 1024;

    internal const uint RequestControllerCount = 0;
    internal const uint RequestControllerData = 1;
    internal const uint RequestProtocolVersion = 40;
    internal const uint SetClientName = 50;
    internal const uint DeviceListUpdated = 100;
    internal const uint UpdateLeds = 1050;
    internal const uint UpdateMode = 1101;

    internal const uint ModeColorsPerLed = 1;

    /// <summary>Points at no LED in particular.</summary>
    internal const uint NoLed = uint.MaxValue;

    /// <summary>RGB_CONTROLLER_ZONE_FLAG_SIZE_EFFECTS_ONLY: size the LEDs for an effect, but do
    /// not let it be set where they are not. How OpenRGB marks a flexible-length run.</summary>
    internal const uint ZoneFlagSizeEffectsOnly = 0x01;

    internal const int ZoneSingle = 0;
    internal const int ZoneLinear = 1;
    internal const int ZoneMatrix = 2;

    // DEVICE_TYPE values from RGBController.h.
    internal const int DeviceKeyboard = 5;
    internal const int DeviceMouse = 6;
    internal const int DeviceKeypad = 18;
    internal const int DeviceLaptop = 19;

    // "ORGB", the start of every header.
    private static readonly byte[] Magic = { 79, 82, 71, 66 };

    /// <summary>
    /// A packet for <paramref name="device"/> with id <paramref name="id"/>: the header, then <paramref name="data"/>.
    /// </summary>
    public static byte[] Packet(uint device, uint id, System.ReadOnlySpan<byte> data)
    {
        // The size field at offset 12 counts only the data, never the header, so 4 bytes of data
        // make a 20-byte packet whose size word reads 4.
        var packet = new byte[HeaderLength + data.Length];
        Magic.CopyTo(packet, 0);
        BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(4), device);
        BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(8), id);
        BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(12), (uint)data.Length);
        data.CopyTo(packet.AsSpan(HeaderLength));
        return packet;
    }

    /// <summary>
    /// The four words of a header and how many bytes follow it. False when the
    /// bytes are not a header — a server we connected to is not obliged to speak
    /// good sense, so nothing about it is trusted without being checked.
    /// </summary>
    public static bool TryReadHeader(
        System.ReadOnlySpan<byte> header, out uint device, out uint id, out uint size)
    {
        // Out parameters must be assigned on every path, so a rejected header reports all three
        // words as zero.
        device = id = size = 0;
        // The length and magic are checked before any word is read, so the reads below cannot run
        // past the span.
        if (header.Length < HeaderLength || !header[..4].SequenceEqual(Magic))
        {
            return false;
        }
        device = BinaryPrimitives.ReadUInt32LittleEndian(header[4..]);
        id = BinaryPrimitives.ReadUInt32LittleEndian(header[8..]);
        size = BinaryPrimitives.ReadUInt32LittleEndian(header[12..]);
        return true;
    }

    /// <summary>Asks the server for its protocol version, offering <paramref name="version"/>.</summary>
    public static byte[] ProtocolVersionRequest(uint version)
    {
        Span<byte> data = stackalloc byte[4];
        BinaryPrimitives.WriteUInt32LittleEndian(data, version);
        return Packet(0, RequestProtocolVersion, data);
    }

    /// <summary>The name is NUL-terminated; the count sent out includes the terminator.</summary>
    public static byte[] ClientName(string name)
    {
        // A null name is sent as an empty one, which leaves a single NUL byte of data.
        var encoded = System.Text.Encoding.UTF8.GetBytes(name ?? string.Empty);
        // The extra byte is left zero by the allocation and serves as the terminator, so "Pad"
        // becomes 4 bytes of data in a 20-byte packet.
        var data = new byte[encoded.Length + 1];
        encoded.CopyTo(data, 0);
        return Packet(0, SetClientName, data);
    }

    public static byte[] ControllerCountRequest() => Packet(0, RequestControllerCount, System.ReadOnlySpan<byte>.Empty);

    /// <remarks>
    /// The request carries the protocol version the reply is to be written in;
    /// version 0 sends no data at all.
    /// </remarks>
    public static byte[] ControllerDataRequest(uint index, uint version)
    {
        // At version 0 the reply's format is implied, so the packet carries a header and nothing
        // else.
        if (version == 0)
        {
            return Packet(index, RequestControllerData, System.ReadOnlySpan<byte>.Empty);
        }
        Span<byte> data = stackalloc byte[4];
        BinaryPrimitives.WriteUInt32LittleEndian(data, version);
        return Packet(index, RequestControllerData, data);
    }

    /// <summary>PadForge keeps colours as 0xRRGGBB; the server keeps them as 0x00BBGGRR.</summary>
    public static uint ToRgbColor(int rgb) =>
        (uint)((rgb >> 16) & 0xFF | rgb & 0xFF00 | (rgb & 0xFF) << 16);

    /// <summary>
    /// The inverse of ToRgbColor, ignoring the top byte: 0x00332211 becomes 0x112233, and
    /// ToRgbColor(0x112233) gives 0x332211 back.
    /// </summary>
    public static int FromRgbColor(uint color) =>
        ((int)color & 0xFF) << 16 | (int)color & 0xFF00 | (int)(color >> 16) & 0xFF;

    /// <summary>
    /// Sets the LEDs of controller <paramref name="index"/> to
    /// <paramref name="colors"/>, in order: the block's own size, the count,
    /// then one colour per LED.
    /// </summary>
    public static byte[] UpdateLedsRequest(uint index, IReadOnlyList<uint> colors)
    {
        // A null list is sent as zero LEDs, which is a 6-byte block.
        var count = colors?.Count ?? 0;
        // 4 bytes for the block's size, 2 for the count, 4 per colour; 3 LEDs make 18 bytes, and
        // the size word itself reads 18.
        var data = new byte[6 + 4 * count];
        BinaryPrimitives.WriteUInt32LittleEndian(data, (uint)data.Length);
        BinaryPrimitives.WriteUInt16LittleEndian(data.AsSpan(4), (ushort)count);
        for (var i = 0; i < count; i++)
        {
            BinaryPrimitives.WriteUInt32LittleEndian(data.AsSpan(6 + 4 * i), colors[i]);
        }
        return Packet(index, UpdateLeds, data);
    }

    /// <summary>
    /// Switches <paramref name="index"/> to its mode <paramref name="modeIndex"/>,
    /// carried in the mode's own fields as written for <paramref name="version"/>.
    /// </summary>
    public static byte[] UpdateModeRequest(
        uint index, int modeIndex, OpenRgbMode mode, uint version)
    {
        // The mode goes to a list first because its length is only known once its strings are
        // encoded.
        var modeData = new List<byte>(64);
        WriteMode(modeData, mode, version);
        // 4 bytes of block size, which counts itself, then 4 of mode index, then the mode's
        // fields.
        var data = new byte[8 + modeData.Count];
        BinaryPrimitives.WriteUInt32LittleEndian(data, (uint)data.Length);
        BinaryPrimitives.WriteInt32LittleEndian(data.AsSpan(4), modeIndex);
        modeData.CopyTo(data, 8);
        return Packet(index, UpdateMode, data);
    }

    private static void WriteMode(List<byte> to, OpenRgbMode mode, uint version)
    {
        // The field order and the version gates here must match ReadMode exactly, or the server
        // reads every later field from the wrong bytes.
        WriteString(to, mode.Name);
        // The mode's value is carried only before version 6.
        if (version < 6)
        {
            WriteInt(to, mode.Value);
        }
        WriteUInt(to, mode.Flags);
        WriteUInt(to, mode.SpeedMin);
        WriteUInt(to, mode.SpeedMax);
        // Brightness limits are carried from version 3 on.
        if (version >= 3)
        {
            WriteUInt(to, mode.BrightnessMin);
            WriteUInt(to, mode.BrightnessMax);
        }
        WriteUInt(to, mode.ColorsMin);
        WriteUInt(to, mode.ColorsMax);
        WriteUInt(to, mode.Speed);
        if (version >= 3)
        {
            WriteUInt(to, mode.Brightness);
        }
        WriteUInt(to, mode.Direction);
        WriteUInt(to, mode.ColorMode);
        var colors = mode.Colors ?? System.Array.Empty<uint>();
        // A null colour list is written as a count of zero with no colours after it.
        WriteUShort(to, (ushort)colors.Length);
        foreach (var color in colors)
        {
            WriteUInt(to, color);
        }
    }

    /// <summary>A string as the protocol carries it: a count that counts the NUL, then that many bytes.</summary>
    private static void WriteString(List<byte> to, string text)
    {
        var encoded = System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty);
        // The count includes the terminator: "abc" is written as a count of 4, three bytes, then
        // 0.
        WriteUShort(to, (ushort)(encoded.Length + 1));
        to.AddRange(encoded);
        to.Add(0);
    }

    /// <summary>
    /// Written by hand, low byte first, to match the little-endian reads elsewhere.
    /// </summary>
    private static void WriteUShort(List<byte> to, ushort value) { to.Add((byte)value); to.Add((byte)(value >> 8)); }
    private static void WriteUInt(List<byte> to, uint value) { to.Add((byte)value); to.Add((byte)(value >> 8)); to.Add((byte)(value >> 16)); to.Add((byte)(value >> 24)); }
    /// <summary>
    /// A negative value is written as its two's-complement bits.
    /// </summary>
    private static void WriteInt(List<byte> to, int value) => WriteUInt(to, unchecked((uint)value));

    /// <summary>The number a request-controller-count reply carries.</summary>
    public static int ReadCount(System.ReadOnlySpan<byte> data) =>
        data.Length >= 4 ? (int)System.Math.Min(BinaryPrimitives.ReadUInt32LittleEndian(data), int.MaxValue) : -1;

    /// <summary>The server's protocol version, or -1 when the reply is too short to hold one.</summary>
    public static long ReadVersion(System.ReadOnlySpan<byte> data) =>
        data.Length >= 4 ? BinaryPrimitives.ReadUInt32LittleEndian(data) : -1;

    /// <summary>
    /// A controller block at <paramref name="version"/>, or null if the bytes
    /// run out before the block does.
    /// </summary>
    public static OpenRgbController ReadController(System.ReadOnlySpan<byte> data, uint version)
    {
        // Every read that would pass the end throws ShortReply, caught below, so a truncated block
        // never yields a partial controller.
        var reader = new Reader(data);
        try
        {
            reader.UInt(); // the length of the block, already used to cut it out
            var type = reader.Int();
            var name = reader.String();
            // The vendor string is present only from version 1 on.
            var vendor = version >= 1 ? reader.String() : string.Empty;
            var description = reader.String();
            var controllerVersion = reader.String();
            var serial = reader.String();
            var location = reader.String();
            var modeCount = reader.UShort();
            var activeMode = reader.Int();
            // The count is 16 bits, so no header can make this array longer than 65535 entries.
            var modes = new OpenRgbMode[modeCount];
            for (var i = 0; i < modeCount; i++)
            {
                modes[i] = ReadMode(ref reader, version);
            }
            var zoneCount = reader.UShort();
            var zones = new OpenRgbZone[zoneCount];
            for (var i = 0; i < zoneCount; i++)
            {
                zones[i] = ReadZone(ref reader, version);
            }
            var ledCount = reader.UShort();
            var leds = new string[ledCount];
            for (var i = 0; i < ledCount; i++)
            {
                leds[i] = reader.String();
                if (version < 6) { reader.UInt(); } // each led's value, which nothing below asks for
            }
            var colorCount = reader.UShort();
            var colors = new uint[colorCount];
            for (var i = 0; i < colorCount; i++)
            {
                colors[i] = reader.UInt();
            }
            var flags = 0u;
            if (version >= 5)
            {
                // The alternate names are read and discarded, but they still have to be consumed
                // so that the flags are taken from the right bytes.
                for (int alternateCount = reader.UShort(), alternate = 0; alternate < alternateCount; alternate++)
                {
                    reader.String();
                }
                flags = reader.UInt();
            }
            return new OpenRgbController
            {
                Type = type,
                Name = name,
                Vendor = vendor,
                Description = description,
                Version = controllerVersion,
                Serial = serial,
                Location = location,
                ActiveMode = activeMode,
                Modes = modes,
                Zones = zones,
                Leds = leds,
                Colors = colors,
                Flags = flags,
            };
        }
        catch (ShortReply)
        {
            // This covers both a block that runs out and a matrix whose size disagrees with its
            // cells.
            return null;
        }
    }

    private static OpenRgbMode ReadMode(ref Reader reader, uint version)
    {
        var name = reader.String();
        // From version 6 on there is no value on the wire, and 0 stands in its place.
        var value = version < 6 ? reader.Int() : 0;
        var flags = reader.UInt();
        var speedMin = reader.UInt();
        var speedMax = reader.UInt();
        // These stay zero for versions below 3, which carry no brightness.
        uint brightnessMin = 0, brightnessMax = 0, brightness = 0;
        if (version >= 3)
        {
            brightnessMin = reader.UInt();
            brightnessMax = reader.UInt();
        }
        var colorsMin = reader.UInt();
        var colorsMax = reader.UInt();
        var speed = reader.UInt();
        if (version >= 3)
        {
            brightness = reader.UInt();
        }
        var direction = reader.UInt();
        var colorMode = reader.UInt();
        var colorCount = reader.UShort();
        var colors = new uint[colorCount];
        for (var i = 0; i < colorCount; i++)
        {
            colors[i] = reader.UInt();
        }
        return new OpenRgbMode(
            name, value, flags, speedMin, speedMax, brightnessMin, brightnessMax,
            colorsMin, colorsMax, speed, brightness, direction, colorMode, colors);
    }

    private static OpenRgbZone ReadZone(ref Reader reader, uint version)
    {
        var name = reader.String();
        var type = reader.Int();
        var ledsMin = reader.UInt();
        var ledsMax = reader.UInt();
        var ledCount = reader.UInt();
        var matrixLength = reader.UShort();
        uint width = 0, height = 0;
        var matrix = System.Array.Empty<uint>();
        // A zero matrix size means no matrix: width and height stay 0 and no further matrix fields
        // are read.
        if (matrixLength > 0)
        {
            // The server sends the height (rows) before the width (columns).
            height = reader.UInt();
            width = reader.UInt();
            // Multiplied as ulong so width times height cannot overflow. A 3×2 matrix has 6 cells
            // and must announce 6·4+8 = 32, the 8 being height and width.
            var cells = (ulong)width * height;
            // A size that disagrees with the cells it announces would misalign
            // every field that follows, so the whole controller is refused.
            if ((ulong)matrixLength != cells * 4 + 8) { throw new ShortReply(); }
            // The allocation comes only after the size check, and a 16-bit size caps cells at
            // (65535−8)/4 = 16381.
            matrix = new uint[cells];
            for (var i = 0; i < matrix.Length; i++)
            {
                matrix[i] = reader.UInt();
            }
        }
        if (version >= 4)
        {
            // Segments exist from version 4 on; each one's four fields are read and dropped so the
            // zone flags stay aligned.
            for (int segmentCount = reader.UShort(), segment = 0; segment < segmentCount; segment++)
            {
                reader.String(); reader.Int(); reader.UInt(); reader.UInt();
            }
        }
        // Zone flags exist from version 5 on; earlier versions give 0.
        var flags = version >= 5 ? reader.UInt() : 0;
        return new OpenRgbZone(name, type, ledsMin, ledsMax, ledCount, width, height, matrix, flags);
    }

    /// <summary>A reply that ends before the controller block claims it will.</summary>
    private sealed class ShortReply : System.Exception
    {
    }

    /// <summary>Little-endian reads, in the order the blocks are written.</summary>
    private ref struct Reader
    {
        private readonly System.ReadOnlySpan<byte> _data;
        private int _at;

        public Reader(System.ReadOnlySpan<byte> data)
        {
            _data = data;
            _at = 0;
        }

        private System.ReadOnlySpan<byte> Take(int count)
        {
            // Counts here are at most 65535 and _at never passes the end, so _at + count cannot
            // overflow.
            if (count < 0 || _at + count > _data.Length)
            {
                throw new ShortReply();
            }
            var slice = _data.Slice(_at, count);
            _at += count;
            return slice;
        }

        public ushort UShort() => BinaryPrimitives.ReadUInt16LittleEndian(Take(2));
        public uint UInt() => BinaryPrimitives.ReadUInt32LittleEndian(Take(4));
        public int Int() => BinaryPrimitives.ReadInt32LittleEndian(Take(4));

        /// <summary>16 bits of count (terminator included), the characters, then the terminator.</summary>
        public string String()
        {
            var length = UShort();
            // A length of 0 takes nothing and yields an empty string.
            var text = Take(length);
            // Text stops at the first NUL; without one, every byte counted is used.
            var end = text.IndexOf((byte)0);
            return System.Text.Encoding.UTF8.GetString(end < 0 ? text : text.Slice(0, end));
        }
    }
}
