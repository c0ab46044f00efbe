using System;

namespace PadForge.Common.Input;

/// <summary>
/// Pure helpers for the DualShock 4 Bluetooth audio channel (speaker/headset output and
/// microphone input).
///
/// Output control reports are 78-byte 0x11 reports; input reports 0x11..0x19 carry the mic
/// frames. Bluetooth reports use the CRC seed 0xa1 (input) / 0xa2 (output).
/// </summary>
internal static class Ds4BtAudio
{
    /// <summary>Logical route the service requests; the engine resolves it per-pad.</summary>
    public const byte ModeSpeaker = 0xa0;
    public const byte ModeMicrophone = 0xa1;

    public const byte TargetSpeaker = 0x02;
    public const byte TargetHeadset = 0x24;

    public const byte MicTargetGenuine = 0x01;
    public const byte MicTargetLegacy = 0x03;

    public const int ControlReportSize = 78;
    public const int MaxInputReportSize = 547;

    /// <summary>Headphone volume is 0..0x4f (79).</summary>
    public const byte VolumeMax = 79;
    public const byte MicGainMax = 0x40;

    public const byte FlagHeadphoneLeft = 0x10;
    public const byte FlagHeadphoneRight = 0x20;
    public const byte FlagMicrophone = 0x40;
    public const byte FlagSpeaker = 0x80;

    /// <summary>
    /// Accessory status byte at report byte 32: bit5 headphones, bit6 microphone.
    /// </summary>
    public const int StatusOffset = 32;
    public const byte StatusHeadphones = 1 << 5;
    public const byte StatusMicrophone = 1 << 6;

    /// <summary>
    /// For 0x11..0x18 the lengths grow by 64 from 78. A result of 0 marks an id the callers reject.
    /// </summary>
    public static int InputReportLength(byte reportId) => reportId switch
    {
        0x11 => ControlReportSize,
        0x12 => 142,
        0x13 => 206,
        0x14 => 270,
        0x15 => 334,
        0x16 => 398,
        0x17 => 462,
        0x18 => 526,
        0x19 => MaxInputReportSize,
        _ => 0,
    };

    private static readonly uint[] CrcTable = BuildCrcTable();

    /// <summary>
    /// Percent is clamped to 0..100 and scaled to 0..79 with Math.Round's to-even rule. 50 gives
    /// 39.5, which rounds to 40; 33 gives 26.
    /// </summary>
    public static byte HeadphoneVolumeByte(int percent) =>
        (byte)Math.Round(Math.Clamp(percent, 0, 100) * VolumeMax / 100.0);

    // ---- Standard routed streams ----
    // Stream header: report id 0x14 (0x17 for four frames) at [0], length byte 0x40 at [1],
    // mode at [2], frame counter LE16 at [3..4], target at [5].

    /// <summary>Stream target for a resolved route.</summary>
    public static byte TargetFor(int resolvedPath) =>
        resolvedPath is 1 or 2 ? TargetHeadset : TargetSpeaker;

    /// <summary>Stereo-HP (path 1) streams on both channels.</summary>
    public static bool IsStereoRoute(int resolvedPath) => resolvedPath == 1;

    /// <summary>Headphone and speaker volume bytes for a resolved route.</summary>
    public static (byte, byte) VolumesFor(int resolvedPath, int headphonePercent)
    {
        byte headphone = HeadphoneVolumeByte(headphonePercent);
        // Paths 1 and 2 mute the speaker, path 4 mutes the headphones, and every other path drives
        // both.
        return resolvedPath switch
        {
            1 or 2 => (headphone, (byte)0),
            4 => ((byte)0, VolumeMax),
            _ => (headphone, VolumeMax),
        };
    }

    public static void WriteStreamHeader(Span<byte> report, bool fourFrames, ushort frameCounter, byte mode,
        byte target)
    {
        report[0] = fourFrames ? (byte)0x17 : (byte)0x14;
        report[1] = 0x40;
        report[2] = mode;
        report[3] = (byte)frameCounter;
        report[4] = (byte)(frameCounter >> 8);
        report[5] = target;
    }

    // ---- Reports ----

