using PadForge.Engine.Data;

namespace PadForge.Engine.Common.BlissBox;

/// <summary>
/// The jobs waiting for one Bliss-Box port. The page queues a job and wakes the port; the port's reader takes
/// the jobs in order between its reads and finishes each one. While a job is queued or running the session is
/// busy, and the page offers no other job.
/// </summary>
internal sealed class BlissBoxSession
{
    private readonly object _gate = new();
    private readonly Queue<BlissBoxJob> _queue = new();
    private BlissBoxJob? _running;
    private bool _closed;
    private int _player;

    public BlissBoxSession(int player) => _player = player;

    /// <summary>The port's player number as the adapter last reported it.</summary>
    public int Player
    {
        get { lock (_gate) return _player; }
        internal set { lock (_gate) _player = value; }
    }

    // A taken job runs until it has ended.
    private bool Running => _running != null && !_running.Completion.IsCompleted;

    /// <summary>Whether a job is queued or running.</summary>
    public bool Busy
    {
        get { lock (_gate) return Running || _queue.Count > 0; }
    }

    /// <summary>Queues a job; on a closed session it ends at once with <see cref="BlissBoxJobError.SessionClosed"/>.</summary>
    public void Enqueue(BlissBoxJob job)
    {
        ArgumentNullException.ThrowIfNull(job);
        lock (_gate)
        {
            if (!_closed)
            {
                _queue.Enqueue(job);
                return;
            }
        }
        job.Finish(new BlissBoxJobResult(BlissBoxJobError.SessionClosed));
    }

    /// <summary>The reader's next job, or false when none waits. The job counts as running until it ends.</summary>
    internal bool TryTake(out BlissBoxJob? job)
    {
        lock (_gate)
        {
            job = null;
            if (_closed || Running || !_queue.TryDequeue(out BlissBoxJob? next)) return false;
            _running = next;
            job = next;
            return true;
        }
    }

    /// <summary>Closes the session: every job still queued or running ends with <see cref="BlissBoxJobError.SessionClosed"/>.</summary>
    internal void Close()
    {
        List<BlissBoxJob> left;
        lock (_gate)
        {
            _closed = true;
            left = _queue.ToList();
            _queue.Clear();
            if (Running) left.Add(_running!);
        }
        foreach (BlissBoxJob job in left)
            job.Finish(new BlissBoxJobResult(BlissBoxJobError.SessionClosed));
    }
}

/// <summary>One Bliss-Box port as its reader sees it: the device it is, its job session, and the wake its reader waits on.</summary>
internal sealed class BlissBoxPort
{
    private readonly AutoResetEvent _wake = new(false);

    public BlissBoxPort(Guid instanceGuid, int player)
    {
        InstanceGuid = instanceGuid;
        Session = new BlissBoxSession(player);
    }

    /// <summary>The device the port shows up as.</summary>
    public Guid InstanceGuid { get; }

    public BlissBoxSession Session { get; }

    /// <summary>Set once the port has been given another player number: the adapter brings it back as a new device.</summary>
    public volatile bool Replaced;

    /// <summary>Wakes the port's reader to take its jobs now.</summary>
    public void Wake() => _wake.Set();

    /// <summary>What the port's reader waits on between reads.</summary>
    internal WaitHandle Woken => _wake;
}

/// <summary>The Bliss-Box ports their readers have open, found by the device they show up as.</summary>
internal static class BlissBoxRuntime
{
    private static readonly object s_gate = new();
    private static readonly List<BlissBoxPort> s_ports = new();

    /// <summary>The open port of a device, or null.</summary>
    public static BlissBoxPort? Find(UserDevice? device)
    {
        if (device == null) return null;
        lock (s_gate)
            return s_ports.FirstOrDefault(p => p.InstanceGuid == device.InstanceGuid);
    }

    /// <summary>A reader opened a port; a port of the same device it replaces is closed.</summary>
    internal static void Register(BlissBoxPort port)
    {
        ArgumentNullException.ThrowIfNull(port);
        BlissBoxPort? old;
        lock (s_gate)
        {
            old = s_ports.FirstOrDefault(p => p.InstanceGuid == port.InstanceGuid);
            if (old != null) s_ports.Remove(old);
            s_ports.Add(port);
        }
        old?.Session.Close();
    }

    /// <summary>A reader closed its port: its session closes with it.</summary>
    internal static void Unregister(BlissBoxPort port)
    {
        if (port == null) return;
        bool removed;
        lock (s_gate) removed = s_ports.Remove(port);
        if (removed) port.Session.Close();
    }
}
