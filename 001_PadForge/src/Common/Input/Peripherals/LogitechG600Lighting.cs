using System;
using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The Logitech G600, ported from OpenRGB's LogitechG600Controller.cpp:
/// one zone, painted by the 8 byte feature report 0xF1. 0xF0 reports the
/// active profile, 0xF3-0xF5 are the profiles' 154 byte reports, whose front
/// holds the saved lighting. The hand back is the saved lighting of the
/// active profile; a recheck rereads it when the profile changed.
/// </summary>
internal sealed class LogitechG600Lighting : IHidLightingFamily
{
    internal const ushort VendorId = 0x046D;
    internal const ushort ProductId = 0xC24A;
    internal const int Interface = 1;
    internal const ushort UsagePage = 0xFF80;

    internal const byte LedReportId = 0xF1;
    internal const int LedReportLength = 8;
    internal const byte ActiveReportId = 0xF0;
    internal const byte FirstProfileReportId = 0xF3;
    internal const int ProfileCount = 3;
    internal const int ProfileReportLength = 154;

    internal const int RepaintMs = 50;
    internal const int RecheckMs = 2000;

    public static readonly LogitechG600Lighting Instance = new();

    private static readonly Lazy<HidLightingModel> s_model = new(() => new HidLightingModel
    {
        Family = Instance,
        Name = "Logitech G600 Gaming Mouse",
        Map = new LightMap(Lights(), "OpenRGB LogitechG600Controller")
        {
            Product = $"logitech:{VendorId:X4}:{ProductId:X4}",
        },
        RepaintMs = RepaintMs,
        RecheckMs = RecheckMs,
        Programs = VendorPrograms.Logitech,
        Begin = (io, _) => Session.Begin(io),
    });

    public string Name => "Logitech G600";

    /// <summary>
    /// The mouse's vendor collection on interface 1, taking the 8 byte LED
    /// report.
    /// </summary>
    public HidLightingModel? Match(HidCollectionInfo collection)
    {
        if (collection is null || collection.VendorId != VendorId || collection.ProductId != ProductId)
        {
            return null;
        }
        // The usage page must match, the feature report must hold at least 8 bytes, and the
        // interface must be 1.
        if (collection.UsagePage != UsagePage || collection.FeatureReportLength < LedReportLength)
        {
            return null;
        }
        int bus = OpenRgbRegistrations.BusOf(collection);
        if (OpenRgbRegistrations.InterfaceOf(collection, bus) != Interface)
        {
            return null;
        }
        return s_model.Value;
    }

    /// <summary>One zone: the whole mouse.</summary>
    internal static IReadOnlyList<LightInfo> Lights()
    {
        return [new LightInfo(0, LightKind.Zone)
        {
            Zone = 1,
        }];
    }

    /// <summary>The 8 byte set report: red, green, blue, mode, speed under the 0xF1 id.</summary>
    internal static byte[] LedFrame(byte r, byte g, byte b, byte mode, byte speed)
        => [LedReportId, r, g, b, mode, speed, 0, 0];

    /// <summary>
    /// Mode and speed go out as zero with the color.
    /// </summary>
    internal static byte[] Frame(int rgb) => LedFrame((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, 0, 0);

    /// <summary>The active profile by the active profile report's own bytes: the high nibble when it is 0-2.</summary>
    internal static int ActiveProfile(byte[]? active)
    {
        if (active is null || active.Length < 2 || active[0] != ActiveReportId)
        {
            return -1;
        }
        // The profile is the high nibble of byte 1: 0x10 gives profile 1, read from report 0xF4,
        // while 0x30 or higher gives -1.
        int profile = active[1] >> 4;
        return profile < ProfileCount ? profile : -1;
    }

    /// <summary>The 8 byte report of a profile's saved LED state (bytes 1-5 of its report), or null.</summary>
    internal static byte[]? HandBackFrame(byte[]? profile, int index)
    {
        // The answer must echo its own report id, 0xF3 + index, in byte 0.
        if (profile is null || profile.Length < 6 || profile[0] != FirstProfileReportId + index)
        {
            return null;
        }
        return LedFrame(profile[1], profile[2], profile[3], profile[4], profile[5]);
    }

    /// <summary>The kept connection: feature writes, no opening, a hand back.</summary>
    internal sealed class Session : HidLightingSession
    {
        private byte[][] _handBack = [];
        private int _profile = -1;
        private bool _repaint;

        /// <summary>A session holding the active profile's saved lighting, when it can be read.</summary>
        internal static Session Begin(IHidReportChannel? io)
        {
            // A session is returned even when nothing can be read, and it then hands back nothing.
            var session = new Session();
            session.ReadProfile(io);
            return session;
        }

        /// <summary>
        /// Reads the active profile's saved lighting when the active profile
        /// differs from the one held; true when a new one was taken.
        /// </summary>
        private bool ReadProfile(IHidReportChannel? io)
        {
            // A channel whose feature reports are shorter than 154 bytes can't hold a profile, so
            // nothing is read.
            if (io is null || io.FeatureReportLength < ProfileReportLength)
            {
                return false;
            }
            // The answer's first byte must echo 0xF0 for ActiveProfile to accept it.
            var active = new byte[4];
            int index = io.GetFeature(ActiveReportId, active)
                ? ActiveProfile(active)
                : -1;
            // An unchanged profile is not read again.
            if (index < 0 || index == _profile)
            {
                return false;
            }
            var profile = new byte[ProfileReportLength];
            if (!io.GetFeature((byte)(FirstProfileReportId + index), profile))
            {
                return false;
            }
            var release = HandBackFrame(profile, index);
            if (release is null)
            {
                return false;
            }
            // The held profile and the hand back change only after a full, valid read. Any failure
            // keeps the old ones.
            _profile = index;
            _handBack = [release];
            return true;
        }

        public override bool Feature => true;

        /// <summary>The saved lighting of the active profile — the same the hand back restores.</summary>
        public override byte[][] CrashFrames => _handBack;

        /// <summary>A profile switch asks for a repaint.</summary>
        public override bool Recheck(IHidReportChannel? io, Action<int> wait)
        {
            // This is set on every recheck, so a later recheck with no switch clears it.
            _repaint = ReadProfile(io);
            return true;
        }

        /// <summary>True after a recheck found a profile switch.</summary>
        internal override bool RepaintDue => _repaint;

        /// <summary>
        /// One set report paints the whole mouse.
        /// </summary>
        public override HidLightingPaint Paint(
            IHidReportChannel? io,
            Action<int> wait,
            IReadOnlyList<LightInfo>? lights,
            IReadOnlyList<int>? colors)
        {
            // With no colors, nothing is written and the paint still counts as sent.
            if (colors is null || colors.Count == 0)
            {
                return HidLightingPaint.Sent;
            }
            // Only the first color is used.
            return io!.SetFeature(Frame(colors[0])) ? HidLightingPaint.Sent : HidLightingPaint.Failed;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait)
        {
            // If no saved lighting was read, nothing is written and the hand back succeeds.
            foreach (var frame in _handBack)
            {
                if (!io.SetFeature(frame))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
