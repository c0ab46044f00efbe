using System;
using System.Collections.Generic;

namespace PadForge.Common.Input.Peripherals;

// A lighting session that backs up the device's handback before the first picture and sends it back when
// the session ends, so a crash can be repaired on the next start.
internal abstract class CorsairSession : HidLightingSession
{
    internal const int SavingMs = 100;
    internal const int RepairTries = 3;

    private readonly string _key;
    private readonly byte[] _handBack;
    private readonly int _handBackCount;
    private readonly int _handBackGapMs;
    private readonly byte[][] _crash;

    protected CorsairSession(string key, byte[] handBack, int handBackCount, int handBackGapMs)
    {
        _key = key;
        _handBack = handBack;
        _handBackCount = Math.Max(1, handBackCount);
        _handBackGapMs = handBackGapMs;
        // Every crash frame is the same handBack array, repeated handBackCount times (at least
        // once).
        _crash = new byte[_handBackCount][];
        for (int i = 0; i < _crash.Length; i++)
        {
            _crash[i] = handBack;
        }
    }

    public override bool Feature => false;

    public override byte[][] CrashFrames => _crash;

    protected abstract bool Send(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors);

    public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
    {
        // An existing backup under this key is kept, not overwritten, so the first backup survives
        // until it is sent and dropped.
        if (!KeyboardProfileBackups.Get(_key).HasValue)
        {
            // The count is passed as a byte, so it must stay below 256.
            KeyboardProfileBackups.Take(_key, (byte)_handBackCount, _handBack);
        }

        // Nothing is painted until the backup is on disk.
        if (!KeyboardProfileBackups.IsPersisted(_key))
        {
            // Painting is retried every 100 ms until the backup is persisted.
            LaterMs = SavingMs;
            return HidLightingPaint.Later;
        }

        return Send(io, wait, lights, colors) ? HidLightingPaint.Sent : HidLightingPaint.Failed;
    }

    public override bool HandBack(IHidReportChannel io, Action<int> wait)
    {
        if (!SendHandBack(io, wait))
        {
            return false;
        }

        // The backup is dropped only after every handback frame went out; after a failed write it
        // stays, so Repair can send it on the next start.
        KeyboardProfileBackups.Drop(_key);
        return true;
    }

    protected virtual bool SendHandBack(IHidReportChannel io, Action<int> wait)
    {
        for (int i = 0; i < _handBackCount; i++)
        {
            // The gap falls only between frames: with two frames and 30 ms, it is write, wait 30
            // ms, write.
            if (i > 0 && _handBackGapMs > 0)
            {
                wait(_handBackGapMs);
            }

            if (!io.WriteOutput(_handBack, 1000))
            {
                return false;
            }
        }

        return true;
    }

    // Sends a backup left behind by an earlier session, and drops it once it went out.
    internal static bool Repair(IHidReportChannel io, Action<int> wait, string key, int gapMs)
    {
        KeyboardProfileBackups.Backup? backup = KeyboardProfileBackups.Get(key);
        if (!backup.HasValue)
        {
            return true;
        }

        // The send count comes from the backup's Profile; a stored 0 still sends once.
        int count = Math.Max(1, (int)backup.Value.Profile);
        for (int i = 0; i < count; i++)
        {
            if (i > 0 && gapMs > 0)
            {
                wait(gapMs);
            }

            if (!io.WriteOutput(backup.Value.Contents, 1000))
            {
                // Each failure counts toward RepairTries; once three are noted, Owed turns false
                // and the backup is no longer sent.
                KeyboardProfileBackups.NoteFailure(key);
                return false;
            }
        }

        KeyboardProfileBackups.Drop(key);
        return true;
    }

    // A repair is owed while a backup exists and has not failed too often.
    internal static bool Owed(string key) =>
        KeyboardProfileBackups.Get(key).HasValue && KeyboardProfileBackups.Failures(key) < RepairTries;
}
