using System;
using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Razer's 90-byte command report: building requests for each device family and
/// reading the replies.
/// </summary>
internal static partial class RazerDirectProtocol
{
    /// <summary>
    /// Product ids read from pairing replies are matched alongside this vendor id.
    /// </summary>
    internal const ushort VendorId = 0x1532;

    /// <summary>
    /// 91 bytes: arguments end at 88, the CRC sits at 89, and Report leaves byte 90 zero.
    /// </summary>
    internal const int BufferLength = 91;
    /// <summary>
    /// Arguments run from offset 9 through 88, so 80 bytes exactly fill the space before the CRC.
    /// </summary>
    internal const int MaxArguments = 80;

    internal const int StatusAt = 1;
    internal const int TransactionAt = 2;
    internal const int SizeAt = 6;
    internal const int ClassAt = 7;
    internal const int CommandAt = 8;
    internal const int ArgumentsAt = 9;
    internal const int CrcAt = 89;

    // Status byte of a reply; timeout (4) and not supported (5) are reported apart from failure
    internal const byte StatusNew = 0x00;
    internal const byte StatusBusy = 0x01;
    internal const byte StatusSuccess = 0x02;
    internal const byte StatusFailure = 0x03;
    internal const byte StatusTimeout = 0x04;
    internal const byte StatusNotSupported = 0x05;

    // keyboard LED ids
    internal const byte LedZero = 0x00;
    internal const byte LedScrollWheel = 0x01;
    internal const byte LedLogo = 0x04;
    internal const byte LedBacklight = 0x05;
    internal const byte LedUnderglow = 0x0A;
    internal const byte LedRightSide = 0x10;
    internal const byte LedLeftSide = 0x11;

    // How long a slow device may take to reply
    internal const int SlowReplyUs = 31000;
    // How long an effect is held before the next one lands
    internal const int EffectHoldMs = 1000;

    // Regions a keyboard can light at all
    internal const int MaxRegions = 16;
    // Devices paired behind this one, and how a relayed answer is polled for
    internal const int MaxPaired = 8;
    internal const int RelayPollUs = 2000;
    internal const int RelayPolls = 50;

    // Classic: effect byte 0 is static, 4 is spectrum
    internal const byte ClassicEffectStatic = 0x00;
    internal const byte ClassicEffectSpectrum = 0x04;

    /// <summary>
    /// XOR of bytes 3 through 88. Bytes 0–2, which include status and transaction id, are outside
    /// it, so any later change to bytes 3–88 needs a fresh CRC.
    /// </summary>
    internal static byte Crc(ReadOnlySpan<byte> buffer)
    {
        byte crc = 0;
        for (int i = 3; i < CrcAt; i++)
            crc ^= buffer[i];
        return crc;
    }

    /// <summary>A report addressed to the device, CRC already computed.</summary>
    internal static byte[] Report(byte transactionId, byte commandClass, byte commandId,
        int dataSize, ReadOnlySpan<byte> arguments)
    {
        // The declared size is checked apart from the argument bytes, because reads declare more
        // room than they send.
        if (arguments.Length > MaxArguments)
            throw new ArgumentOutOfRangeException(nameof(arguments));
        // The unsigned cast also rejects a negative size.
        if ((uint)dataSize > MaxArguments)
            throw new ArgumentOutOfRangeException(nameof(dataSize));

        // Bytes 0 and 1 stay zero, so a fresh request carries StatusNew.
        var buffer = new byte[BufferLength];
        buffer[TransactionAt] = transactionId;
        buffer[SizeAt] = (byte)dataSize;
        buffer[ClassAt] = commandClass;
        buffer[CommandAt] = commandId;
        arguments.CopyTo(buffer.AsSpan(ArgumentsAt));
        buffer[CrcAt] = Crc(buffer);
        return buffer;
    }

    private static byte[] Report(byte transactionId, byte commandClass, byte commandId,
        ReadOnlySpan<byte> arguments)
        => Report(transactionId, commandClass, commandId, arguments.Length, arguments);

    /// <summary>
    /// A copy of the request under another transaction id; nothing else changes.
    /// </summary>
    internal static byte[] WithTransactionId(byte[] request, byte transactionId)
    {
        // The transaction id at byte 2 is outside the CRC range, so the copied CRC stays valid
        // without recomputing.
        var copy = (byte[])request.Clone();
        copy[TransactionAt] = transactionId;
        return copy;
    }

