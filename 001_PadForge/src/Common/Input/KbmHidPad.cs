using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using HIDMaestro;
using PadForge.Engine;
using PadForge.Engine.Common;

namespace PadForge.Common.Input;

/// <summary>
/// Adapts a HIDMaestro controller to <see cref="IKbmHidSink"/>.
/// </summary>
internal sealed class HMControllerSink : IKbmHidSink
{
    private readonly HMController _controller;

    public HMControllerSink(HMController controller)
    {
        _controller = controller ?? throw new ArgumentNullException(nameof(controller));
        // Relays LED changes with the controller argument dropped. Dispose unsubscribes before
        // disposing the controller.
        _controller.KeyboardLedsChanged += OnLeds;
    }

    public void SubmitKeyboard(HMKeyModifiers modifiers, HMKey[] keys)
        => _controller.SubmitKeyboard(modifiers, keys);

    public void SubmitConsumer(ushort[] usages)
        => _controller.SubmitConsumer(usages);

    public void SubmitMouse(in HMMouseState state)
        => _controller.SubmitMouse(in state);

    public HMKeyboardLeds? KeyboardLeds => _controller.KeyboardLeds;
    public event Action<HMKeyboardLeds> KeyboardLedsChanged;

    private void OnLeds(HMController c, HMKeyboardLeds leds)
        => KeyboardLedsChanged?.Invoke(leds);

    public void Dispose()
    {
        _controller.KeyboardLedsChanged -= OnLeds;
        // This sink owns the controller: disposing the sink disposes the controller.
        _controller.Dispose();
    }
}

/// <summary>
/// A keyboard or mouse sink with several users; the inner sink is disposed
/// when the last user disposes.
/// </summary>
internal sealed class SharedKbmHidSink : IKbmHidSink
{
    private readonly IKbmHidSink _inner;
    private int _users;

    /// <summary>
    /// users must match the number of owners that will each call Dispose once. The inner sink is
    /// disposed only by the call that brings the count to exactly zero.
    /// </summary>
    public SharedKbmHidSink(IKbmHidSink inner, int users)
    {
        _inner = inner ?? throw new ArgumentNullException(nameof(inner));
        _users = users;
    }

    public void SubmitKeyboard(HMKeyModifiers modifiers, HMKey[] keys) =>
        _inner.SubmitKeyboard(modifiers, keys);
    public void SubmitConsumer(ushort[] usages) => _inner.SubmitConsumer(usages);
    public void SubmitMouse(in HMMouseState state) => _inner.SubmitMouse(in state);
    public HMKeyboardLeds? KeyboardLeds => _inner.KeyboardLeds;
    public event Action<HMKeyboardLeds> KeyboardLedsChanged
    {
        // Handlers attach straight to the inner sink, so disposing one user does not detach them.
        add => _inner.KeyboardLedsChanged += value;
        remove => _inner.KeyboardLedsChanged -= value;
    }

    public void Dispose()
    {
        if (Interlocked.Decrement(ref _users) == 0) _inner.Dispose();
    }
}

