using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace PadForge.Common.Input.Peripherals;

/// <summary>The one backend that gives unit-lit keyboards a work thread: write-only HID channels whose
/// reports are small frames.</summary>
internal sealed class HidLightingBackend : IDirectUnitBackend, IDisposable
{
  internal const int IdleTickMs = 100, LinkSleepMs = 10;
  internal const int PredecessorJoinMs = 5000, StopJoinMs = 3000, PanicJoinMs = 250;
  internal const int OneShotMs = 200;
  internal const int RetryMs = 5000, ContainerRetryMs = 1000, RepairGraceMs = 5000, WakeRepairGraceMs = 1000;
  internal const int RefusedRetryMaxMs = 60_000;
  internal const int StoredWriteBurst = 30, StoredWriteRefillMs = 10_000;

  private readonly IReadOnlyList<IHidLightingFamily> _families;
  private readonly Func<string, IHidReportChannel> _open, _query;
  private readonly Func<string, Guid> _containerOf;
  private readonly Func<long> _ticks;
  private readonly Func<string, byte[], int, bool> _setFeatureOnce, _writeOutputOnce;
  private readonly Action<int> _wait;
  private readonly Func<long> _elapsedMs;
  private readonly int _idleTickMs;
  private readonly int _predecessorJoinMs;
  private readonly int _stopJoinMs;
  private readonly bool _powerEvents;
  private readonly Action<int> _sessionWait;
  /// <summary>
  /// These belong to the worker thread. SessionWait reads them to find the other units and the unit
  /// whose turn it is.
  /// </summary>
  [ThreadStatic] private static List<Unit> t_served;
  [ThreadStatic] private static WorkerRun t_run;
  [ThreadStatic] private static Unit t_serving;
  [ThreadStatic] private static int t_besideDepth;
  [ThreadStatic] private static Unit t_servedBeside;
  [ThreadStatic] private static long t_picturesBesideAt;
  internal const int PicturesBesideMs = 16;
  private int _resumed;
  private IReadOnlyList<HidCollectionInfo> _present;
  private Thread _thread;
  private Thread _worker;
  private volatile WorkerRun _run;
  private int _disposed;
  private int _passes;
  private int _waitMs;
  private long _repairAt;
  private CrashRecord[] _recorded = Array.Empty<CrashRecord>();
  private readonly AutoResetEvent _wake = new AutoResetEvent(false);
  private DirectBackendSnapshot _snapshot = DirectBackendSnapshot.NotScanned;
  private static readonly Stopwatch s_elapsed = Stopwatch.StartNew();
  private static readonly WorkerSuccession s_workers = new WorkerSuccession();

  /// <summary>
  /// This is true only on a worker thread whose run has been told to stop; any other thread reads
  /// false.
  /// </summary>
  internal static bool WorkerStopping
  {
    get
    {
      var run = t_run;
      return run != null && run.Stop;
    }
  }

  /// <summary>
  /// The difference is cut at int.MaxValue so the cast never wraps.
  /// </summary>
  private int MsSince(long at) => (int)Math.Min(int.MaxValue, _elapsedMs() - at);
  private sealed class Unit
  {
    public string Path;
    public HidCollectionInfo Info;
    public WalkState Walk;
    public ushort VendorId, ProductId;
    public string Name => AnsweredName ?? LookName ?? Model?.Name;
    public string Label => $"{Name ?? "unit"} {VendorId:X4}:{ProductId:X4}";
    public HidLightingModel Model;
    public Guid Container;
    public long ContainerRetryAt;
    public bool Seen;             // the present walk returned this path
    public IOwnLookFamily Own;    // a bag row this family's own word forms; null when raw reports do
    public bool BuiltInKeyboard;  // the row's own word: built into another piece of hardware
    public string LookName;        // what the row's own word calls it, until a panel makes a word
    public string AnsweredName;   // what the device calls itself once a session can ask
    public LightMap SessionMap;  // the light positions as the firmware describes them, when it can
    public LightMap Map;         // SessionMap, or Model.Map, with anything the user taught layered over it
    public bool Asleep;           // a protocol step failed: no frames go to this path until it reopens
    public long RetryAt;
    public long RepairAt;  // earliest moment a run's alarm may drive this path before it has ours once
    public bool Refused;           // the last protocol opening refused the handle: read-only, taken by another app
    public bool WindowsHolds;       // it refused because Windows holds the collection: driver software, not a program
    public bool HeldByProgram;     // Windows names another program in that collection
    public int Refusals;
    public byte[][] OwedFrames;
    public bool OwedFeature;
    public string OwedPath;
    public bool KeepAliveFailed;
    public bool StoresPictures;
    public int StoredWrites = StoredWriteBurst;
    public long StoredWritesAt;
    public long PaintTookMs = -1; // how long this unit's last frame took, intact; -1 until one lands
    public IDisposable Handle;
    public IHidReportChannel Io;
    public HidLightingSession Session;
    public IHidReportChannel[] SiblingIo;
    // Whether CrashFrames is still the list this unit has recorded; watched every time the session is asked.
    public bool Recorded;
    public byte[][] RecordedFrames;
    public int[] Shown;
    public LightMap ShownMap;
    public long SentAt;
    public int[] Pending;
    public LightMap PendingMap;
    public long PendingAt;
    public IReadOnlyList<int> Sized;
    public bool SizeDue;
    public long LaterAt;
    public long CheckAt, KeptAt;
  }

  private sealed class WalkState
  {
    public IReadOnlyList<HidCollectionInfo> Present = Array.Empty<HidCollectionInfo>();
    public readonly Dictionary<string, Guid> Containers = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, bool> Identified = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
  }

  internal sealed record CrashRecord(string Path, byte[][] Frames, bool Feature, IReadOnlyList<VendorProgram> Programs, Func<string, byte[], int, bool> Write, string WritePath = null);
  private sealed record LateFrames(byte[][] Frames, bool Feature, string Path);

  /// <summary>
  /// Only the public constructor follows the system's power events.
  /// </summary>
  public HidLightingBackend() : this(null, null, null, null, null, null, null, IdleTickMs) { _powerEvents = true; }

  internal HidLightingBackend(IReadOnlyList<IHidLightingFamily> families, Func<string, IHidReportChannel> open,
    Func<string, Guid> containerOf, Func<long> ticks, Func<string, byte[], int, bool> setFeatureOnce,
    Func<string, byte[], int, bool> writeOutputOnce, Action<int> wait, int idleTickMs,
    int predecessorJoinMs = PredecessorJoinMs, int stopJoinMs = StopJoinMs, Func<string, IHidReportChannel> query = null,
    Func<long> elapsedMs = null)
  {
    // An injected tick clock drives both rulers, unless a separate elapsed clock is given.
    _elapsedMs = elapsedMs ?? ticks ?? (() => s_elapsed.ElapsedMilliseconds);
    _families = families ?? HidLightingFamilies.All;
    _open = open ?? HidReportChannel.Open;
    _query = query ?? HidReportChannel.OpenFeatureOnly;
    _containerOf = containerOf ?? AudioPassthroughService.DevicePathContainerId;
    _ticks = ticks ?? (() => Environment.TickCount64);
    _setFeatureOnce = setFeatureOnce ?? HidReportChannel.SetFeatureOnce;
    _writeOutputOnce = writeOutputOnce ?? HidReportChannel.WriteOutputOnce;
    _wait = wait ?? (ms => Thread.Sleep(ms));
    _idleTickMs = idleTickMs;
    _predecessorJoinMs = predecessorJoinMs;
    _stopJoinMs = stopJoinMs;
    _sessionWait = SessionWait;
  }

  public OutputFamily Family => OutputFamily.HidLightingUnit;

  public DirectBackendSnapshot Snapshot => System.Threading.Volatile.Read(ref _snapshot);

  public event Action SnapshotChanged;
  public event Action RescanRequested;

  internal int PassCount => System.Threading.Volatile.Read(ref _passes);