    /// <summary>
    /// 78-byte output control report (mode byte 160/161; protocol byte 192). The microphone
    /// bit (0x40) at +3 and +23 arms the uplink. Volumes: L/R headphone bytes at +21/+22,
    /// speaker at +24.
    /// </summary>
    public static byte[] BuildControlReport(byte mode, byte headphoneVolume, byte speakerVolume,
        bool microphone)
    {
        var r = new byte[ControlReportSize];
        r[0] = (byte)0x11;
        r[1] = 0xc0;                                     // protocol bits 0x80 | length 0x40
        r[2] = mode;
        r[3] = (byte)(0xb0 | (microphone ? 0x40 : 0x00));   // MIC request bit | header padding 0xb0
        r[21] = headphoneVolume;
        r[22] = headphoneVolume;
        r[23] = microphone ? (byte)0x40 : (byte)0x00;
        r[24] = speakerVolume;
        // The CRC covers bytes 0..73, so it must be written after every other byte; any later
        // write invalidates the report.
        WriteOutputCrc(r, ControlReportSize);
        return r;
    }

    public static byte[] BuildMicModeReport(bool armed)
    {
        var r = new byte[ControlReportSize];
        r[0] = (byte)0x11;
        r[1] = 0xc0;                                     // protocol bits 0x80 | length 0x40
        r[2] = armed ? ModeMicrophone : ModeSpeaker;
        // Arming sets only the 0x40 bits at +3 and +23. The 0xb0 padding that BuildControlReport
        // writes stays clear.
        if (armed) { r[3] = 0x40; r[23] = 0x40; }        // Legacy uplink bit, all other bits clear
        WriteOutputCrc(r, ControlReportSize);
        return r;
    }

    private static uint[] BuildCrcTable()
    {
        var t = new uint[256];
        for (uint i = 0; i < 256; i++)
        {
            uint c = i;
            for (int k = 0; k < 8; k++)
                c = (c & 1) != 0 ? 0xedb88320u ^ (c >> 1) : c >> 1;
            t[i] = c;
        }

        return t;
    }

    /// <summary>
    /// CRC-32 (zlib polynomial) over a prefix byte followed by the data. Output reports are
    /// seeded with 0xa2, input reports with 0xa1.
    /// </summary>
    public static uint Crc32(byte prefix, ReadOnlySpan<byte> data)
    {
        uint crc = 0xffffffffu;
        // The seed byte is hashed as if it preceded the data, but it is never stored in the
        // report.
        crc = CrcTable[(crc ^ prefix) & 0xff] ^ (crc >> 8);
        foreach (byte b in data)
            crc = CrcTable[(crc ^ b) & 0xff] ^ (crc >> 8);

        return ~crc;
    }

    public static void WriteOutputCrc(Span<byte> report, int size)
    {
        // Bytes 0..size-5 are hashed and the CRC is stored little-endian in the last four. For 78
        // bytes that is 0..73 hashed and 74..77 stored.
        uint crc = Crc32(0xa2, report[..(size - 4)]);
        report[size - 4] = (byte)crc;
        report[size - 3] = (byte)(crc >> 8);
        report[size - 2] = (byte)(crc >> 16);
        report[size - 1] = (byte)(crc >> 24);
    }

    /// <summary>CRC-valid input report of a known length.</summary>
    public static bool ValidateInputCrc(ReadOnlySpan<byte> report, int got)
    {
        if (got < 1)
            return false;

        int size = InputReportLength(report[0]);
        // A short read fails. Bytes past the declared length are ignored.
        if (size == 0 || got < size)
            return false;

        int cut = size - 4;
        var stored = (uint)report[cut] | (uint)report[cut + 1] << 8 |
                     (uint)report[cut + 2] << 16 | (uint)report[cut + 3] << 24;
        return stored == Crc32(0xa1, report[..cut]);
    }

    /// <summary>
    /// Accessory status byte at report[32]. The report must be CRC-valid and carry the
    /// 0x80 flag at report[1].
    /// </summary>
    public static bool TryReadStatus(ReadOnlySpan<byte> report, int got, out byte status)
    {
        status = 0;
        if (!ValidateInputCrc(report, got))
            return false;

        if ((report[1] & 0x80) == 0)
            return false;

        status = report[StatusOffset];
        return true;
    }