/// <summary>
/// The keyboard half of one KBMHID composite output: the pressed keys this
/// pad maps onto, diffed to the changes and handed to a dedicated sender
/// thread.
/// </summary>
/// <remarks>
/// <see cref="Submit"/> only files the change and signals; the sender thread
/// submits the reports and raises the key notifications.
/// </remarks>
internal sealed class KbmHidKeyboard : IDisposable
{
    private readonly IKbmHidSink _sink;
    private readonly KbmDeviceCaps _caps;
    private readonly Func<int, KbmHidKeyMap.HidKey> _resolve;
    private readonly Thread _thread;
    private volatile bool _stop;
    private int _disposed;
    // Held lanes: one 256-bit bitset over four words.
    private ulong _k0, _k1, _k2, _k3;
    private readonly System.Threading.AutoResetEvent _wake = new(false);
    private readonly ConcurrentQueue<Frame> _queue = new();
    /// <summary>
    /// Records what each lane resolved to when pressed, so a release undoes that same key even if
    /// the resolver now maps the lane elsewhere. None means the lane is not pressed or was filtered
    /// out.
    /// </summary>
    private readonly KbmHidKeyMap.HidKey[] _pressedAs = new KbmHidKeyMap.HidKey[256];
    /// <summary>
    /// Add order decides which keys get the limited array slots in Publish: the earliest pressed
    /// keys win.
    /// </summary>
    private readonly List<int> _wantOrder = new();            // composite set, in add order
    /// <summary>
    /// Reference count per key. If lanes 3 and 70 both resolve to the same usage, releasing lane 3
    /// only drops the count from 2 to 1, and the key stays held.
    /// </summary>
    private readonly Dictionary<int, int> _wantCount = new(); // how many bindings wanted each
    private Entry[] _lastKeyboard = Array.Empty<Entry>();
    private Entry[] _lastConsumer = Array.Empty<Entry>();
    private readonly Dictionary<int, Entry> _sent = new();   // key id → entry, for notifications
    private readonly object _ledLock = new();
    private HMKeyboardLeds? _leds;      // host's last report, served by Leds
    private bool _ledsFromEvent;        // event observed; never overwrite it from a late read

    public KbmHidKeyboard(IKbmHidSink sink, KbmDeviceCaps caps,
        string profileId, int padIndex,
        Func<int, KbmHidKeyMap.HidKey> resolve = null)
    {
        _sink = sink ?? throw new ArgumentNullException(nameof(sink));
        _caps = caps ?? new KbmDeviceCaps();
        _resolve = resolve ?? KbmHidKeyMap.Resolve;
        ProfileId = profileId ?? string.Empty;
        // Subscribing before reading means a report that arrives in between is caught by the event
        // rather than lost.
        _sink.KeyboardLedsChanged += OnLeds;
        // Seed only if no event has landed, so a newer report is not
        // overwritten with the stale cached value.
        var initial = _sink.KeyboardLeds;
        lock (_ledLock) { if (!_ledsFromEvent) _leds = initial; }
        _thread = new Thread(SendLoop) { IsBackground = true, Name = $"PadForge KBM keyboard pad {padIndex + 1}" };
        _thread.Start();
    }

    /// <summary>
    /// The pad's last keyboard LED report, or null until the host sends one.
    /// </summary>
    public HMKeyboardLeds? Leds { get { lock (_ledLock) return _leds; } }

    // Fires on another thread; store the report and let the engine poll.
    private void OnLeds(HMKeyboardLeds leds)
    {
        lock (_ledLock) { _leds = leds; _ledsFromEvent = true; }
    }

    /// <summary>The profile ID this keyboard half emulates.</summary>
    public string ProfileId { get; }

    // Keys are packed as page << 16 | usage.
    private static int KeyOf(KbmHidKeyMap.HidKey k) => (k.Page << 16) | k.Usage;
    private static ushort PageOf(int key) => (ushort)(key >> 16);
    private static ushort UsageOf(int key) => (ushort)key;
    private static int ScanKeyOf(int key) => KbmHidKeyMap.ScanKeyOf(new KbmHidKeyMap.HidKey(PageOf(key), UsageOf(key)));

    /// <summary>Frames queued before the queue is collapsed to the latest state.</summary>
    internal const int MaxQueuedFrames = 128;

    public void Submit(ulong k0, ulong k1, ulong k2, ulong k3)
    {
        if (k0 == _k0 && k1 == _k1 && k2 == _k2 && k3 == _k3) return;
        // The single | is deliberate: every word must run Apply to update its held bits. With ||
        // the words after the first change would keep stale bits.
        bool changed = Apply(ref _k0, k0, 0)
            | Apply(ref _k1, k1, 64)
            | Apply(ref _k2, k2, 128)
            | Apply(ref _k3, k3, 192);
        if (changed) Publish();
    }

    /// <summary>All keys released — the pad's last route was removed.</summary>
    public void ReleaseAll() => Submit(0, 0, 0, 0);

