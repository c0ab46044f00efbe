/*
 * Drives a lighting family through HidLightingBackend against an in-memory output channel and
 * checks the exact reports written to it. The first test puts a link table and a row colour into
 * the static PeripheralOutputs. It then starts the backend with open and query delegates that hand
 * back the memory channel, and rescans one collection. It waits for the take report to come before
 * the colour report, and for the release report to be the last one after Stop. The second test
 * calls a Session directly with a channel that refuses every write, and checks that nothing is
 * owed afterwards.
 */
using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;

namespace PadForge.Tests;

/// <summary>A Corsair family painting through the HID lighting backend over an in-memory headset.</summary>
[Collection("PeripheralOutputs")]
public sealed class CorsairTests
{
    /// <summary>A HID collection in memory that records every output report, or refuses them all.</summary>
    private sealed class MemoryChannel : IHidReportChannel
    {
        /// <summary>
        /// Locked on both sides so that Frames can be read while writes are still arriving.
        /// </summary>
        private readonly List<byte[]> _written = new();
        /// <summary>
        /// When set, WriteOutput returns false and records nothing, so a test can see how a family
        /// behaves after a refused write.
        /// </summary>
        public bool Refuses;

        public string Path { get; init; } = "";
        public bool FeatureOnly => false;
        public int InputReportLength => 0;
        public int OutputReportLength => 20;
        public int FeatureReportLength => 0;

        public bool SetFeature(byte[] report) => false;
        public bool GetFeature(byte reportId, byte[] buffer) => false;

        public bool WriteOutput(byte[] report, int timeoutMs = 1000)
        {
            if (Refuses) return false;
            // The report is cloned so a caller that reuses its buffer cannot change what was
            // recorded.
            lock (_written) _written.Add((byte[])report.Clone());
            return true;
        }

        public int ReadInput(byte[] buffer, int timeoutMs) => 0;
        public void Dispose() { }

        /// <summary>
        /// Returns a snapshot; writes that come later do not appear in the returned array.
        /// </summary>
        public byte[][] Frames() { lock (_written) return _written.ToArray(); }
    }

    private static bool WaitFor(Func<bool> done, int ms = 5000) => TouchSenseTests.WaitFor(done, ms);

    [Fact]
    public void CorsairVoid_TakesTheLights_PaintsBothZones_AndGivesThemBackOnStop()
    {
        // Both static registries are cleared first, because PeripheralOutputs is shared by every
        // test in the collection.
        PeripheralOutputs.ResetForTest();
        LearnedKeyMaps.ResetForTest();
        const string path = @"\\?\hid#vid_1b1c&pid_0a17&mi_03&col02#8&2b3c4d5e&0&0001#{4d1e55b2-f16f-11cf-88cb-001111000030}";
        var collection = new HidCollectionInfo
        {
            Path = path, VendorId = 0x1B1C, ProductId = 0x0A17, UsagePage = 0xFFC5, Usage = 0x01,
            InterfaceNumber = 3, OutputReportLength = 20,
        };
        var device = new MemoryChannel { Path = path };
        var row = Guid.NewGuid();
        PeripheralOutputs.SetLinks(new LinkTable(new[]
        {
            new DeviceLinks { Device = row, Lighting = new[] { new OutputPath(OutputFamily.HidLightingUnit, path) } },
        }));
        // Gives the linked row a single colour; the backend must turn it into the colour frame
        // asserted below.
        PeripheralOutputs.SetLight(row, new PeripheralOutputs.RowLight(0xFF8000));

        // Only the exact path opens or queries the memory channel, and every other path gets null.
        // The one-shot writes fail, and waits are capped at 5 ms so the idle loop turns quickly.
        var backend = new HidLightingBackend(new IHidLightingFamily[] { CorsairVoidLighting.Instance },
            open: p => p == path ? device : null, containerOf: _ => Guid.Empty, ticks: null,
            setFeatureOnce: (_, _, _) => false, writeOutputOnce: (_, _, _) => false,
            wait: ms => Thread.Sleep(Math.Min(ms, 5)), idleTickMs: 10, query: p => p == path ? device : null);
        var take = new byte[] { 200, 1, 0 };
        var colors = new byte[] { 203, 6, 28, 0xFF, 22, 0x80, 23, 0x00, 29, 0xFF, 24, 0x80, 25, 0x00, 0, 0, 0, 0, 0, 0 };
        try
        {
            backend.Start();
            backend.Rescan(new[] { collection });
            Assert.True(WaitFor(() => device.Frames().Any(f => f.SequenceEqual(colors))), "colour frame");
            var frames = device.Frames();
            // The take report must appear before the first colour frame, not merely somewhere in
            // the log.
            int first = Array.FindIndex(frames, f => f.SequenceEqual(colors));
            Assert.Contains(frames.Take(first), f => f.SequenceEqual(take));
        }
        finally { backend.Stop(); }

        // Checked after the finally block, so Stop has run; the very last report must be the
        // release frame.
        Assert.True(WaitFor(() => device.Frames()[^1].SequenceEqual(new byte[] { 200, 0, 0 })), "hand back");
        PeripheralOutputs.ResetForTest();
    }

    [Fact]
    public void CorsairVoidSession_ARefusedTakeSendsNoColour_AndOwesNothing()
    {
        var refused = new MemoryChannel { Refuses = true };
        var session = new CorsairVoidLighting.Session(() => 0);
        var lights = CorsairVoidLighting.Lights();

        // A refused take makes Paint report Failed and leaves CrashFrames empty, so nothing is
        // queued to restore the device.
        Assert.Equal(HidLightingPaint.Failed, session.Paint(refused, null, lights, new[] { 0x112233, 0x445566 }));
        Assert.Empty(session.CrashFrames);

        var device = new MemoryChannel();
        // HandBack on a working channel succeeds but writes nothing, because the lights were never
        // taken.
        Assert.True(session.HandBack(device, null));
        Assert.Empty(device.Frames());
    }
}
