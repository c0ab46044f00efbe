using System.Diagnostics;

namespace PadForge.Engine.Common;

/// <summary>
/// Relative motion (pointer counts and scroll) summed over a short sliding window, so a mouse-shaped row
/// reads a speed in counts per second whatever the device's report rate. Timestamps are
/// <see cref="Stopwatch"/> ticks.
/// </summary>
public sealed class RelativeVelocityWindow
{
    /// <summary>The window's span, ms.</summary>
    public const int WindowMs = 100;

    private const int Capacity = 1024;

    private readonly long[] _ticks = new long[Capacity];
    private readonly int[] _dx = new int[Capacity];
    private readonly int[] _dy = new int[Capacity];
    private readonly int[] _scroll = new int[Capacity];
    private readonly long _windowTicks;
    private int _head;
    private int _count;
    private long _sumX, _sumY, _sumScroll;

    public RelativeVelocityWindow() : this(Stopwatch.Frequency) { }

    /// <summary>For a clock of <paramref name="ticksPerSecond"/>.</summary>
    public RelativeVelocityWindow(long ticksPerSecond) => _windowTicks = ticksPerSecond * WindowMs / 1000;

    /// <summary>Adds one reading; readings older than the window, counted back from this one, drop out.</summary>
    public void Add(long timestamp, int dx, int dy, int scroll)
    {
        if (_count == Capacity)
            DropOldest();
        int tail = (_head + _count) % Capacity;
        _ticks[tail] = timestamp;
        _dx[tail] = dx;
        _dy[tail] = dy;
        _scroll[tail] = scroll;
        _count++;
        _sumX += dx;
        _sumY += dy;
        _sumScroll += scroll;
        while (_count > 0 && timestamp - _ticks[_head] >= _windowTicks)
            DropOldest();
    }

    /// <summary>The window's sums as rates: counts per second on X, Y and scroll.</summary>
    public void CountsPerSecond(out float x, out float y, out float scroll)
    {
        float perSecond = 1000f / WindowMs;
        x = _sumX * perSecond;
        y = _sumY * perSecond;
        scroll = _sumScroll * perSecond;
    }

    /// <summary>Writes the window's plain sums on X, Y and scroll.</summary>
    public void WindowSums(ref float x, ref float y, ref float scroll)
    {
        x = _sumX;
        y = _sumY;
        scroll = _sumScroll;
    }

    private void DropOldest()
    {
        _sumX -= _dx[_head];
        _sumY -= _dy[_head];
        _sumScroll -= _scroll[_head];
        _head = (_head + 1) % Capacity;
        _count--;
    }
}