    private bool Apply(ref ulong held, ulong now, int baseIndex)
    {
        ulong delta = held ^ now;
        held = now;
        if (delta == 0) return false;
        bool changed = false;
        // Only lanes whose bit changed are handled. A release of a lane that
        // delivered nothing is not a composite change.
        for (int bit = 0; bit < 64; bit++)
        {
            ulong mask = 1UL << bit;
            if ((delta & mask) == 0) continue;
            int lane = baseIndex + bit;
            if ((now & mask) == 0)             // release
            {
                var was = _pressedAs[lane];
                _pressedAs[lane] = KbmHidKeyMap.None;
                if (was.IsNone) continue;
                int k = KeyOf(was);
                if (_wantCount.TryGetValue(k, out int c) && c > 1)
                    _wantCount[k] = c - 1;
                else { _wantCount.Remove(k); _wantOrder.Remove(k); }
                changed = true;
            }
            else                               // press
            {
                var id = _resolve(lane);
                // The profile's own routing: a key the device cannot deliver
                // is not this device's press, and never occupies a slot of
                // its composite.
                if (!(id.IsKeyboard ? id.Usage <= byte.MaxValue && _caps.CanSendKey((byte)id.Usage)
                    : id.IsConsumer && _caps.CanSendConsumer(id.Usage)))
                    continue;
                _pressedAs[lane] = id;
                int k = KeyOf(id);
                if (_wantCount.TryGetValue(k, out int c)) _wantCount[k] = c + 1;
                else { _wantCount[k] = 1; _wantOrder.Add(k); }
                changed = true;
            }
        }
        return changed;
    }

    /// <summary>
    /// Linear scan over all 256 lanes. It reports the lowest lane holding the key, not necessarily
    /// the lane pressed first.
    /// </summary>
    private int HoldingIndex(int key)
    {
        // First lane in ascending order holding this key, or -1 if none.
        for (int i = 0; i < 256; i++)
            if (!_pressedAs[i].IsNone && KeyOf(_pressedAs[i]) == key) return i;
        return -1;
    }

    private void Publish()
    {
        var kb = new List<Entry>(8);
        var cons = new List<Entry>(2);
        // Composite only what THIS device's collection declares: array usages
        // beyond its slot count are left out.
        int kbDeclared = 0, consDeclared = 0;
        foreach (var key in _wantOrder)
        {
            ushort usage = UsageOf(key);
            if (PageOf(key) == 0x07)
            {
                // Bitmap-declared usages never use a slot. With KeyArraySlots = 6, a seventh array
                // key in add order is left out until an earlier one is released.
                if (!_caps.IsKeyBit((byte)usage))
                {
                    if (kbDeclared >= _caps.KeyArraySlots) continue;
                    kbDeclared++;
                }
                kb.Add(new Entry(key, HoldingIndex(key)));
            }
            else
            {
                if (!_caps.IsConsumerBit(usage))
                {
                    if (consDeclared >= _caps.ConsumerArraySlots) continue;
                    consDeclared++;
                }
                cons.Add(new Entry(key, HoldingIndex(key)));
            }
        }
        bool changedNow = false;
        // Compared as sets of keys, so a reorder or a change of holding lane alone enqueues
        // nothing.
        if (!SameUsages(kb, _lastKeyboard))
        {
            _lastKeyboard = kb.ToArray();
            Enqueue(new Frame { Consumer = false, Entries = _lastKeyboard });
            changedNow = true;
        }
        if (!SameUsages(cons, _lastConsumer))
        {
            _lastConsumer = cons.ToArray();
            Enqueue(new Frame { Consumer = true, Entries = _lastConsumer });
            changedNow = true;
        }
        // One wake per Publish, even when both kinds changed.
        if (changedNow) _wake.Set();
    }

    private static bool SameUsages(List<Entry> a, Entry[] b)
    {
        if (a.Count != b.Length) return false;
        foreach (var e in a)
        {
            bool found = false;
            foreach (var p in b)
                if (p.Key == e.Key) { found = true; break; }
            if (!found) return false;
        }
        return true;
    }

