using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>The report shapes the lighting units share.</summary>
internal static class LightReports
{
    // The registrations driven for a family, looked up once.
    private static readonly ConcurrentDictionary<string, OpenRgbRegistration[]> s_registrations = new(StringComparer.Ordinal);
    /// <summary>
    /// A report of the given length carrying the given bytes at its front; the
    /// rest are zero.
    /// </summary>
    public static byte[] Report(int length, params byte[] head)
    {
        var report = new byte[length];
        if (head is not null)
        {
            // A head longer than the report is cut to the length, and a null head gives an
            // all-zero report.
            Array.Copy(head, report, Math.Min(head.Length, length));
        }
        return report;
    }

    /// <summary>
    /// The family's first registration matching the collection, or null when
    /// the collection is no unit of this family.
    /// </summary>
    public static OpenRgbRegistration? Registered(string family, HidCollectionInfo collection)
    {
        if (collection is null)
        {
            return null;
        }
        // A family's registrations are built once per name (ordinal, so case matters) and reused
        // after that.
        foreach (var registration in s_registrations.GetOrAdd(family,
            static f => [.. OpenRgbRegistrations.Of(f)]))
        {
            // An id match only gates the lookup. The answer is the family's full match, which can
            // still come back empty and give null.
            if (OpenRgbRegistrations.MatchingId(registration, collection))
            {
                var list = OpenRgbRegistrations.Match(family, collection);
                return list.Count > 0 ? list[0] : null;
            }
        }
        return null;
    }

    /// <summary>The red, green and blue bytes of a 0xRRGGBB color.</summary>
    public static byte Red(int rgb) => (byte)(rgb >> 16);
    /// <summary>
    /// Each cast keeps only the low byte, so anything above 0xFFFFFF in the color is dropped.
    /// </summary>
    public static byte Green(int rgb) => (byte)(rgb >> 8);
    public static byte Blue(int rgb) => (byte)rgb;

    /// <summary>
    /// The system device identifier prefix of a serial port sitting on this
    /// vendor and product.
    /// </summary>
    public static string SerialPrefix(ushort vendorId, ushort productId)
        => $"USB\\VID_{vendorId:X4}&PID_{productId:X4}";

    /// <summary>
    /// The serial ports a unit of this family stands on, as identity claims:
    /// the port's own path, the container its USB function belongs to, the
    /// model the port names and, when asked for, its name. Ports whose
    /// function has no container are not claims.
    /// </summary>
    public static List<OwnDevice> SerialPorts(
        IReadOnlyList<ComPort>? ports,
        Func<string, Guid> containerOf,
        ushort vendorId,
        ushort productId,
        Func<ComPort, HidLightingModel?> modelOf,
        Func<ComPort, string?>? nameOf = null)
    {
        var claims = new List<OwnDevice>();
        if (ports is null)
        {
            return claims;
        }
        // For vendor 0x043E and product 0x9A8A the prefix is USB\VID_043E&PID_9A8A; the match
        // ignores case.
        string prefix = SerialPrefix(vendorId, productId);
        foreach (var port in ports)
        {
            // Ports with no instance id or no name are skipped, as are ports of other devices.
            if (port?.InstanceId is null || port.PortName is null
                || !port.InstanceId.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            // A port whose model can't be told is no claim, and containerOf is never asked for it.
            var model = modelOf(port);
            if (model is null)
            {
                continue;
            }
            Guid container;
            // A container lookup that throws counts as no container.
            try
            {
                container = containerOf(port.InstanceId);
            }
            catch
            {
                container = Guid.Empty;
            }
            if (container == Guid.Empty)
            {
                continue;
            }
            // The \\.\ device path opens any COM number, including those above 9. nameOf is asked
            // only for ports that become claims.
            claims.Add(new OwnDevice($"\\\\.\\{port.PortName}", model)
            {
                VendorId = vendorId,
                ProductId = productId,
                Container = container,
                Name = nameOf?.Invoke(port),
            });
        }
        return claims;
    }
}

/// <summary>
/// A unit painted by a list of reports, written to its channel in list order:
/// feature reports or output reports, the device's opening reports once
/// before the first picture. Hand back does nothing.
/// </summary>
internal sealed class ReportsSession : HidLightingSession
{
    private readonly bool _feature;
    private readonly int _size;
    private readonly Func<int[], IReadOnlyList<byte[]>> _frames;
    private readonly IReadOnlyList<byte[]> _opening;
    private bool _opened;

