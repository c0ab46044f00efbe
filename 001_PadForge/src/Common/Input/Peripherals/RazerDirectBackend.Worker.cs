using System;
using System.Collections.Generic;
using System.Threading;
using PadForge.Common.Input.Peripherals.HidFamilies;
using PadForge.Engine;

namespace PadForge.Common.Input.Peripherals;

internal sealed partial class RazerDirectBackend
{
    /// <summary>
    /// One of these runs at a time, a new worker waiting out its
    /// predecessor, so the two never speak to the device together.
    /// </summary>
    private void Worker(WorkerRun run)
    {
        // Waits up to _predecessorJoinMs for the previous run's worker before any device is
        // touched.
        s_workers.Enter(run, _predecessorJoinMs, "Razer");

        var work = new Work(run);
        try
        {
            while (!run.Stop)
            {
                Interlocked.Increment(ref _passes);
                Pass(work);
                // The wait runs from 1 ms to the idle tick: with Next 33 ms ahead and a 100 ms
                // idle tick it waits 33; with nothing due (Next at long.MaxValue) it waits 100;
                // with Next already past it waits 1.
                int wait = (int)Math.Clamp(work.Next - work.Now, 1, _idleTickMs);
                Volatile.Write(ref _waitMs, wait);
                try { _wake.WaitOne(wait); }
                catch (ObjectDisposedException) when (run.Stop) { break; }
            }
        }
        catch (Exception ex)
        {
            SdlDiagLog.WriteLine("PERIPHERAL Razer worker fault: " + ex.GetType().Name);
        }
        finally
        {
            // Runs after a fault too, so claimed lighting is still handed back.
            LetGo(work);
        }
    }

    private static void Due(Work work, long tick)
    {
        if (tick < work.Next)
            work.Next = tick;
    }

    /// <summary>
    /// One pass over the Razer units: find them, then serve each one that
    /// has something to serve. Pulled out of the worker loop so a test can
    /// drive a pass at a time with the clock and the device handle put
    /// wherever it wants.
    /// </summary>
    private void Pass(Work work)
    {
        long now = work.Now = _ticks();
        work.Next = long.MaxValue;
        work.OnSlot.Clear();

        // Taking the walk clears it, so each walk is scanned once.
        var handed = Interlocked.Exchange(ref _handed, null);
        if (handed is not null)
        {
            work.Present = handed;
            Scan(work, walked: true);
        }
        else if (now >= work.ContainerRetryAt)
        {
            Scan(work, walked: false);
        }
        Due(work, work.ContainerRetryAt);

        if (work.MapsDirty || LearnedKeyMaps.Version != work.MapsVersion)
            SyncMaps(work);

        var links = PeripheralOutputs.Links;
        bool razerRunning = PeripheralOutputs.Presence.RazerSoftwareRunning;
        bool resumed = Interlocked.Exchange(ref _resumed, 0) != 0;

        List<Unit>? dead = null;
        foreach (var unit in work.Units.Values)
        {
            // After a resume a claimed unit's next serve is a reassert.
            if (resumed && unit.Claimed)
                unit.Reassert = true;

            Serve(work, unit, links,
                programRuns: razerRunning || links.TakenByOpenRgb.Contains(unit.Path));
            // A gone unit is dropped only once no script is running on it and it owes no
            // hand-back.
            if (unit.Gone && unit.Script is null && unit.Owed.Length == 0)
                (dead ??= new()).Add(unit);
        }

        if (dead is not null)
        {
            foreach (var unit in dead)
            {
                work.Units.Remove(unit.Listed.Key);
                work.MapsDirty = true;
            }
        }

        // After the serve loop: Settle gathers pairing lists during serving, and adding units
        // inside that loop would change Units while it is enumerated.
        ApplyPaired(work);

        Due(work, PeripheralOutputs.NextChromaMacroLapse(now));

        // Units added or removed this pass change the maps too.
        if (work.MapsDirty || LearnedKeyMaps.Version != work.MapsVersion)
            SyncMaps(work);

        if (work.Dirty)
            Publish(work);

        if (work.AskWalk)
        {
            work.AskWalk = false;
            try { RescanRequested?.Invoke(); }
            catch { /* a caller that faulted is not ours to carry */ }
        }
    }

    /// <summary>
    /// Whether this work's run is still the backend's current one.
    /// </summary>
    private bool Current(Work work) => ReferenceEquals(_run, work.Run);

    /// <summary>
    /// Groups the present Razer collections by device interface and keeps
    /// one unit per interface, adding the new ones and dropping those that
    /// left. A walk marks sleeping units to be asked once more.
    /// </summary>
    private void Scan(Work work, bool walked)
    {
        var present = work.Present;
        if (present is null)
            return;

        long now = work.Now;

        // A failed lookup below sets the next retry.
        work.ContainerRetryAt = long.MaxValue;

        var byInterface = new Dictionary<(Guid Container, ushort Pid), List<HidCollectionInfo>>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var collection in present)
        {
            // Only collections with this vendor id and a 91-byte feature report are taken; 91 is
            // also the reply buffer size in Exchange.
            if (collection is null
                || string.IsNullOrEmpty(collection.Path)
                || collection.VendorId != 0x1532
                || collection.FeatureReportLength != 91)
            {
                continue;
            }

            var row = RazerDirectTable.Find(collection.ProductId);
            // seen is case-insensitive, so a path listed twice in one walk is grouped once.
            if (row is null || !row.HasColorPath || !seen.Add(collection.Path))
                continue;

            if (!work.Containers.TryGetValue(collection.Path, out var container))
            {
                // A failed or empty lookup is not cached, so the next scan asks again.
                try { container = _containerOf(collection.Path); }
                catch { container = Guid.Empty; } // a lookup that fails today may not tomorrow

                if (container != Guid.Empty)
                    work.Containers[collection.Path] = container;
            }
            if (container == Guid.Empty)
            {
                // Any failed lookup schedules a whole rescan RetryMs on; the collection stays out
                // until then.
                work.ContainerRetryAt = now + RetryMs;
                continue;
            }

            // Collections sharing a container and product id form one device interface, served by
            // one unit.
            var key = (container, collection.ProductId);
            if (!byInterface.TryGetValue(key, out var group))
                byInterface[key] = group = [];
            group.Add(collection);
        }

