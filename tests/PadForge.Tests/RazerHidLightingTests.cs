using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Tests;

/// <summary>The Razer HID families that speak the feature-report link, over in-memory interfaces.</summary>
public sealed class RazerHidLightingTests
{
    /// <summary>
    /// A Razer control interface in memory: every feature read answers the last write marked done,
    /// a stored-effect read (0x0F 0x82) with static green and a brightness read (0x0F 0x84) with 0x80.
    /// </summary>
    private sealed class MemoryControl : IHidReportChannel
    {
        private readonly List<byte[]> _written = new();
        private byte[]? _last;

        public string Path { get; init; } = "";
        public bool FeatureOnly => true;
        public int InputReportLength => 0;
        public int OutputReportLength => 0;
        public int FeatureReportLength { get; init; } = 91;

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
                _last.AsSpan(0, Math.Min(_last.Length, buffer.Length)).CopyTo(buffer);
                buffer[RazerDirectProtocol.StatusAt] = RazerDirectProtocol.StatusSuccess;
                int at = RazerDirectProtocol.ArgumentsAt;
                if (_last[RazerDirectProtocol.ClassAt] == 0x0F && _last[RazerDirectProtocol.CommandAt] == 0x82)
                    new byte[] { 0x01, 0x00, 0x00, 0x01, 0x00, 0xFF, 0x00 }.CopyTo(buffer, at + 2);
                else if (_last[RazerDirectProtocol.ClassAt] == 0x0F && _last[RazerDirectProtocol.CommandAt] == 0x84)
                    buffer[at + 2] = 0x80;
                return true;
            }
        }

        public bool WriteOutput(byte[] report, int timeoutMs = 1000) => false;
        public int ReadInput(byte[] buffer, int timeoutMs) => 0;
        public void Dispose() { }
        public byte[][] Frames() { lock (_written) return _written.ToArray(); }
    }

    [Fact]
    public void RazerArgbController_IsHandedBackTheEffectAndBrightnessItHeld()
    {
        RazerGuard.KeepOffTheSharedMutexForTest();
        const ushort product = 0x0F1F;
        var control = new MemoryControl { Path = "control" };
        var argb = new MemoryControl { Path = "argb", FeatureReportLength = RazerArgbLighting.PacketLength };
        var model = RazerArgbLighting.Instance.Model("Razer Chroma Addressable RGB Controller", product, 0xFF00);
        var session = model.BeginWith!(control, new IHidReportChannel[] { argb }, _ => { });
        Assert.NotNull(session);

        var colors = new int[model.Map.Lights.Count];
        Array.Fill(colors, 0xFF8000);
        Assert.Equal(HidLightingPaint.Sent, session.Paint(control, _ => { }, model.Map.Lights, colors));
        int painted = control.Frames().Length;
        Assert.True(session.HandBack(control, _ => { }));

        byte transaction = RazerHidTable.Device(product)!.TransactionId;
        var expected = new List<byte[]>
        {
            RazerDirectProtocol.ExtendedEffect(transaction, RazerArgbLighting.EffectLed, 0x01, 0x00, 0x00, new byte[] { 0x00, 0xFF, 0x00 }),
        };
        for (int c = 0; c < RazerArgbLighting.Channels; c++)
            expected.Add(RazerArgbLighting.BrightnessWrite(transaction, (byte)(RazerArgbLighting.FirstChannelLed + c), 0x80));
        Assert.Equal(expected, control.Frames()[painted..]);
    }
}
