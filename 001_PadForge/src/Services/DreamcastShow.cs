using PadForge.Engine.Common.BlissBox;

namespace PadForge.Services;

// A prepared show of pictures. Each frame goes out until the stick has shown it, then stays
// for the frame time before the next one follows.
internal sealed class DreamcastShow
{
    // How long a frame is sent before it counts as shown even though the stick never echoed it.
    public const int DeliveryLimitMs = 5000;

    private readonly List<byte[]> _frames, _wires;
    private readonly int _frameMs, _total;
    private int _index;
    /// <summary>
    /// -1 marks the current frame as not yet shown.
    /// </summary>
    private long _current, _shownAt = -1;

    public DreamcastShow(List<byte[]> frames, int frameMs, int repeat, long now)
    {
        _frames = frames ?? throw new ArgumentNullException(nameof(frames));
        if (frames.Count == 0) throw new ArgumentException("A show needs a picture.", nameof(frames));
        // Each frame as the stick stores it, to compare with what it reports back.
        _wires = frames.ConvertAll(frame => BlissBoxScreen.ToWire(frame));
        // Every frame stays for at least one second.
        _frameMs = Math.Max(1000, frameMs);
        // Four frames repeated three times gives 12 steps, so _index runs 0 to 11 and the modulo
        // wraps it.
        _total = frames.Count * Math.Max(1, repeat);
        _current = now;
    }

    // The picture to carry this packet - or null when the show is over.
    public byte[]? Frame(ReadOnlySpan<byte> stored, long now)
    {
        var which = _index % _frames.Count;

        // The frame time is counted from when the stick first reported the frame as stored.
        // If it never does within the delivery limit, it is counted from when the frame
        // first went out.
        if (_shownAt < 0)
        {
            if (stored.SequenceEqual(_wires[which])) _shownAt = now;
            else if (now - _current >= DeliveryLimitMs) _shownAt = _current;
            else return _frames[which];
        }
        if (now - _shownAt < _frameMs) return _frames[which];

        if (++_index >= _total) return null;
        _current = now;
        _shownAt = -1;
        which = _index % _frames.Count;
        // The next picture may already be stored, as when a frame repeats, so its frame time
        // starts now instead of waiting for a later echo.
        if (stored.SequenceEqual(_wires[which])) _shownAt = now;
        return _frames[which];
    }
}
