using System.Diagnostics;
using HIDMaestro.Internal.Programs;

namespace HIDMaestro.Internal;

/// <summary>
/// A stream's heartbeat, compiled once: the period, what bounds it, and what
/// keeps time between sends.
/// </summary>
internal sealed class StreamClock
{
    /// <summary>Ticks between sends when no register sets the period.</summary>
    public long PeriodTicks { get; }

    /// <summary>Ticks per unit of the registered period, 0 when nothing is registered.</summary>
    public double UnitTicks { get; }

    /// <summary>What bounds the stream, or null for none.</summary>
    public Condition? While { get; }

    /// <summary>True when the timestamp advances between sends instead of being held.</summary>
    public bool AdvanceTimestamps { get; }

    /// <summary>The index of the register holding the period, or -1. When it reads 0 the period is PeriodTicks.</summary>
    public int PeriodRegister { get; } = -1;

    /// <summary>True when the heartbeat has anything to read, so the register table turns on.</summary>
    public bool ReadsRegisters => While != null || PeriodRegister >= 0;

    private StreamClock(long period, int register, double unit, Condition? when, bool advance)
    {
        PeriodTicks = period;
        PeriodRegister = register;
        UnitTicks = unit;
        While = when;
        AdvanceTimestamps = advance;
    }

    /// <summary>
    /// Compiles the profile's stream section, or the extended report's idle interval when
    /// there is none; null when neither asks for a repeat. Throws when the section is invalid.
    /// </summary>
    public static StreamClock? Compile(ControllerProfile profile, RegisterTable registers)
    {
        // The extended report's idle interval applies only when there is no stream section;
        // setting both is rejected.
        var legacy = profile.ExtendedReport?.IdleFrameIntervalMs ?? 0;
        var s = profile.Stream;
        if (s is null)
        {
            if (legacy <= 0) return null;
            return new StreamClock(Ticks(legacy), -1, 0, null, false);
        }
        if (legacy > 0)
            throw new InvalidOperationException(
                $"Profile '{profile.Id}': stream and extendedReport.idleFrameIntervalMs " +
                "both set the idle repeat. Give one.");
        // The check is negated so NaN also fails the 0.125..60000 range.
        if (s.PeriodMs is not double p || !(p is >= 0.125 and <= 60000))
            throw new InvalidOperationException(Who(profile, "periodMs") +
                ": a period from 0.125 to 60000 ms.");
        int register = -1;
        double unit = 0;
        if (s.PeriodRegister is { } r)
        {
            register = registers.IndexOf(r.Name);
            if (register < 0) throw new InvalidOperationException(
                $"{Who(profile, "periodRegister.name")}: '{r.Name}' is not a register protocol.state declares.");
            // Negated so NaN, zero and negative units all fail; infinity is caught separately.
            if (!(r.UnitMs > 0) || double.IsInfinity(r.UnitMs))
                throw new InvalidOperationException($"{Who(profile, "periodRegister.unitMs")}: a unit above 0.");
            // Converts the unit to Stopwatch ticks; at 10 MHz a 1 ms unit gives 10000 ticks.
            unit = r.UnitMs * Stopwatch.Frequency / 1000.0;
        }
        Condition? when = null;
        if (s.While is not null)
            try { when = ConditionParser.Parse(s.While, registers, "$.stream.while"); }
            catch (FormException e) { throw new InvalidOperationException(e.ForProfile(profile.Id), e); }
        // A missing value holds the timestamp.
        bool advance = s.Timestamps switch
        {
            null or "hold" => false,
            "advance" => true,
            _ => throw new InvalidOperationException(
                $"{Who(profile, "timestamps")}: \"{s.Timestamps}\" is not one of hold, advance."),
        };
        return new StreamClock(Ticks(p), register, unit, when, advance);
    }

    private static long Ticks(double ms) =>
        Math.Max(1, (long)Math.Round(ms * Stopwatch.Frequency / 1000.0));

    /// <summary>
    /// Ticks between sends now: the register's value in its unit, clamped to 0.125 - 60000 ms,
    /// or PeriodTicks when no register is read or it reads 0.
    /// </summary>
    public long Period(uint[] registers)
    {
        if (PeriodRegister < 0 || registers is null) return PeriodTicks;
        // The register is read fresh on every call so a value stored since the last send takes
        // effect.
        uint ms = Volatile.Read(in registers[PeriodRegister]);
        // A register value of 0 falls back to PeriodTicks. Otherwise the value times the unit is
        // clamped; with a 1 ms unit at 10 MHz, value 8 gives 80000 ticks, and the bounds are 1250
        // and 600000000 ticks.
        return ms == 0 ? PeriodTicks : (long)Math.Clamp(ms * UnitTicks, Ticks(0.125), Ticks(60000));
    }

    /// <summary>
    /// Advances a timestamp counting at 3 MHz by the ticks elapsed since the last send.
    /// A zero stamp stays zero; a result that wraps onto zero becomes 1.
    /// </summary>
    public static uint Advance(uint stamp, long sinceTicks)
    {
        if (stamp == 0) return 0;
        long freq = Stopwatch.Frequency;
        // whole seconds first, then the remainder, which keeps the product in range.
        long us = sinceTicks / freq * 3000000 + (sinceTicks % freq) * 3000000 / freq;
        // The addition wraps modulo 2^32.
        uint next = stamp + (uint)us;
        return next == 0 ? 1u : next;
    }

    private static string Who(ControllerProfile profile, string key) => $"Profile '{profile.Id}': stream.{key}";
}

/// <summary>
/// The heartbeat a stream writer beats to: it runs while the stream's condition holds,
/// and the next send falls a period after the last one.
/// </summary>
internal struct StreamTick : IClockTick
{
    private readonly StreamClock _stream;
    private readonly uint[] _registers;
    private readonly Action _repeat;
    private readonly Func<long> _lastFrame;

    public StreamTick(StreamClock stream, uint[] registers, Action repeat, Func<long> lastFrame)
        => (_stream, _registers, _repeat, _lastFrame) = (stream, registers, repeat, lastFrame);

    public bool Running(out long origin)
    {
        origin = 0;
        // With a condition but no register table, the stream never runs.
        return _stream.While is null || (_registers is not null && _stream.While.Holds(_registers));
    }

    /// <summary>Recomputed per wait: a register moves between sends.</summary>
    public long Period => _stream.Period(_registers);

    /// <summary>A period after the last send, or 0 before any send.</summary>
    public long NotBefore
    {
        get
        {
            long last = _lastFrame();
            return last == 0 ? 0 : last + Period;
        }
    }

    /// <summary>
    /// The due time is unused; each tick sends one repeat.
    /// </summary>
    public void Tick(long due) => _repeat();

    public void RunEnded() { }
}

/// <summary>
/// A fixed grid with no bounds: the given period from the given origin, always running.
/// </summary>
internal readonly struct StreamGridTick : IClockTick
{
    private readonly long _period;
    private readonly long _origin;
    private readonly Action _send;

    public StreamGridTick(long period, long origin, Action send)
        => (_period, _origin, _send) = (period, origin, send);

    public bool Running(out long origin)
    {
        // Always running, on a fixed period from a fixed origin.
        origin = _origin;
        return true;
    }

    public long Period => _period;

    public long NotBefore => 0;

    public void Tick(long due) => _send();

    public void RunEnded() { }
}
