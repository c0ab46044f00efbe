/*
 * Keeps a case-insensitive table of open mouse channels keyed by device path, and lets a device
 * node be held so that no channel for it stays open or gets published. An opener that brackets its
 * open with TryBeginOpen and EndOpen lets Hold wait for it. Publish rechecks the holds under the
 * same lock. Hold adds a token, evicts and disposes the matching channels, then waits for matching
 * opens still in flight. Disposing the returned object lifts the hold.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace PadForge.Common.Input.Peripherals
{
    internal sealed class TouchSenseChannels
    {
        // How long `Hold` waits for opens already in flight on the held node.
        internal const int DefaultHoldWaitMs = 10000;

        private readonly object _gate = new();
        /// <summary>
        /// Each path maps to at most one channel; publishing again at the same path overwrites the
        /// entry.
        /// </summary>
        private readonly Dictionary<string, IWinUsbChannel> _open = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// A list rather than a set, so two holds on one node each need their own dispose before
        /// the node is free again.
        /// </summary>
        private readonly List<string> _held = new();
        /// <summary>
        /// Duplicates are allowed; each EndOpen call removes one occurrence.
        /// </summary>
        private readonly List<string> _opening = new();
        /// <summary>
        /// Mutable per instance, and read only when Hold starts waiting, so it can be shortened
        /// before a Hold call.
        /// </summary>
        internal int HoldWaitMs = DefaultHoldWaitMs;

        internal static readonly TouchSenseChannels Shared = new();

        // Fires when a channel is published.
        public event Action Opened;

        public void Publish(IWinUsbChannel channel)
        {
            if (channel is null || string.IsNullOrEmpty(channel.Path))
                return;
            bool held;
            lock (_gate)
            {
                // Checked under the lock that Hold also takes, so a channel that finishes opening
                // after a Hold began is disposed here rather than slipping into the table.
                held = HeldLocked(channel.Path);
                if (!held)
                    _open[channel.Path] = channel;
            }
            if (held)
            {
                // The node is held: drop the channel instead of publishing it.
                try
                { channel.Dispose(); }
                catch { }
                return;
            }
            // Raised outside the lock with handler exceptions swallowed, so a slow or failing
            // handler neither holds _gate nor fails the publish.
            try
            { Opened?.Invoke(); }
            catch { }
        }

        // Registers an open in flight so a concurrent `Hold` can wait it out.
        // Refused while the path is held.
        public bool TryBeginOpen(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            lock (_gate)
            {
                if (HeldLocked(path))
                    return false;
                _opening.Add(path);
                return true;
            }
        }

        public void EndOpen(string path)
        {
            if (string.IsNullOrEmpty(path))
                return;
            lock (_gate)
            {
                int i = _opening.FindIndex(p =>
                    string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
                if (i >= 0)
                    _opening.RemoveAt(i);
                // Wakes every Hold blocked in Monitor.Wait so it rechecks its node's pending
                // opens; it pulses even when the path was not registered.
                Monitor.PulseAll(_gate);
            }
        }

        private bool HeldLocked(string path)
        {
            foreach (var token in _held)
            {
                // A token matches anywhere inside the path, case-insensitively; instance id A\B\C
                // gives token A#B#C#, found within a longer device path.
                if (path.IndexOf(token, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        private bool OpeningLocked(string token)
        {
            foreach (var path in _opening)
            {
                if (path.IndexOf(token, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        public ITouchSenseChannel Find(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            lock (_gate)
            {
                // A channel that no longer reports IsOpen is evicted here. A live one that is not
                // an ITouchSenseChannel yields null but stays in the table.
                if (!_open.TryGetValue(path, out var channel))
                    return null;
                if (channel.IsOpen)
                    return channel as ITouchSenseChannel;

                // Defensive: a native close not seen through `Forget`.
                _open.Remove(path);
                return null;
            }
        }

        public void Forget(IWinUsbChannel channel)
        {
            if (channel is null || string.IsNullOrEmpty(channel.Path))
                return;
            lock (_gate)
            {
                // Removes only this very instance, so forgetting an older channel cannot evict a
                // newer one published later at the same path.
                if (_open.TryGetValue(channel.Path, out var open) &&
                    ReferenceEquals(open, channel))
                { _open.Remove(channel.Path); }
            }
        }

        // Holds the device node until disposed. The token is the instance id
        // with `\` turned into `#` plus a trailing `#`, matched
        // case-insensitively against channel paths. Open channels on the node
        // are dropped and disposed, and opens already in flight on it are
        // waited out for up to `HoldWaitMs`.
        public IDisposable Hold(string instanceId)
        {
            if (string.IsNullOrEmpty(instanceId))
                return new NodeHold(null, null);

            string token = instanceId.Replace('\\', '#') + "#";

            List<IWinUsbChannel> forgot = null;
            lock (_gate)
            {
                // Added before eviction, so a Publish racing with this call sees the hold and
                // disposes its channel instead of re-adding it.
                _held.Add(token);
                foreach (var pair in _open)
                {
                    if (pair.Key.IndexOf(token, StringComparison.OrdinalIgnoreCase) >= 0)
                        (forgot ??= new List<IWinUsbChannel>()).Add(pair.Value);
                }
                // Removed after the scan because a Dictionary cannot be modified while it is
                // enumerated.
                foreach (var channel in forgot ?? new List<IWinUsbChannel>())
                    _open.Remove(channel.Path);
            }
            // Disposed outside the lock so channel teardown never runs while _gate is held.
            foreach (var channel in forgot ?? new List<IWinUsbChannel>())
            {
                try
                { channel.Dispose(); }
                catch { }
            }

            lock (_gate)
            {
                // The deadline starts after the disposals, so HoldWaitMs bounds only this wait.
                // Monitor.Wait releases _gate and EndOpen's PulseAll wakes it to recheck. On
                // timeout the loop ends and the hold is returned even if opens are still pending.
                var deadline = Environment.TickCount64 + HoldWaitMs;
                while (OpeningLocked(token))
                {
                    long left = deadline - Environment.TickCount64;
                    // left never exceeds HoldWaitMs here, so the cast to int cannot overflow.
                    if (left <= 0 || !Monitor.Wait(_gate, (int)left))
                        break;
                }
            }
            return new NodeHold(this, token);
        }

        internal int Count
        {
            get { lock (_gate) return _open.Count; }
        }

        private sealed class NodeHold : IDisposable
        {
            private TouchSenseChannels _table;
            private readonly string _token;

            public NodeHold(TouchSenseChannels table, string token)
            {
                _table = table;
                _token = token;
            }

            public void Dispose()
            {
                // The exchange makes Dispose act once. Later calls, and a hold made for an empty
                // instance id, find null and return.
                var table = System.Threading.Interlocked.Exchange(ref _table, null);
                if (table is null)
                    return;
                lock (table._gate)
                    table._held.Remove(_token);
            }
        }
    }
}