    // The queue is bounded: a stalled host could otherwise pile frames faster
    // than the sender drains them. Each frame carries its report whole, so a
    // full queue collapses to the newest frame of each kind.
    private void Enqueue(Frame f)
    {
        // A full queue keeps at most the newest frame of each kind plus the new one. Example: 128
        // queued frames and a new keyboard frame leave the last consumer frame, then the new
        // frame.
        if (_queue.Count >= MaxQueuedFrames)
        {
            // Keep the last queued report of each kind (keyboard, consumer),
            // unless the new frame supersedes it.
            Frame keyboard = null, consumer = null;
            while (_queue.TryDequeue(out var old))
            {
                if (old.Consumer) consumer = old;
                else keyboard = old;
            }
            // The new frame carries its kind's whole report, so it replaces the kept frame of that
            // kind.
            if (f.Consumer) consumer = null; else keyboard = null;
            if (keyboard != null) _queue.Enqueue(keyboard);
            if (consumer != null) _queue.Enqueue(consumer);
        }
        _queue.Enqueue(f);
    }

    private void SendLoop()
    {
        try
        {
            SendFrames();
        }
        catch (ObjectDisposedException)
        {
            // Disposed under us.
        }
        catch (Exception ex)
        {
            SdlDiagLog.WriteLine($"KBMHID keyboard {ProfileId} sender stopped: {ex.GetType().Name}: {ex.Message}");
        }
    }

    private void SendFrames()
    {
        while (!_stop)
        {
            // The 250 ms timeout rechecks _stop even without a wake.
            _wake.WaitOne(250);
            while (!_stop && _queue.TryDequeue(out var f))
            {
                // Runs before the submit and regardless of its outcome, so notifications follow
                // the frames even when a submit fails.
                NoteChanges(f);
                try
                {
                    if (f.Consumer)
                    {
                        var us = new ushort[f.Entries.Length];
                        for (int k = 0; k < us.Length; k++) us[k] = UsageOf(f.Entries[k].Key);
                        _sink.SubmitConsumer(us);
                    }
                    else
                    {
                        byte mods = 0;
                        var keys = new List<HMKey>(f.Entries.Length);
                        foreach (var e in f.Entries)
                        {
                            ushort usage = UsageOf(e.Key);
                            // Usages 0xE0-0xE7 go out as bits of the modifier byte instead of key
                            // slots. Example: 0xE1 gives 1 << 1 = 0x02.
                            if (usage >= 0xE0 && usage <= 0xE7)
                                mods |= (byte)(1 << (usage - 0xE0));
                            else
                                keys.Add((HMKey)(byte)usage);
                        }
                        _sink.SubmitKeyboard((HMKeyModifiers)mods, keys.ToArray());
                    }
                }
                catch (ObjectDisposedException)
                {
                    // The controller was disposed under us.
                    return;
                }
                catch (Exception ex)
                {
                    SdlDiagLog.WriteLine($"KBMHID keyboard {ProfileId} submit failed: {ex.GetType().Name}: {ex.Message}");
                }
            }
        }
    }

    private void NoteChanges(Frame f)
    {
        // Notifications are raised on the sender thread only.
        lock (_sent)
        {
            List<int> gone = null;
            foreach (var kv in _sent)
            {
                // Only keys of this frame's kind (keyboard or consumer) can be
                // released by it.
                if (PageOf(kv.Key) == 0x0C != f.Consumer) continue;
                bool still = false;
                foreach (var e in f.Entries)
                    if (e.Key == kv.Key) { still = true; break; }
                // Collected first, because _sent cannot be changed while it is being enumerated.
                if (!still) (gone ??= new List<int>()).Add(kv.Key);
            }
            if (gone != null)
                foreach (int k in gone)
                {
                    // The key-up uses the lane index stored at key-down, so each up pairs with its
                    // down.
                    OwnHidOutput.NoteKeyUp(_sent[k].Index, ScanKeyOf(k));
                    _sent.Remove(k);
                }
            foreach (var e in f.Entries)
                if (!_sent.ContainsKey(e.Key))
                {
                    OwnHidOutput.NoteKeyDown(e.Index, ScanKeyOf(e.Key));
                    _sent[e.Key] = e;
                }
        }
    }

