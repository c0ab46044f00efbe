using HIDMaestro;
using HIDMaestro.Device;
using PadForge.Common.Input;
using PadForge.Common.Input.WinUsbKeyboards;

namespace PadForge.Tests;

/// <summary>
/// The keyboard/mouse HID output: a pad's pressed key lanes are packed into the virtual
/// keyboard's reports and reach its HIDMaestro controller (on the stand-in device host), and the
/// host's LED reports come back.
/// </summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class KbmHidPadTests : IDisposable
{
    private const int VkLeftShift = 0xA0, VkA = 0x41, VkB = 0x42;

    private readonly HMProfile _profile = HMProfile.FromCatalog("keyboard")!;
    private readonly StandInDevice _device;
    private readonly KbmHidKeyboard _keyboard;

    public KbmHidPadTests()
    {
        StandInHost.Install();
        var controller = HMController.Create(_profile);
        _device = StandInHost.Devices.Last(d => d.Profile.Id == _profile.Id && !d.Removed);
        _keyboard = new KbmHidKeyboard(new HMControllerSink(controller), KbmDeviceCaps.For(_profile), _profile.Id, 0);
    }

    public void Dispose()
    {
        _keyboard.Dispose();
        StandInHost.Uninstall();
    }

    /// <summary>Sets the bits of these lanes in the four 64-lane words and submits them.</summary>
    private void Hold(params int[] lanes)
    {
        var words = new ulong[4];
        foreach (int lane in lanes) words[lane / 64] |= 1UL << (lane % 64);
        _keyboard.Submit(words[0], words[1], words[2], words[3]);
    }

    /// <summary>Waits for the sender thread to deliver this keyboard report (id, modifiers, reserved, keys).</summary>
    private void AwaitReport(params byte[] report)
    {
        var expected = new byte[9];
        report.CopyTo(expected, 0);
        var until = DateTime.UtcNow.AddSeconds(5);
        while (!_device.InputReports.Any(r => r.SequenceEqual(expected)))
        {
            Assert.True(DateTime.UtcNow < until,
                $"never received {Convert.ToHexString(expected)}; got {string.Join(" ", _device.InputReports.Select(Convert.ToHexString))}");
            Thread.Sleep(10);
        }
    }

    [Fact]
    public void HeldLanesReachTheControllerAndTheHostsLedsComeBack()
    {
        // Left Shift goes out as modifier bit 1, A as usage 0x04 in the first key slot.
        Hold(VkLeftShift, VkA);
        AwaitReport(0x01, 0x02, 0x00, 0x04);
        Hold();
        AwaitReport(0x01);

        Assert.Null(_keyboard.Leds);
        // The host turns Caps Lock on through output report 1.
        _device.SendOutput(0x01, [0x02]);
        Assert.Equal(HMKeyboardLeds.CapsLock, _keyboard.Leds);
    }

    [Fact]
    public void TheSentReportReadsBackThroughTheProfilesDescriptor()
    {
        Hold(VkLeftShift, VkA);
        AwaitReport(0x01, 0x02, 0x00, 0x04);
        var report = _device.InputReports.Last(r => r[1] == 0x02);

        // The keyboard's own descriptor, as a taken-over keyboard's channel parses it.
        var layout = HidKeyboardReports.Parse(_profile.GetDescriptorBytes())!;
        Assert.True(layout.UsesReportIds);
        Assert.Equal(report.Length, layout.LongestInputReport);
        var held = new List<uint>();
        foreach (var field in layout.Fields.Where(f => f.ReportId == report[0]))
            for (int i = 0; i < field.Count; i++)
            {
                int value = HidKeyboardReports.Extract(report.AsSpan(1), field.BitOffset + i * field.Size, field.Size, field.LogicalMinimum < 0);
                if (field.IsVariable) { if (value != 0) held.Add(field.Usages[i]); }
                else if (value > 0) held.Add(field.Usages[value - field.LogicalMinimum]);
            }
        Assert.Equal([0x0007_00E1u, 0x0007_0004u], held);
    }

    [Fact]
    public void TwoLanesOnOneKeyHoldItUntilBothRelease()
    {
        // VK_SHIFT (0x10) and VK_LSHIFT (0xA0) both resolve to Left Shift.
        var shift = KbmHidKeyMap.Resolve(0x10);
        Assert.Equal(KbmHidKeyMap.Resolve(VkLeftShift), shift);

        Hold(0x10, VkLeftShift, VkB);
        AwaitReport(0x01, 0x02, 0x00, 0x05);
        // Releasing one of the two Shift lanes keeps Shift held; only B's release is a change.
        Hold(VkLeftShift);
        AwaitReport(0x01, 0x02);
        Assert.DoesNotContain(_device.InputReports, r => r[1] == 0x00 && r[3] == 0x05);
        Hold();
        AwaitReport(0x01);
    }

    [Fact]
    public void KeysBeyondTheArraySlotsWaitForAnEarlierRelease()
    {
        var caps = KbmDeviceCaps.For(_profile);
        Assert.Equal(6, caps.KeyArraySlots);
        // Seven letters A-G: the first six in press order fill the slots, G waits.
        int[] letters = Enumerable.Range(VkA, 7).ToArray();
        Hold(letters);
        AwaitReport(0x01, 0x00, 0x00, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09);
        Assert.DoesNotContain(_device.InputReports, r => r.Skip(3).Contains((byte)0x0A));
        // Releasing A frees a slot for G.
        Hold(letters[1..]);
        AwaitReport(0x01, 0x00, 0x00, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A);
    }

    [Fact]
    public void ASharedSinkRemovesTheDeviceOnlyWhenItsLastUserDisposes()
    {
        var controller = HMController.Create(_profile);
        var device = StandInHost.Devices.Last(d => d.Profile.Id == _profile.Id && !d.Removed);
        var shared = new SharedKbmHidSink(new HMControllerSink(controller), 2);
        var keyboard = new KbmHidKeyboard(shared, KbmDeviceCaps.For(_profile), _profile.Id, 1);
        var mouse = new KbmHidMouse(shared, KbmDeviceCaps.For(_profile), _profile.Id, 1);

        keyboard.Dispose();
        Assert.False(device.Removed);
        mouse.Dispose();
        Assert.True(device.Removed);
    }
}
