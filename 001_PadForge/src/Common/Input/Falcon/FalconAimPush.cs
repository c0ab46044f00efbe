namespace PadForge.Common.Input.Falcon;

/// <summary>
/// The edge push: once the offset passes <see cref="EnterRadius"/> the stick is
/// latched into a continuous push in one cardinal direction, rising with travel
/// past the edge, until the offset falls back under <see cref="ExitRadius"/>
/// after at least <see cref="MinHoldMs"/>. The direction is locked at entry from
/// the offset's recent travel trail, or from the offset itself when the trail is
/// too short.
/// </summary>
internal sealed class FalconAimPush
{
    public bool InPush { get; private set; }

    // Entry and exit edges, with hysteresis between them.
    public const double EnterRadius = 0.81;
    /// <summary>
    /// The 0.05 gap between the enter and exit radii keeps the latch from chattering at the rim.
    /// </summary>
    public const double ExitRadius = 0.76;

    /// <summary>The push speed at the entry edge when no entry magnitude was captured.</summary>
    public const double SpeedBase = 0.64;

    /// <summary>Stick-unit ceiling of the push speed.</summary>
    public const double SpeedMax = 6.0;

    /// <summary>Emitted vertical speed relative to horizontal speed.</summary>
    public const double VerticalScale = 0.5;

    /// <summary>Cutoff of the offset trail the entry direction is read from.</summary>
    public const double EntrySmoothHz = 6.0;

    /// <summary>Minimum trail travel for the trail to pick the entry direction.</summary>
    public const double EntryMinTravel = 0.005;

    /// <summary>Minimum time in the push before it may release.</summary>
    public const double MinHoldMs = 150.0;

    private double _entryMag;                   // entry-tick push magnitude
    private double _heldMs;
    private double _dirY;
    private double _dirZ;
    private double _trailY;
    private double _trailZ;
    private bool _trailSeeded;

    public void Reset()
    {
        InPush = false;
        // The direction fields are left alone here. Every entry overwrites them before they are
        // read, and InPush gates them in between.
        _entryMag = _heldMs = 0.0;
        _trailSeeded = false;
    }

    /// <summary>
    /// Resolves the push. On activation the direction is snapshotted and held
    /// for the rest of the hold; returns whether the push is active, and
    /// <paramref name="outX"/>/<paramref name="outY"/> with its speeds when so.
    /// </summary>
    public bool Update(double offY, double offZ, double dt,
        ref double outX, ref double outY)
    {
        double radius = Math.Sqrt(offY * offY + offZ * offZ);

        double nx = 0.0, nz = 0.0;
        if (radius > 1e-6)
        {
            nx = offY / radius;
            nz = offZ / radius;
        }

        if (!_trailSeeded)
        {
            _trailY = offY;
            _trailZ = offZ;
            // Seeding with the first offset makes the first frame's trail travel read zero.
            _trailSeeded = true;
        }
        // The offset's recent travel: its distance from a low-passed trail,
        // rather than one frame's differential.
        double tdY = offY - _trailY;
        // These deltas are taken before the trail moves, so they measure travel against the
        // earlier smoothed offset.
        double tdZ = offZ - _trailZ;
        double ta = FalconMath.Alpha(EntrySmoothHz, dt);
        _trailY += ta * (offY - _trailY);
        _trailZ += ta * (offZ - _trailZ);

        // ── The latch ──
        if (InPush)
        {
            _heldMs += dt * 1000.0;
            // A dip under the exit radius before 150 ms of hold keeps the push latched.
            if (radius < ExitRadius && _heldMs >= MinHoldMs)
            {
                InPush = false;
                _entryMag = 0;   // consumed — a later re-entry must
                                 // start from the value passed in then.
            }
        }
        else if (radius >= EnterRadius)
        {
            // Entry must read outX/outY before they are cleared below. This is the only place the
            // values passed in are used.
            InPush = true;
            _heldMs = 0.0;
            // The entry magnitude is the stick speed passed in on the entry tick.
            _entryMag = Math.Sqrt(outX * outX + outY * outY);
            // The trail picks the direction only above a threshold; otherwise
            // the offset's own direction does.
            if (Math.Sqrt(tdY * tdY + tdZ * tdZ) > EntryMinTravel)
                Cardinal(tdY, tdZ);
            else
                Cardinal(nx, nz);
        }
        // Otherwise idle — held direction keeps its stale values, and
        // InPush=false gates the push out.

        outX = outY = 0.0;

        // If the offset collapses to the centre while still latched, the push reports true but
        // emits zero speed.
        if (!InPush || radius < 1e-6) return InPush;

        // Speed rises from the entry magnitude to SpeedMax with travel past the edge.
        double t = FalconMath.Clamp01((radius - EnterRadius) / (1.0 - EnterRadius));
        // The call in FalconAimFeel.Stick passes zeros, so that caller starts from SpeedBase.
        double playerSpeed = _entryMag > 0.01 ? _entryMag : SpeedBase;
        // With SpeedBase, a radius of 0.905 gives t = 0.5 and a speed of 0.64 + 0.5·5.36 = 3.32.
        // The Min caps an entry magnitude above SpeedMax.
        double speed = Math.Min(playerSpeed + t * (SpeedMax - playerSpeed), SpeedMax);

        outX = _dirY * speed;
        outY = _dirZ * speed * VerticalScale;

        return true;
    }

    /// <summary>Winner-take-all on whichever axis carries the larger magnitude.</summary>
    private void Cardinal(double vy, double vz)
    {
        // With >=, an exact diagonal locks to the horizontal axis.
        if (Math.Abs(vy) >= Math.Abs(vz))
        {
            _dirY = vy >= 0 ? 1 : -1;
            _dirZ = 0;
        }
        else
        {
            _dirY = 0;
            _dirZ = vz >= 0 ? 1 : -1;
        }
    }
}