        // Cached containers and refusals go with the collections they were for.
        Forget(work.Containers, seen);
        // A paired unit's refusal is keyed by its PairedKey, so it is kept while its receiver's
        // collection is seen.
        work.Refusing.RemoveWhere(key => !seen.Contains(CollectionOf(key)));
        var live = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (identity, group) in byInterface)
        {
            var row = RazerDirectTable.Find(identity.Pid)!;
            // Ties in rank fall back to ordinal path order, so paths[0], the new unit's key, is
            // the same on every scan.
            group.Sort((a, b) =>
            {
                int rank = RazerDirectProtocol.CollectionRank(row, a).CompareTo(RazerDirectProtocol.CollectionRank(row, b));
                return rank != 0 ? rank : string.CompareOrdinal(a.Path, b.Path);
            });
            var paths = new string[group.Count];
            for (int i = 0; i < paths.Length; i++)
                paths[i] = group[i].Path;

            // The unit already serving any of these paths keeps serving them;
            // a refused path keeps the whole interface out.
            Unit? unit = null;
            bool staysGone = false;
            foreach (var path in paths)
            {
                staysGone |= work.Refusing.Contains(path);
                // A gone unit is never taken up again here; its interface is kept out by Refusing
                // instead.
                if (unit is null && work.Units.TryGetValue(path, out var existing) && !existing.Gone)
                    unit = existing;
            }
            if (staysGone)
                continue;

            if (unit is null)
            {
                var source = paths[0];
                unit = new Unit
                {
                    Row = row,
                    Run = work.Run,
                    Path = new OutputPath(OutputFamily.RazerUnit, source),
                    Listed = new DirectUnit(OutputFamily.RazerUnit, source, identity.Container, 0x1532, row.ProductId)
                    {
                        Name = row.Name,
                    },
                    Leds = row.Leds,
                    Lights = RazerLightTable.Find(row.ProductId),
                };
                // Only the first path is the key; the loop above finds the unit through any of its
                // paths when the ranking changes.
                work.Units[source] = unit;
                work.Dirty = true;
                work.MapsDirty = true;
                SdlDiagLog.WriteLine($"PERIPHERAL Razer found '{row.Name}' pid={row.ProductId:X4} family={row.Family} collections={paths.Length}");
            }

            unit.Collections = paths;
            if (unit.Collection is not null && Array.FindIndex(paths, p => string.Equals(p, unit.Collection, StringComparison.OrdinalIgnoreCase)) < 0)
                unit.Collection = null; // the opening one is gone, the next ask is a fresh scan
            if (walked && unit.Asleep)
                unit.AskOnce = true;
            live.Add(unit.Listed.Key);
        }

        // A paired unit stays while its receiver's collection is present,
        // and speaks through the receiver's collections.
        foreach (var unit in work.Units.Values)
        {
            // A paired unit stays while its receiver's collection is seen, but takes the
            // receiver's collections only when the receiver itself is live.
            if (unit.Receiver is { } receiver && seen.Contains(receiver.Listed.Key))
            {
                if (live.Contains(receiver.Listed.Key))
                    unit.Collections = receiver.Collections;
                if (unit.Collection is not null && Array.FindIndex(unit.Collections, p => string.Equals(p, unit.Collection, StringComparison.OrdinalIgnoreCase)) < 0)
                    unit.Collection = null;
                if (walked && unit.Asleep)
                    unit.AskOnce = true;
                live.Add(unit.Listed.Key);
            }
        }

        // Units no longer present go; a refused unit that still owes its
        // hand-back goes once its collection does.
        List<Unit>? left = null;
        foreach (var unit in work.Units.Values)
        {
            // A gone unit leaves here only when it owes a hand-back and its collection is no
            // longer seen; a gone unit that owes nothing is removed in Pass instead.
            if (unit.Gone
                ? unit.Owed.Length > 0 && !seen.Contains(CollectionOf(unit.Listed.Key))
                : !live.Contains(unit.Listed.Key))
            {
                (left ??= new()).Add(unit);
            }
        }
        if (left is not null)
        {
            foreach (var unit in left)
            {
                // Owed record and succession entry go first, then the guard the exchange held,
                // then the port.
                ClearOwed(unit);
                Abandon(unit);
                s_workers.HandedBack(unit.Listed.Key, unit.Run);
                Shut(unit);
                work.Units.Remove(unit.Listed.Key);
                SdlDiagLog.WriteLine($"PERIPHERAL Razer '{unit.Row.Name}' left");
            }
            work.Dirty = true;
            work.MapsDirty = true;
        }

        // The first scan publishes even when it found nothing, so the snapshot leaves NotScanned.
        if (!work.Scanned)
        {
            work.Scanned = true;
            work.Dirty = true;
        }
    }

    /// <summary>
    /// Drops the path-to-interface cache for paths no longer announced, so
    /// it cannot grow by one entry per device that has ever come and gone.
    /// </summary>
    private static void Forget(Dictionary<string, Guid> containers, HashSet<string> seen)
    {
        List<string>? stale = null;
        foreach (var path in containers.Keys)
        {
            if (!seen.Contains(path))
                (stale ??= new()).Add(path);
        }
        if (stale is not null)
        {
            foreach (var path in stale)
                containers.Remove(path);
        }
    }

    /// <summary>
    /// A paired unit's key: its receiver's, then its product id in hex.
    /// <see cref="CollectionOf"/> recovers the receiver's.
    /// </summary>
    internal static string PairedKey(string receiverKey, ushort productId)
        => receiverKey + "|" + productId.ToString("X4");

    /// <summary>
    /// The collection behind a unit's key: itself for the ordinary unit,
    /// the receiver it is reached through for a paired one.
    /// </summary>
    internal static string CollectionOf(string key)
    {
        // "A|1234" gives "A"; a key with no bar is returned whole.
        var at = key.IndexOf('|');
        return at < 0 ? key : key[..at];
    }

    /// <summary>
    /// Applies the pairing lists the receivers answered this pass: drops
    /// the paired units no longer listed and adds the newly listed ones.
    /// </summary>
    private void ApplyPaired(Work work)
    {
        if (work.PairedFound.Count == 0)
            return;

        foreach (var (unit, found) in work.PairedFound)
        {
            // The receiver may have gone since, and the pairing read with it
            // goes with it.
            if (unit.Gone || !work.Units.ContainsKey(unit.Listed.Key))
                continue;

            unit.Paired = found;

            // What is no longer in the list goes.
            List<Unit>? unpaired = null;
            foreach (var other in work.Units.Values)
            {
                if (ReferenceEquals(other.Receiver, unit) && Array.IndexOf(found, other.Row.ProductId) < 0)
                    (unpaired ??= new()).Add(other);
            }
            if (unpaired is not null)
            {
                foreach (var other in unpaired)
                {
                    ClearOwed(other);
                    Abandon(other);
                    s_workers.HandedBack(other.Listed.Key, other.Run);
                    Shut(other);
                    work.Units.Remove(other.Listed.Key);
                    work.Dirty = work.MapsDirty = true;
                    SdlDiagLog.WriteLine($"PERIPHERAL Razer '{other.Row.Name}' is no longer paired to '{unit.Row.Name}'");
                }
            }

            foreach (var productId in found)
            {
                var row = RazerDirectTable.Find(productId);
                var pairedKey = PairedKey(unit.Listed.Key, productId);
                // A receiver row is never listed as paired, and a refused, already listed or
                // unknown product is skipped.
                if (row is null || !row.HasColorPath || row.Probe == RazerProbe.PairedDevices
                    || work.Units.ContainsKey(pairedKey) || work.Refusing.Contains(pairedKey))
                {
                    continue;
                }

                work.Units[pairedKey] = new Unit
                {
                    Row = row,
                    Run = work.Run,
                    Receiver = unit,
                    Path = new OutputPath(OutputFamily.RazerUnit, pairedKey),
                    Listed = new DirectUnit(OutputFamily.RazerUnit, pairedKey, unit.Listed.ContainerId, 0x1532, unit.Row.ProductId)
                    {
                        Name = row.Name,
                    },
                    Leds = row.Leds,
                    Lights = RazerLightTable.Find(row.ProductId),
                    Collections = unit.Collections,
                    Collection = unit.Collection,
                };
                work.Dirty = work.MapsDirty = true;
                SdlDiagLog.WriteLine($"PERIPHERAL Razer found '{row.Name}' pid={productId:X4} family={row.Family} paired to '{unit.Row.Name}'");
            }
        }
        // Cleared each pass so a list is applied once.
        work.PairedFound.Clear();
    }

    /// <summary>
    /// Publishes each unit's light map under its path and retracts the
    /// paths no unit answers for any more. Runs only when the learned maps
    /// or the unit set changed.
    /// </summary>
    private void SyncMaps(Work work)
    {
        // Cleared even for a stale run, so it does not keep retrying; only the current run
        // publishes.
        work.MapsDirty = false;
        work.MapsVersion = LearnedKeyMaps.Version;
        if (!Current(work))
            return;

        var wanted = new HashSet<OutputPath>();
        foreach (var unit in work.Units.Values)
        {
            // Gone units and units without a light table get no map.
            LightMap? map = unit.Lights is null || unit.Gone
                ? null
                : LearnedKeyMaps.Apply(RazerLightTable.Map(unit.Row.ProductId, unit.Region));

            if (map is null)
            {
                // Only a map that was published is retracted.
                if (unit.Map is not null)
                    PeripheralLightMaps.Remove(unit.Path);
                unit.Map = null;
                continue;
            }

            wanted.Add(unit.Path);
            // Content equality: the map is rebuilt on every sync, and only
            // an actual change is published.
            if (!SameLights(map, unit.Map))
            {
                unit.Map = map;
                PeripheralLightMaps.Publish(unit.Path, map);
            }
        }
        // Paths published last sync but no longer wanted are retracted.
        foreach (var old in work.Maps)
        {
            if (!wanted.Contains(old))
                PeripheralLightMaps.Remove(old);
        }
        work.Maps.Clear();
        work.Maps.UnionWith(wanted);
    }

    /// <summary>Whether two maps list the same lights for the same product.</summary>
    private static bool SameLights(LightMap a, LightMap? b)
    {
        if (ReferenceEquals(a, b))
            return true;
        // Maps for different products or with different light counts never compare equal.
        if (b is null || a.Product != b.Product || a.Lights.Count != b.Lights.Count)
            return false;
        for (int i = 0; i < a.Lights.Count; i++)
            if (a.Lights[i] != b.Lights[i])
                return false;
        return true;
    }

    /// <summary>
    /// Draws a unit's picture for the paint it is about to get: its keys
    /// through its map, falling back to the device-wide fill whenever the
    /// map, the keys or per-light painting are missing.
    /// </summary>
    private static void Picture(Unit unit, KeyFrame? keys)
    {
        var map = unit.Map;
        // Per-light colors only on the row's own plan, before a per-light refusal, with a
        // per-light map and keys that are not empty; otherwise the wanted color fills the device.
        if (unit.Plan == 0 && !unit.NoLights && unit.Lights is not null
            && map is not null && map.PerLight && keys is not null
            && !keys.IsEmpty)
        {
            unit.WantedColors = LightRenderer.Render(map, unit.Wanted, keys);
            unit.WantedFill = LightRenderer.Fill(unit.Wanted, keys);
            unit.WantedMap = map;
        }
        else
        {
            unit.WantedColors = null;
            unit.WantedFill = unit.Wanted;
            unit.WantedMap = null;
        }
    }

    /// <summary>
    /// Whether what the unit was last painted is what it is to show: the
    /// per-light set, its fill and its map, or the one color.
    /// </summary>
    private static bool Showing(Unit unit)
    {
        if (unit.WantedColors is not null)
        {
            return unit.SentColors is not null
                && ReferenceEquals(unit.SentMap, unit.WantedMap)
                && unit.SentFill == unit.WantedFill
                && LightRenderer.Same(unit.WantedColors, unit.SentColors);
        }
        // A single-color paint is showing only if the last paint was single-color too.
        return unit.SentColors is null && unit.Rgb == unit.Wanted;
    }

    /// <summary>
    /// Rebuilds the snapshot and announces it.
    /// </summary>
    private void Publish(Work work)
    {
        work.Dirty = false;
        if (!Current(work))
            return;

        var devices = new List<DirectUnit>(work.Units.Count);
        foreach (var unit in work.Units.Values)
        {
            if (unit.Gone)
                continue;
            // Listed is a record, so it is replaced rather than changed.
            if (unit.Listed.Asleep != unit.Asleep)
                unit.Listed = unit.Listed with { Asleep = unit.Asleep };
            devices.Add(unit.Listed);
        }
        // Grouped by collection, paired devices ahead of their receiver.
        devices.Sort((a, b) =>
        {
            int byPath = string.CompareOrdinal(CollectionOf(a.Key), CollectionOf(b.Key));
            if (byPath != 0)
                return byPath;
            bool pairedA = a.Key.IndexOf('|') >= 0, pairedB = b.Key.IndexOf('|') >= 0;
            if (pairedA == pairedB)
                return string.CompareOrdinal(a.Key, b.Key);
            return pairedA ? -1 : 1;
        });

        _snapshot = new DirectBackendSnapshot(devices, work.Scanned);

        try { SnapshotChanged?.Invoke(); }
        catch { /* the consumer faulting is not our loop faulting */ }
    }

    private void Serve(Work work, Unit unit, LinkTable links, bool programRuns)
    {
        // While Razer's software or OpenRGB has the unit, this run writes nothing, owed hand-backs
        // included.
        if (programRuns)
        {
            if (unit.Io is not null || unit.Script is not null || unit.Claimed)
            {
                bool wasClaimed = unit.Claimed;
                Abandon(unit);
                Shut(unit);
                if (wasClaimed)
                    SdlDiagLog.WriteLine($"PERIPHERAL Razer '{unit.Row.Name}' lighting left to the Razer program that started");
            }
            // Nothing owed is written over the program's lighting.
            s_workers.LeftToAProgram(unit.Listed.Key, unit.Run);
            ClearOwed(unit);
            unit.Wants = false;
            return;
        }

        KeyFrame? keys = null;
        // Wanted is still assigned when this is false; it is only read when Wants is true.
        unit.Wants = !unit.Asleep && !unit.Gone && Wants(work, unit, links, out unit.Wanted, out keys);
        unit.WantedKeys = keys;
        if (unit.Wants)
            Picture(unit, keys);

        // Each script ends on the pass it started only when no exchange has to wait; three is the
        // cap per pass.
        for (int budget = 0; budget < 3; budget++)
        {
            // Up to three scripts a pass: the next starts when the last one finished.
            if (unit.Script is null && !Begin(work, unit))
                break;
            if (!Pump(work, unit))
                break;
        }
    }

    /// <summary>
    /// The color this unit should show: a chroma macro playing on a slot
    /// that holds one of its lighting rows, or else the color resolved for
    /// its path, with its keys. False when nothing lights it.
    /// </summary>
    private bool Wants(Work work, Unit unit, LinkTable links, out int rgb, out KeyFrame? keys)
    {
        rgb = 0;
        keys = null;
        if (!links.ByPath.TryGetValue(unit.Path, out var routedRows))
            return false;
        unit.Rows = routedRows;
        // A playing macro takes precedence over the resolved color and brings no keys, so the unit
        // is painted one color.
        if (PeripheralOutputs.AnyChromaMacro(work.Now)
            && MacroOn(LitThrough(links, unit.Path, routedRows), work.Now,
                slot => OnSlot(work, slot), _slotNumber, out rgb))
        {
            return true;
        }
        if (!PeripheralOutputs.TryResolveColor(unit.Path, out rgb, out var claimant))
            return false;
        keys = claimant.Keys;
        return true;
    }

    /// <summary>
    /// The devices a slot holds, asked once per pass per slot, not once per
    /// unit.
    /// </summary>
    private ISet<Guid> OnSlot(Work work, int slot)
    {
        if (!work.OnSlot.TryGetValue(slot, out var found))
            work.OnSlot[slot] = found = _devicesOnSlot(slot);
        return found;
    }

    /// <summary>
    /// The unit's rows that list its path among their lighting outputs.
    /// </summary>
    internal static List<Guid> LitThrough(LinkTable links, OutputPath path, Guid[] rows)
    {
        var owned = new List<Guid>(rows.Length);
        foreach (var row in rows)
        {
            var deviceLinks = links.For(row);
            if (deviceLinks is not null && Array.IndexOf(deviceLinks.Lighting, path) >= 0)
                owned.Add(row);
        }
        return owned;
    }

    /// <summary>
    /// The chroma macro playing on any listed row's slot, the lowest slot
    /// number winning: a peripheral is one physical light, and only one
    /// color can be written.
    /// </summary>
    internal static bool MacroOn(IReadOnlyList<Guid> rows, long now, Func<int, ISet<Guid>> devicesOnSlot, Func<int, int> slotNumber, out int rgb)
    {
        rgb = 0;
        if (rows.Count == 0 || !PeripheralOutputs.AnyChromaMacro(now))
            return false;

        bool found = false;
        int claimedSlot = 0;
        // Slots 0 to 15. If slot 3 shows as 2 and slot 5 shows as 1, slot 5's macro wins; on equal
        // numbers the lower slot index keeps it.
        for (int slot = 0; slot < 16; slot++)
        {
            if (!PeripheralOutputs.TryGetChromaMacro(slot, now, out var macro))
                continue;
            var devices = devicesOnSlot(slot);
            if (devices is null || devices.Count == 0)
                continue;
            bool claims = false;
            foreach (var row in rows)
            {
                if (!devices.Contains(row))
                    continue;
                claims = true;
                break;
            }
            if (!claims)
                continue;

            int number = slotNumber(slot);
            if (found && claimedSlot <= number)
                continue;
            claimedSlot = number;
            rgb = macro;
            found = true;
        }
        return found;
    }
    /// <summary>
    /// A sleeping unit is asked again only while a linked row is lit or a macro plays on it.
    /// </summary>
    private bool StillWanted(Work work, Unit unit)
    {
        foreach (var row in unit.Rows)
        {
            if (PeripheralOutputs.IsLit(row))
                return true;
        }

        return MacroOn(unit.Rows, work.Now, slot => OnSlot(work, slot), _slotNumber, out _);
    }

    /// <summary>
    /// Plan 0 reads the row's flag; fallback plan N reads Fallbacks[N - 1].
    /// </summary>
    private bool Held(Unit unit)
        => unit.Plan == 0
            ? unit.Row.Has(RazerRowFlags.HeldEffect)
            : unit.Row.Fallbacks[unit.Plan - 1].Kind == RazerFallbackKind.Effect;

    /// <summary>
    /// Decides what this unit needs next and starts it: a probe, a claim,
    /// a paint, a reassert, the hand-back to let go with, or a keep-alive.
    /// True when a script was started.
    /// </summary>
    private bool Begin(Work work, Unit unit)
    {
        long now = work.Now;

        if (unit.Gone && unit.Owed.Length == 0)
            return false;

        if (unit.Asleep)
        {
            // A sleeping unit that owes a hand-back keeps being asked even when nothing lights it.
            if (!unit.AskOnce && unit.Owed.Length == 0 && !StillWanted(work, unit))
                return false;
            if (now < unit.RetryAt)
            {
                Due(work, unit.RetryAt);
                return false;
            }
            unit.AskOnce = false;
            return Start(unit, Probe(work, unit));
        }

        if (!unit.Wants)
        {
            // Clearing Held restarts the settle when a color is wanted again.
            unit.Held = NoColor;
            if (unit.Io is null)
                return false;
            // Letting go writes the hand-back only when a write was taken; otherwise the port is
            // just closed.
            if (unit.Written && unit.HandBack.Length > 0)
                return Start(unit, HandBack(work, unit));

            Release(unit, handedBack: false);
            return false;
        }

        if (!unit.Claimed)
        {
            if (now < unit.RetryAt)
            {
                Due(work, unit.RetryAt);
                return false;
            }
            if (work.Run.Stop)
                return false;
            // A unit whose paint is a held effect waits for the wanted color
            // to settle before it claims.
            if (Held(unit))
            {
                // A held-effect unit claims only after its wanted color has stayed put 1000 ms:
                // wanted at 10000, claim no earlier than 11000; a change at 10500 moves that to
                // 11500.
                if (unit.Wanted != unit.Held)
                {
                    unit.Held = unit.Wanted;
                    unit.HeldSince = _ticks();
                }
                long trusted = unit.HeldSince + 1000;
                if (now < trusted)
                {
                    Due(work, trusted);
                    return false;
                }
            }
            return Start(unit, Claim(work, unit));
        }

        bool held = Held(unit);
        long dueAt = unit.SentAt + PaintMs;
        // Claim reasserts come every _reassertMs after the last claim except for held effects;
        // each paint, claim or not, starts at least PaintMs (33 ms) after the last one.
        if (unit.Reassert || (!held && now - unit.ClaimedAt >= _reassertMs))
        {
            if (now >= dueAt)
                return Start(unit, Paint(work, unit, claim: true));
            Due(work, dueAt);
        }
        else if (!Showing(unit))
        {
            // Held units wait out the settle before each new color.
            if (held)
            {
                if (unit.Wanted != unit.Held)
                {
                    unit.Held = unit.Wanted;
                    unit.HeldSince = _ticks();
                }
                dueAt = Math.Max(dueAt, unit.HeldSince + 1000);
            }
            if (now >= dueAt)
                return Start(unit, Paint(work, unit, claim: false));
            Due(work, dueAt);
        }
        else
        {
            // Showing the wanted color: the settle has nothing to wait for.
            unit.Held = unit.Rgb;
        }

        if (!held)
            Due(work, unit.ClaimedAt + _reassertMs);

        // Laptops get a read every KeepAliveMs (2500 ms) after their last write, even when nothing
        // changed.
        if (unit.Row.Has(RazerRowFlags.Laptop))
        {
            long dueKeepAlive = unit.LastSentAt + KeepAliveMs;
            if (now >= dueKeepAlive)
                return Start(unit, KeepAlive(work, unit));
            Due(work, dueKeepAlive);
        }
        return false;
    }

    private static bool Start(Unit unit, IEnumerable<Ask> script)
    {
        unit.Script = script.GetEnumerator();
        return true;
    }

    // Reads wait for the guard for up to PanicJoinMs.
    private static Ask Read(byte[] request) => new(request, lockWaitMs: PanicJoinMs);

    /// <summary>
    /// Opens the unit on its collections and reads what the device is, in
    /// its own transaction id. The first collection that answers wins.
    /// </summary>
    private IEnumerable<Ask> Settle(Work work, Unit unit)
    {
        var row = unit.Row;
        var transactionIds = RazerDirectProtocol.TransactionIds(row);
        var asked = RazerDirectProtocol.ProbeIds(row);
        // Before the unit answers, each probe tries the next id of ProbeIds in turn; afterwards
        // reads use the read id.
        byte probe = unit.TransactionId == 0 ? asked[unit.NextId % asked.Length] : ReadId(unit);
        // Writes use the established id, else the probe id when the row lists it, else the row's
        // first id.
        byte answer = unit.TransactionId != 0 ? unit.TransactionId
            : Array.IndexOf(transactionIds, probe) >= 0 ? probe
            : transactionIds[0];
        // One interface at a time and the first that answers wins.
        string[] paths = unit.Collection is not null ? new[] { unit.Collection } : unit.Collections;
        bool handle = false;
        foreach (var path in paths)
        {
            IHidReportChannel? io = null;
            try { io = _open(path); }
            catch { /* the collection left between the scan and now */ }
            if (io is null)
            {
                // A collection that cannot be opened counts as a failed handle, so the final sleep
                // asks for a walk.
                handle = true;
                continue;
            }

            unit.Io = io;
            unit.IoPath = path;
            var read = Read(RazerDirectProtocol.ProbeRead(row, probe));
            yield return read;

            switch (read.Outcome)
            {
                // Not supported or refused still proves the collection answers under this id, so
                // it is taken.
                case Outcome.Accepted:
                case Outcome.NotSupported:
                case Outcome.Refused:
                    unit.TransactionId = answer;
                    // ProbeId stays 0 unless reads and writes use different ids.
                    unit.ProbeId = probe == answer ? (byte)0 : probe;
                    unit.Collection = path;
                    unit.ProbeReply = read.Outcome == Outcome.Accepted ? read.Reply : null;
                    if (read.Outcome == Outcome.Accepted)
                        NoteBrightness(unit, read.Reply);
                    if (row.Probe == RazerProbe.PairedDevices
                        && read.Outcome == Outcome.Accepted && read.Reply![1] == 2)
                        work.PairedFound.Add((unit, RazerDirectProtocol.PairedProductIds(read.Reply, row.ProductId)));
                    yield break;

                // A timeout keeps this collection for the next ask and does not try the others.
                case Outcome.Timeout:
                    unit.Collection = path;
                    if (unit.TransactionId == 0)
                        unit.NextId = (unit.NextId + 1) % asked.Length;
                    Sleep(work, unit, walk: false);
                    yield break;

                // The guard was not free: the port closes and the unit is asked again after
                // RetryMs without sleeping.
                case Outcome.Busy:
                    Shut(unit);
                    unit.RetryAt = _ticks() + RetryMs;
                    yield break;

                // A dead handle moves on to the next collection.
                case Outcome.Dead:
                    handle = true;
                    break;
            }

            Shut(unit);
        }

        // Every collection failed: the next probe tries the next id.
        if (unit.TransactionId == 0)
            unit.NextId = (unit.NextId + 1) % asked.Length;
        Sleep(work, unit, handle);
    }

    private static byte ReadId(Unit unit) => unit.ProbeId != 0 ? unit.ProbeId : unit.TransactionId;

    /// <summary>
    /// Moves the unit's writes on to the next transaction id of its row,
    /// keeping the id its reads are answered under.
    /// </summary>
    private static void TryNextWriteId(Unit unit)
    {
        var ids = RazerDirectProtocol.TransactionIds(unit.Row);
        if (ids.Length < 2)
            return;
        byte probe = ReadId(unit);
        // With ids [a, b, c] and writes under b, writes move to c; from c they wrap to a.
        byte next = ids[(Array.IndexOf(ids, unit.TransactionId) + 1) % ids.Length];
        unit.TransactionId = next;
        unit.ProbeId = probe == next ? (byte)0 : probe;
        SdlDiagLog.WriteLine($"PERIPHERAL Razer '{unit.Row.Name}' answers reads under {probe:X2} and took no report of its claim, writing under {next:X2} next");
    }

    /// <summary>
    /// Notes once per unit a probe reply that shows its brightness at zero,
    /// which otherwise looks like a light that takes no color.
    /// </summary>
    private static void NoteBrightness(Unit unit, byte[]? reply)
    {
        if (unit.DimNoted || (unit.Row.Probe != RazerProbe.PadVersion && unit.Row.Probe != RazerProbe.ChromaVersion
            && unit.Row.Probe != RazerProbe.LaptopBrightness)
        )
        {
            return;
        }
        // The brightness byte is at index 10 for laptop brightness probes and 11 for the others.
        int brightness = 9 + (unit.Row.Probe == RazerProbe.LaptopBrightness ? 1 : 2);
        if (reply![1] != 2 || reply[brightness] != 0)
            return;

        unit.DimNoted = true;
        SdlDiagLog.WriteLine($"PERIPHERAL Razer '{unit.Row.Name}' has its brightness at 0, so no color shows on it");
    }

    /// <summary>
    /// Asks a sleeping unit whether it answers again, and writes back what
    /// it has owed since it stopped answering.
    /// </summary>
    private IEnumerable<Ask> Probe(Work work, Unit unit)
    {
        foreach (var ask in Settle(work, unit))
            yield return ask;
        if (unit.Io is null)
            yield break;

        if (unit.Owed.Length > 0)
        {
            bool wait = true;
            foreach (var back in unit.Owed)
            {
                // Only the first report waits up to PanicJoinMs for the guard; once one has gone
                // out without it, the rest do not wait.
                var send = new Ask(back, lockWaitMs: wait ? PanicJoinMs : 0, evenUnlocked: true);
                yield return send;
                if (send.WentUnlocked)
                    wait = false;
                if (send.Outcome is Outcome.Timeout or Outcome.Silent or Outcome.Dead)
                {
                    Sleep(work, unit, walk: send.Outcome == Outcome.Dead);
                    yield break;
                }
            }
            // Everything owed was taken, so the record and succession entry for it go.
            ClearOwed(unit);
            SdlDiagLog.WriteLine($"PERIPHERAL Razer '{unit.Row.Name}' lighting handed back, owed since it stopped answering");
        }

        // A probe never claims: the port closes, and a later pass claims afresh.
        Shut(unit);
        unit.Asleep = false;
        work.Dirty = true;
        SdlDiagLog.WriteLine($"PERIPHERAL Razer '{unit.Row.Name}' answers again");
    }

    private bool Lost(Work work, Unit unit, Ask ask)
    {
        switch (ask.Outcome)
        {
            case Outcome.Dead:
                Sleep(work, unit, walk: true);
                return true;
            case Outcome.Timeout:
                Sleep(work, unit, walk: false);
                return true;
            case Outcome.Busy:
                Shut(unit);
                unit.RetryAt = _ticks() + RetryMs;
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Reads the unit's layout and regions, records its own lighting to
    /// hand back on the way out, and puts the wanted color on it.
    /// </summary>
    private IEnumerable<Ask> Claim(Work work, Unit unit)
    {
        foreach (var ask in Settle(work, unit))
            yield return ask;
        if (unit.Io is null)
            yield break;

        var row = unit.Row;

        // Keyboards are read for their layout once per unit; a new layout
        // rebuilds the map and the picture.
        if (unit.Lights?.KeyboardRecipe is not null && !unit.RegionRead)
        {
            var read = Read(RazerDirectProtocol.KeyboardInfoRead(ReadId(unit)));
            yield return read;
            if (Lost(work, unit, read))
                yield break;
            unit.RegionRead = true;
            if (read.Outcome == Outcome.Accepted
                && RazerDirectProtocol.RegionOf(read.Reply!) is KeyboardLayout region
                && region != unit.Region)
            {
                unit.Region = region;
                SdlDiagLog.WriteLine($"PERIPHERAL Razer '{row.Name}' is laid out {region}");
                // The new layout changes the map, so the picture is redrawn before this claim
                // paints.
                SyncMaps(work);
                Picture(unit, unit.WantedKeys);
            }
        }

        unit.Leds = row.Leds;
        if (row.Family == RazerFamily.Extended && row.Probe == RazerProbe.RegionList)
        {
            // The probe's reply already lists the regions.
            if (unit.ProbeReply is not null)
                unit.Leds = RazerDirectProtocol.PaintLeds(row, RazerDirectProtocol.Regions(unit.ProbeReply));
        }
        else if (row.Family == RazerFamily.Extended)
        {
            var read = Read(RazerDirectProtocol.RegionListRead(ReadId(unit)));
            yield return read;
            if (Lost(work, unit, read))
                yield break;
            if (read.Outcome == Outcome.Accepted)
                unit.Leds = RazerDirectProtocol.PaintLeds(row, RazerDirectProtocol.Regions(read.Reply!));
        }

        var back = new List<byte[]>();
        // Checked after the reads because each read can span passes.
        if (work.Run.Stop || !unit.Wants)
        {
            // Nothing to claim any more: close the port again.
            Shut(unit);
            yield break;
        }

        // Fallback plans record no hand-back.
        if (unit.Plan == 0)
        {
            byte[][]? restore;
            if (s_workers.TakeHandBack(unit.Listed.Key, unit.Run, out restore))
            {
                // A predecessor's hand-back for this device is taken over
                // as it stands rather than read again.
                foreach (var report in restore)
                    back.Add((byte[])report.Clone());
                // Set so the taken-over hand-back is written on letting go even if this run's
                // paint never lands.
                unit.Written = true;
            }
            else
            {
                foreach (var ask in OwnLighting(work, unit, back))
                    yield return ask;
                if (unit.Io is null)
                    yield break;
            }
        }
        unit.HandBack = back.ToArray();
        foreach (var report in unit.HandBack)
            Stamp(row, report);
        // Recorded before painting, so ReleaseClaimedNow can hand back even if the worker dies
        // mid-paint.
        NoteClaimed(unit);
        // NoColor makes Showing false until a paint lands.
        unit.Rgb = NoColor;

        foreach (var ask in Paint(work, unit, claim: true))
            yield return ask;
    }

    /// <summary>
    /// Reads this unit's own lighting back into the reports that restore
    /// it, per light where the family stores it, and falls back to the
    /// spectrum effect where it cannot be read.
    /// </summary>
    private IEnumerable<Ask> OwnLighting(Work work, Unit unit, List<byte[]> back)
    {
        var row = unit.Row;
        byte transactionId = unit.TransactionId;

        switch (row.Family)
        {
            case RazerFamily.Extended:
            case RazerFamily.ExtendedFrame:
            case RazerFamily.ExtendedMatrix:
            {
                bool missing = false;
                var restored = new List<byte>();
                // A row LED that cannot be read sets missing; an LED added from the region list
                // gets the spectrum effect on its own.
                foreach (byte led in unit.Leds)
                {
                    var readLed = Read(RazerDirectProtocol.StoredEffectRead(ReadId(unit), led));
                    yield return readLed;
                    if (Lost(work, unit, readLed))
                        yield break;

                    if (readLed.Outcome == Outcome.Accepted
                        && RazerDirectProtocol.TryStoredEffect(transactionId, led, readLed.Reply!, out var restore))
                    {
                        back.Add(restore);
                        restored.Add(led);
                    }
                    else if (Array.IndexOf(row.Leds, led) >= 0)
                        missing = true;
                    else if (row.SpectrumLeds.Length > 0)
                        back.Add(RazerDirectProtocol.Spectrum(row, transactionId, led));
                }
                // Any unread row LED hands back the spectrum effect on every spectrum LED not
                // restored from its stored effect.
                if (missing)
                {
                    foreach (byte led in row.SpectrumLeds)
                    {
                        if (!restored.Contains(led))
                            back.Add(RazerDirectProtocol.Spectrum(row, transactionId, led));
                    }
                }
                break;
            }

            case RazerFamily.Classic:
            {
                foreach (byte led in unit.Leds)
                {
                    var readState = Read(RazerDirectProtocol.ClassicStateRead(ReadId(unit), led));
                    yield return readState;
                    if (Lost(work, unit, readState))
                        yield break;
                    var readColor = Read(RazerDirectProtocol.ClassicColorRead(ReadId(unit), led));
                    yield return readColor;
                    if (Lost(work, unit, readColor))
                        yield break;
                    var readEffect = Read(RazerDirectProtocol.ClassicEffectRead(ReadId(unit), led));
                    yield return readEffect;
                    if (Lost(work, unit, readEffect))
                        yield break;

                    // Rows flagged NoState restore from color and effect alone.
                    bool hasState = !row.Has(RazerRowFlags.NoState);
                    if ((!hasState || readState.Outcome == Outcome.Accepted)
                        && readColor.Outcome == Outcome.Accepted && readEffect.Outcome == Outcome.Accepted
                        && RazerDirectProtocol.TryClassicStored(
                            transactionId, led,
                            readState.Reply!, readColor.Reply!, readEffect.Reply!,
                            hasState, out var restore))
                    {
                        back.AddRange(restore);
                    }
                    else if (Array.IndexOf(row.SpectrumLeds, led) >= 0)
                        back.Add(RazerDirectProtocol.Spectrum(row, transactionId, led));
                }
                break;
            }

            default:
                // No reads: the spectrum effect is what is handed back.
                back.AddRange(RazerDirectProtocol.SpectrumBack(row, transactionId));
                break;
        }
    }

    /// <summary>
    /// Paints the unit, with the claim ahead of it when asked, and walks
    /// down the unit's fallback plans while the device refuses. Only a
    /// device that cannot be painted at all is given up on.
    /// </summary>
    private IEnumerable<Ask> Paint(Work work, Unit unit, bool claim)
    {
        var row = unit.Row;

        while (true)
        {
            int rgb = unit.Wanted;
            // Fallback plans and per-light refusals paint one color.
            int[]? colors = unit.NoLights || unit.Plan != 0 ? null : unit.WantedColors;
            int fill = colors is null ? rgb : unit.WantedFill;
            var map = colors is null ? null : unit.WantedMap;
            long started = _ticks();
            byte transactionId = unit.TransactionId;

            var reports = new List<byte[]>();
            if (claim && unit.Plan == 0)
                reports.AddRange(RazerDirectProtocol.Claim(row, transactionId));
            // Claim reports are counted apart, so an accepted claim does not count as painted.
            int claimReports = reports.Count;
            reports.AddRange(unit.Plan != 0
                ? RazerDirectProtocol.Paint(row.Fallbacks[unit.Plan - 1], transactionId, rgb)
                : colors is not null
                    ? RazerDirectProtocol.PaintLights(row, unit.Lights!, map!.Lights, transactionId, unit.Leds, colors, fill)
                    : RazerDirectProtocol.Paint(row, transactionId, unit.Leds, rgb));

            // Refused before anything was painted on an unclaimed unit.
            bool refused = false;

            // Per-light reports refused before any landed: the unit is
            // painted one color instead.
            bool lightsRefused = false;
            int painted = 0;
            for (int i = 0; i < reports.Count; i++)
            {
                var report = reports[i];
                // Checked before each report because the script may resume on a later pass.
                if (work.Run.Stop)
                    yield break;
                if (!unit.Wants)
                    yield break;

                // A claimed unit waits 25 ms for the guard; an unclaimed one up to PanicJoinMs.
                var send = new Ask(report, lockWaitMs: unit.Claimed ? 25 : PanicJoinMs);
                yield return send;

                if (send.Outcome == Outcome.Accepted)
                {
                    if (i >= claimReports)
                        painted++;
                    continue;
                }
                if (send.Outcome == Outcome.Busy)
                {
                    unit.SentAt = _ticks();
                    // A claimed unit keeps its port and retries; one that has
                    // already written becomes claimed and reasserts; any other
                    // lets go and waits.
                    if (unit.Claimed)
                        yield break;
                    if (unit.Written)
                    {
                        unit.Claimed = true;
                        unit.Reassert = true;
                        unit.Rgb = NoColor;
                        yield break;
                    }
                    Release(unit, handedBack: false);
                    unit.RetryAt = _ticks() + RetryMs;
                    yield break;
                }
                if (send.Outcome == Outcome.NotSupported || send.Outcome == Outcome.Refused)
                {
                    // Per-light reports refused before any landed: the loop repeats with NoLights
                    // set.
                    if (colors is not null && painted == 0 && i >= claimReports)
                    {
                        lightsRefused = true;
                        break;
                    }
                    // An unclaimed unit refused before painting anything tries its next plan.
                    if (!unit.Claimed && painted == 0)
                    {
                        refused = true;
                        break;
                    }
                    // A later refusal drops only that region and the paint goes on.
                    Forgo(unit, report);
                    continue;
                }

                // No answer or a failed handle: the unit goes to sleep, and a
                // silent first write tries the next write id.
                if (send.Outcome == Outcome.Silent && !unit.Written)
                    TryNextWriteId(unit);
                Sleep(work, unit, walk: send.Outcome == Outcome.Dead);
                yield break;
            }

            // The while loop runs again and paints one color under the same plan.
            if (lightsRefused)
            {
                unit.NoLights = true;
                SdlDiagLog.WriteLine($"PERIPHERAL Razer '{row.Name}' refused its colors light by light, painting it one color");
                continue;
            }

            if (!refused)
            {
                if (!unit.Claimed)
                    SdlDiagLog.WriteLine($"PERIPHERAL Razer '{row.Name}' lighting claimed (id {transactionId:X2}{(unit.Plan == 0 ? ")" : $", fallback {unit.Plan})")}");
                unit.Claimed = true;
                unit.Reassert = false;
                // Only claim paints restart the reassert interval.
                if (claim)
                    unit.ClaimedAt = started;
                unit.Rgb = rgb;
                unit.Held = rgb;
                // The picture these reports painted, which later pictures
                // are compared against.
                unit.SentColors = colors;
                unit.SentMap = colors is null ? null : map;
                unit.SentFill = fill;
                unit.SentAt = started;
                break;
            }

            // Plan equal to Fallbacks.Length means every plan was refused.
            if (unit.Plan >= row.Fallbacks.Length)
            {
                SdlDiagLog.WriteLine($"PERIPHERAL Razer '{row.Name}' refuses every paint known for it, leaving it to its own lighting");
                // Gone for good within this run; a restart probes it again.
                work.Refusing.Add(unit.Listed.Key);
                unit.Gone = true;
                work.Dirty = true;
                if (unit.Written && unit.HandBack.Length > 0)
                {
                    foreach (var ask in HandBack(work, unit))
                        yield return ask;
                }
                else
                    Release(unit, handedBack: false);
                break;
            }

            unit.Plan++;
            // A fallback plan records no hand-back, and none from the row's own plan is written
            // under it.
            unit.HandBack = [];
            // A held-effect fallback must settle again before it claims, so the port is let go.
            if (Held(unit))
            {
                // The next pass claims again once the color has held.
                SdlDiagLog.WriteLine($"PERIPHERAL Razer '{row.Name}' refused its paint, trying fallback {unit.Plan} once the color has held");
                Release(unit, handedBack: false);
                break;
            }
            // Re-records the claim with the emptied hand-back before the next plan paints.
            NoteClaimed(unit);
            SdlDiagLog.WriteLine($"PERIPHERAL Razer '{row.Name}' refused its paint, trying fallback {unit.Plan}");
        }
    }

    /// <summary>
    /// An effect report the device refused for one region of an Extended
    /// unit takes that region out of the unit's paint and hand-back, so it
    /// is left to the device.
    /// </summary>
    private void Forgo(Unit unit, byte[] report)
    {
        var row = unit.Row;
        // Only an effect report (bytes 7 and 8) on the row's own plan of an Extended unit is
        // forgone.
        if (unit.Plan != 0 || row.Family != RazerFamily.Extended
            || report[7] != 0x0F || report[8] != 0x02)
        {
            return;
        }
        byte led = report[10];
        // The row's own LEDs are never forgone, only regions the device listed.
        if (Array.IndexOf(row.Leds, led) >= 0 || Array.IndexOf(unit.Leds, led) < 0)
            return;

        unit.Leds = Array.FindAll(unit.Leds, other => other != led);
        // Hand-back reports for that LED go with it.
        unit.HandBack = Array.FindAll(unit.HandBack, back => back[7] != 0x0F
            || back[8] != 0x02 || back[10] != led);
        if (unit.IoPath is not null)
            NoteClaimed(unit);
        SdlDiagLog.WriteLine($"PERIPHERAL Razer '{row.Name}' takes no color on its region {led:X2}, leaving that region to the device");
    }

    private IEnumerable<Ask> KeepAlive(Work work, Unit unit)
    {
        var read = new Ask(RazerDirectProtocol.ProbeRead(unit.Row, ReadId(unit)), lockWaitMs: 25);
        yield return read;
        // A busy guard skips this keep-alive and waits another KeepAliveMs.
        if (read.Outcome is Outcome.Timeout or Outcome.Silent or Outcome.Dead)
            Sleep(work, unit, walk: read.Outcome == Outcome.Dead);
        else if (read.Outcome == Outcome.Busy)
            unit.LastSentAt = _ticks();
    }

    /// <summary>
    /// Writes the recorded lighting back over what PadForge painted.
    /// </summary>
    private IEnumerable<Ask> HandBack(Work work, Unit unit)
    {
        bool wait = true;
        Outcome lost = Outcome.Accepted;
        foreach (var back in unit.HandBack)
        {
            var send = new Ask(back, lockWaitMs: wait ? PanicJoinMs : 0, evenUnlocked: true);
            yield return send;
            if (send.WentUnlocked)
                wait = false;
            if (send.Outcome is Outcome.Timeout or Outcome.Silent or Outcome.Dead)
            {
                lost = send.Outcome;
                break;
            }
        }

        // In the wind-down a lost hand-back stays owed with the succession instead of sleeping.
        if (lost == Outcome.Accepted)
            Release(unit, handedBack: true);
        else if (work.Blocking)
            Release(unit, handedBack: false, lost: true);
        else
            Sleep(work, unit, walk: lost == Outcome.Dead);
    }

    /// <summary>
    /// Walks the unit's script one exchange at a time until it ends or an
    /// exchange has to wait. False when the script waits or the run stops.
    /// </summary>
    private bool Pump(Work work, Unit unit)
    {
        while (unit.Script is not null)
        {
            // Razer's software came up mid-script: nothing more of it is sent.
            if (PeripheralOutputs.Presence.RazerSoftwareRunning)
            {
                Abandon(unit);
                Shut(unit);
                unit.Wants = false;
                return true;
            }

            if (unit.Flight is null)
            {
                if (work.Run.Stop)
                    return false;
                if (!unit.Script.MoveNext())
                {
                    unit.Script.Dispose();
                    unit.Script = null;
                    return true;
                }
                unit.Flight = unit.Script.Current;
            }

            // The exchange waits for its due time; the pass loop is told when.
            if (!Exchange(work, unit, unit.Flight))
            {
                Due(work, unit.Flight.DueAt);
                return false;
            }
            // A taken write means a hand-back is owed from here on.
            if (Took(unit.Flight))
                unit.Written = true;
            unit.Flight = null;
        }
        return true;
    }

    /// <summary>
    /// An accepted exchange whose request was a write rather than a read.
    /// </summary>
    private static bool Took(Ask ask) => ask.Outcome == Outcome.Accepted && (ask.Request[8] & 0x80) == 0;

    /// <summary>The wait for a reply: a fixed one for a relayed unit.</summary>
    private static int ReplyUs(Unit unit) => unit.Relayed ? 2000 : unit.Row.ReplyWaitUs;

    /// <summary>The reply wait in whole milliseconds.</summary>
    private static int ReplyMs(Unit unit) => (ReplyUs(unit) + 999) / 1000;

    /// <summary>
    /// How often a reply that is not ready yet is read again.
    /// </summary>
    private static int Rereads(Unit unit) => unit.Relayed ? 49 : 1;

    /// <summary>
    /// Runs one exchange: writes the request under the guard, reads the
    /// reply and retries. True once it has an outcome; false when a staged
    /// exchange has to wait until <see cref="Ask.DueAt"/>.
    /// </summary>
    private bool Exchange(Work work, Unit unit, Ask ask)
    {
        long now = work.Now;
        var row = unit.Row;
        // Staged exchanges hand the wait back to the pass loop instead of sleeping on the worker;
        // the wind-down never stages.
        bool staged = (row.SlowReply || unit.Relayed) && !work.Blocking;

        while (true)
        {
            if (!ask.Sent)
            {
                if (staged && now < ask.DueAt)
                    return false;

                // No write is started while a sibling on the same device
                // still awaits its reply.
                if (!work.Blocking && SiblingInFlight(work, unit))
                {
                    ask.DueAt = _ticks() + 2;
                    return false;
                }

                if (!ask.Locked)
                {
                    // After one attempt went without the guard, later attempts do not wait for it
                    // again.
                    if (_guard.Take(ask.WentUnlocked ? 0 : ask.LockWaitMs))
                        ask.Locked = true;
                    else if (ask.EvenUnlocked)
                        ask.WentUnlocked = true;
                    else
                    {
                        // Busy is settled without sending, and no attempt is counted.
                        ask.Outcome = Outcome.Busy;
                        return true;
                    }
                }

                ask.Sends++;
                Stamp(row, ask.Request);
                if (!unit.Io!.SetFeature(ask.Request))
                {
                    ask.HandleFaults++;
                    if (!Again(work, unit, ask))
                        return true;
                    if (staged)
                        return false;
                    continue;
                }

                ask.Sent = true;
                ask.Rereads = 0;
                long sent = _ticks();
                // Every write, reads included, delays the laptop keep-alive.
                unit.LastSentAt = sent; // the keep-alive counts from the last write
                if (staged)
                {
                    ask.DueAt = sent + ReplyMs(unit);
                    return false;
                }
                _wait(ReplyUs(unit));
            }
            else if (staged && now < ask.DueAt)
            {
                return false;
            }

            // Reply buffer sized to the 91-byte feature report accepted in Scan.
            var reply = new byte[91];
            if (!unit.Io!.GetFeature(row.ReportId, reply))
            {
                ask.HandleFaults++;
            }
            else
            {
                var at = unit.Relayed
                    ? RazerDirectProtocol.CheckRelayed(ask.Request, reply)
                    : RazerDirectProtocol.Check(ask.Request, reply);
                switch (at)
                {
                    case RazerReply.Accepted:
                    {
                        return Done(ask, Outcome.Accepted, reply);
                    }
                    case RazerReply.NotSupported:
                    {
                        return Done(ask, Outcome.NotSupported, reply);
                    }
                    case RazerReply.Timeout:
                    {
                        return Done(ask, Outcome.Timeout, reply);
                    }
                    case RazerReply.Failure:
                        ask.Refusals++;
                        break;
                    default:
                    {
                        // A reply not ready yet is read again, up to Rereads times, before the
                        // attempt counts as failed: once directly, 49 times when relayed.
                        if (ask.Rereads < Rereads(unit))
                        {
                            ask.Rereads++;
                            if (staged)
                            {
                                ask.DueAt = _ticks() + ReplyMs(unit);
                                return false;
                            }
                            _wait(ReplyUs(unit));
                            continue;
                        }
                        break;
                    }
                }
            }

            if (!Again(work, unit, ask))
                return true;
            // A staged retry returns at its due time.
            if (staged)
                break;
        }

        return false;
    }

    private static void Stamp(RazerDirectRow row, byte[] report)
    {
        if (row.ReportId != 0)
            report[0] = row.ReportId;
    }

    /// <summary>
    /// True when another unit on the same receiver, or the receiver itself,
    /// has a write out awaiting its reply.
    /// </summary>
    private static bool SiblingInFlight(Work work, Unit unit)
    {
        // A unit with no receiver and nothing paired shares its device with no one.
        var owner = unit.Receiver ?? unit;
        if (unit.Receiver is null && owner!.Paired.Length == 0)
            return false;
        foreach (var other in work.Units.Values)
        {
            if (ReferenceEquals(other, unit)
                || !ReferenceEquals(other, owner) && !ReferenceEquals(other.Receiver, owner))
            {
                continue;
            }
            if (other.Flight is { Sent: true })
                return true;
        }
        return false;
    }

    /// <summary>Records the exchange's outcome and releases its claim.</summary>
    private bool Done(Ask ask, Outcome outcome, byte[] reply)
    {
        ask.Outcome = outcome;
        ask.Reply = reply;
        Unlock(ask);
        return true;
    }

    /// <summary>Lets the guard go if the attempt holds its claim.</summary>
    private void Unlock(Ask ask)
    {
        if (!ask.Locked)
            return;
        ask.Locked = false;
        _guard.Release();
    }

    /// <summary>
    /// Readies the next attempt after the gap between tries, or settles the
    /// outcome once the attempts are spent: Dead when the handle kept
    /// failing, Refused when the device kept refusing, Silent otherwise.
    /// </summary>
    private bool Again(Work work, Unit unit, Ask ask)
    {
        ask.Sent = false;
        Unlock(ask);
        // With 5 attempts: 5 handle faults give Dead, 5 refusals give Refused, and a mix like 3
        // faults and 2 refusals gives Silent.
        if (ask.Sends >= Attempts)
        {
            ask.Outcome = ask.HandleFaults >= Attempts ? Outcome.Dead
                : ask.Refusals >= Attempts ? Outcome.Refused
                : Outcome.Silent;
            return false;
        }

        // A staged exchange does not sleep on the worker: the same gap, as a
        // due time instead.
        if ((unit.Row.SlowReply || unit.Relayed) && !work.Blocking)
            ask.DueAt = _ticks() + AttemptGapMs;
        else
            _wait(AttemptGapMs * 1000);
        return true;
    }

    /// <summary>
    /// Drops whatever script and exchange the unit was in the middle of,
    /// releasing the guard the exchange held.
    /// </summary>
    private void Abandon(Unit unit)
    {
        if (unit.Flight is not null)
        {
            Unlock(unit.Flight);
            unit.Flight = null;
        }
        if (unit.Script is not null)
        {
            try { unit.Script.Dispose(); }
            catch { /* ended the way disposing a half-walked method does */ }
            unit.Script = null;
        }
    }

    /// <summary>
    /// Closes the unit's port and forgets the claim state kept against it.
    /// </summary>
    private void Shut(Unit unit)
    {
        if (unit.Io is not null)
        {
            try { unit.Io.Dispose(); }
            catch { /* a handle that fails to close cannot be closed again */ }
            unit.Io = null;
        }

        // A record the unit still owes on stays until it is paid.
        if (unit.IoPath is not null && unit.Owed.Length == 0)
            RemoveClaimed(unit);
        unit.IoPath = null;

        // Plan, transaction ids, Leds and Collection outlive the port; only the claim state is
        // reset.
        unit.Claimed = false;
        unit.Written = false;
        unit.Reassert = false;
        unit.HandBack = [];
        unit.Rgb = NoColor;
        unit.Held = NoColor;
        unit.SentColors = null;
        unit.SentMap = null;
        unit.NoLights = false;
    }

    /// <summary>
    /// Lets go of the unit's lighting and closes its port. A lost hand-back
    /// stays owed with the succession.
    /// </summary>
    private void Release(Unit unit, bool handedBack, bool lost = false)
    {
        bool wasClaimed = unit.Claimed;
        // A lost hand-back keeps the succession entry, so a later run or this run's wind-down can
        // still pay it.
        if (!lost)
            s_workers.HandedBack(unit.Listed.Key, unit.Run);

        Shut(unit);
        if (wasClaimed)
        {
            SdlDiagLog.WriteLine(lost
                ? $"PERIPHERAL Razer '{unit.Row.Name}' did not take its hand-back"
                : handedBack
                    ? $"PERIPHERAL Razer '{unit.Row.Name}' lighting handed back"
                    : $"PERIPHERAL Razer '{unit.Row.Name}' lighting let go, with nothing to hand back");
        }
    }

    /// <summary>
    /// The device stopped answering, or its handle failed. A hand-back the
    /// unit had written is kept as owed for when it answers again.
    /// </summary>
    private void Sleep(Work work, Unit unit, bool walk)
    {
        // Copied before Shut clears HandBack and IoPath; with Owed set, Shut also keeps the
        // record.
        if (unit.Written && unit.HandBack.Length > 0)
        {
            unit.Owed = unit.HandBack;
            unit.OwedPath = unit.IoPath;
        }
        Shut(unit);
        unit.RetryAt = _ticks() + RetryMs;
        // Already asleep: only the retry time moves.
        if (unit.Asleep)
            return;

        unit.Asleep = true;
        work.Dirty = true;
        // A failed handle asks for a fresh walk.
        if (walk)
            work.AskWalk = true;
        SdlDiagLog.WriteLine(walk
            ? $"PERIPHERAL Razer '{unit.Row.Name}' handle failed, closing it and asking again later"
            : $"PERIPHERAL Razer '{unit.Row.Name}' does not answer, asking again later");
    }

    /// <summary>
    /// Forgets what this unit owes, its record and its succession entry.
    /// </summary>
    private void ClearOwed(Unit unit)
    {
        if (unit.Owed.Length == 0)
            return;
        Unrecord(unit.OwedPath, unit);
        s_workers.HandedBack(unit.Listed.Key, unit.Run);
        unit.Owed = [];
        unit.OwedPath = null;
    }

    /// <summary>
    /// Records this unit's claim and hand-back against its port, so the
    /// lighting can still be handed back when the worker is gone.
    /// </summary>
    private void NoteClaimed(Unit unit)
    {
        s_workers.Claim(unit.Listed.Key, unit.Run);
        if (unit.HandBack.Length > 0)
            s_workers.NoteHandBack(unit.Listed.Key, unit.Run, unit.HandBack);
        lock (_claimedGate)
        {
            var list = new List<(string, byte[][], WorkerRun, string)>(_claimed.Length + 1);
            foreach (var entry in _claimed)
            {
                // Paths and keys compare case-insensitively, as the unit and container
                // dictionaries do.
                if (!string.Equals(entry.Path, unit.IoPath, StringComparison.OrdinalIgnoreCase)
                    || !string.Equals(entry.Key, unit.Listed.Key, StringComparison.OrdinalIgnoreCase))
                {
                    list.Add(entry);
                }
            }
            // One record per path and unit: the new one replaces the old.
            list.Add((unit.IoPath!, unit.HandBack, unit.Run, unit.Listed.Key));
            Volatile.Write(ref _claimed, [.. list]);
        }
    }

    private void RemoveClaimed(Unit unit) => Unrecord(unit.IoPath, unit);

    private void Unrecord(string? path, Unit unit)
    {
        lock (_claimedGate)
        {
            int index = Array.FindIndex(_claimed, entry =>
                ReferenceEquals(entry.Run, unit.Run)
                && string.Equals(entry.Path, path, StringComparison.OrdinalIgnoreCase)
                && string.Equals(entry.Key, unit.Listed.Key, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
                return;

            var list = new List<(string, byte[][], WorkerRun, string)>(_claimed);
            list.RemoveAt(index);
            Volatile.Write(ref _claimed, [.. list]);
        }
    }

    /// <summary>
    /// Writes what the unit owes once, report by report, on the way out;
    /// it stops at the first report that does not go through.
    /// </summary>
    private void PayOnce(Unit unit)
    {
        // Reports go ReplyWaitUs apart; each waits up to 25 ms for the guard but is sent without
        // it too.
        for (int index = 0; index < unit.Owed.Length; index++)
        {
            if (index > 0)
                _wait(unit.Row.ReplyWaitUs);
            bool locked = _guard.Take(25);
            bool sent;
            try { sent = _setFeatureOnce(unit.OwedPath!, unit.Owed[index], OneShotMs); }
            catch { sent = false; }
            finally
            {
                if (locked)
                    _guard.Release();
            }
            if (!sent)
                return;
        }
        // Only when every report went out does the succession entry go.
        s_workers.HandedBack(unit.Listed.Key, unit.Run);
    }

    /// <summary>
    /// The worker's wind-down: finish a write still awaiting its reply,
    /// hand back what each claimed unit painted over, pay what sleeping
    /// units owe, drop this run's records, and retract the snapshot and
    /// maps while this run is the one the succession holds.
    /// </summary>
    private void LetGo(Work work)
    {
        bool razerRunning = PeripheralOutputs.Presence.RazerSoftwareRunning;
        // Blocking makes every exchange run inline, skipping staging and the sibling check.
        work.Blocking = true;

        foreach (var unit in work.Units.Values)
        {
            try
            {
                // A unit is reached only when its port is open, no other program has it and the
                // succession still lets this run write to it.
                bool reach = unit.Io is not null
                    && !razerRunning
                    && !PeripheralOutputs.TakenByOpenRgb(unit.Path)
                    && s_workers.MayReach(unit.Listed.Key, unit.Run);
                // A write still awaiting its reply may have landed; an accepted write means a
                // hand-back is owed.
                if (reach && unit.Flight is { Sent: true })
                {
                    _wait(unit.Row.ReplyWaitUs);
                    var reply = new byte[91];
                    if (unit.Io!.GetFeature(unit.Row.ReportId, reply)
                        && RazerDirectProtocol.Check(unit.Flight!.Request, reply) == RazerReply.Accepted
                        && (unit.Flight.Request[8] & 0x80) == 0)
                    {
                        unit.Written = true;
                    }
                }
                Abandon(unit);
                if (razerRunning || PeripheralOutputs.TakenByOpenRgb(unit.Path))
                    s_workers.HandedBack(unit.Listed.Key, unit.Run);
                if (reach && unit.Written && unit.HandBack.Length > 0)
                {
                    // The hand-back runs inline, one exchange at a time.
                    foreach (var ask in HandBack(work, unit))
                        Exchange(work, unit, ask);
                }
            }
            catch { /* a device that will not be written to is left where it is */ }
            finally { Shut(unit); }
        }

        // Units that slept still owe their hand-backs.
        if (!razerRunning)
        {
            foreach (var unit in work.Units.Values)
            {
                if (unit.Owed.Length > 0 && !PeripheralOutputs.TakenByOpenRgb(unit.Path)
                    && s_workers.MayReach(unit.Listed.Key, unit.Run))
                {
                    try { PayOnce(unit); }
                    catch { /* gone */ }
                }
            }
        }

        lock (_claimedGate)
        {
            // Only this run's records go; records of other runs stay.
            Volatile.Write(ref _claimed, Array.FindAll(_claimed, entry => !ReferenceEquals(entry.Run, work.Run)));
        }

        // A newer run that already holds the succession keeps its snapshot and maps.
        if (s_workers.Holds(work.Run))
        {
            _snapshot = DirectBackendSnapshot.NotScanned;
            foreach (var old in work.Maps)
                PeripheralLightMaps.Remove(old);
            work.Maps.Clear();
        }
    }

    /// <summary>
    /// Stops the worker, waits for it briefly, then writes every recorded
    /// hand-back directly until the deadline, unless Razer's software is
    /// running or OpenRGB has taken the device.
    /// </summary>
    public void ReleaseClaimedNow(long deadline)
    {
        var run = _run;
        if (run is not null)
            run.Stop = true;
        Wake();
        // Waits 0 to 250 ms: a deadline 100 ms away waits 100.
        int wait = (int)Math.Clamp(deadline - _ticks(), 0, 250);
        try { _thread?.Join(wait); }
        catch { /* Dispose finds it gone or will not wait either */ }

        (string Path, byte[][] Back, WorkerRun Run, string Key)[] entries;
        lock (_claimedGate)
        {
            // Taken and emptied under the lock, so each record is written at most once here.
            entries = _claimed;
            Volatile.Write(ref _claimed, []);
        }
        // Records are dropped unwritten while Razer's software runs.
        if (PeripheralOutputs.Presence.RazerSoftwareRunning)
            return;
        foreach (var (path, back, _, key) in entries)
        {
            if (PeripheralOutputs.TakenByOpenRgb(new OutputPath(OutputFamily.RazerUnit, key)))
                continue;
            foreach (var report in back)
            {
                long remaining = deadline - _ticks();
                if (remaining <= 0)
                    return;
                // Each report waits at most 25 ms for the guard and is sent without it if that
                // fails; its timeout is clamped to 1..OneShotMs of what is left.
                bool locked = _guard.Take((int)Math.Min(25, remaining));
                try
                {
                    _setFeatureOnce(path, report, (int)Math.Clamp(deadline - _ticks(), 1, OneShotMs));
                }
                catch { /* gave up on or was refused */ }
                finally
                {
                    if (locked)
                        _guard.Release();
                }
            }
        }
    }

    public void Dispose()
    {
        // Only the first Dispose runs.
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
            return;

        Stop();
        // Disposed after Stop; a late Wake swallows the disposed event.
        _wake.Dispose();
        if (_ownsGuard)
            (_guard as IDisposable)?.Dispose();
    }
}