    /// <summary>
    /// Colours are packed 0xRRGGBB; for 0x12ABCD, R is 0x12, G is 0xAB and B is 0xCD. Bits above 24
    /// are dropped by the byte cast.
    /// </summary>
    private static byte R(int rgb) => (byte)(rgb >> 16);
    private static byte G(int rgb) => (byte)(rgb >> 8);
    private static byte B(int rgb) => (byte)rgb;

    /// <summary>Colours for the whole row, the same one for every column.</summary>
    private static byte[] WithColors(ReadOnlySpan<byte> header, int columns, int rgb)
    {
        // Header plus three bytes per column must fit in 80 or Report throws. A 4-byte row header
        // allows at most 25 columns (79 bytes), and a 2-byte line header allows 26 (80 bytes).
        var buffer = new byte[header.Length + 3 * columns];
        header.CopyTo(buffer);
        for (int i = 0; i < columns; i++)
        {
            buffer[header.Length + 3 * i + 0] = R(rgb);
            buffer[header.Length + 3 * i + 1] = G(rgb);
            buffer[header.Length + 3 * i + 2] = B(rgb);
        }
        return buffer;
    }

    private static byte[] WithColors(ReadOnlySpan<byte> header, ReadOnlySpan<int> colors)
    {
        var buffer = new byte[header.Length + 3 * colors.Length];
        header.CopyTo(buffer);
        for (int i = 0; i < colors.Length; i++)
        {
            buffer[header.Length + 3 * i + 0] = R(colors[i]);
            buffer[header.Length + 3 * i + 1] = G(colors[i]);
            buffer[header.Length + 3 * i + 2] = B(colors[i]);
        }
        return buffer;
    }

    // --- Extended keyboards ---

    /// <summary>
    /// Class 0x0F command 0x02: an effect on one led, with its flags, rate and colours.
    /// </summary>
    internal static byte[] ExtendedEffect(byte transactionId, byte led, byte effect,
        byte flags, byte rate, ReadOnlySpan<byte> colors)
    {
        // Byte 0 stays zero. At most 74 colour bytes fit after the 6-byte header.
        var header = new byte[6 + colors.Length];
        header[1] = led;
        header[2] = effect;
        header[3] = flags;
        header[4] = rate;
        // The count is in whole colours; 6 colour bytes give 2. A length that is not a multiple of
        // 3 drops the remainder from the count.
        header[5] = (byte)(colors.Length / 3);
        colors.CopyTo(header.AsSpan(6));
        return Report(transactionId, 0x0F, 0x02, header);
    }

    /// <summary>OpenRazer razerkbd_key_get_brightness: class 0x0F, command 0x84.</summary>
    internal static byte[] ExtendedBrightnessRead(byte transactionId, byte led)
        => Report(transactionId, 0x0F, 0x84, stackalloc byte[] { 0x01, led, 0x00 });

    /// <summary>Class 0x0F command 0x81: the effects a region can show.</summary>
    internal static byte[] RegionEffectsRead(byte transactionId, byte led)
        => Report(transactionId, 0x0F, 0x81, MaxArguments, stackalloc byte[] { led });

    /// <summary>Class 0x0F command 0x80: every region the keyboard serves.</summary>
    internal static byte[] RegionListRead(byte transactionId)
        => Report(transactionId, 0x0F, 0x80, MaxArguments, ReadOnlySpan<byte>.Empty);

    /// <summary>Class 0x0F command 0x82: the effect a led currently holds.</summary>
    internal static byte[] StoredEffectRead(byte transactionId, byte led)
        => Report(transactionId, 0x0F, 0x82, 12, stackalloc byte[] { 0x01, led });

    // --- Standard devices ---

    /// <summary>0x03 0x0B: one matrix row in a single colour.</summary>
    internal static byte[] StandardRow(byte transactionId, int row, int columns, int rgb)
        => Report(transactionId, 0x03, 0x0B,
            WithColors(stackalloc byte[] { 0xFF, (byte)row, 0x00, (byte)(columns - 1) }, columns, rgb));

    /// <summary>0x03 0x0B: one matrix row, a colour per column.</summary>
    internal static byte[] StandardRow(byte transactionId, int row, ReadOnlySpan<int> colors)
        => Report(transactionId, 0x03, 0x0B,
            WithColors(stackalloc byte[] { 0xFF, (byte)row, 0x00, (byte)(colors.Length - 1) }, colors));

    /// <summary>0x03 0x0C: a single-row device in one colour.</summary>
    internal static byte[] StandardLine(byte transactionId, int columns, int rgb)
        => Report(transactionId, 0x03, 0x0C, 50,
            WithColors(stackalloc byte[] { 0x00, (byte)(columns - 1) }, columns, rgb));