    /// <summary>
    /// USB HID status byte: 64-byte input report 0x01 (no CRC), status at offset 30.
    /// </summary>
    public const int UsbStatusOffset = 30;
    public const int UsbReportSize = 64;
    public const byte UsbNoPadLinked = 0x04;          // set at report[31] when no controller is linked

    private const int StateBytes = 75;

    public static bool TryReadUsbStatus(ReadOnlySpan<byte> report, int got, out byte status)
    {
        status = 0;
        // Both the count and the span length are checked, so byte 31 is always readable.
        if (got < UsbReportSize || report.Length < UsbReportSize)
            return false;

        if (report[0] != 0x01)                       // USB full input report id
            return false;

        // Controller not linked.
        if ((report[31] & UsbNoPadLinked) != 0)
            return false;

        status = report[UsbStatusOffset];
        return true;
    }

    public delegate void MicFrameHandler(ushort sequence, ReadOnlySpan<byte> frame);

    /// <summary>
    /// Microphone frames in an inbound report, delivered oldest first. Frames are located by
    /// their own SBC syncword rather than a block advertisement, so a corrupted advertisement
    /// cannot hide good audio. Sequence = block counter (LE16 @ block) plus the frame index.
    /// Returns -1 on a CRC failure.
    /// </summary>
    public static int ExtractMicFrames(ReadOnlySpan<byte> report, int got, MicFrameHandler handler)
    {
        // An unknown report id returns 0 rather than -1, so -1 always means a known id failed its
        // CRC.
        if (got < 1 || InputReportLength(report[0]) == 0)
            return 0;

        if (!ValidateInputCrc(report, got))
            return -1;

        if ((report[2] & 0x80) == 0)
            return 0;

        // Excluding the four CRC bytes keeps every delivered frame clear of the trailer.
        int end = InputReportLength(report[0]) - 4;
        int block = FindMicBlock(report, end);
        if (block < 0)
            return 0;

        // The counter is LE16 at the block start, the target sits at block+2 and frames begin at
        // block+3. The sequence wraps as a ushort, so counter 65535 plus one frame gives 0.
        ushort counter = (ushort)(report[block] | report[block + 1] << 8);
        int delivered = 0;
        int p = block + 3;
        // A header read needs four bytes, so no frame start is sought in the last three bytes
        // before end.
        while (p + 4 <= end)
        {
            int frameLength = 0;
            if (report[p] == 0xad)
                frameLength = 57;                                    // dual-mono
            else if (report[p] == 0x9c && SbcDecoder.TryReadHeader(report.Slice(p, 4), out var info))
                frameLength = info.FrameLength;

            if (frameLength <= 0)
            {
                // If no recognised header is here, step one byte and retry, so stray bytes before
                // or between frames are skipped instead of ending the scan.
                p++;                                                 // resync inside/at payload
                continue;
            }

            // A frame that runs into the CRC trailer ends the scan, and that partial frame is
            // never delivered.
            if (p + frameLength > end)
                break;

            handler((ushort)(counter + delivered), report.Slice(p, frameLength));
            delivered++;
            p += frameLength;
        }

        return delivered;
    }

    /// <summary>
    /// The mic block address:
    /// - reports flagged 0x80 at [1]: block right after the control frame, locator [body+2].
    /// - otherwise a block at 3 with its locator at [5].
    /// - fallback: block after the control frame.
    /// </summary>
    private static int FindMicBlock(ReadOnlySpan<byte> report, int end)
    {
        const int body = ControlReportSize;                  // after the control frame
        bool carriesFrame = (report[1] & 0x80) != 0;
        // The order matters. With 0x80 at [1], the block after the control frame wins. Otherwise
        // the block at 3 is used when [5] is a mic target. The last test repeats the first without
        // the flag. For a 0x11 report end is 74, so only the block at 3 can fit.
        if (carriesFrame && body + 3 <= end && IsMicTarget(report[body + 2]))
            return body;
        if (6 <= end && IsMicTarget(report[5]))
            return 3;
        if (body + 3 <= end && IsMicTarget(report[body + 2]))
            return body;
        return -1;
    }

    /// <summary>Any microphone target: 0x01 Genuine, 0x03 legacy.</summary>
    private static bool IsMicTarget(byte target) => target is MicTargetGenuine or MicTargetLegacy;
}
