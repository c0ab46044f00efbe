using System;
using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

internal sealed partial class RazerDirectBackend
{
    /// <summary>
    /// One Razer unit's state, one pass to the next. Worker-only.
    /// </summary>
    private sealed class Unit
    {
        public DirectUnit Listed = null!;
        public RazerDirectRow Row = null!;
        public OutputPath Path;

        /// <summary>
        /// The run that found this unit.
        /// </summary>
        public WorkerRun Run = null!;

        /// <summary>
        /// Every present collection of the device, in rank order.
        /// </summary>
        public string[] Collections = null!;

        public bool Asleep;

        /// <summary>
        /// Refused every paint: given up on for this run.
        /// </summary>
        public bool Gone;
        /// <summary>
        /// No probe or claim before this tick.
        /// </summary>
        public long RetryAt;
        /// <summary>
        /// Set by a walk: a sleeping unit is asked once even when nothing lights it.
        /// </summary>
        public bool AskOnce;

        /// <summary>
        /// The transaction id the unit's writes use; 0 before it answered.
        /// </summary>
        public byte TransactionId;

        /// <summary>
        /// The id its reads are answered under where that differs from
        /// <see cref="TransactionId"/>, otherwise 0.
        /// </summary>
        public byte ProbeId;

        /// <summary>
        /// The probe's accepted reply, or null.
        /// </summary>
        public byte[]? ProbeReply;

        /// <summary>
        /// The collection that answered; null before it has on this presence.
        /// </summary>
        public string? Collection;

        /// <summary>
        /// Index into the row's probe ids, moved on after each failed probe while TransactionId is
        /// 0.
        /// </summary>
        public int NextId;

        /// <summary>
        /// 0 for the row's own paint, otherwise the 1-based index into
        /// <see cref="RazerDirectRow.Fallbacks"/>.
        /// </summary>
        public int Plan;

        /// <summary>
        /// Open only while a script needs it; Shut closes it and clears the claim state.
        /// </summary>
        public IHidReportChannel? Io;
        public string? IoPath;
        /// <summary>
        /// The claim is held on the open port; reset whenever the port is shut.
        /// </summary>
        public bool Claimed;

        /// <summary>
        /// A write of this claim was taken by the device, so the hand-back
        /// is owed when PadForge lets go.
        /// </summary>
        public bool Written;

        /// <summary>
        /// Rewrite the claim with the next paint.
        /// </summary>
        public bool Reassert;

        /// <summary>
        /// Once per unit, the note that its brightness is at zero.
        /// </summary>
        public bool DimNoted;

        /// <summary>
        /// The LED ids painted.
        /// </summary>
        public byte[] Leds = null!;

        /// <summary>
        /// The path <see cref="Owed"/> is put back on.
        /// </summary>
        public string? OwedPath;

        /// <summary>
        /// When the claim was written (reassert interval).
        /// </summary>
        public long ClaimedAt;

        /// <summary>
        /// When the last paint started.
        /// </summary>
        public long SentAt;

        /// <summary>
        /// When the last write went out; the laptop keep-alive counts from it.
        /// </summary>
        public long LastSentAt;

        /// <summary>
        /// When the wanted color last changed, for the held-effect settle.
        /// </summary>
        public long HeldSince;

        /// <summary>
        /// Whether anything lights the unit this pass.
        /// </summary>
        public bool Wants;

        /// <summary>The wanted color, 0xRRGGBB.</summary>
        public int Wanted;

        /// <summary>The wanted per-light colors, or null for one color.</summary>
        public int[]? WantedColors;

        /// <summary>
        /// The device-wide color painted along with per-light colors.
        /// </summary>
        public int WantedFill;

        /// <summary>The keys the wanted picture is drawn from.</summary>
        public KeyFrame? WantedKeys;

        /// <summary>
        /// The map WantedColors were rendered through, compared by reference in Showing.
        /// </summary>
        public LightMap? WantedMap;

        /// <summary>
        /// True once the keyboard layout read has been tried.
        /// </summary>
        public bool RegionRead;

        /// <summary>The per-light colors last painted, or null.</summary>
        public int[]? SentColors;

        /// <summary>
        /// The map and fill of the last per-light paint, set with SentColors.
        /// </summary>
        public LightMap? SentMap;

        public int SentFill;

        /// <summary>
        /// The unit's per-light table entry, if it has one.
        /// </summary>
        public RazerLightRow? Lights;

        /// <summary>
        /// The light map published for this unit.
        /// </summary>
        public LightMap? Map;

        /// <summary>
        /// The unit refused per-light paints and is painted one color.
        /// </summary>
        public bool NoLights;

        /// <summary>
        /// The receiver a paired unit is reached through, or null.
        /// </summary>
        public Unit? Receiver;

        /// <summary>
        /// The script the unit is in the middle of, or null.
        /// </summary>
        public IEnumerator<Ask>? Script;

        /// <summary>
        /// The exchange in progress; it can hold the guard across passes, so Abandon must release
        /// it.
        /// </summary>
        public Ask? Flight;

        /// <summary>
        /// Whether the unit is reached through a receiver.
        /// </summary>
        public bool Relayed => Receiver is not null;