    /// <summary>0x03 0x0C: a single-row device, a colour per column.</summary>
    internal static byte[] StandardLine(byte transactionId, ReadOnlySpan<int> colors)
        => Report(transactionId, 0x03, 0x0C, 50,
            WithColors(stackalloc byte[] { 0x00, (byte)(colors.Length - 1) }, colors));

    /// <summary>0x03 0x0A effect 5: show the frame written so far.</summary>
    internal static byte[] StandardShow(byte transactionId)
        => Report(transactionId, 0x03, 0x0A, stackalloc byte[] { 0x05, 0x00 });

    /// <summary>0x03 0x0A effect 6: static colour.</summary>
    internal static byte[] StandardStatic(byte transactionId, int rgb)
        => Report(transactionId, 0x03, 0x0A, stackalloc byte[] { 0x06, R(rgb), G(rgb), B(rgb) });

    /// <summary>0x03 0x0A effect 4: spectrum.</summary>
    internal static byte[] StandardSpectrum(byte transactionId)
        => Report(transactionId, 0x03, 0x0A, stackalloc byte[] { 0x04 });

    /// <summary>0x03 0x83: brightness of one led.</summary>
    internal static byte[] StandardBrightnessRead(byte transactionId, byte led)
        => Report(transactionId, 0x03, 0x83, stackalloc byte[] { 0x01, led, 0x00 });

    /// <summary>0x0E 0x84: a laptop's keyboard brightness.</summary>
    internal static byte[] LaptopBrightnessRead(byte transactionId)
        => Report(transactionId, 0x0E, 0x84, stackalloc byte[] { 0x01, 0x00 });

    /// <summary>
    /// Class 0 command 0x86 with a datasize of 0. The first argument of the reply
    /// names the keyboard layout (see RegionOf).
    /// </summary>
    internal static byte[] KeyboardInfoRead(byte transactionId)
        => Report(transactionId, 0x00, 0x86, 0, ReadOnlySpan<byte>.Empty);

    /// <summary>
    /// The keyboard layout named by a 00 86 reply, or null if the reply did not succeed.
    /// </summary>
    internal static KeyboardLayout? RegionOf(ReadOnlySpan<byte> reply)
    {
        // Byte 1 is the status byte. Short or unsuccessful replies give no layout rather than a
        // default.
        if (reply.Length < BufferLength || reply[1] != StatusSuccess)
            return null;

        // Any code not listed here, including 0, falls back to ANSI QWERTY.
        return reply[ArgumentsAt] switch
        {
            2 or 6 or 7 or 9
                or 13 or 14 or 15 or 16 or 17 or 18 or 19 => KeyboardLayout.IsoQwerty,
            4 => KeyboardLayout.IsoAzerty,
            3 => KeyboardLayout.IsoQwertz,
            _ => KeyboardLayout.AnsiQwerty,
        };
    }

    /// <summary>Class 0x00 command 0xBF: the devices paired behind this one.</summary>
    internal static byte[] PairedDevicesRead(byte transactionId)
        => Report(transactionId, 0x00, 0xBF, MaxArguments, ReadOnlySpan<byte>.Empty);

    /// <summary>
    /// The product ids a pairing reply lists, without empty slots, duplicates or the
    /// device's own; at most MaxPaired are read.
    /// </summary>
    internal static ushort[] PairedProductIds(ReadOnlySpan<byte> reply, ushort own)
    {
        if (reply.Length < BufferLength || reply[1] != StatusSuccess)
            return Array.Empty<ushort>();

        var arguments = reply.Slice(ArgumentsAt, MaxArguments);
        // The count byte is capped at 26, the number of 3-byte records that fit after it in 79
        // bytes.
        int devices = Math.Min((int)arguments[0], (MaxArguments - 1) / 3);
        var found = new List<ushort>();
        // At most MaxPaired ids are gathered before the device's own id and duplicates are
        // removed, so those still use up slots.
        for (int i = 0; i < devices && i * 3 + 3 < MaxArguments && found.Count < MaxPaired; i++)
        {
            // Record i takes bytes 3i+1 to 3i+3, and the product id is big-endian in its last two.
            // With arguments[2] = 0x00 and arguments[3] = 0x84, the first id is 0x0084.
            ushort product = (ushort)((arguments[i * 3 + 2] << 8) | arguments[i * 3 + 3]);
            // 0 and 0xFFFF are empty slots
            if (product is 0x0000 or 0xFFFF)
                continue;
            found.Add(product);
        }

        // Ids keep the order of their first appearance.
        var result = new List<ushort>(found.Count);
        foreach (var product in found)
            if (product != own && !result.Contains(product))
                result.Add(product);
        return result.ToArray();
    }