  internal int WaitMs => System.Threading.Volatile.Read(ref _waitMs);

  internal bool WorkerAlive => System.Threading.Volatile.Read(ref _worker)?.IsAlive == true;

  internal CrashRecord[] Recorded => System.Threading.Volatile.Read(ref _recorded);

  public void Start()
  {
    // A running worker is left alone. Stop nulls _thread, so a later Start can begin a new run.
    if (System.Threading.Volatile.Read(ref _disposed) != 0 || _thread != null) return;
    var run = new WorkerRun();
    _run = run;
    // Colors left by an earlier run are not repaired during the first RepairGraceMs of this run.
    System.Threading.Volatile.Write(ref _repairAt, _ticks() + RepairGraceMs);
    // The worker walks nothing until Rescan supplies a list.
    System.Threading.Volatile.Write(ref _present, (IReadOnlyList<HidCollectionInfo>)null);
    System.Threading.Volatile.Write(ref _snapshot, DirectBackendSnapshot.NotScanned);
    // The run object is captured, so a worker outliving Stop still reads its own Stop flag rather
    // than a newer run's.
    _thread = new Thread(() => Worker(run)) { IsBackground = true, Name = "PeripheralHidLighting" };
    System.Threading.Volatile.Write(ref _worker, _thread);
    _thread.Start();
    PeripheralOutputs.LightingChanged += Wake;
    PeripheralOutputs.LinksChanged += Wake;
    LearnedKeyMaps.Changed += OnLearned;
    if (_powerEvents) Microsoft.Win32.SystemEvents.PowerModeChanged += OnPowerMode;
  }

  public void Stop()
  {
    PeripheralOutputs.LightingChanged -= Wake;
    PeripheralOutputs.LinksChanged -= Wake;
    LearnedKeyMaps.Changed -= OnLearned;
    if (_powerEvents) Microsoft.Win32.SystemEvents.PowerModeChanged -= OnPowerMode;
    if (_thread == null) return;
    // Stop is set before the wake so that the woken worker sees it.
    _run.Stop = true;
    Wake();
    // The join is bounded. The worker may still be running its handback after Stop returns.
    try { _thread.Join(_stopJoinMs); } catch (Exception) { }
    _thread = null;
    _run = null;
  }

  public void Rescan(IReadOnlyList<HidCollectionInfo> present)
  {
    if (present == null) return;
    System.Threading.Volatile.Write(ref _present, present);
    Wake();
  }

  public void SignalStop()
  {
    var run = _run;
    if (run != null) run.Stop = true;
    Wake(); // out of the idle sleep, so the worker sees Stop
  }

  public void ReleaseClaimedNow(long deadline)
  {
    var run = _run;
    if (run != null) run.Stop = true;
    Wake();
    var ms = deadline - _ticks();
    // The worker gets at most PanicJoinMs of the time left before the deadline.
    if (ms > 0) { try { _thread?.Join((int)Math.Min(ms, PanicJoinMs)); } catch (Exception) { } }
    // The worker's handback may already be past its deadline, so the colors are also resent here,
    // from the recordings it left behind and from anything it put aside while running late.
    var owed = System.Threading.Interlocked.Exchange(ref _recorded, Array.Empty<CrashRecord>());
    foreach (var rec in owed)
      if (!ProgramRuns(rec.Programs) && !PeripheralOutputs.TakenByOpenRgb(new OutputPath(OutputFamily.HidLightingUnit, rec.Path)))
        foreach (var frame in rec.Frames)
        {
          // Each frame checks the deadline and gets at most OneShotMs of what remains.
          ms = deadline - _ticks();
          if (ms <= 0) return;
          try { WriteOnce(rec.WritePath ?? rec.Path, frame, rec.Feature, rec.Write, (int)Math.Min(ms, OneShotMs)); } catch (Exception) { }
        }
  }

  /// <summary>
  /// A family's own writer takes precedence. Without one, the frame goes as a feature report or an
  /// output report.
  /// </summary>
  private bool WriteOnce(string path, byte[] frame, bool feature, Func<string, byte[], int, bool> own, int timeoutMs)
    => own != null ? own(path, frame, timeoutMs) : feature ? _setFeatureOnce(path, frame, timeoutMs) : _writeOutputOnce(path, frame, timeoutMs);

  private void OnLearned(object sender, EventArgs e) => Wake();