    public ReportsSession(
        bool feature,
        int size,
        Func<int[], IReadOnlyList<byte[]>> frames,
        IReadOnlyList<byte[]>? opening = null)
    {
        _feature = feature;
        _size = size;
        _frames = frames;
        // A null opening means none, and the first paint then only marks the session opened.
        _opening = opening ?? Array.Empty<byte[]>();
    }

    public override bool Feature => _feature;

    /// <summary>Nothing: these units keep no saved state to restore.</summary>
    public override byte[][] CrashFrames => Array.Empty<byte[]>();

    public override HidLightingPaint Paint(
        IHidReportChannel? io,
        Action<int> wait,
        IReadOnlyList<LightInfo>? lights,
        IReadOnlyList<int>? colors)
    {
        if (io is null)
        {
            return HidLightingPaint.Failed;
        }
        // _opened is set only after every opening report went out. A failure part way sends the
        // whole opening again on the next paint.
        if (!_opened)
        {
            foreach (var report in _opening)
            {
                if (!Send(io, report))
                {
                    return HidLightingPaint.Failed;
                }
            }
            _opened = true;
        }
        foreach (var report in _frames(KeyboardLedNames.ByAddress(lights, colors, _size)))
        {
            if (!Send(io, report))
            {
                return HidLightingPaint.Failed;
            }
        }
        return HidLightingPaint.Sent;
    }

    private bool Send(IHidReportChannel io, byte[] report)
        => _feature ? io.SetFeature(report) : io.WriteOutput(report);

    public override bool HandBack(IHidReportChannel io, Action<int> wait) => true;
}

/// <summary>
/// Units written down a serial line: the opening once, then one frame per
/// repaint. The hand back, when given, is written when the session lets go
/// and also stands as the crash restore once the session has painted.
/// </summary>
internal sealed class SerialFramesSession : HidLightingSession
{
    private readonly ISerialLineChannel _port;
    private readonly int _size;
    private readonly Func<int[], byte[]> _frame;
    private readonly byte[]? _opening;
    private readonly byte[]? _handBack;
    private readonly LightMap? _map;
    private readonly string? _deviceName;
    private bool _opened;
    private byte[][] _crash = [];

    public SerialFramesSession(
        ISerialLineChannel port,
        int size,
        Func<int[], byte[]> frame,
        byte[]? opening = null,
        byte[]? handBack = null,
        LightMap? map = null,
        string? deviceName = null)
    {
        _deviceName = deviceName;
        _port = port;
        _size = size;
        _frame = frame;
        _opening = opening;
        _handBack = handBack;
        _map = map;
    }

    public override bool Feature => false;

    /// <summary>The map the unit asks for, when it differs from its model's.</summary>
    public override LightMap? Map => _map;

    /// <summary>The unit's own name, when its connection carries one.</summary>
    public override string? DeviceName => _deviceName;

    public override byte[][] CrashFrames => _crash;

    public override HidLightingPaint Paint(
        IHidReportChannel? io,
        Action<int> wait,
        IReadOnlyList<LightInfo>? lights,
        IReadOnlyList<int>? colors)
    {
        if (_port is null)
        {
            return HidLightingPaint.Failed;
        }
        // Once painting starts, the hand back is also what a crash restores.
        if (_handBack is not null && _crash.Length == 0)
        {
            // The crash frames are set once, and only when a hand back was given. Before the first
            // paint, a crash restores nothing.
            _crash = [_handBack];
        }
        if (!_opened)
        {
            // With no opening, the session is marked opened without writing.
            if (_opening is not null && !_port.Write(_opening))
            {
                return HidLightingPaint.Failed;
            }
            _opened = true;
        }
        return _port.Write(_frame(KeyboardLedNames.ByAddress(lights, colors, _size)))
            ? HidLightingPaint.Sent
            : HidLightingPaint.Failed;
    }

    public override bool HandBack(IHidReportChannel io, Action<int> wait)
    {
        // A session that never painted, or has no hand back, writes nothing and reports success.
        if (_crash.Length == 0)
        {
            return true;
        }
        // _crash is non-empty only when _handBack was given, so this writes the hand back.
        if (_port is null || !_port.Write(_handBack!))
        {
            return false;
        }
        // Cleared only after success, so a second hand back writes nothing. After a failed write,
        // the crash restore is kept.
        _crash = [];
        return true;
    }
}