    /// <summary>
    /// Like Check, but a relayed request whose reply is still busy counts as not
    /// answered yet.
    /// </summary>
    internal static RazerReply CheckRelayed(ReadOnlySpan<byte> request, ReadOnlySpan<byte> reply)
    {
        // Check counts Busy as Accepted. For a relayed request, Busy stays Early so polling
        // continues: 50 polls 2000 µs apart span 100 ms.
        var outer = Check(request, reply);
        return outer == RazerReply.Accepted && reply[StatusAt] == StatusBusy
            ? RazerReply.Early
            : outer;
    }

    /// <summary>0x03 0x0D effect 6: static colour on one led.</summary>
    internal static byte[] MouseExtendedStatic(byte transactionId, byte led, int rgb)
        => Report(transactionId, 0x03, 0x0D, stackalloc byte[] { 0x00, led, 0x06, R(rgb), G(rgb), B(rgb) });

    /// <summary>0x03 0x0D effect 4: spectrum on one led.</summary>
    internal static byte[] MouseExtendedSpectrum(byte transactionId, byte led)
        => Report(transactionId, 0x03, 0x0D, stackalloc byte[] { 0x00, led, 0x04 });

    /// <summary>0x03 0x00: led on or off.</summary>
    internal static byte[] ClassicState(byte transactionId, byte led, bool on)
        => Report(transactionId, 0x03, 0x00, stackalloc byte[] { 0x00, led, on ? (byte)1 : (byte)0 });

    /// <summary>0x03 0x01: one colour across the led.</summary>
    internal static byte[] ClassicColor(byte transactionId, byte led, int rgb)
        => Report(transactionId, 0x03, 0x01, stackalloc byte[] { 0x00, led, R(rgb), G(rgb), B(rgb) });

    /// <summary>0x03 0x02: effect 0 static, 4 spectrum.</summary>
    internal static byte[] ClassicEffect(byte transactionId, byte led, byte effect)
        => Report(transactionId, 0x03, 0x02, stackalloc byte[] { 0x00, led, effect });

    /// <summary>0x03 0x80: the led's on/off state.</summary>
    internal static byte[] ClassicStateRead(byte transactionId, byte led)
        => Report(transactionId, 0x03, 0x80, stackalloc byte[] { 0x01, led, 0x00 });

    /// <summary>0x03 0x82: the led's current effect.</summary>
    internal static byte[] ClassicEffectRead(byte transactionId, byte led)
        => Report(transactionId, 0x03, 0x82, stackalloc byte[] { 0x01, led, 0x00 });

    /// <summary>
    /// Success, failure or nothing at all. A reply whose transaction, class or command
    /// differs from the request's answers something else and counts for nothing.
    /// </summary>
    internal static RazerReply Check(ReadOnlySpan<byte> request, ReadOnlySpan<byte> reply)
    {
        // Lengths are checked first so that indexing the transaction, class and command bytes is
        // in range.
        if (reply.Length < BufferLength
            || request.Length < BufferLength
            || reply[TransactionAt] != request[TransactionAt]
            || reply[ClassAt] != request[ClassAt]
            || reply[CommandAt] != request[CommandAt])
        {
            return RazerReply.Early;
        }

        // Busy counts as accepted here. Status 3 and any unknown value above 5 are failures.
        return reply[StatusAt] switch
        {
            StatusNew => RazerReply.Early,
            StatusBusy or StatusSuccess => RazerReply.Accepted,
            StatusTimeout => RazerReply.Timeout,
            StatusNotSupported => RazerReply.NotSupported,
            _ => RazerReply.Failure,
        };
    }

    /// <summary>Whether the led is one of the keyboard's lit regions.</summary>
    internal static bool IsLitRegion(byte led)
        => led is LedScrollWheel or LedLogo or LedBacklight or LedUnderglow or LedRightSide or LedLeftSide;

    /// <summary>
    /// The regions listed in a 0F 80 reply, one per five-byte record, up to the first
    /// zero; none if the list does not end within the arguments.
    /// </summary>
    internal static byte[] Regions(ReadOnlySpan<byte> reply)
    {
        if (reply.Length < BufferLength || reply[1] != StatusSuccess)
            return Array.Empty<byte>();

        var regions = new List<byte>();
        // One region id leads each 5-byte record, and 16 records fill the 80 argument bytes,
        // matching MaxRegions.
        for (int at = 0; at + 5 <= MaxArguments; at += 5)
        {
            byte region = reply[ArgumentsAt + at];
            if (region == 0)
                return regions.ToArray();
            regions.Add(region);
        }
        // All 16 records were nonzero with no terminator, so the list is not trusted.
        return Array.Empty<byte>();
    }