    public void Dispose()
    {
        // Exchange makes Dispose run only once.
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        _stop = true;
        _wake.Set();
        // Waits at most 1 s. The release notes below still run if the sender is alive, and the
        // lock on _sent keeps them from interleaving with NoteChanges.
        bool joined = _thread.Join(1000);
        _sink.KeyboardLedsChanged -= OnLeds;
        // Releases for keys still held at pad removal.
        lock (_sent)
        {
            foreach (var kv in _sent) OwnHidOutput.NoteKeyUp(kv.Value.Index, ScanKeyOf(kv.Key));
            _sent.Clear();
        }
        // Exceptions from the sink are swallowed so pad teardown always completes.
        try { _sink.Dispose(); } catch { }
        // Free the waiter only for a worker that exited; a sender still
        // running would throw on its next WaitOne.
        if (joined) _wake.Dispose();
    }

    private readonly struct Entry
    {
        public readonly int Key;   // page<<16 | usage
        public readonly int Index; // lane index; -1 = none now
        public Entry(int key, int index) { Key = key; Index = index; }
    }

    private sealed class Frame
    {
        public bool Consumer;
        public Entry[] Entries;
    }
}

/// <summary>
/// The mouse half of one KBMHID composite output. Motion, wheel and pan
/// accumulate between sends; button states are queued in order.
/// </summary>
internal sealed class KbmHidMouse : IDisposable
{
    private readonly IKbmHidSink _sink;
    private readonly KbmDeviceCaps _caps;
    private readonly Thread _thread;
    private volatile bool _stop;
    private int _disposed;
    /// <summary>
    /// Only the Signal that flips this from 0 to 1 sets the event, so repeated Signals between
    /// wakes cost nothing.
    /// </summary>
    private int _armed;
    private int _dx, _dy, _wheel, _pan;
    private byte _lastButtons;
    internal const int MaxQueuedButtonStates = 128;
    private readonly AutoResetEvent _wake = new(false);
    private readonly ConcurrentQueue<byte> _buttonStates = new();
    private readonly object _buttonLock = new();
    private byte _sentButtons;
    /// <summary>
    /// Maps button bit i to the id passed to NoteButton. Bits 1 and 2 are swapped.
    /// </summary>
    private static readonly int[] HookIdOfBit = { 0, 2, 1, 3, 4 };

    public KbmHidMouse(IKbmHidSink sink, KbmDeviceCaps caps, string profileId, int padIndex)
    {
        _sink = sink ?? throw new ArgumentNullException(nameof(sink));
        _caps = caps ?? new KbmDeviceCaps();
        ProfileId = profileId ?? string.Empty;
        _thread = new Thread(SendLoop) { IsBackground = true, Name = $"PadForge KBM mouse pad {padIndex + 1}" };
        _thread.Start();
    }

    /// <summary>The profile ID this mouse half emulates.</summary>
    public string ProfileId { get; }

    /// <summary>
    /// Clear the bits this device's collection has no button for, so the
    /// change detection below and the notification diff both agree on what
    /// actually ships.
    /// </summary>
    private byte Sendable(byte buttons)
    {
        byte b = 0;
        // Bits 5-7 are always cleared.
        for (int i = 0; i < 5; i++) // buttons 1-5 only
            if ((buttons & (1 << i)) != 0 && _caps.CanSendMouseButton(i)) b |= (byte)(1 << i);
        return b;
    }

    public void SetButtons(byte buttons)
    {
        buttons = Sendable(buttons);
        // Compared after filtering, so a change only in unsendable bits enqueues nothing.
        if (buttons == _lastButtons) return;
        _lastButtons = buttons;
        // On overflow every queued state is dropped and only the newest survives. Intermediate
        // clicks are lost, but the final state still ships.
        if (_buttonStates.Count >= MaxQueuedButtonStates)
        {
            byte dropped;
            while (_buttonStates.TryDequeue(out dropped))
            {
            }
        }
        _buttonStates.Enqueue(buttons);
        Signal();
    }

