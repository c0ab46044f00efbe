/*
 * Runs the request and reply exchange with an OpenRGB server over an IOpenRgbLink, which the
 * session owns once Begin succeeds. Begin sends the version request and waits for the answer, then
 * sends the client name without waiting for a reply. ReadControllers asks for the count and then
 * calls ReadController once per index. Every reply goes through Await, which skips unrelated
 * packets and folds device-list notices into ListChanged. Drain empties anything pending without
 * blocking.
 */
using System;
using System.Collections.Generic;

namespace PadForge.Common.Input.Peripherals;

// The protocol dialogue: negotiate from 5, identify, read controllers, write. Version is the
// lower of both sides (capped at the client's 5); an absent or garbage answer pins the whole
// session to v0 rather than guessing.
internal sealed class OpenRgbSession : IDisposable
{
    internal const int VersionWaitMs = 1000;
    internal const int ReplyWaitMs = 1000;
    internal const string ClientName = "PadForge";

    private const uint ClientVersion = 5;
    private const uint RequestControllerCount = 0;
    private const uint RequestControllerData = 1;
    private const uint RequestProtocolVersion = 40;
    /// <summary>
    /// This notice can arrive unprompted between any two replies, so both Await and Drain watch for
    /// it.
    /// </summary>
    private const uint DeviceListUpdated = 100;

    private readonly IOpenRgbLink _link;
    private readonly int _replyWaitMs;
    /// <summary>
    /// This field is 0 until Dispose runs. The Interlocked exchange makes any later Dispose call a
    /// no-op.
    /// </summary>
    private int _disposed;

    private OpenRgbSession(IOpenRgbLink link, uint version, int replyWaitMs)
    {
        _link = link;
        Version = version;
        _replyWaitMs = replyWaitMs;
    }

    public uint Version { get; }

    // Set when a device-list change notice arrived.
    public bool ListChanged { get; set; }

    internal IOpenRgbLink Link => _link;

    // Takes ownership of link: on failure the session isn't returned and the link is disposed.
    public static OpenRgbSession? Begin(IOpenRgbLink link, int versionWaitMs = VersionWaitMs, int replyWaitMs = ReplyWaitMs)
    {
        if (link == null)
            return null;

        bool listChanged = false;
        uint version = 0;
        if (!link.Send(OpenRgbProtocol.ProtocolVersionRequest(ClientVersion)))
        {
            link.Dispose();
            return null;
        }

        // The version answer is only accepted when its device field is 0.
        var status = Await(link, RequestProtocolVersion, 0u, versionWaitMs,
            ref listChanged, out var answer);
        // Only a closed link aborts. A timeout falls through with version still 0.
        if (status == OpenRgbReceive.Closed)
        {
            link.Dispose();
            return null;
        }

        if (status == OpenRgbReceive.Packet)
        {
            // A negative result means the answer was unreadable, and version stays 0. A server
            // reporting 3 gives min(3, 5) = 3, and one reporting 7 gives 5.
            long served = OpenRgbProtocol.ReadVersion(answer!.Data);
            if (served >= 0)
                version = (uint)Math.Min(served, ClientVersion);
        }

        if (!link.Send(OpenRgbProtocol.ClientName(ClientName)))
        {
            link.Dispose();
            return null;
        }

        // Notices seen during the handshake are kept for the first poll.
        return new OpenRgbSession(link, version, replyWaitMs) { ListChanged = listChanged };
    }

    // Every controller, in device order; null as soon as any read fails.
    public List<OpenRgbController>? ReadControllers()
    {
        // The flag is cleared so that only notices seen from this read onward are reported.
        ListChanged = false;
        bool changed = false;
        if (!_link.Send(OpenRgbProtocol.ControllerCountRequest()))
            return null;

        // A null device means the count reply is accepted whatever its device field holds.
        if (Await(_link, RequestControllerCount, null, _replyWaitMs,
            ref changed, out var answer) != OpenRgbReceive.Packet)
        {
            return null;
        }

        int count = OpenRgbProtocol.ReadCount(answer!.Data);
        if (count < 0)
            return null;

        ListChanged = changed;
        // Capacity is capped at 256 so a large count does not preallocate a huge list, though the
        // list can still grow past that.
        var controllers = new List<OpenRgbController>(Math.Min(count, 256));
        for (uint i = 0; i < count; i++)
        {
            var controller = ReadController(i);
            // One failed controller discards the whole list.
            if (controller == null)
                return null;

            controllers.Add(controller);
        }

        return controllers;
    }

    public OpenRgbController? ReadController(uint index)
    {
        // The current flag is carried in so a new notice is added to any earlier one rather than
        // clearing it.
        bool changed = ListChanged;
        if (!_link.Send(OpenRgbProtocol.ControllerDataRequest(index, Version)))
            return null;

        var status = Await(_link, RequestControllerData, index, _replyWaitMs,
            ref changed, out var reply);
        ListChanged = changed;
        // The reply is parsed with the same negotiated Version that the request was built with.
        return status == OpenRgbReceive.Packet ? OpenRgbProtocol.ReadController(reply!.Data, Version) : null;
    }

    /// <summary>
    /// Neither update waits for a reply, so true only means the packet was sent.
    /// </summary>
    public bool UpdateMode(uint index, int modeIndex, OpenRgbMode mode)
        => _link.Send(OpenRgbProtocol.UpdateModeRequest(index, modeIndex, mode, Version));

    public bool UpdateLeds(uint index, IReadOnlyList<uint> colors)
        => _link.Send(OpenRgbProtocol.UpdateLedsRequest(index, colors));

    // False only when the link died — the next poll rebuilds it.
    public bool Drain()
    {
        while (true)
        {
            // A zero timeout returns at once, with either an already buffered packet or a Timeout.
            var status = _link.Receive(0, out var packet);
            if (status == OpenRgbReceive.Closed)
                return false;

            if (status == OpenRgbReceive.Timeout)
                return true;

            // Every other packet is discarded.
            if (packet!.Id == DeviceListUpdated)
                ListChanged = true;
        }
    }

    // Discards until the answer arrives; a device-list notice on the way is recorded for
    // the caller instead.
    private static OpenRgbReceive Await(IOpenRgbLink link, uint id, uint? device, int timeoutMs,
        ref bool listChanged, out OpenRgbPacket? packet)
    {
        // The deadline is fixed once, so discarded packets do not extend the total wait. With 1000
        // ms and 300 ms spent on unrelated packets, 700 ms remain.
        long deadline = Environment.TickCount64 + timeoutMs;
        while (true)
        {
            int wait = (int)Math.Max(0, deadline - Environment.TickCount64);
            var status = link.Receive(wait, out packet);
            if (status != OpenRgbReceive.Packet)
                return status;

            if (packet!.Id == DeviceListUpdated)
            {
                listChanged = true;
                continue;
            }

            if (packet.Id != id || (device.HasValue && packet.Device != device.Value))
                continue;

            return status;
        }
    }

    public void Dispose()
    {
        if (System.Threading.Interlocked.Exchange(ref _disposed, 1) != 0)
            return;

        // Any exception from closing the link is swallowed.
        try { _link.Dispose(); } catch { }
    }
}