    /// <summary>
    /// The leds a keyboard row is painted on: the row's own, plus every lit region an
    /// extended keyboard reports, unless the row already names led 0.
    /// </summary>
    internal static byte[] PaintLeds(RazerDirectRow row, ReadOnlySpan<byte> regions)
    {
        // A row that already names led 0 is painted as it stands.
        if (row.Family != RazerFamily.Extended || regions.Length == 0
            || Array.IndexOf(row.Leds, LedZero) >= 0)
        {
            return row.Leds;
        }

        var leds = new List<byte>(row.Leds);
        foreach (byte region in regions)
            if (IsLitRegion(region) && !leds.Contains(region))
                leds.Add(region);
        // When no region was added, the row's own array is returned, so callers must not modify
        // the result.
        return leds.Count == row.Leds.Length ? row.Leds : leds.ToArray();
    }

    /// <summary>
    /// The effect a 0F 82 reply reports for this led, as the report that restores it.
    /// </summary>
    internal static bool TryStoredEffect(byte transactionId, byte led, ReadOnlySpan<byte> reply,
        out byte[]? handBack)
    {
        handBack = null;
        if (reply.Length < BufferLength || reply[StatusAt] != StatusSuccess)
            return false;
        var arguments = reply.Slice(ArgumentsAt, MaxArguments);
        // Argument 5 counts colours. Capping it at 2 keeps the slice at bytes 6–11, inside the
        // arguments.
        byte effect = arguments[2];
        byte colours = arguments[5];
        // The reply must echo the 0x01 and the led that the read sent, or it describes some other
        // request.
        if (arguments[0] != 0x01 || arguments[1] != led
            || effect > 0x0A || effect == 0x08 || colours > 2)
        {
            return false;
        }
        // The restore uses the caller's transaction id, not the one in the reply.
        handBack = ExtendedEffect(transactionId, led, effect,
            arguments[3], arguments[4], arguments.Slice(6, 3 * colours));
        return true;
    }

    /// <summary>A Classic keyboard's stored state, colour and effect, as reports that restore them.</summary>
    internal static bool TryClassicStored(byte transactionId, byte led,
        ReadOnlySpan<byte> state, ReadOnlySpan<byte> color, ReadOnlySpan<byte> effect,
        bool withState, out byte[][]? handBack)
    {
        handBack = null;
        // This groups as (withState && state bad) || colour bad || effect bad, so the state reply
        // is checked only when withState is set.
        if (withState && !IsClassicReply(state, led) || !IsClassicReply(color, led)
            || !IsClassicReply(effect, led))
        {
            return false;
        }
        // Byte 11 is the value after the echoed 0x01 (byte 9) and led (byte 10); the colour takes
        // bytes 11–13.
        byte flag = withState ? state[11] : (byte)0;
        byte kind = effect[11];
        if (flag > 0x01 || kind > 0x05)
            return false;
        int rgb = (color[11] << 16) | (color[12] << 8) | color[13];
        // The state report goes last, after colour and effect are back.
        handBack = withState
            ? new[] { ClassicColor(transactionId, led, rgb), ClassicEffect(transactionId, led, kind), ClassicState(transactionId, led, flag == 1) }
            : new[] { ClassicColor(transactionId, led, rgb), ClassicEffect(transactionId, led, kind) };
        return true;
    }

    private static bool IsClassicReply(ReadOnlySpan<byte> reply, byte led)
        => reply.Length >= BufferLength && reply[StatusAt] == StatusSuccess && reply[10] == led;

    /// <summary>The row's transaction id followed by its other ones.</summary>
    internal static byte[] TransactionIds(RazerDirectRow row)
    {
        var ids = new byte[1 + row.OtherTransactionIds.Length];
        ids[0] = row.TransactionId;
        row.OtherTransactionIds.CopyTo(ids, 1);
        return ids;
    }

    /// <summary>
    /// The ids to probe with: TransactionIds, led by the probe id when that is set and
    /// not already among them.
    /// </summary>
    internal static byte[] ProbeIds(RazerDirectRow row)
    {
        var ids = TransactionIds(row);
        // A probe id of 0 means none. A new probe id is tried first.
        if (row.ProbeTransactionId == 0 || Array.IndexOf(ids, row.ProbeTransactionId) >= 0)
            return ids;
        var all = new byte[ids.Length + 1];
        all[0] = row.ProbeTransactionId;
        ids.CopyTo(all, 1);
        return all;
    }

