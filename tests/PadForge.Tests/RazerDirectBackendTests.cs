using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;

namespace PadForge.Tests;

/// <summary>The Razer direct backend over an in-memory Razer mouse.</summary>
[Collection("PeripheralOutputs")]
public sealed class RazerDirectBackendTests
{
    /// <summary>A Razer device in memory: each feature write is answered with its own report marked done.</summary>
    private sealed class MemoryRazer : IHidReportChannel
    {
        private readonly List<byte[]> _written = new();
        private byte[]? _last;

        public string Path { get; init; } = "";
        public bool FeatureOnly => true;
        public int InputReportLength => 0;
        public int OutputReportLength => 0;
        public int FeatureReportLength => 91;

        public bool SetFeature(byte[] report)
        {
            lock (_written) { _written.Add((byte[])report.Clone()); _last = (byte[])report.Clone(); }
            return true;
        }

        public bool GetFeature(byte reportId, byte[] buffer)
        {
            lock (_written)
            {
                if (_last is null) return false;
                _last.CopyTo(buffer, 0);
                buffer[RazerDirectProtocol.StatusAt] = RazerDirectProtocol.StatusSuccess;
                buffer[11] = 0xFF;
                return true;
            }
        }

        public bool WriteOutput(byte[] report, int timeoutMs = 1000) => false;
        public int ReadInput(byte[] buffer, int timeoutMs) => 0;
        public void Dispose() { }
        public byte[][] Frames() { lock (_written) return _written.ToArray(); }
    }

    private sealed class OpenGuard : IRazerGuard
    {
        public bool Take(int waitMs) => true;
        public void Release() { }
        public void Dispose() { }
    }

    private static bool WaitFor(Func<bool> done, int ms = 5000)
    {
        var until = Environment.TickCount64 + ms;
        while (!done())
        {
            if (Environment.TickCount64 > until) return false;
            Thread.Sleep(5);
        }
        return true;
    }

    [Fact]
    public void Razer_IsProbed_AndGetsItsColourFrame()
    {
        PeripheralOutputs.ResetForTest();
        LearnedKeyMaps.ResetForTest();
        const string path = @"\\?\hid#vid_1532&pid_0067&mi_00&col02#7&1a2b3c4d&0&0001#{4d1e55b2-f16f-11cf-88cb-001111000030}";
        var collection = new HidCollectionInfo
        {
            Path = path, VendorId = 0x1532, ProductId = 0x0067, UsagePage = 0x0001, Usage = 0x02,
            InterfaceNumber = 0, FeatureReportLength = 91,
        };
        var device = new MemoryRazer { Path = path };
        var row = Guid.NewGuid();
        PeripheralOutputs.SetLinks(new LinkTable(new[]
        {
            new DeviceLinks { Device = row, Lighting = new[] { new OutputPath(OutputFamily.RazerUnit, path) } },
        }));
        PeripheralOutputs.SetLight(row, new PeripheralOutputs.RowLight(0xFF8000));
        var container = Guid.NewGuid();
        var backend = new RazerDirectBackend(open: p => p == path ? device : null, containerOf: _ => container,
            wait: _ => Thread.Sleep(1), guard: new OpenGuard(), setFeatureOnce: (_, _, _) => false,
            devicesOnSlot: _ => new HashSet<Guid>(), slotNumber: s => s + 1, idleTickMs: 10);
        var probe = RazerDirectProtocol.ProbeRead(RazerDirectTable.Find(0x0067)!, 0x1F)!;
        var frame = RazerDirectProtocol.Paint(RazerDirectTable.Find(0x0067)!, 0x1F, new byte[] { 0 }, 0xFF8000)[0];
        try
        {
            backend.Start();
            backend.Rescan(new[] { collection });
            Assert.True(WaitFor(() => device.Frames().Any(f => f.SequenceEqual(frame))), "colour frame");
            var frames = device.Frames();
            Assert.True(Array.FindIndex(frames, f => f.SequenceEqual(probe)) < Array.FindIndex(frames, f => f.SequenceEqual(frame)), "probed first");
            Assert.True(WaitFor(() => backend.Snapshot.Units.Any(u => u.ProductId == 0x0067)), "listed");
        }
        finally { backend.Stop(); PeripheralOutputs.ResetForTest(); }
    }
}
