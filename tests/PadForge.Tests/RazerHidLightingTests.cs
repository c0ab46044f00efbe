/*
 * Drives a RazerArgbLighting session over two MemoryRazer interfaces: a control interface whose
 * reads answer brightness 0x80, and an ARGB interface sized for its packets. After a full orange
 * paint, HandBack is called, and only the control frames written after the paint are compared.
 * These must be one effect report rebuilt from the held effect, then one brightness write of 0x80
 * for each channel.
 */
using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Tests;

/// <summary>The Razer HID families that speak the feature-report link, over in-memory interfaces.</summary>
public sealed class RazerHidLightingTests
{
    [Fact]
    public void RazerArgbController_IsHandedBackTheEffectAndBrightnessItHeld()
    {
        // Keeps RazerGuard off its shared mutex during this test, so the session doesn't depend on
        // who else holds it.
        RazerGuard.KeepOffTheSharedMutexForTest();
        const ushort product = 0x0F1F;
        var control = new RazerDirectBackendTests.MemoryRazer { Path = "control", Brightness = 0x80 };
        var argb = new RazerDirectBackendTests.MemoryRazer { Path = "argb", FeatureReportLength = RazerArgbLighting.PacketLength };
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
        // Slicing from painted leaves the paint's own frames out of the comparison.
        Assert.Equal(expected, control.Frames()[painted..]);
    }
}