    /// <summary>The family's probe read, or null where it has none.</summary>
    internal static byte[]? ProbeRead(RazerDirectRow row, byte transactionId) => row.Probe switch
    {
        RazerProbe.ExtendedBrightness => ExtendedBrightnessRead(transactionId, row.ProbeLed),
        RazerProbe.StandardBrightness => StandardBrightnessRead(transactionId, row.ProbeLed),
        RazerProbe.LaptopBrightness => LaptopBrightnessRead(transactionId),
        RazerProbe.ClassicState => ClassicStateRead(transactionId, row.ProbeLed),
        RazerProbe.RegionList => RegionListRead(transactionId),
        RazerProbe.PairedDevices => PairedDevicesRead(transactionId),
        RazerProbe.RegionEffects => RegionEffectsRead(transactionId, row.ProbeLed),
        _ => null,
    };

    /// <summary>Reports that take the device over before painting, if any.</summary>
    internal static List<byte[]> Claim(RazerDirectRow row, byte transactionId)
    {
        var reports = new List<byte[]>();
        // ExtendedFrame needs one mode report. Classic turns each led on before painting unless
        // NoState is set.
        if (row.Family == RazerFamily.ExtendedFrame)
        {
            reports.Add(ExtendedFrameMode(transactionId));
        }
        else if (row.Family == RazerFamily.Classic && !row.Has(RazerRowFlags.NoState))
        {
            foreach (byte led in row.Leds)
                reports.Add(ClassicState(transactionId, led, true));
        }
        return reports;
    }

    /// <summary>
    /// Reports to paint the given leds with a static colour.
    /// </summary>
    internal static List<byte[]> Paint(RazerDirectRow row, byte transactionId, byte[] leds, int rgb)
    {
        var reports = new List<byte[]>();
        switch (row.Family)
        {
            case RazerFamily.Extended:
                foreach (byte led in leds)
                    reports.Add(ExtendedStatic(transactionId, led, rgb));
                break;

            case RazerFamily.ExtendedFrame:
                reports.Add(ExtendedFrameRow(transactionId, row.Columns, rgb));
                break;

            case RazerFamily.MouseExtended:
                foreach (byte led in leds)
                    reports.Add(MouseExtendedStatic(transactionId, led, rgb));
                break;

            // EffectFirst swaps the order of the colour report and the static-effect report for
            // each led.
            case RazerFamily.Classic:
                foreach (byte led in leds)
                {
                    var color = ClassicColor(transactionId, led, rgb);
                    var effect = ClassicEffect(transactionId, led, ClassicEffectStatic);
                    reports.Add(row.Has(RazerRowFlags.EffectFirst) ? effect : color);
                    reports.Add(row.Has(RazerRowFlags.EffectFirst) ? color : effect);
                }
                break;

            case RazerFamily.Standard:
                // A held-effect row gets one static-colour report, with no frame and no show.
                if (row.Has(RazerRowFlags.HeldEffect))
                {
                    reports.Add(StandardStatic(transactionId, rgb));
                    break;
                }
                // Rows and show may use different ids, which FrameIds picks.
                FrameIds(row, transactionId, out var colorId, out var showId);
                if (row.Has(RazerRowFlags.LineRows))
                {
                    reports.Add(StandardLine(colorId, row.Columns, rgb));
                }
                else
                {
                    for (int r = 0; r < row.Rows; r++)
                        reports.Add(StandardRow(colorId, r, row.Columns, rgb));
                }
                // The show must follow every row, because it displays the frame written so far.
                reports.Add(StandardShow(showId));
                break;

            case RazerFamily.ExtendedMatrix:
                {
                    var colors = new int[row.Columns];
                    Array.Fill(colors, rgb);
                    for (int r = 0; r < row.Rows; r++)
                        reports.Add(ExtendedMatrixRow(transactionId, r, colors));
                    // Rows are sent first, then the custom report. For this family and
                    // ExtendedFrame, the leds argument is not used. Families not listed here get
                    // no reports.
                    reports.Add(ExtendedCustom(transactionId));
                    break;
                }
        }
        return reports;
    }