        /// <summary>
        /// The rows linked to this light.
        /// </summary>
        public Guid[] Rows = [];

        /// <summary>
        /// The reports that restore the unit's own lighting when it lets go.
        /// </summary>
        public byte[][] HandBack = [];

        /// <summary>
        /// A hand-back kept from a unit that stopped answering, written when
        /// it answers again.
        /// </summary>
        public byte[][] Owed = [];

        /// <summary>
        /// The color last painted: 0xRRGGBB, -1 before this port has been
        /// painted.
        /// </summary>
        public int Rgb = -1;

        /// <summary>
        /// The color a held-effect unit is settling on, -1 for none.
        /// </summary>
        public int Held = -1;

        /// <summary>
        /// The keyboard layout read from the device.
        /// </summary>
        public KeyboardLayout Region = KeyboardLayout.AnsiQwerty;

        /// <summary>
        /// The product ids a receiver reported paired.
        /// </summary>
        public ushort[] Paired = [];
    }

    /// <summary>
    /// One run's working set, carried across its passes.
    /// </summary>
    private sealed class Work
    {
        /// <summary>
        /// The run this work belongs to.
        /// </summary>
        public readonly WorkerRun Run;

        public Work(WorkerRun run) => Run = run;

        /// <summary>
        /// Keyed by a unit's first collection path or its PairedKey, case-insensitively.
        /// </summary>
        public readonly Dictionary<string, Unit> Units
            = new(StringComparer.OrdinalIgnoreCase);

        public IReadOnlyList<HidCollectionInfo>? Present;
        /// <summary>
        /// Container per path; only successful lookups are kept, and Forget drops paths no longer
        /// seen.
        /// </summary>
        public readonly Dictionary<string, Guid> Containers = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Units that refused every paint this run, so they are not taken
        /// up again while their collection stays.
        /// </summary>
        public readonly HashSet<string> Refusing = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The devices each slot holds, asked once per pass.
        /// </summary>
        public readonly Dictionary<int, ISet<Guid>> OnSlot = [];

        /// <summary>
        /// Pairing lists the receivers answered this pass, applied by
        /// <see cref="ApplyPaired"/> once the serving is done.
        /// </summary>
        public readonly List<(Unit Unit, ushort[] Found)> PairedFound = [];

        /// <summary>
        /// Set by the first scan so the snapshot reports a scan was made.
        /// </summary>
        public bool Scanned;
        public bool Dirty;
        /// <summary>
        /// A failed handle asks the coordinator for a fresh walk at the end of the pass.
        /// </summary>
        public bool AskWalk;

        /// <summary>
        /// The wind-down is running: exchanges run inline.
        /// </summary>
        public bool Blocking;

        /// <summary>
        /// This pass's clock and the tick it wants to be run again at.
        /// </summary>
        public long Now;

        /// <summary>
        /// Only moves earlier within a pass, through Due.
        /// </summary>
        public long Next;

        /// <summary>
        /// When the container lookups that failed are tried again.
        /// </summary>
        public long ContainerRetryAt = long.MaxValue;

        /// <summary>
        /// Map publication state.
        /// </summary>
        public bool MapsDirty = true;
        /// <summary>
        /// -1 matches no maps version, so the first pass always syncs.
        /// </summary>
        public int MapsVersion = -1;
        public readonly HashSet<OutputPath> Maps = [];
    }

    /// <summary>
    /// One exchange with the device, possibly needing several sends. The
    /// guard claim travels with it between passes.
    /// </summary>
    private sealed class Ask
    {
        public readonly byte[] Request;
        public readonly int LockWaitMs;
        /// <summary>
        /// The report is sent even when the guard cannot be taken.
        /// </summary>
        public readonly bool EvenUnlocked;

        public Outcome Outcome;
        public byte[]? Reply;
        public bool WentUnlocked;
        /// <summary>
        /// Attempts made, counted against Attempts.
        /// </summary>
        public int Sends;
        public int HandleFaults;
        public int Refusals;

        /// <summary>
        /// Reads of a reply that was not ready yet.
        /// </summary>
        public int Rereads;

        /// <summary>
        /// The current attempt's write went out and its reply is awaited.
        /// </summary>
        public bool Sent;

        /// <summary>
        /// The attempt holds the guard.
        /// </summary>
        public bool Locked;

        /// <summary>
        /// Tick before which a staged exchange is not stepped.
        /// </summary>
        public long DueAt;

        public Ask(byte[] request, int lockWaitMs, bool evenUnlocked = false)
        {
            Request = request;
            LockWaitMs = lockWaitMs;
            EvenUnlocked = evenUnlocked;
        }
    }

    private enum Outcome
    {
        /// <summary>
        /// Outcome until the exchange settles.
        /// </summary>
        Pending,
        Accepted,
        NotSupported,
        Refused,
        Timeout,

        /// <summary>
        /// No usable reply within the attempts.
        /// </summary>
        Silent,

        /// <summary>
        /// The guard could not be taken within the wait.
        /// </summary>
        Busy,

        /// <summary>
        /// The handle kept failing.
        /// </summary>
        Dead,
    }
}
