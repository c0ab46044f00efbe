using System;
using System.Collections.Generic;
using PadForge.Common.Input;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The executor's consumer for one backend: the driving rows setting it present.
/// Capabilities are polled while it's started.
/// </summary>
internal interface IDirectUnitBackend : IDisposable
{
    OutputFamily Family { get; }
    DirectBackendSnapshot Snapshot { get; }
    event Action SnapshotChanged;
    /// <summary>The backend asks the executor for a rescan without waiting for an
    /// unrelated event.</summary>
    event Action RescanRequested;

    void Start();
    void Stop();   // releases claimed hardware; the backend remains disposable
    void Rescan(IReadOnlyList<HidCollectionInfo> present);
    // serve-path guards the executor raises the instant they change; ReleaseClaimedNow
    // also takes the claims the backend still holds.
    void SignalStop();
    void ReleaseClaimedNow(long deadline);

    /// <summary>
    /// Returns at once unless the backend supplies its own.
    /// </summary>
    public void WaitForSilence(int waitMs)
    {
    }
}

/// <summary>
/// One backend's reading, tagged with the platform it ran: which platform the
/// vendor's program could not tell us about is the executor's to distribute, not
/// the backend's to declare.
/// </summary>
internal sealed class DirectBackendSnapshot
{
    /// <summary>
    /// Scanned false separates a backend not yet read from one whose scan found nothing.
    /// </summary>
    public static readonly DirectBackendSnapshot NotScanned = new(Array.Empty<DirectUnit>(), false);

    public IReadOnlyList<DirectUnit> Units { get; }
    public bool Scanned { get; }

    /// <summary>This platform's answer rode in on another's reply and said nothing,
    /// because that platform's program was not running either. Distinct from a
    /// silent miss this platform answered itself - a device the driver cannot open
    /// while the program holds it.</summary>
    public bool ProgramUnanswered { get; init; }

    public DirectBackendSnapshot(IReadOnlyList<DirectUnit> units, bool scanned = true)
    {
        // A null list becomes empty, so Units is never null.
        Units = units ?? Array.Empty<DirectUnit>();
        Scanned = scanned;
    }
}

/// <summary>
/// The units a reconcile pass found, and the outputs it could place on the
/// executor host.
/// </summary>
internal sealed class DirectSnapshot
{
    /// <summary>No pass has settled: joiners do not place, and the executor holds
    /// its last distribution rather than parking the devices again.</summary>
    public static readonly DirectSnapshot Empty = new(Array.Empty<DirectUnit>(),
        Array.Empty<OutputFamily>(), false);

    public IReadOnlyList<DirectUnit> Units { get; }
    public IReadOnlyList<OutputFamily> Families { get; }
    public bool Scanned { get; }

    /// <summary>The families whose backend says their program runs and does not answer
    /// (<see cref="DirectBackendSnapshot.ProgramUnanswered"/>).</summary>
    public IReadOnlyList<OutputFamily> Unanswered { get; init; } = Array.Empty<OutputFamily>();

    public DirectSnapshot(IReadOnlyList<DirectUnit> units, IReadOnlyList<OutputFamily> families,
        bool scanned = true)
    {
        Units = units ?? Array.Empty<DirectUnit>();
        Families = families ?? Array.Empty<OutputFamily>();
        Scanned = scanned;
    }

    /// <summary>
    /// Returns the first unit whose family and key both match, or null.
    /// </summary>
    public DirectUnit Find(OutputPath path)
    {
        foreach (var unit in Units)
            if (unit.Family == path.Family && unit.Key == path.Key) return unit;
        return null;
    }

    /// <summary>Equal readings compare family for family and unit for unit.</summary>
    public bool SameAs(DirectSnapshot other)
    {
        // Families compare in order, so the same set in another order is a different reading.
        if (other == null || other.Scanned != Scanned || other.Families.Count != Families.Count
            || !other.Unanswered.SequenceEqual(Unanswered))
            return false;
        for (var i = 0; i < Families.Count; i++)
            if (other.Families[i] != Families[i]) return false;
        return SameUnits(other.Units, Units);
    }

    internal static bool SameUnits(IReadOnlyList<DirectUnit> a, IReadOnlyList<DirectUnit> b)
    {
        if (ReferenceEquals(a, b)) return true;
        if (a == null || b == null || a.Count != b.Count) return false;
        // Units compare by position with Equals, so a reorder counts as a change. Two nulls are
        // equal through the reference check.
        for (var i = 0; i < a.Count; i++)
            if (!Equals(a[i], b[i])) return false;
        return true;
    }
}
