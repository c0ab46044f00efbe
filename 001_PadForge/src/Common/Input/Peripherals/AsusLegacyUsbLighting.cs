using System;
using System.Collections.Generic;
using System.Linq;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// ASUS' legacy USB lighting endpoints, matched by OpenRGB's "AsusLegacyUSBController" registrations:
/// the Cerberus Mech keyboard (8-byte feature reports), the Sagaris GK1100 keyboard (65-byte output
/// reports, with its own state read back, journaled and restored) and the ROG Strix Claw mouse
/// (9-byte feature reports).
/// </summary>
internal sealed partial class AsusLegacyUsbLighting : IHidLightingFamily
{
    #region Protocol constants

    /// <summary>The OpenRGB controller family the registrations are matched against.</summary>
    internal const string OpenRgbFamily = "AsusLegacyUSBController";
    /// <summary>
    /// Report ids: Cerberus and Claw 7, Sagaris 6.
    /// </summary>
    internal const byte CerberusReport = 0x07;
    internal const byte SagarisReport = 0x06;
    internal const byte ClawReport = 0x07;
    /// <summary>8-byte Cerberus reports; 65-byte Sagaris buffers.</summary>
    internal const int CerberusLength = 8;
    internal const int SagarisLength = 65;
    /// <summary>
    /// Claw's 9-byte package.
    /// </summary>
    internal const int ClawLength = 9;

    /// <summary>
    /// Cerberus custom mode id and the brightness the opening sets.
    /// </summary>
    internal const byte CerberusCustom = 0x07;
    internal const byte CerberusBrightness = 0x04;
    /// <summary>
    /// Sagaris static mode, the brightness written with it, the seven palette colors, and the
    /// read timeout for each read-back report.
    /// </summary>
    internal const byte SagarisStatic = 0x01;
    internal const byte SagarisBrightness = 0x03;
    internal const int SagarisColors = 7;
    internal const int SagarisReadMs = 100;
    /// <summary>
    /// How long a mode write waits for the keyboard's answer.
    /// </summary>
    internal const int SagarisAwaitMs = 20;
    /// <summary>
    /// Claw functions: on/off, wheel brightness.
    /// </summary>
    internal const byte ClawPower = 0x07;
    internal const byte ClawWheel = 0x0A;

    internal const string SagarisProduct = "asus:0B05:1835";

    #endregion

    #region Family interface

    public static readonly AsusLegacyUsbLighting Instance = new AsusLegacyUsbLighting();

    /// <inheritdoc/>
    public string Name => "ASUS Legacy USB";

    /// <summary>
    /// Lazy, so a model and its map are built only when a matching device is first seen.
    /// </summary>
    private readonly Lazy<HidLightingModel> _sagaris;
    private readonly Lazy<HidLightingModel> _claw;

    public AsusLegacyUsbLighting()
    {
        // (not built yet: the Cerberus Mech waits for AsusAuraTables.CerberusLeds and CerberusMatrix, which
        // no file shows; README, peripherals; its map is in AsusLegacyUsbLighting.Cerberus.cs)
        // _cerberus = new(() => Model("ASUS Cerberus Mech",
        //     CerberusMap(), (io, _) => BeginCerberus(io)));
        _sagaris = new(() => Model("ASUS Sagaris GK1100",
            new LightMap([
                new LightInfo(0, LightKind.Zone, 0, LightKeySource.None) { Zone = 1 }],
                "OpenRGB RGBController_AsusSagarisKeyboard.cpp")
            { Product = SagarisProduct },
            (io, _) => BeginSagaris(io),
            path => KeyboardProfileBackups.Get(KeyboardProfileBackups.DeviceKey(SagarisProduct, path)).HasValue
                && KeyboardProfileBackups.Failures(KeyboardProfileBackups.DeviceKey(SagarisProduct, path)) < 3,
            (io, _) => RepairSagaris(io)));
        _claw = new(() => Model("ASUS ROG Strix Claw",
            new LightMap([
                new LightInfo(0, LightKind.Zone, 0, LightKeySource.None) { Zone = 1 },
                new LightInfo(1, LightKind.Logo, 0, LightKeySource.None)],
                "OpenRGB RGBController_AsusStrixClaw.cpp")
            { Product = "asus:195D:1016" },
            (io, _) => io is null ? null : new ClawSession()));
    }

