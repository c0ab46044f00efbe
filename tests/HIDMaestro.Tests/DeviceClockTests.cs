using System.Diagnostics;
using System.Runtime.CompilerServices;
using HIDMaestro.Internal;
using HIDMaestro.Internal.Usbip;

namespace HIDMaestro.Tests;

public class DeviceClockTests
{
    /// <summary>A host channel that takes every delivery at once and keeps what it was given.</summary>
    private sealed class RecordingChannel : IHostChannel
    {
        private readonly List<byte[]> _reports = new();
        private uint _ticket;

        public bool AcknowledgesDelivery => false;

        public uint Write(byte[] feature, int featureLength, byte[] report, int reportLength)
        {
            lock (_reports) _reports.Add(report[..reportLength]);
            return ++_ticket;
        }

        public bool Delivered(uint ticket, int waitMs) => true;

        public byte[][] Reports { get { lock (_reports) return [.. _reports]; } }
    }

    private static bool Within(int ms, Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            if (clock.ElapsedMilliseconds > ms) return false;
            Thread.Sleep(2);
        }
        return true;
    }

    [Fact]
    public void TheProtocolHostSendsItsBuiltReportToTheChannelOnItsClock()
    {
        ControllerProfile pad = ProtocolProfiles.Load(ProtocolProfiles.ClockedModel);
        CompiledProtocol protocol = CompiledProtocol.Compile(pad, null!)!;
        var channel = new RecordingChannel();
        using var host = new ProtocolHost(pad, protocol, 0, channel, new object());

        host.Start();

        // The report at rest: its id, then the state block the neutral pad lowers to.
        Assert.True(Within(2000, () => channel.Reports.Length >= 3), "the clock sent no report");
        Assert.Equal(new byte[] { 0x01, 0x80, 0x80, 0x00 }, channel.Reports[0]);
        host.OnState(new byte[] { 0x11, 0x22, 0x33 });
        Assert.True(Within(2000, () => channel.Reports[^1].SequenceEqual(new byte[] { 0x01, 0x11, 0x22, 0x33 })));

        // An output report the protocol answers: its reply goes to the channel too.
        int passedOn = host.OnOutput(new byte[] { 0x02, 0x55 }, 2, 200);
        Assert.Equal(2, passedOn);
        Assert.Contains(channel.Reports, r => r.SequenceEqual(new byte[] { 0x01, 0x55, 0x00, 0x00 }));
    }

    private struct CountingTick : IClockTick
    {
        public long PeriodTicks;
        public StrongBox<int> Ticks;
        public int ThrowOn;

        public long Period => PeriodTicks;
        public bool Running(out long origin) { origin = 1; return true; }
        public long NotBefore => 0;
        public void Tick(long now)
        {
            if (Interlocked.Increment(ref Ticks.Value) == ThrowOn) throw new InvalidOperationException("tick failed");
        }
        public void RunEnded() { }
    }

    [Fact]
    public void AClockKeepsTickingPastATickThatThrowsAndStopsWhenStopped()
    {
        var ticks = new StrongBox<int>();
        var clock = new DeviceClock<CountingTick>(new CountingTick
        {
            PeriodTicks = Stopwatch.Frequency / 500, Ticks = ticks, ThrowOn = 2,
        }, MissedTick.Drop, "test clock");

        clock.Start();

        Assert.True(Within(3000, () => Volatile.Read(ref ticks.Value) >= 6), "the clock stopped at the tick that threw");
        clock.Stop(2000);
        Assert.False(clock.Thread.IsAlive);
        int stopped = Volatile.Read(ref ticks.Value);
        Thread.Sleep(20);
        Assert.Equal(stopped, Volatile.Read(ref ticks.Value));
    }

    [Fact]
    public void ALateTickPlacesTheNextDueByTheMissedTickRule()
    {
        // Period 10, origin 0, now 47: the first due, and the next after a due of 20 paid late.
        Assert.Equal(10, DeviceClock<CountingTick>.FirstDue(MissedTick.Owe, 0, 47, 10));
        Assert.Equal(50, DeviceClock<CountingTick>.FirstDue(MissedTick.NextPoll, 0, 47, 10));
        Assert.Equal(0, DeviceClock<CountingTick>.FirstDue(MissedTick.Drop, 0, 47, 10));
        Assert.Equal(50, DeviceClock<CountingTick>.NextDue(MissedTick.Owe, 20, 47, 10));
        Assert.Equal(57, DeviceClock<CountingTick>.NextDue(MissedTick.Drop, 20, 47, 10));
        // A due still ahead is kept a period on, whatever the rule.
        Assert.Equal(30, DeviceClock<CountingTick>.NextDue(MissedTick.Drop, 20, 25, 10));
    }
}