    /// <summary>
    /// The transaction ids of a frame's rows and of its show: the row's own where the
    /// device's transaction id is in use and the row sets them, else the given one.
    /// </summary>
    private static void FrameIds(RazerDirectRow row, byte transactionId,
        out byte rows, out byte show)
    {
        // Only a call made with the row's own id is rerouted. Other ids, and row or show ids of 0,
        // pass through unchanged.
        bool device = transactionId == row.TransactionId;
        rows = device && row.RowTransactionId != 0 ? row.RowTransactionId : transactionId;
        show = device && row.ShowTransactionId != 0 ? row.ShowTransactionId : transactionId;
    }

    /// <summary>
    /// Reports to paint a per-light device. The lights are laid into an image of the
    /// plan's rows and columns, unlit cells take the fill, and the image is sent row by row.
    /// </summary>
    internal static List<byte[]> PaintLights(RazerDirectRow row, RazerLightRow plan,
        IReadOnlyList<LightInfo> lights, byte transactionId, byte[] leds,
        IReadOnlyList<int> colors, int fill)
    {
        // One colour per led, through the same reports a plain paint takes
        if (plan.Plan == RazerLightPlan.PerLed)
        {
            // On this path each led number is looked up as a light address.
            var flat = new List<byte[]>();
            foreach (byte led in leds)
                flat.AddRange(Paint(row, transactionId, new[] { led },
                    ColorAt(lights, colors, led, fill)));
            return flat;
        }

        int rows = plan.Rows, columns = plan.Columns;
        var image = new int[rows * columns];
        // The image is indexed row * columns + column, and cells are masked to 24 bits.
        Array.Fill(image, fill & 0xFFFFFF);
        // Lights without a colour, and colours without a light, are ignored.
        for (int i = 0; i < lights.Count && i < colors.Count; i++)
        {
            int address = lights[i].Address;
            // Addresses outside the image are skipped. When two lights share an address, the later
            // one wins.
            if ((uint)address >= (uint)image.Length)
                continue;
            image[address] = colors[i] & 0xFFFFFF;
        }

        var reports = new List<byte[]>();
        switch (row.Family)
        {
            case RazerFamily.ExtendedFrame:
                // An ExtendedFrame device gets only the first image row.
                reports.Add(ExtendedMatrixRow(transactionId, 0, image.AsSpan(0, columns)));
                break;

            case RazerFamily.Standard:
            {
                FrameIds(row, transactionId, out var rowId, out var showId);
                if (row.Has(RazerRowFlags.LineRows))
                {
                    reports.Add(StandardLine(rowId, image.AsSpan(0, columns)));
                }
                else
                {
                    for (int r = 0; r < rows; r++)
                        reports.Add(StandardRow(rowId, r, image.AsSpan(r * columns, columns)));
                }
                reports.Add(StandardShow(showId));
                break;
            }

            default:
                for (int r = 0; r < rows; r++)
                    reports.Add(ExtendedMatrixRow(transactionId, r, image.AsSpan(r * columns, columns)));
                reports.Add(ExtendedCustom(transactionId));
                break;
        }
        return reports;
    }

    /// <summary>The colour of the light at this address if the device has one there, else the fill.</summary>
    private static int ColorAt(IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors,
        int address, int fill)
    {
        // The first light at the address wins.
        for (int i = 0; i < lights.Count && i < colors.Count; i++)
            if (lights[i].Address == address)
                return colors[i] & 0xFFFFFF;
        return fill & 0xFFFFFF;
    }

    /// <summary>Reports to paint a device through its fallback path.</summary>
    internal static List<byte[]> Paint(RazerFallback fallback, byte transactionId, int rgb)
    {
        // Fallbacks always use the given id; FrameIds is not applied.
        var reports = new List<byte[]>();
        switch (fallback.Kind)
        {
            // One matrix row, then show it
            case RazerFallbackKind.MatrixRow:
                reports.Add(StandardRow(transactionId, 0, fallback.Columns, rgb));
                reports.Add(StandardShow(transactionId));
                break;

            case RazerFallbackKind.LineRow:
                reports.Add(StandardLine(transactionId, fallback.Columns, rgb));
                reports.Add(StandardShow(transactionId));
                break;

            // A static effect in the colour
            case RazerFallbackKind.Effect:
                reports.Add(StandardStatic(transactionId, rgb));
                break;
        }
        return reports;
    }