    /// <inheritdoc/>
    public HidLightingModel? Match(HidCollectionInfo? collection)
    {
        if (collection is null) return null;
        var hits = OpenRgbRegistrations.Match(OpenRgbFamily, collection);
        if (hits.Count == 0) return null;
        // The first registration hit decides the model. A detector not listed here matches
        // nothing.
        return hits[0].Detector switch
        {
            // "DetectAsusCerberusMech" => _cerberus.Value, (not built yet; README, peripherals)
            "DetectAsusSagarisKeyboard" => _sagaris.Value,
            "DetectAsusStrixClaw" => _claw.Value,
            _ => null,
        };
    }

    private HidLightingModel Model(string name, LightMap map,
        Func<IHidReportChannel, Action<int>, HidLightingSession?> begin, Func<string, bool>? owed = null,
        Func<IHidReportChannel, Action<int>, bool>? repair = null) => new()
        {
            Family = this,
            Name = name,
            Map = map,
            Programs = [VendorPrograms.ArmouryCrate],
            HoldMs = 150,
            RepaintMs = 500,
            Begin = begin,
            Owed = owed,
            Repair = repair,
        };
    #endregion

    #region Geometry

    #endregion

    #region Frames

    /// <summary>
    /// One Cerberus feature report, padded to its 8 bytes.
    /// </summary>
    internal static byte[] CerberusFrame(params byte[] head)
    {
        var frame = new byte[CerberusLength];
        head.CopyTo(frame, 0);
        return frame;
    }
    /// <summary>
    /// The frames that put the keyboard into custom mode before it is painted.
    /// </summary>
    internal static List<byte[]> CerberusOpening()
    {
        var opening = new List<byte[]>
        {
            CerberusFrame(CerberusReport, 0x03, 0x01),
        };
        // Four frames, one for each storage slot 0 to 3.
        for (byte storage = 0; storage < 0x04; storage++)
        {
            opening.Add(CerberusFrame(CerberusReport, 0x0E, 0x01, storage, 0, 0, 0, 0));
        }
        opening.Add(CerberusFrame(CerberusReport, 0x0A, 0x01, CerberusCustom, 1));
        opening.Add(CerberusFrame(CerberusReport, 0x0B, 0x01, CerberusCustom, 0, 0, 0));
        opening.Add(CerberusFrame(CerberusReport, 0x0C, 0x01, CerberusBrightness));
        return opening;
    }
    /// <summary>
    /// One frame per light with its color, then the closing frame.
    /// </summary>
    internal static List<byte[]> CerberusFrames(IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
    {
        var messages = new List<byte[]>();
        // Extra lights or colors are ignored. Null or empty lists yield only the closing frame.
        int cells = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
        for (int i = 0; i < cells; i++)
        {
            int rgb = colors![i];
            messages.Add(CerberusFrame(
                CerberusReport, 0x0D, 0x01, (byte)lights![i].Address,
                (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb));
        }
        // Address 0xFF is the closing frame, sent even when no light was painted.
        messages.Add(CerberusFrame(CerberusReport, 0x0D, 0x01, 0xFF));
        return messages;
    }
    private static HidLightingSession? BeginCerberus(IHidReportChannel? io)
    {
        // Any failed opening frame abandons the session before anything is painted.
        if (io is null) return null;
        foreach (byte[] message in CerberusOpening())
        {
            if (!io.SetFeature(message)) return null;
        }
        return new FeatureSession(CerberusFrames);
    }

    /// <summary>
    /// A session that sends each paint's feature frames and holds nothing to hand back.
    /// </summary>
    internal sealed class FeatureSession(Func<IReadOnlyList<LightInfo>, IReadOnlyList<int>, List<byte[]>> frames) : HidLightingSession
    {
        public override bool Feature => true;
        public override byte[][] CrashFrames => [];

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait,
            IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            foreach (byte[] message in frames(lights, colors))
            {
                if (!io.SetFeature(message)) return HidLightingPaint.Failed;
            }
            return HidLightingPaint.Sent;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait) => true;
    }
    #endregion

    #region Sagaris GK1100 (0x0B05:0x1835)

    /// <summary>
    /// One Sagaris output report, padded to its 65 bytes.
    /// </summary>
    internal static byte[] SagarisFrame(params byte[] head)
    {
        var frame = new byte[SagarisLength];
        head.CopyTo(frame, 0);
        return frame;
    }
    internal static byte[] SagarisColorFrame(byte index, byte red, byte green, byte blue) =>
        SagarisFrame(SagarisReport, 0x0B, 0x04, 0x00, index, red, green, blue);
    internal static byte[] SagarisModeFrame(byte mode, byte brightness, byte speed, byte colorIndex) =>
        SagarisFrame(SagarisReport, 0x0B, 0x01, mode, brightness, speed, colorIndex);
    internal static List<byte[]> SagarisFrames(int rgb) =>
    [
        // Palette slot 0 takes the color, each channel scaled to 4 bits.
        SagarisColorFrame(0, (byte)(((rgb >> 16) & 0xFF) / 0x10), (byte)(((rgb >> 8) & 0xFF) / 0x10), (byte)((rgb & 0xFF) / 0x10)),
        // Static (1), brightness 3, speed 0, color slot 0.
        SagarisModeFrame(SagarisStatic, 3, 0, 0),
    ];

    /// <summary>
    /// The keyboard's own lighting state, so it can be handed back exactly as it was.
    /// </summary>
    internal sealed record SagarisState(byte Mode, byte Brightness, byte Speed, byte ColorIndex, byte[][] Palette)
    {
        /// <summary>
        /// The frames that reconstruct this state: the seven palette colors, then the mode that
        /// shows them.
        /// </summary>
        public byte[][] Restore()
        {
            var frames = new byte[SagarisColors + 1][];
            for (int i = 0; i < SagarisColors; i++)
            {
                frames[i] = SagarisColorFrame((byte)i, Palette![i][0], Palette[i][1], Palette[i][2]);
            }
            frames[SagarisColors] = SagarisModeFrame(Mode, Brightness, Speed, ColorIndex);
            return frames;
        }
        /// <summary>
        /// Mode, brightness, speed, color, the seven palette colors: the 25 bytes the journal records.
        /// </summary>
        public byte[] Contents()
        {
            var contents = new byte[4 + 3 * SagarisColors];
            contents[0] = Mode;
            contents[1] = Brightness;
            contents[2] = Speed;
            contents[3] = ColorIndex;
            // Each palette entry is expected to hold exactly 3 bytes, at offset 4 + 3 × slot.
            for (int i = 0; i < SagarisColors; i++) Palette![i].CopyTo(contents, 4 + 3 * i);
            return contents;
        }
        public static SagarisState? FromContents(byte[]? contents)
        {
            // The length is 4 + 3 × 7 = 25, and any other length is rejected.
            if (contents is null || contents.Length != 25) return null;
            var palette = new byte[SagarisColors][];
            for (int i = 0; i < SagarisColors; i++) palette[i] = contents.AsSpan(4 + 3 * i, 3).ToArray();
            return new SagarisState(contents[0], contents[1], contents[2], contents[3], palette);
        }
        public bool SameAs(SagarisState? other) =>
            other is not null && Contents().AsSpan().SequenceEqual(other.Contents());

        /// <summary>
        /// Whether the keyboard shows the mode frame this family writes: static, brightness 3,
        /// speed 0, color slot 0.
        /// </summary>
        public bool LooksOurs => Mode == SagarisStatic && Brightness == 3 && Speed == 0 && ColorIndex == 0;
    }
    internal static SagarisState? ReadSagaris(IHidReportChannel io)
    {
        // The buffer is at least 65 bytes, or the channel's input report length if that is larger.
        var output = new byte[Math.Max(SagarisLength, io.InputReportLength)];
        // Leftover input is drained first, so the first read answers this request.
        AsusAuraUsbLighting.Clear(io, output);
        // Request the mode.
        if (!io.WriteOutput(SagarisFrame(SagarisReport, 0x0B, 0x03), 1000)) return null;
        var modeBuffer = new byte[output.Length];
        // Any empty or failed read makes the whole state unknown. The caller then opens no
        // session.
        if (io.ReadInput(modeBuffer, SagarisReadMs) <= 0) return null;
        modeBuffer = AsusAuraUsbLighting.AsHidapiRead(modeBuffer);
        // The clear before the next request keeps a stale report from reading back as this one.
        AsusAuraUsbLighting.Clear(io, output);
        if (!io.WriteOutput(SagarisFrame(SagarisReport, 0x0B, 0x05), 1000)) return null;
        var palette = new byte[SagarisColors][];
        // The palette request is answered by seven reports, one per slot, read in slot order. Each
        // color sits at bytes 4 to 6.
        for (int i = 0; i < SagarisColors; i++)
        {
            var report = new byte[output.Length];
            if (io.ReadInput(report, SagarisReadMs) <= 0) return null;
            report = AsusAuraUsbLighting.AsHidapiRead(report);
            palette[i] = [report[4], report[5], report[6]];
        }
        // Mode, brightness, speed and color slot sit at bytes 3 to 6 of the mode answer.
        return new SagarisState(modeBuffer[3], modeBuffer[4], modeBuffer[5], modeBuffer[6], palette);
    }

    internal static HidLightingSession? BeginSagaris(IHidReportChannel? io)
    {
        if (io is null) return null;
        SagarisState? state = ReadSagaris(io);
        if (state is null) return null;
        bool ours = false;
        string key = KeyboardProfileBackups.SessionKey(SagarisProduct, io.Path);
        if (KeyboardProfileBackups.Get(key) is { } stored)
        {
            SagarisState? saved = SagarisState.FromContents(stored.Contents);
            // The keyboard still matches the journal, so the journaled state is the one to hand
            // back.
            if (saved is not null && state.SameAs(saved))
            {
                state = saved;
            }
            else if (saved is not null && state.LooksOurs
                && KeyboardProfileBackups.MayBePadForges(key, state.Palette[0]))
            {
                state = saved;
                ours = true;
            }
            else
            {
                // The keyboard was changed since the journal was written, so the entry is stale
                // and what was just read is the state to hand back.
                KeyboardProfileBackups.Drop(key);
            }
        }
        return new SagarisSession(state, ours, key);
    }

    /// <summary>
    /// Restores a keyboard an earlier session left painted; false when the restore failed.
    /// </summary>
    internal static bool RepairSagaris(IHidReportChannel? io)
    {
        var key = KeyboardProfileBackups.DeviceKey(SagarisProduct, io?.Path);
        // With nothing journaled there is nothing to repair, and that counts as success.
        if (KeyboardProfileBackups.Get(key) is not { } stored) return true;
        var handedOver = SagarisState.FromContents(stored.Contents);
        SagarisState? now = handedOver is null ? null : ReadSagaris(io!);
        // A journal entry that can't be decoded counts as done. A failed read-back counts as not
        // done. A keyboard already showing the journaled state needs nothing. A keyboard no longer
        // showing this family's static frame, or a palette slot 0 this app may not have written,
        // has been changed by someone else and is left alone. Only a keyboard still showing our
        // own colors gets the restore frames.
        bool done = handedOver is null || (now is not null && (now.SameAs(handedOver)
            || !now.LooksOurs || !KeyboardProfileBackups.MayBePadForges(key, now.Palette[0])
            || SendSagaris(io!, handedOver.Restore())));
        if (done)
        {
            KeyboardProfileBackups.Drop(key);
            return done;
        }

        KeyboardProfileBackups.NoteFailure(key);
        return done;
    }

    /// <summary>
    /// Every output report of one frame, each write timed out; before a mode frame the input is
    /// cleared, and after it the keyboard's answer is awaited.
    /// </summary>
    private static bool SendSagaris(IHidReportChannel io, IEnumerable<byte[]> frames)
    {
        byte[] buffer = new byte[Math.Max(SagarisLength, io.InputReportLength)];
        foreach (byte[] frame in frames)
        {
            // Byte 2 holds the sub-command. Mode frames carry 0x01 there, the same value as
            // SagarisStatic, and color frames carry 0x04. So only mode frames drain the input
            // first and wait for the keyboard's answer.
            bool readback = frame[2] == SagarisStatic;
            if (readback) AsusAuraUsbLighting.Clear(io, buffer);
            // Each output write times out after 1000 ms.
            if (!io.WriteOutput(frame, 1000)) return false;
            if (readback) AsusAuraUsbLighting.Await(io, buffer, SagarisAwaitMs);
        }
        return true;
    }

    /// <summary>A session that owns the gear: journals the state before writing into it, and frees it.</summary>
    internal sealed class SagarisSession(SagarisState state, bool ours = false, string key = SagarisProduct) : HidLightingSession
    {
        private readonly byte[] _contents = state.Contents();
        private readonly byte[][] _restore = state.Restore();
        private bool _ours = ours;
        /// <summary>
        /// Crash frames stay empty until the keyboard is painted. A session resumed over our own
        /// colors needs them from the start.
        /// </summary>
        private byte[][] _crash = ours ? state.Restore() : [];

        /// <summary>
        /// The state the device came in.
        /// </summary>
        public SagarisState State { get; } = state;

        public override bool Feature => false;
        public override byte[][] CrashFrames => _crash;

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait,
            IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            // An empty color list writes nothing and takes no journal entry.
            if (colors is null || colors.Count == 0) return HidLightingPaint.Sent;
            // Journal the state before anything is written.
            if (KeyboardProfileBackups.Get(key) is not { } entry
                || Convert.ToHexString(entry.Contents) != Convert.ToHexString(_contents))
            {
                KeyboardProfileBackups.Take(key, 0, _contents);
            }
            // Nothing is written to the keyboard until the journal is persisted and its earlier
            // shown-color note is cleared. Otherwise a crash could leave colors with no record to
            // restore from.
            if (!KeyboardProfileBackups.IsPersisted(key)
                || !KeyboardProfileBackups.ClearShown(key))
            {
                // A journal that never lands must not be retried on every paint: hold off before asking again.
                LaterMs = SagarisReadMs;
                return HidLightingPaint.Later;
            }
            // Ownership and crash frames are set before the write, so a failure partway through
            // still restores.
            _ours = true;
            _crash = _restore;
            if (!SendSagaris(io, SagarisFrames(colors[0]))) return HidLightingPaint.Failed;
            // Note the color as shown only if the keyboard reads back our frames whole.
            int rgb = colors[0];
            // This scales each channel to 4 bits, as SagarisFrames does. For example, 0xFF8010
            // becomes 0x0F, 0x08, 0x01.
            byte[] shown = [(byte)(((rgb >> 16) & 0xFF) / 0x10), (byte)(((rgb >> 8) & 0xFF) / 0x10), (byte)((rgb & 0xFF) / 0x10)];
            SagarisState? readBack = ReadSagaris(io);
            // Only a read-back showing our mode and slot-0 color is noted. MayBePadForges later
            // checks slot 0 against what is noted here.
            if (readBack is not null && readBack.LooksOurs && readBack.Palette[0].AsSpan().SequenceEqual(shown))
            {
                KeyboardProfileBackups.NoteShown(key, shown);
            }
            return HidLightingPaint.Sent;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait)
        {
            // Restore the keyboard if it was painted, then drop the journal entry this session took.
            if (_ours && !SendSagaris(io, _restore)) return false;
            // The entry is dropped only while it still holds this session's contents. An entry
            // written with different contents is left in place.
            if (KeyboardProfileBackups.Get(key) is { } current && Convert.ToHexString(current.Contents) == Convert.ToHexString(_contents))
            {
                KeyboardProfileBackups.Drop(key);
            }
            _ours = false;
            _crash = [];
            return true;
        }
    }
    #endregion