  private void OnPowerMode(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
  {
    // Resume-from-suspend: the worker forgets what it showed, so every unit is painted afresh.
    if (e.Mode == Microsoft.Win32.PowerModes.Resume) NoteResume();
  }

  internal void NoteResume()
  {
    System.Threading.Interlocked.Exchange(ref _resumed, 1);
    Wake();
  }

  internal void Wake()
  {
    try { _wake.Set(); } catch (ObjectDisposedException) { } // Dispose raced a claim's wake; nothing is listening any more
  }

  private void Worker(WorkerRun run)
  {
    s_workers.Enter(run, _predecessorJoinMs, "HidLighting");
    var units = new List<Unit>();
    var walk = new WalkState(); // its container caches never outlive the run
    var seenLearning = LearnedKeyMaps.Version;
    try
    {
      IReadOnlyList<HidCollectionInfo> lastPresent = null;
      t_served = units;
      t_run = run;
      while (!run.Stop)
      {
        var now = _ticks();
        var changed = false;         // a unit answered, failed, or gave up: the snapshot may have changed
        var repaint = false;          // a unit failed: a rescan is asked for
        var due = long.MaxValue;      // soonest moment anything becomes ready to do
        // Walk the collections only when a new present list has arrived.
        var present = System.Threading.Volatile.Read(ref _present);
        if (present != null && !ReferenceEquals(present, lastPresent))
        {
          // The first walk always counts as a change, so the NotScanned snapshot is replaced even
          // when no unit matched.
          changed = Scan(units, present, now, walk, ref due) || lastPresent == null;
          lastPresent = present;
        }
        // Forgetting what was shown makes the next Paint a first paint. It relights at once and
        // draws nothing from the stored-write budget.
        if (System.Threading.Interlocked.Exchange(ref _resumed, 0) != 0)
          foreach (var unit in units)
          { unit.Shown = null; unit.ShownMap = null; }
        var learning = LearnedKeyMaps.Version;
        if (learning != seenLearning) { seenLearning = learning; foreach (var unit in units) PublishMap(unit); }
        var links = PeripheralOutputs.Links;
        foreach (var unit in units)
        {
          if (run.Stop) break;
          t_serving = unit;
          // The clock is read again for each unit, because the previous unit's turn may have taken
          // a long protocol wait.
          try { Serve(run, unit, links, _ticks(), ref changed, ref repaint, ref due); }
          catch (Exception ex) { Fail(unit, "fault: " + ex.GetType().Name, ref changed, ref repaint, ref due); }
        }
        t_serving = null;
        // After Stop the snapshot is not republished, because the handback resets it to
        // NotScanned.
        if (changed && !run.Stop) Publish(units);
        if (repaint)
        {
          try { RescanRequested?.Invoke(); }
          catch (Exception) { } // a broken subscriber must not strand asleep paths awake
        }
        // Nothing is due: sleep a tick; otherwise sleep until the soonest due moment, at most a tick.
        var wait = due == long.MaxValue ? _idleTickMs : (int)Math.Clamp(due - _ticks(), 1, _idleTickMs);
        System.Threading.Volatile.Write(ref _waitMs, wait);
        System.Threading.Interlocked.Increment(ref _passes);
        try { _wake.WaitOne(wait); }
        catch (ObjectDisposedException) when (run.Stop) { break; }
      }
    }
    catch (Exception ex)
    {
      // A wedged protocol turn must never end the worker with its colors on the boards; the handback below still runs.
      Engine.SdlDiagLog.WriteLine("PERIPHERAL HidLighting worker fault: " + ex.GetType().Name);
    }
    finally
    {
      t_served = null;
      t_serving = null;
      // Every handback runs below: one vendor
      // write over a dead handle must not strand the units after it, whose colors would then stay.
      // Each session's cleanup is under its own catch as well.
      t_run = run;
      foreach (var unit in units)
      {
        // A handback goes out only where this run may still reach the device.
        var owns = s_workers.MayReach(unit.Path, run);
        if (unit.Handle == null)
        {
          // A unit this run never brought up keeps any frames it recorded for a worker running late.
          if (owns) { try { PayOwed(unit); } catch (Exception) { } }
          else Unrecord(unit);
        }
        else
        {
          var released = false;
          if (owns) { try { released = Release(unit); } catch (Exception) { } }
          // A hand-back the session did not take is still owed: its crash frames are written once more directly.
          byte[][] owe = null;
          var feature = true;
          var owePath = unit.Path;
          try
          {
            owe = released ? null : unit.Session?.CrashFrames;
            feature = unit.Session?.Feature ?? true;
            owePath = unit.Session?.CrashPath ?? unit.Path;
          }
          catch (Exception) { }
          var ownWrite = unit.Own != null ? unit.Model.WriteOnce : null;
          Close(unit);
          if (owe != null && owns)
          {
            var sent = true;
            // Every frame is attempted even after one fails. The succession hears of a handback
            // only when all of them went out.
            foreach (var frame in owe) { try { sent &= WriteOnce(owePath, frame, feature, ownWrite, OneShotMs); } catch (Exception) { sent = false; } }
            if (sent) s_workers.HandedBack(unit.Path, run);
          }
        }
      }
      // Only the run that still holds the succession clears the shared maps, the records and the
      // snapshot. A run that finishes late leaves a newer run's state alone.
      if (s_workers.Holds(run))
      {
        foreach (var unit in units) PeripheralLightMaps.Remove(PathOf(unit));
        System.Threading.Volatile.Write(ref _recorded, Array.Empty<CrashRecord>());
        System.Threading.Volatile.Write(ref _snapshot, DirectBackendSnapshot.NotScanned);
      }
    }
  }

  private static OutputPath PathOf(Unit unit) => new(OutputFamily.HidLightingUnit, unit.Path);

  private bool Scan(List<Unit> units, IReadOnlyList<HidCollectionInfo> present, long now, WalkState walk, ref long due)
  {
    var changed = false;
    // Siblings match against this walk's collections, and notes kept for paths it no longer shows are forgotten.
    walk.Present = present;
    ForgetGone(walk, present);
    foreach (var collection in present)
    {
      try
      {
        var model = HidLightingFamilies.Match(collection, _families);
        if (model == null) continue;
        if (!SiblingsPresent(walk, model, collection)) continue;
        if (Outranked(walk, model, collection)) continue;
        // The declared words decide: a chip whose model identifies itself is asked once, remembered against its whole path.
        if (model.Identify != null && !Identified(walk, model, collection)) continue;
        var unit = Find(units, collection.Path);
        if (unit == null)
        {
          unit = new Unit { Path = collection.Path, VendorId = collection.VendorId, ProductId = collection.ProductId, Model = model, Walk = walk };
          LookUpContainer(unit, now);
          Found(units, unit);
          changed = true;
        }
        unit.Info = collection;
        unit.Seen = true;
      }
      catch (Exception ex)
      {
        Engine.SdlDiagLog.WriteLine($"PERIPHERAL HidLighting fault at {collection?.VendorId:X4}:{collection?.ProductId:X4}: {ex.GetType().Name}");
      }
    }
    // Families that name their own devices rather than matching raw collections.
    foreach (var family in _families)
    {
      if (family is not IOwnLookFamily own) continue;
      IReadOnlyList<OwnDevice> devices;
      try { devices = own.Look(present); }
      catch (Exception) { devices = null; } // a refused enumeration is unnamed for now, and remembered devices keep their names
      if (devices == null)
      {
        // Anything the family's word has already named is still what the device answers to.
        foreach (var unit in units) if (ReferenceEquals(unit.Own, own)) unit.Seen = true;
        continue;
      }
      foreach (var row in devices)
      {
        if (row?.Key == null || row.Model == null) continue;
        var unit = Find(units, row.Key);
        if (unit == null)
        {
          unit = new Unit { Path = row.Key, VendorId = row.VendorId, ProductId = row.ProductId, Model = row.Model, Own = own, BuiltInKeyboard = row.BuiltInKeyboard, Container = row.Container, Walk = walk, LookName = row.Name };
          if (unit.Container == Guid.Empty) LookUpContainer(unit, now);
          Found(units, unit);
          changed = true;
        }
        unit.Seen = true;
      }
    }
    // Forget the gone, and fail a unit whose handle stopped being connected.
    for (var i = units.Count - 1; i >= 0; i--)
    {
      var unit = units[i];
      // The disconnected unit is failed with a throwaway repaint flag, so no rescan is asked for.
      // Its retry is due at once instead of after RetryMs.
      if (unit.Seen) { unit.Seen = false; if (unit.Handle is IConnectedChannel w && !w.StillConnected) { var asleep = false; Fail(unit, "handle went away", ref changed, ref asleep, ref due); unit.RetryAt = _ticks(); } continue; }
      unit.OwedFrames = null; // the path is gone; if it comes back under a new session it is seen afresh, with nothing owed from the old one
      Close(unit);
      PeripheralLightMaps.Remove(PathOf(unit));
      units.RemoveAt(i);
      changed = true;
    }
    return changed;
  }

  /// <summary>Whether a model's companion collections are present, ruling the path it was matched from in or out.</summary>
  private bool SiblingsPresent(WalkState walk, HidLightingModel model, HidCollectionInfo collection)
  {
    var siblings = model.Siblings;
    if (siblings == null || siblings.Count == 0) return true;
    // A companion that is reachable but belongs to a different instance of the piece is not its companion.
    var on = SiblingContainer(walk, collection.Path);
    foreach (var sibling in siblings)
    {
      var there = false;
      foreach (var other in walk.Present)
      {
        if (!sibling.Is(collection, other)) continue;
        var theirs = on == Guid.Empty ? Guid.Empty : SiblingContainer(walk, other.Path);
        // A sibling is rejected only when both containers are known and differ. An unknown
        // container on either side lets it match.
        if (on != Guid.Empty && theirs != Guid.Empty && theirs != on) continue;
        there = true;
        break;
      }
      if (!there) return false;
    }
    return true;
  }

  /// <summary>Whether a more specific family claims this collection, so the generic model stands down. Matched on
  /// the piece of hardware the two reports share.</summary>
  private bool Outranked(WalkState walk, HidLightingModel model, HidCollectionInfo collection)
  {
    if (model.Outranks == null) return false;
    var on = SiblingContainer(walk, collection.Path);
    foreach (var other in walk.Present)
      if (other?.Path != null && !string.Equals(other.Path, collection.Path, StringComparison.OrdinalIgnoreCase)
        && model.Outranks(other, collection) && (on == Guid.Empty || SiblingContainer(walk, other.Path) == on))
        return true;
    return false;
  }

  /// <summary>The container a path belongs to, asked once per walk and kept, so a path the walk keeps rediscovering
  /// does not pay for the search every pass.</summary>
  private Guid SiblingContainer(WalkState walk, string path)
  {
    if (walk.Containers.TryGetValue(path, out var known)) return known;
    Guid found;
    try { found = _containerOf(path); } catch (Exception) { found = Guid.Empty; }
    if (found != Guid.Empty) walk.Containers[path] = found; // a failure is asked again next pass, not memoised
    return found;
  }

  /// <summary>Forgets what the walk's caches hold for collections the present walk no longer includes, so a name that
  /// comes back is asked again rather than answered from before.</summary>
  private static void ForgetGone(WalkState walk, IReadOnlyList<HidCollectionInfo> present)
  {
    if (walk.Containers.Count == 0 && walk.Identified.Count == 0) return;
    var here = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    foreach (var collection in present) if (collection?.Path != null) here.Add(collection.Path);
    Forget(walk.Containers, here);
    Forget(walk.Identified, here);
  }

  private static void Forget<T>(Dictionary<string, T> kept, HashSet<string> here)
  {
    List<string> gone = null;
    foreach (var path in kept.Keys) if (!here.Contains(path)) (gone ??= []).Add(path);
    if (gone != null) foreach (var path in gone) kept.Remove(path);
  }

  /// <summary>Whether a feature-only open of this collection identifies the chip the model is written for. Cached against the
  /// whole path; a collection whose words cannot be read at all is asked again next scan.</summary>
  private bool Identified(WalkState walk, HidLightingModel model, HidCollectionInfo collection)
  {
    if (walk.Identified.TryGetValue(collection.Path, out var known)) return known;
    IHidReportChannel device = null;
    try { device = _query(collection.Path); } catch (Exception) { /* left unanswered: asked again next scan */ }
    if (device == null) return false;
    var ok = false;
    var answered = false;
    try
    {
      ok = model.Identify(device);
      // Nothing at all comes back when the collection cannot even be read its words.
      answered = ok || device.ManufacturerString != null || device.ProductString != null || device.SerialNumber != null;
    }
    catch (Exception) { } // an unreadable answer is remembered unidentified; the next scan asks again
    finally { try { device.Dispose(); } catch (Exception) { } }
    // Nothing is cached here, so the same path is queried again on the next scan.
    if (!answered) return false; // the words themselves could not be read: asked again next scan
    walk.Identified[collection.Path] = ok;
    if (!ok) Engine.SdlDiagLog.WriteLine($"PERIPHERAL HidLighting {collection.VendorId:X4}:{collection.ProductId:X4} is not a {model.Name} by its strings");
    return ok;
  }

  private static Unit Find(List<Unit> units, string key)
  {
    foreach (var unit in units) if (string.Equals(unit.Path, key, StringComparison.OrdinalIgnoreCase)) return unit;
    return null;
  }

  private static void Found(List<Unit> units, Unit unit)
  {
    // This starts from the model's hold interval and is corrected from the session's once a
    // session answers.
    unit.StoresPictures = unit.Model.HoldMs > 0;
    PublishMap(unit);
    units.Add(unit);
    Engine.SdlDiagLog.WriteLine($"PERIPHERAL HidLighting found {unit.Label} ({unit.Model.Family?.Name}), {unit.Model.Map.Lights.Count} lights");
  }

  // The session's own map, or the family's, corrected by anything taught; published only when it changed.
  private static void PublishMap(Unit unit)
  {
    var map = unit.SessionMap ?? unit.Model.Map;
    var learned = LearnedKeyMaps.Apply(map) ?? map;
    // A learned map is republished only when Apply yields a different map object.
    if (ReferenceEquals(learned, unit.Map)) return;
    unit.Map = learned;
    PeripheralLightMaps.Publish(PathOf(unit), learned);
  }

  /// <summary>Asks for the container; an empty answer is asked again once ContainerRetryMs has passed.</summary>
  private bool LookUpContainer(Unit unit, long now)
  {
    Guid container;
    try { container = _containerOf(unit.Path); }
    catch (Exception) { container = Guid.Empty; }
    unit.Container = container;
    // The retry moment is set even on success. It is consulted only while the container is still
    // empty.
    unit.ContainerRetryAt = now + ContainerRetryMs;
    return container != Guid.Empty;
  }

  private void Publish(List<Unit> units)
  {
    var items = new DirectUnit[units.Count];
    for (var i = 0; i < items.Length; i++)
    {
      var u = units[i];
      items[i] = new DirectUnit(OutputFamily.HidLightingUnit, u.Path, u.Container, u.VendorId, u.ProductId)
      {
        Name = u.Name, Asleep = u.Asleep, Refused = u.Refused, WindowsHolds = u.WindowsHolds, HeldByProgram = u.HeldByProgram,
        StoresPictures = u.StoresPictures, ReplacesStoredEffects = u.Model.ReplacesStoredEffects, LitBesideWindows = u.Model.LitBesideWindows, LiveThroughLampArray = u.Model.LiveThroughLampArray,
        Programs = u.Model.Programs ?? Array.Empty<VendorProgram>(), BuiltInKeyboard = u.BuiltInKeyboard,
      };
    }
    System.Threading.Volatile.Write(ref _snapshot, new DirectBackendSnapshot(items, true));
    try { SnapshotChanged?.Invoke(); }
    catch (Exception) { } // a broken subscriber must not stop carrying paint
  }

  private static void Soonest(ref long due, long at)
  {
    if (at < due) due = at;
  }

  private void Serve(WorkerRun run, Unit unit, LinkTable links, long now, ref bool changed, ref bool repaint, ref long due)
  {
    var path = PathOf(unit);
    // A program that appeared since answers render its own writes before this unit is touched.
    if (ProgramRuns(unit.Model.Programs) || PeripheralOutputs.TakenByOpenRgb(path))
    {
      // A program that takes over ends this run's claim, and any owed frames are dropped without
      // being written.
      s_workers.LeftToAProgram(unit.Path, run); // no longer this run's to go back to
      if (unit.OwedFrames != null) EndOwed(unit); // one that opens late pays nothing either
    }
    if (unit.Container == Guid.Empty && now >= unit.ContainerRetryAt && LookUpContainer(unit, now)) changed = true;
    if (unit.Container == Guid.Empty) Soonest(ref due, unit.ContainerRetryAt); // the retry is not due yet; sleep exactly that long
    if (unit.Asleep)
    {
      if (now >= unit.RetryAt)
      {
        var before = unit.WindowsHolds;
        var heldBefore = unit.HeldByProgram;
        // The unit wakes only when a probe opens it and any owed frames have been paid. The resume
        // grace then holds off repairs for WakeRepairGraceMs.
        if (Answers(unit) && PayOwed(unit))
        {
          unit.Asleep = false;
          unit.RepairAt = _ticks() + WakeRepairGraceMs;
          changed = true;
          Engine.SdlDiagLog.WriteLine("PERIPHERAL HidLighting " + unit.Label + " answers again");
        }
        else { unit.RetryAt = _ticks() + (unit.WindowsHolds ? RefusedRetryMaxMs : RetryMs); if (unit.WindowsHolds != before || unit.HeldByProgram != heldBefore) changed = true; } // held is the picker's, not absent
      }
      if (unit.Asleep) { Soonest(ref due, unit.RetryAt); return; }
    }
    // Noticed by the device's own timer while there was nothing to send it between changes.
    if (unit.KeepAliveFailed) { unit.KeepAliveFailed = false; Fail(unit, "write failed", ref changed, ref repaint, ref due); return; }
    var rgb = 0;
    PeripheralOutputs.Claimant by = default;
    if (!links.ByPath.ContainsKey(path) || !PeripheralOutputs.TryResolveColor(path, out rgb, out by))
    {
      // A claim that ends closes the session after a successful handback. A failed handback goes
      // through Fail, which keeps its crash frames owed.
      if (unit.Handle != null) { if (Release(unit)) Close(unit); else Fail(unit, "hand-back failed", ref changed, ref repaint, ref due); return; }
      // Colors an earlier run left are taken back once the run's grace and the unit's resume grace have passed.
      if (!run.Stop && (unit.Own == null || unit.Model.RepairOwn != null) && !ProgramRuns(unit.Model.Programs) && !PeripheralOutputs.TakenByOpenRgb(path) && unit.Model.Owed?.Invoke(unit.Path) == true)
      {
        // A repair waits for whichever grace ends later: the run's start grace or this unit's wake
        // grace.
        var gate = Math.Max(System.Threading.Volatile.Read(ref _repairAt), unit.RepairAt);
        if (now < gate) { Soonest(ref due, gate); return; }
        if (!Repair(unit)) Fail(unit, "did not take back the colors an earlier run left", ref changed, ref repaint, ref due);
      }
      return; // nothing to show, and nothing was ever shown, or what was shown has been taken back off
    }
    if (run.Stop) return; // asleep or not, a link has answered since the scan: no opening between the alarm and the exit sweep
    // A program that runs now keeps the device to itself.
    if (ProgramRuns(unit.Model.Programs) || PeripheralOutputs.TakenByOpenRgb(path)) return;
    if (unit.Handle == null)
    {
      // One that opens takes whatever a worker running late left on the machine before the first frame goes out.
      if (unit.OwedFrames == null && s_workers.TakeHandBack<LateFrames>(unit.Path, run, out var owed)) { unit.OwedFrames = owed.Frames; unit.OwedFeature = owed.Feature; unit.OwedPath = owed.Path; RecordOwed(unit); }
      if (unit.OwedFrames != null && !PayOwed(unit))
      { Fail(unit, "did not take back the colors a worker running late left", ref changed, ref repaint, ref due); return; }
      // A refusal is not a dead channel, and retrying the same open on the alarm's cadence only
      // shortens the other application's window.
      if (!Open(unit, out var refused))
      {
        // A refusal backs off. A program holding the device fails without asking for a rescan. Any
        // other open failure fails and asks for one.
        if (refused) Refuse(unit, ref changed, ref due);
        else if (unit.HeldByProgram) { var asleep = false; Fail(unit, "is open in another program", ref changed, ref asleep, ref due); }
        else Fail(unit, "did not open for read and write", ref changed, ref repaint, ref due);
        return;
      }
      // The handle stays open. The exit sweep sees it and hands the lighting back.
      if (run.Stop) return; // the claim was taken back while the open ran: finished with, not mislabeled as failed
      // The claim is made only after a session has begun, so a failed or refused open never claims
      // the path.
      s_workers.Claim(unit.Path, run);
      if (unit.Refused) { unit.Refused = false; unit.Refusals = 0; changed = true; }
      string named = null;
      try { named = unit.Session.DeviceName; } catch (Exception) { }
      if (named != null && named != unit.AnsweredName) { unit.AnsweredName = named; changed = true; }
    }
    // Strips are sized only when the color comes from a claimant with a device. A sizing failure
    // fails the unit just as a paint failure does.
    if ((by.Device != Guid.Empty && !SizeStrips(unit, by.Strips))
      || !Paint(unit, rgb, by.Keys, by.KeepsChanging, ref due)) { Fail(unit, "write failed", ref changed, ref repaint, ref due); return; }
    // The session's own hold interval decides; a session that throws falls back to the model's.
    try { var hold = unit.Session.HoldMs; var stores = (hold ?? unit.Model.HoldMs) > 0; if (stores != unit.StoresPictures) { unit.StoresPictures = stores; changed = true; } }
    catch (Exception) { var stores = unit.Model.HoldMs > 0; if (stores != unit.StoresPictures) { unit.StoresPictures = stores; changed = true; } }
  }

  /// <summary>What a worker does while a vendor protocol holds it off: instead of standing still it serves the other units'
  /// keep-alives and, no oftener than every PicturesBesideMs, their pictures; a unit whose turn fails here is marked for the
  /// next pass to fail. Rides the session as its wait, standing in for Thread.Sleep.</summary>
  // Reached only from a session's wait on this worker's thread: the served list and the
  // worker's context flags are this run's while they do.
  private void SessionWait(int ms)
  {
    var served = t_served;
    var besideDepth = t_besideDepth;
    // Nesting is limited to two levels. The worker's own wait serves others, and a beside-serve's
    // wait can serve others once more. Below that the wait is a plain sleep.
    if (served == null || besideDepth >= 2) { _wait(ms); return; }
    var left = ms;
    while (left > 0)
    {
      // The soonest keep-alive or repeat anywhere keeps the wait short enough to serve it, and never past the end of it all.
      var due = long.MaxValue;
      var startedAt = _elapsedMs(); // the wait's own length, on the ruler its laps are charged against
      var started = _ticks();
      // Pictures beside one another are painted between laps, no oftener than every 16 ms.
      var picturesBeside = besideDepth == 0 && t_run is { Stop: false } && started - t_picturesBesideAt >= PicturesBesideMs;
      if (picturesBeside) t_picturesBesideAt = started;
      t_besideDepth = besideDepth + 1;
      try
      {
        foreach (var unit in served)
          if (!ReferenceEquals(unit, t_serving) && !ReferenceEquals(unit, t_servedBeside) && !unit.Asleep && !unit.KeepAliveFailed && unit.Session != null && !ProgramRuns(unit.Model.Programs) && !PeripheralOutputs.TakenByOpenRgb(PathOf(unit)) && s_workers.MayReach(unit.Path, t_run))
          {
            if (besideDepth == 0) t_servedBeside = unit;
            try
            {
              // A picture goes beside only when its last paint fits in what is left of the wait, and not on the device being served.
              var cheap = unit.PaintTookMs >= 0 && unit.PaintTookMs < left - MsSince(startedAt);
              if (!(picturesBeside && cheap && !OnOneDevice(unit, t_serving) ? PictureBeside(unit, ref due) : KeepAlive(unit, ref due))) unit.KeepAliveFailed = true;
            }
            catch (Exception) { unit.KeepAliveFailed = true; } // surfaces as a watched failure while the wait is still running
            finally { if (besideDepth == 0) t_servedBeside = null; }
          }
      }
      finally { t_besideDepth = besideDepth; }
      // The time spent serving the other units is charged against the wait before any sleep.
      left -= Math.Min(MsSince(startedAt), left);
      if (left <= 0) break;
      var chunk = due == long.MaxValue ? left : (int)Math.Clamp(due - _ticks(), 1L, left);
      // At the outer level with other units present, each sleep is at most PicturesBesideMs, so
      // the picture cadence can come round within a long protocol wait.
      if (besideDepth == 0 && served.Count > 1) chunk = Math.Min(chunk, PicturesBesideMs);
      var at = _elapsedMs();
      _wait(chunk);
      // A sleep counts as at least the chunk asked for, so the loop always ends even if the wait
      // returns early. Example: 50 ms left, a 16 ms chunk, and a return after 2 ms leave 34.
      left -= Math.Max(chunk, MsSince(at));
    }
  }

  // Whether two units share one piece of hardware.
  private static bool OnOneDevice(Unit a, Unit b) => a != null && b != null && a.Container != Guid.Empty && a.Container == b.Container;

  private bool PictureBeside(Unit unit, ref long due)
  {
    var path = PathOf(unit);
    if (!PeripheralOutputs.Links.ByPath.ContainsKey(path) || !PeripheralOutputs.TryResolveColor(path, out var rgb, out var by))
      return KeepAlive(unit, ref due);
    return (by.Device == Guid.Empty || SizeStrips(unit, by.Strips))
      && Paint(unit, rgb, by.Keys, by.KeepsChanging, ref due);
  }

  /// <summary>Whether the unit opens at all; the probe's handles are closed again at once.</summary>
  private bool Answers(Unit unit)
  {
    var io = OpenHandle(unit, out var cardPipe, out var alsoOpen);
    try { io?.Dispose(); } catch (Exception) { }
    Dispose(alsoOpen);
    return io != null;
  }

  // A unit whose model declares siblings opens them too, or nothing at all.
  private IDisposable OpenHandle(Unit unit, out IHidReportChannel io, out IHidReportChannel[] siblings)
  {
    io = null;
    siblings = null;
    // A family whose protocol is vendor calls opens its own handle instead of a reader.
    if (unit.Own != null)
    {
      // A claim some other application already holds names itself rather than
      // reading as this device's silence.
      IDisposable own = null;
      try { own = unit.Model.Open?.Invoke(unit.Path); }
      catch (Exception) { }
      var read = false;
      // The question of who holds the device is asked only when our own open returned nothing.
      try { read = (own == null ? unit.Model.OpenFoundHeld?.Invoke() == true : false); }
      catch (Exception) { }
      unit.HeldByProgram = read; // a claim we ourselves hold reads as no other application, which is what it is above
      return own;
    }
    try { io = _open(unit.Path); }
    catch (Exception) { }
    // A feature-only handle on a model that Windows does not hold means another program holds it.
    // Any other outcome clears both holder flags.
    NoteHolder(unit, io != null && io.FeatureOnly && !unit.Model.HeldByWindows ? unit.Info : null);
    if (!Usable(unit.Model, io)) { try { io?.Dispose(); } catch (Exception) { } io = null; return null; }
    var wanted = unit.Model.Siblings;
    if (wanted == null || wanted.Count == 0) return io;
    siblings = OpenSiblings(unit, wanted);
    if (siblings != null) return io;
    try { io.Dispose(); } catch (Exception) { }
    io = null;
    return null;
  }

  /// <summary>Remembers which kind of refusal a handle met: Windows holding a collection, or another program.</summary>
  private static void NoteHolder(Unit unit, HidCollectionInfo collection)
  {
    unit.WindowsHolds = collection?.WindowsHolds ?? false;
    unit.HeldByProgram = collection != null && !collection.WindowsHolds;
  }

  /// <summary>A feature-only handle is good for the sibling lookup and the check, but no session moves a pipe with it.</summary>
  private static bool Usable(HidLightingModel model, IHidReportChannel io) => io != null && (!io.FeatureOnly || model.HeldByWindows);

  /// <summary>Every sibling the model declared, as open handles in the declaration's order, or null when one is missing.</summary>
  private IHidReportChannel[] OpenSiblings(Unit unit, IReadOnlyList<HidSibling> wanted)
  {
    // Without the walk or a known container, siblings cannot be told apart from another
    // instance's, so nothing opens.
    if (unit.Info == null || unit.Walk == null || unit.Container == Guid.Empty) return null;
    var opened = new IHidReportChannel[wanted.Count];
    for (var i = 0; i < wanted.Count; i++)
    {
      HidCollectionInfo found = null;
      foreach (var other in unit.Walk.Present)
        if (wanted[i].Is(unit.Info, other) && SiblingContainer(unit.Walk, other.Path) == unit.Container) { found = other; break; }
      IHidReportChannel channel = null;
      try { channel = found == null ? null : _open(found.Path); }
      catch (Exception) { }
      if (channel == null || channel.FeatureOnly)
      {
        if (channel != null) NoteHolder(unit, found); // opened but refused: held, as the handle itself is
        try { channel?.Dispose(); } catch (Exception) { }
        Dispose(opened);
        return null;
      }
      opened[i] = channel;
    }
    return opened;
  }

  private static void Dispose(IHidReportChannel[] channels)
  {
    if (channels == null) return;
    foreach (var channel in channels) try { channel?.Dispose(); } catch (Exception) { }
  }

  // What an earlier run left behind keeps showing, so the device is taken back the way the next run
  // would take it: a vendor family through its own handle, any other through a channel.
  private bool Repair(Unit unit)
  {
    if (unit.Own != null)
    {
      IDisposable own = null;
      try { own = unit.Model.Open?.Invoke(unit.Path); }
      catch (Exception) { }
      if (own == null) return false;
      var settled = false;
      // A family with no own repair step counts as settled.
      try { settled = unit.Model.RepairOwn?.Invoke(own, _sessionWait) ?? true; }
      catch (Exception) { }
      try { own.Dispose(); } catch (Exception) { }
      if (settled) Engine.SdlDiagLog.WriteLine("PERIPHERAL HidLighting " + unit.Label + " colors an earlier run left are settled");
      return settled;
    }
    IHidReportChannel io = null;
    try { io = _open(unit.Path); }
    catch (Exception) { }
    if (!Usable(unit.Model, io)) { try { io?.Dispose(); } catch (Exception) { } return false; }
    var done = false;
    // A model with no repair step counts as handed back.
    try { done = unit.Model.Repair?.Invoke(io, _sessionWait) ?? true; }
    catch (Exception) { }
    try { io.Dispose(); } catch (Exception) { }
    if (done) Engine.SdlDiagLog.WriteLine("PERIPHERAL HidLighting " + unit.Label + " colors an earlier run left handed back");
    return done;
  }

  private bool Open(Unit unit, out bool refused)
  {
    refused = false;
    var handle = OpenHandle(unit, out var io, out var alsoOpen);
    // Only a collection that Windows holds counts as refused here. Any other failed handle is a
    // plain failure.
    if (handle == null) { refused = unit.WindowsHolds; return false; }
    HidLightingSession session = null;
    try { session = unit.Own != null ? unit.Model.BeginOwn?.Invoke(handle, _sessionWait) : alsoOpen != null ? unit.Model.BeginWith?.Invoke(io, alsoOpen, _sessionWait) : unit.Model.Begin?.Invoke(io, _sessionWait); }
    catch (Exception) { }
    if (session == null)
    {
      // A session the protocol would not begin counts as refused.
      try { handle.Dispose(); } catch (Exception) { }
      Dispose(alsoOpen);
      // A protocol that would not begin is backed off like a refusal rather than retried every
      // RetryMs.
      refused = true;
      return false;
    }
    unit.Handle = handle;
    unit.Io = io;
    unit.SiblingIo = alsoOpen;
    unit.Session = session;
    // A new session starts from nothing shown, pending or deferred, so its first paint is a full
    // relight.
    unit.Shown = null;
    unit.ShownMap = null;
    unit.Pending = null;
    unit.PendingMap = null;
    unit.LaterAt = 0;
    unit.CheckAt = _ticks() + unit.Model.RecheckMs;
    unit.KeptAt = _ticks();
    unit.PaintTookMs = -1;
    unit.Sized = null;
    ReadSessionMap(unit);
    // The map the session reported wins over the model's when deciding whether strips need sizing.
    unit.SizeDue = (unit.SessionMap ?? unit.Model.Map).Strips.Count > 0; // a strip that is off until sized needs its lengths on the first frame
    Track(unit);
    return true;
  }

  // The device's own word for the lights where the session can ask it. Asked at opening and after strips are sized,
  // when the answer may move; a failed or unsupported ask costs nothing and the family's map stays in use.
  private static void ReadSessionMap(Unit unit)
  {
    LightMap map = null;
    try { map = unit.Session.Map; } catch (Exception) { }
    if (map == null) return;
    unit.SessionMap = map;
    PublishMap(unit);
  }

  private bool SizeStrips(Unit unit, IReadOnlyList<int> counts)
  {
    // SizeDue forces the first sizing even when the counts match the last ones. After that, equal
    // counts skip the call.
    if (!unit.SizeDue && StripCounts.Same(unit.Sized, counts)) return true;
    unit.SizeDue = false;
    unit.Sized = counts;
    var sized = false;
    try { sized = unit.Session.SizeStrips(unit.Io, _sessionWait, counts ?? StripCounts.None); }
    catch (Exception) { }
    // Sizing can change the session's crash frames, so they are recorded whether or not it
    // succeeded.
    Track(unit);
    if (!sized) return false;
    // What the firmware means by each light may change with the lengths, so it is read again.
    ReadSessionMap(unit);
    return true;
  }

  private bool Paint(Unit unit, int rgb, KeyFrame keys, bool keepsChanging, ref long due)
  {
    var now = _ticks();
    var model = unit.Model;
    // A device that can be asked whether it is still showing us is asked on its own interval.
    if (model.RecheckMs > 0)
    {
      if (now >= unit.CheckAt)
      {
        unit.CheckAt = now + model.RecheckMs;
        bool answered, stale = false;
        try { answered = unit.Session.Recheck(unit.Io, _sessionWait); stale = answered && unit.Session.RepaintDue; }
        catch (Exception) { answered = false; }
        Track(unit);
        if (!answered) return false;
        if (stale) { unit.Shown = null; unit.ShownMap = null; } // another application took the device back: next paint is a relight
      }
      Soonest(ref due, unit.CheckAt);
    }
    var map = unit.Map ?? model.Map;
    var frame = LightRenderer.Render(map, rgb, keys);
    // An unchanged frame on the same map is not repainted. Only the keep-alive timer decides
    // whether anything goes out.
    if (unit.Shown != null && ReferenceEquals(unit.ShownMap, map) && LightRenderer.Same(frame, unit.Shown)) { unit.Pending = null; unit.PendingMap = null; return KeepAlive(unit, ref due); }
    // The pending clock restarts only when the wanted frame or map changes, so the hold is
    // measured from when the frame first appeared.
    if (unit.Pending == null || !ReferenceEquals(unit.PendingMap, map) || !LightRenderer.Same(frame, unit.Pending)) { unit.Pending = frame; unit.PendingMap = map; unit.PendingAt = now; }
    // The session can answer both intervals for this device's present state.
    int hold, repaint;
    try { hold = unit.Session.HoldMs ?? model.HoldMs; repaint = unit.Session.RepaintMs ?? model.RepaintMs; }
    catch (Exception) { hold = model.HoldMs; repaint = model.RepaintMs; }
    // A device that stores its pictures is not sent colors that keep changing.
    if (hold > 0 && keepsChanging) { unit.Pending = null; unit.PendingMap = null; return KeepAlive(unit, ref due); }
    // Example: a change pending since 1000 with a 300 ms hold, after a frame sent at 900 with a
    // 1000 ms repaint interval, goes out at max(1300, 1900) = 1900.
    var repaintAt = unit.PendingAt + hold;
    if (unit.Shown != null)
    {
      // A repeat is owed when the moment comes round; a change only once it has been held the one time long enough.
      repaintAt = Math.Max(repaintAt, unit.SentAt + repaint);
      // Stored frames draw on the device's write budget, refilled at a slow rate.
      if (hold > 0) repaintAt = Math.Max(repaintAt, StoredWriteDue(unit, now));
    }
    // A Later answer from the session postpones every paint until its moment.
    repaintAt = Math.Max(repaintAt, unit.LaterAt);
    if (now < repaintAt) { Soonest(ref due, repaintAt); return KeepAlive(unit, ref due); }
    var session = unit.Session;
    var tookAt = _elapsedMs(); // how long the paint's own turn takes on this unit, carried as the budget for later beside-writes
    HidLightingPaint painted;
    try { painted = session.Paint(unit.Io, _sessionWait, map.Lights, frame); }
    catch (Exception) { painted = HidLightingPaint.Failed; }
    // Only a finished paint sets the budget for pictures sent beside, so a deferred or failed one
    // leaves the last measure in place.
    if (painted == HidLightingPaint.Sent) unit.PaintTookMs = MsSince(tookAt);
    Track(unit);
    if (painted == HidLightingPaint.Failed) return false;
    if (painted == HidLightingPaint.Later)
    {
      // A Later of zero or less still waits 1 ms, so the same pass never repaints.
      unit.LaterAt = _ticks() + Math.Max(1, session.LaterMs);
      Soonest(ref due, unit.LaterAt);
      return true;
    }
    var first = unit.Shown == null;
    // The first frame after opening or resume is free. Each later stored frame uses one write.
    if (!first && hold > 0) unit.StoredWrites--;
    unit.Shown = frame;
    unit.ShownMap = map;
    unit.SentAt = _ticks();
    unit.Pending = null;
    unit.PendingMap = null;
    unit.LaterAt = 0;
    if (first) Engine.SdlDiagLog.WriteLine($"PERIPHERAL HidLighting {unit.Label} lit, {frame.Length} lights");
    if (model.KeepAliveMs > 0) Soonest(ref due, Math.Max(unit.KeptAt + model.KeepAliveMs, unit.SentAt + model.KeepAliveIdleMs));
    return true;
  }

  private bool KeepAlive(Unit unit, ref long due)
  {
    var model = unit.Model;
    // Nothing is kept alive before the first frame lands or when the model asks for no keep-alive.
    if (model.KeepAliveMs <= 0 || unit.Shown == null) return true;
    // A device left to itself stops showing us. The timer is restarted by every frame, and never less than its idle interval after the last one went out.
    var asked = Math.Max(unit.KeptAt + model.KeepAliveMs, unit.SentAt + model.KeepAliveIdleMs);
    if (_ticks() < asked) { Soonest(ref due, asked); return true; }
    bool kept;
    try { kept = unit.Session.KeepAlive(unit.Io, _sessionWait, unit.ShownMap.Lights, unit.Shown); }
    catch (Exception) { kept = false; }
    Track(unit);
    if (!kept) return false;
    unit.KeptAt = _ticks();
    Soonest(ref due, Math.Max(unit.KeptAt + model.KeepAliveMs, unit.SentAt + model.KeepAliveIdleMs));
    return true;
  }

  // How many more colours may go to the device's storage: a burst at once, then one per
  // StoredWriteRefillMs at most.
  private static long StoredWriteDue(Unit unit, long now)
  {
    // The refill is accrued against the deadline it was last counted to, not the moment
    // it is looked at.
    if (unit.StoredWritesAt == 0) unit.StoredWritesAt = now;
    // Whole refill periods only. With StoredWritesAt at 0 and now at 25000, two writes come back,
    // StoredWritesAt moves to 20000, and the remaining 5000 ms counts toward the next refill.
    var accrued = (now - unit.StoredWritesAt) / StoredWriteRefillMs;
    if (accrued > 0)
    {
      unit.StoredWrites = (int)Math.Min(StoredWriteBurst, unit.StoredWrites + accrued);
      unit.StoredWritesAt += accrued * StoredWriteRefillMs;
    }
    // With writes in hand the frame may go now. With none, it waits until one refill period after
    // the last counted deadline.
    return unit.StoredWrites > 0 ? now : unit.StoredWritesAt + StoredWriteRefillMs;
  }

  // Hands the lighting back to the device, or leaves it to a program that has started and owns it now.
  private bool Release(Unit unit)
  {
    if (unit.Session == null) return true;
    // A program that runs now manages the device itself.
    var claimed = PeripheralOutputs.TakenByOpenRgb(PathOf(unit)) ? VendorPrograms.OpenRgb : ProgramRunning(unit.Model.Programs);
    if (claimed != null)
    {
      Engine.SdlDiagLog.WriteLine($"PERIPHERAL HidLighting {unit.Label} left to {claimed.Name}, which started");
      s_workers.HandedBack(unit.Path, t_run); // handed back, nothing for a later run to owe
      return true;
    }
    bool done = false;
    try { done = unit.Session.HandBack(unit.Io, _sessionWait); }
    catch (Exception) { }
    Track(unit);
    if (done) s_workers.HandedBack(unit.Path, t_run);
    if (done) Engine.SdlDiagLog.WriteLine("PERIPHERAL HidLighting " + unit.Label + " lighting handed back");
    return done;
  }

  /// <summary>Names the first declared program running now, or null when none is.</summary>
  private static VendorProgram ProgramRunning(IReadOnlyList<VendorProgram> programs)
    => programs is { Count: > 0 } ? PeripheralOutputs.Presence.Programs.FirstOf(programs) : null;

  /// <summary>Whether one of the declared programs is running now.</summary>
  private static bool ProgramRuns(IReadOnlyList<VendorProgram> programs) => ProgramRunning(programs) != null;

  private void Fail(Unit unit, string why, ref bool changed, ref bool repaint, ref long due)
  {
    // Owe must read the session's crash frames before Close drops the session. RecordOwed must
    // come after Close, whose Unrecord would otherwise remove the new record.
    Owe(unit);
    Close(unit);
    RecordOwed(unit);
    unit.Asleep = true;
    unit.RetryAt = _ticks() + RetryMs;
    changed = true;
    repaint = true;
    Soonest(ref due, unit.RetryAt);
    Engine.SdlDiagLog.WriteLine($"PERIPHERAL HidLighting {unit.Label} {why}, listed asleep");
  }

  // Refusal is not the same as failure: a channel that opens is what the protocol's step turned away, and
  // the delay grows with each refusal instead of trying again every five seconds, because a
  // concurrent open is exactly what looks like a fault to the one
  // already talking to the device.
  private void Refuse(Unit unit, ref bool changed, ref long due)
  {
    // The delay doubles with each refusal before this one and stops growing at the cap. Refusals 0
    // to 4 give 5000, 10000, 20000, 40000, then 80000 cut to 60000 ms. The count is raised after
    // the delay is worked out, so the first refusal waits RetryMs.
    var delay = Math.Min(RefusedRetryMaxMs, RetryMs << Math.Min(unit.Refusals, 4));
    unit.Refusals++;
    unit.Refused = true;
    unit.Asleep = true;
    unit.RetryAt = _ticks() + delay;
    changed = true;
    Soonest(ref due, unit.RetryAt);
    // Only the first refusal in a series is logged.
    if (unit.Refusals == 1) Engine.SdlDiagLog.WriteLine(unit.WindowsHolds
      ? $"PERIPHERAL HidLighting {unit.Label} is a collection Windows holds, and its reports do not pass, listed asleep"
      : $"PERIPHERAL HidLighting {unit.Label} opened and took no session, listed asleep");
  }

  /// <summary>Copies the crash frames into the unit's own record before the connection is disposed, so the exit path
  /// can still restore the device once its session (and the list the session would have answered with) is gone.</summary>
  private static void Owe(Unit unit)
  {
    var session = unit.Session;
    // A family with its own Owed test is repaired by Repair later, not by writing frames back.
    if (session == null || unit.Model.Owed != null) return; // a family that declares its own debt is repaired instead
    if (unit.Own != null && unit.Model.WriteOnce == null) return; // no way to write the frames without a session
    // A session that cannot answer throws rather than returning null; nothing is owed then.
    byte[][] owed = null;
    try { owed = session.CrashFrames; }
    catch (Exception) { }
    if (owed == null || owed.Length == 0) return;
    unit.OwedFrames = owed;
    unit.OwedFeature = session.Feature;
    unit.OwedPath = session.CrashPath;
  }

  /// <summary>Sends what Owe recorded, once. A frame that does not go out leaves the debt standing for the next try
  /// and for this process's exit.</summary>
  private bool PayOwed(Unit unit)
  {
    var owed = unit.OwedFrames;
    if (owed == null) return true;
    // A program that runs now owns the device: nothing is written, and the debt is dropped.
    if (!ProgramRuns(unit.Model.Programs) && !PeripheralOutputs.TakenByOpenRgb(PathOf(unit)))
    {
      var own = unit.Own != null ? unit.Model.WriteOnce : null;
      foreach (var frame in owed)
      {
        bool sent = false;
        try { sent = WriteOnce(unit.OwedPath ?? unit.Path, frame, unit.OwedFeature, own, OneShotMs); }
        catch (Exception) { }
        // The remaining frames are not tried, and the whole list stays owed for the next try.
        if (!sent) return false; // the archive still says so when this exit reads it
      }
      Engine.SdlDiagLog.WriteLine("PERIPHERAL HidLighting " + unit.Label + " owed hand-back sent");
    }
    // Reached also when a program holds the device: nothing was written, but the debt ends because
    // the program owns the lighting.
    EndOwed(unit); // paid for, or staying behind ours by ownership: either way nothing is owed any more
    return true;
  }

  /// <summary>Drops an owed record wherever one stands: here, in the recorded list, and with the worker succession.</summary>
  private void EndOwed(Unit unit)
  {
    unit.OwedFrames = null;
    Unrecord(unit);
    s_workers.HandedBack(unit.Path, t_run);
  }

  private void Close(Unit unit)
  {
    Unrecord(unit);
    var channel = unit.Handle;
    var alsoOpen = unit.SiblingIo;
    unit.Handle = null;
    unit.Io = null;
    unit.SiblingIo = null;
    unit.Session = null;
    unit.Shown = null;
    unit.ShownMap = null;
    unit.Pending = null;
    unit.PendingMap = null;
    unit.LaterAt = 0;
    unit.KeepAliveFailed = false;
    try { channel?.Dispose(); } catch (Exception) { }
    Dispose(alsoOpen);
  }

  /// <summary>Puts whatever the unit's session last said where an exit, and a later run, will find it.
  /// Watching the crash list itself, once per service call, catches a session that changes it
  /// between two painted frames.</summary>
  private void Track(Unit unit)
  {
    var frames = unit.Session?.CrashFrames ?? Array.Empty<byte[]>();
    // While recorded, only a different array instance counts as a change, even if its content is
    // equal. While not recorded, an empty list needs nothing done.
    if (unit.Recorded ? ReferenceEquals(frames, unit.RecordedFrames) : frames.Length == 0) return;
    Unrecord(unit);
    // An empty crash list means nothing is left to restore, so the succession hears the path was
    // handed back.
    if (frames.Length == 0) { s_workers.HandedBack(unit.Path, t_run); return; }
    // A family that declares its own debt is repaired instead of having its frames written back.
    if (unit.Model.Owed == null && (unit.Own == null || unit.Model.WriteOnce != null))
      s_workers.NoteHandBack(unit.Path, t_run, new LateFrames(frames, unit.Session.Feature, unit.Session.CrashPath)); // a late runner can still pay
    // The array is replaced, never changed in place, so a reader on another thread always sees a
    // complete list.
    var current = System.Threading.Volatile.Read(ref _recorded);
    var updated = new CrashRecord[current.Length + 1];
    current.CopyTo(updated, 0);
    updated[current.Length] = new CrashRecord(unit.Path, frames, unit.Session.Feature, unit.Model.Programs, unit.Own != null ? unit.Model.WriteOnce : null, unit.Session.CrashPath);
    System.Threading.Volatile.Write(ref _recorded, updated);
    unit.Recorded = true;
    unit.RecordedFrames = frames;
  }

  /// <summary>Records frames that are owed because the unit paying them is closing, so an exit can still send them.</summary>
  private void RecordOwed(Unit unit)
  {
    var owed = unit.OwedFrames;
    if (owed == null) return;
    // This follows the same copy-and-replace rule as Track.
    var current = System.Threading.Volatile.Read(ref _recorded);
    var updated = new CrashRecord[current.Length + 1];
    current.CopyTo(updated, 0);
    updated[current.Length] = new CrashRecord(unit.Path, owed, unit.OwedFeature, unit.Model.Programs, unit.Own != null ? unit.Model.WriteOnce : null, unit.OwedPath);
    System.Threading.Volatile.Write(ref _recorded, updated);
    unit.Recorded = true;
    unit.RecordedFrames = owed;
  }

  private void Unrecord(Unit unit)
  {
    if (!unit.Recorded) return;
    unit.Recorded = false;
    var owned = unit.RecordedFrames;
    unit.RecordedFrames = null;
    var current = System.Threading.Volatile.Read(ref _recorded);
    if (current.Length == 0) return;
    var updated = new List<CrashRecord>(current.Length);
    foreach (var record in current)
      if (record.Frames != owned || !string.Equals(record.Path, unit.Path, StringComparison.Ordinal)) updated.Add(record);
    System.Threading.Volatile.Write(ref _recorded, updated.ToArray());
  }

  public void Dispose()
  {
    // Only the first call proceeds, so Stop and the event's disposal happen once.
    if (System.Threading.Interlocked.Exchange(ref _disposed, 1) != 0) return;
    Stop();
    // The event is disposed after Stop. A wake that races this catches the disposal.
    _wake.Dispose();
  }
}
