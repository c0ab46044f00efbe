namespace PadForge.Common.Input.Falcon;

/// <summary>
/// The fixed-window finite difference shared by the joystick and aim profiles:
/// a ring of recent positions and time steps.
/// </summary>
internal sealed class FalconVelocityWindow
{
    /// <summary>Ring depth. The caller picks the physical lookback by how often it feeds this.</summary>
    public const int Samples = 6;

    private readonly double[] _pos = new double[Samples];
    private readonly double[] _dt = new double[Samples];
    private int _index;
    private bool _seeded;

    /// <summary>
    /// Pushes one sample and returns the average velocity over the full window and
    /// a shorter two-interval velocity. The average runs from the oldest sample in
    /// the ring to the newest, over the summed time steps.
    /// </summary>
    public void Push(double pos, double dt, out double average, out double shortTerm)
    {
        // A zero or negative step becomes 1 ms, so the sample still advances the ring with a
        // non-zero time.
        double step = dt > 0 ? dt : 0.001;

        if (!_seeded)
        {
            // Seed the whole window with the first sample, so a stick held
            // unmoving reads zero velocity from the start.
            for (int i = 0; i < Samples; i++)
            {
                _pos[i] = pos;
                _dt[i] = step;
            }
            _seeded = true;
        }

        _pos[_index] = pos;
        _dt[_index] = step;
        // After advancing, _index points at the oldest stored sample, which the next push
        // overwrites.
        _index = (_index + 1) % Samples;

        double oldest = _pos[_index];
        double total = 0;
        for (int i = 0; i < Samples; i++) if (i != _index) total += _dt[i];

        // Tiny positive steps are not floored, so the sum can still fall under 1e-4. The velocity
        // then reads zero instead of dividing by near zero.
        average = total > 1e-4 ? (pos - oldest) / total : 0.0;

        int recent = (_index + Samples - 3) % Samples;
        double shortDt = _dt[(_index + Samples - 1) % Samples] + _dt[(_index + Samples - 2) % Samples];
        shortTerm = shortDt > 1e-4 ? (pos - _pos[recent]) / shortDt : 0.0;
    }

    /// <summary>
    /// Only the flag is cleared. The next Push reseeds every slot, so old positions never reach the
    /// velocity, and leaving _index where it is does no harm.
    /// </summary>
    public void Reset() => _seeded = false;
}
