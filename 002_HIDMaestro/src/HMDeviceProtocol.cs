using HIDMaestro.Internal.Usbip;

namespace HIDMaestro;

/// <summary>
/// The device's declared protocol, observed: profile-declared states and registers, packet
/// counters and polling intervals.
/// </summary>
public sealed class HMDeviceProtocol
{
    private readonly ProtocolEngine _engine;

    internal HMDeviceProtocol(ProtocolEngine engine)
    {
        _engine = engine;
    }

    /// <summary>Profile-declared state names, in declaration order.</summary>
    public IReadOnlyList<string> StateNames => _engine.Protocol.StateNames;

    /// <summary>Current value of a declared state; throws on an undeclared name.</summary>
    public bool GetState(string name)
    {
        int i = Array.IndexOf(_engine.Protocol.StateNames, name);
        if (i < 0)
            throw new ArgumentException(
                $"'{name}' is not a state of this device: {string.Join(", ", _engine.Protocol.StateNames)}.",
                nameof(name));
        return _engine.GetState(i);
    }

    /// <summary>Value of a declared register; throws on an undeclared name.</summary>
    public uint GetRegister(string name)
    {
        int i = Array.IndexOf(_engine.Protocol.StateNames, name);
        if (i < 0)
            throw new ArgumentException(
                $"'{name}' is not a register of this device: {string.Join(", ", _engine.Protocol.StateNames)}.",
                nameof(name));
        return _engine.GetRegister(i);
    }

    /// <summary>Profile-declared packet counter names, in declaration order.</summary>
    public IReadOnlyList<string> CounterNames => _engine.Protocol.Model.CounterNames;

    /// <summary>Current value of a packet counter; throws on an undeclared name.</summary>
    public uint GetCounter(string name)
    {
        int i = Array.IndexOf(_engine.Protocol.Model.CounterNames, name);
        if (i < 0)
            throw new ArgumentException(
                $"'{name}' is not a counter of this device: {string.Join(", ", _engine.Protocol.Model.CounterNames)}.",
                nameof(name));
        return _engine.GetCounter(i);
    }

    /// <summary>The protocol's descriptor poll interval.</summary>
    public TimeSpan DescriptorPollInterval => TimeSpan.FromTicks(_engine.Protocol.DescriptorPollMicros * 10L);

    /// <summary>
    /// Interval at which the host polls the device's input endpoint. Setting it throws when the
    /// device builds its reports on its own clock or names no input endpoint, and only accepts
    /// the intervals Windows uses for the device's bus speed.
    /// </summary>
    public TimeSpan HostPollInterval
    {
        get => TimeSpan.FromTicks(_engine.HostPollMicros * 10L);
        set
        {
            var protocol = _engine.Protocol;
            // A device on its own clock sends at ClockPeriodMs whatever the host polls, so an
            // interval would have no effect.
            if (protocol.BuildsReports)
                throw new InvalidOperationException(
                    $"This device builds its reports and sends them every {protocol.ClockPeriodMs} ms on its own clock (protocol.input.clock.periodMs), whatever the host polls.");
            if (protocol.InputEndpoint == 0)
                throw new InvalidOperationException(
                    "This device's protocol names no input endpoint: its reports go out as the host reads them, with no clock of the protocol's.");
            long us = value.Ticks / 10;
            // Only whole microseconds are accepted, because the engine stores the interval in
            // microseconds.
            bool fractional = value.Ticks % 10 != 0;
            uint speed = _engine.Protocol.Speed;
            // USB speed codes: 1 low, 2 full, 3 and above high.
            bool legal =
                !fractional && (speed >= 3 ? IsPowerOfTwoTimes(us, 125, 1, 32) :
                speed == 1 ? IsPowerOfTwoTimes(us, 1000, 8, 32) :
                IsPowerOfTwoTimes(us, 1000, 1, 32));
            if (!legal)
                throw new ArgumentOutOfRangeException(nameof(value), value, speed >= 3
                    ? "Windows polls a high-speed device every 125, 250 or 500 microseconds or 1, 2 or 4 ms."
                    : speed == 1
                        ? "Windows polls a low-speed device every 8, 16 or 32 ms."
                        : "Windows polls a full-speed device every 1, 2, 4, 8, 16 or 32 ms.");
            // The largest legal value is 32,000 µs, so the cast to int cannot overflow.
            _engine.HostPollMicros = (int)us;
        }
    }

    // True when value is unit times a power of two between minMultiple and maxMultiple.
    private static bool IsPowerOfTwoTimes(long value, long unit, long minMultiple, long maxMultiple)
    {
        // Rejecting zero and negative values first keeps n at 1 or more. The n & (n - 1) test is
        // then true only for powers of two.
        if (value <= 0 || value % unit != 0)
            return false;
        long n = value / unit;
        return n >= minMultiple && n <= maxMultiple && (n & (n - 1)) == 0;
    }
}