    public void AddMotion(int dx, int dy)
    {
        if (dx == 0 && dy == 0) return;
        Interlocked.Add(ref _dx, dx);
        Interlocked.Add(ref _dy, dy);
        Signal();
    }

    public void AddWheel(int detents)
    {
        // Wheel and pan are dropped when the device lacks them, so they never accumulate.
        if (detents == 0 || !_caps.HasWheel) return;
        Interlocked.Add(ref _wheel, detents);
        Signal();
    }

    public void AddPan(int detents)
    {
        if (detents == 0 || !_caps.HasPan) return;
        Interlocked.Add(ref _pan, detents);
        Signal();
    }

    // Called on the caller's thread; the sender owns every I/O and
    // notification call, as for the keyboard half.
    private void Signal()
    {
        if (Interlocked.CompareExchange(ref _armed, 1, 0) == 0)
            _wake.Set();
    }

    private void SendLoop()
    {
        try
        {
            SendReports();
        }
        catch (ObjectDisposedException)
        {
            // Disposed under us.
        }
        catch (Exception ex)
        {
            SdlDiagLog.WriteLine($"KBMHID mouse {ProfileId} sender stopped: {ex.GetType().Name}: {ex.Message}");
        }
    }

    private void SendReports()
    {
        while (!_stop)
        {
            _wake.WaitOne(250);
            // Cleared before draining, so a Signal made during the drain sets the event again and
            // the next WaitOne returns at once.
            Volatile.Write(ref _armed, 0);
            while (!_stop)
            {
                bool buttonQueued = _buttonStates.TryDequeue(out byte nextButtons);
                // With no queued button state, the last sent buttons are repeated, so a
                // motion-only report does not release held buttons.
                byte buttons = buttonQueued ? nextButtons : _sentButtons;
                int dx = Interlocked.Exchange(ref _dx, 0);
                int dy = Interlocked.Exchange(ref _dy, 0);
                int wheel = Interlocked.Exchange(ref _wheel, 0);
                int pan = Interlocked.Exchange(ref _pan, 0);
                // Motion is taken whole on each pass. Three AddMotion(2, 0) calls before a wake
                // ship as one report with X = 6. Each queued button state gets its own report.
                if (!buttonQueued && dx == 0 && dy == 0 && wheel == 0 && pan == 0) break;

                // Notifications are raised on the sender thread only.
                lock (_buttonLock)
                {
                    byte diff = (byte)(buttons ^ _sentButtons);
                    for (int i = 0; i < 5; i++)
                        if ((diff & (1 << i)) != 0)
                            OwnHidOutput.NoteButton(HookIdOfBit[i], (buttons & (1 << i)) != 0);
                    _sentButtons = buttons;
                }
                try
                {
                    _sink.SubmitMouse(new HMMouseState
                    {
                        Buttons = (HMMouseButtons)buttons,
                        X = dx,
                        Y = dy,
                        Wheel = wheel,
                        Pan = pan,
                    });
                }
                catch (ObjectDisposedException)
                {
                    // The controller was disposed under us.
                    return;
                }
                catch (Exception ex)
                {
                    SdlDiagLog.WriteLine($"KBMHID mouse {ProfileId} submit failed: {ex.GetType().Name}: {ex.Message}");
                }
            }
        }
    }

    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        _stop = true;
        _wake.Set();
        bool joined = _thread.Join(1000);
        // Releases any buttons still noted as down. The lock keeps these releases from
        // interleaving with the sender.
        lock (_buttonLock)
        {
            for (int i = 0; i < 5; i++)
                if ((_sentButtons & (1 << i)) != 0)
                    OwnHidOutput.NoteButton(HookIdOfBit[i], false);
            _sentButtons = 0;
        }
        try { _sink.Dispose(); } catch { }
        // Same as the keyboard half: the event is disposed only if the sender has exited.
        if (joined) _wake.Dispose();
    }
}