    #region Strix Claw (0x195D:0x1016)

    internal static List<byte[]> ClawFrames(IReadOnlyList<int>? colors)
    {
        // A missing first color counts as black, which turns the mouse off.
        int rgb = colors is not null && colors.Count > 0 ? colors[0] & 0xFFFFFF : 0;
        int wheel = colors is not null && colors.Count > 1 ? colors[1] & 0xFFFFFF : 0;
        // The wheel brightness is the second color's brightest channel. For example, 0x204080
        // gives 0x80.
        int payload = Math.Max((wheel >> 16) & 0xFF, Math.Max((wheel >> 8) & 0xFF, wheel & 0xFF));
        return
        [
            // Power: on unless the first color is black; wheel: the brightest channel of the second.
            new byte[ClawLength] { ClawReport, ClawPower, 0x01, (byte)(rgb != 0 ? 1 : 0), 0, 0, 0, 0, 0 },
            new byte[ClawLength] { ClawReport, ClawWheel, 0x01, 0, (byte)payload, 0, 0, 0, 0 },
        ];
    }

    #endregion
    /// <summary>
    /// A feature session that sends the Claw's two frames each paint and holds nothing to hand back.
    /// </summary>
    internal sealed class ClawSession : HidLightingSession
    {
        /// <inheritdoc/>
        public override bool Feature => true;
        /// <inheritdoc/>
        public override byte[][] CrashFrames => [];

        /// <inheritdoc/>
        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait,
            IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            foreach (byte[] message in ClawFrames(colors))
            {
                if (!io.SetFeature(message)) return HidLightingPaint.Failed;
            }
            return HidLightingPaint.Sent;
        }

        /// <inheritdoc/>
        public override bool HandBack(IHidReportChannel io, Action<int> wait) => true;
    }
}