    /// <summary>
    /// Reads of what each led currently shows, so it can be handed back after painting.
    /// </summary>
    internal static List<byte[]> StoredReads(RazerDirectRow row, byte transactionId, byte[] leds)
    {
        var reads = new List<byte[]>();
        // Families not listed here read nothing back.
        switch (row.Family)
        {
            case RazerFamily.Extended:
            case RazerFamily.ExtendedFrame:
            case RazerFamily.ExtendedMatrix:
                foreach (byte led in leds)
                    reads.Add(StoredEffectRead(transactionId, led));
                break;
            // The order state, colour, effect matches the parameters of TryClassicStored.
            case RazerFamily.Classic:
                // Three reads per led: state, colour, effect
                foreach (byte led in leds)
                {
                    reads.Add(ClassicStateRead(transactionId, led));
                    reads.Add(ClassicColorRead(transactionId, led));
                    reads.Add(ClassicEffectRead(transactionId, led));
                }
                break;
        }
        return reads;
    }

    /// <summary>
    /// The report that starts a device's own spectrum cycle on one led, or null where
    /// the family has none.
    /// </summary>
    internal static byte[]? Spectrum(RazerDirectRow row, byte transactionId, byte led) => row.Family switch
    {
        RazerFamily.Extended or RazerFamily.ExtendedFrame or RazerFamily.ExtendedMatrix => ExtendedSpectrum(transactionId, led),
        RazerFamily.MouseExtended => MouseExtendedSpectrum(transactionId, led),
        RazerFamily.Classic => ClassicEffect(transactionId, led, ClassicEffectSpectrum),
        _ => null,
    };

    /// <summary>
    /// Reports that put the device back on its own spectrum cycle: one for a Standard
    /// row that asks for it, else one per spectrum led.
    /// </summary>
    internal static List<byte[]> SpectrumBack(RazerDirectRow row, byte transactionId)
    {
        var reports = new List<byte[]>();
        // Standard returns early because Spectrum has no report for it.
        if (row.Family == RazerFamily.Standard)
        {
            if (row.Has(RazerRowFlags.SpectrumBack))
                reports.Add(StandardSpectrum(transactionId));
            return reports;
        }
        foreach (byte led in row.SpectrumLeds)
            reports.Add(Spectrum(row, transactionId, led)!);
        return reports;
    }

    /// <summary>The collection number carried by a Windows HID path's device segment, or 0 for none.</summary>
    internal static int CollectionNumberOf(string? path)
    {
        if (string.IsNullOrEmpty(path))
            return 0;
        // The collection segment is the second '#'-delimited section of a Windows HID path
        int first = path.IndexOf('#');
        int second = first < 0 ? -1 : path.IndexOf('#', first + 1);
        // With fewer than two '#', the whole path is searched.
        string segment = first >= 0 && second > first ? path.Substring(first + 1, second - first - 1) : path;
        // Case is ignored, so "&COL" matches too.
        int col = segment.IndexOf("&col", StringComparison.OrdinalIgnoreCase);
        if (col < 0)
            return 0;
        // Up to four hex digits follow — stop at the first non-hex char
        int value = 0, digits = 0;
        // "&col0A" gives 10, and "&col" with no hex digit gives 0.
        for (int i = col + 4; i < segment.Length && Uri.IsHexDigit(segment[i]); i++)
        {
            // Five or more digits give 0, as if no collection were named.
            if (++digits > 4) return 0;
            value = (value << 4) | Uri.FromHex(segment[i]);
        }
        return value;
    }

    /// <summary>
    /// Where a collection of this device stands in the open order, lower first: the
    /// row's expected collections in their order, an exact page and usage match before
    /// a mere interface match, then by interface and collection number.
    /// </summary>
    internal static int CollectionRank(RazerDirectRow row, HidCollectionInfo collection)
    {
        // Unmatched collections rank 2 × Length, after every announced one.
        int announced = 2 * row.Collections.Length;
        for (int i = 0; i < row.Collections.Length; i++)
        {
            var expected = row.Collections[i];
            // An expected interface below zero matches any interface.
            if (expected.Interface >= 0 && expected.Interface != collection.InterfaceNumber)
                continue;
            bool desired = expected.UsagePage == collection.UsagePage && expected.Usage == collection.Usage;
            // Entry i ranks 2i for an exact page and usage match and 2i + 1 for an interface-only
            // match. The lowest across all entries is kept.
            announced = Math.Min(announced, 2 * i + (desired ? 0 : 1));
        }
        // Then the interface ascending and, within one, the collection number ascending
        int interfaceTier = collection.InterfaceNumber < 0 ? 255 : Math.Min(collection.InterfaceNumber, 255);
        // Each lower field is capped at 255 so it cannot carry into the field above. Entry 1
        // matched exactly, on interface 2, collection 3, gives (2 << 16) | (2 << 8) | 3 = 131587.
        return (announced << 16) | (interfaceTier << 8) | Math.Min(CollectionNumberOf(collection.Path), 255);
    }
}
