using System.Collections.Concurrent;
using PadForge.Common.Input.WinUsbKeyboards;

namespace PadForge.Tests;

/// <summary>
/// A taken-over mouse read over WinUSB: its channel opens from the configuration and report
/// descriptors the device hands over, reads the wheel's resolution multiplier, and decodes its
/// input reports by that descriptor.
/// </summary>
public sealed class WinUsbKeyboardTests
{
    // Report 1: buttons 1-3 and 5 bits of padding, relative X and Y, then (inside a logical
    // collection that also holds the feature) a relative wheel. Feature report 2: a 2-bit
    // resolution multiplier, logical 0..1 over physical 1..8, and 6 bits of padding.
    private static readonly byte[] MouseDescriptor =
    [
        0x05, 0x01, 0x09, 0x02, 0xA1, 0x01, 0x09, 0x01, 0xA1, 0x00,
        0x85, 0x01, 0x05, 0x09, 0x19, 0x01, 0x29, 0x03, 0x15, 0x00, 0x25, 0x01, 0x75, 0x01, 0x95, 0x03, 0x81, 0x02,
        0x75, 0x05, 0x95, 0x01, 0x81, 0x03,
        0x05, 0x01, 0x09, 0x30, 0x09, 0x31, 0x15, 0x81, 0x25, 0x7F, 0x75, 0x08, 0x95, 0x02, 0x81, 0x06,
        0xA1, 0x02,
        0x85, 0x02, 0x09, 0x48, 0x15, 0x00, 0x25, 0x01, 0x35, 0x01, 0x45, 0x08, 0x75, 0x02, 0x95, 0x01, 0xB1, 0x02,
        0x75, 0x06, 0x95, 0x01, 0xB1, 0x03,
        0x85, 0x01, 0x09, 0x38, 0x15, 0x81, 0x25, 0x7F, 0x35, 0x00, 0x45, 0x00, 0x75, 0x08, 0x95, 0x01, 0x81, 0x06,
        0xC0, 0xC0, 0xC0,
    ];

    /// <summary>
    /// A HID mouse interface on WinUSB: interface 0, interrupt-in pipe 0x81 of 8-byte packets. A pipe
    /// read waits for a queued report as the real pipe does, and times out without one.
    /// </summary>
    internal sealed class FakeMouseUsb(byte[] descriptor, byte multiplierFeature = 0) : IKeyboardUsb
    {
        public readonly BlockingCollection<byte[]> Reports = new();
        public bool Disposed;

        public void SetTimeout(byte pipe, int timeoutMs) { }

        public bool DescribeInterface(out byte number, out byte interfaceClass, out byte inPipe, out ushort packetSize)
        {
            (number, interfaceClass, inPipe, packetSize) = (0, 0x03, 0x81, 8);
            return true;
        }

        public int ReadConfiguration(byte[] buffer)
        {
            byte[] configuration =
            [
                0x09, 0x02, 34, 0x00, 0x01, 0x01, 0x00, 0xA0, 0x32,
                0x09, 0x04, 0x00, 0x00, 0x01, 0x03, 0x01, 0x02, 0x00,
                0x09, 0x21, 0x11, 0x01, 0x00, 0x01, 0x22, (byte)descriptor.Length, (byte)(descriptor.Length >> 8),
                0x07, 0x05, 0x81, 0x03, 0x08, 0x00, 0x0A,
            ];
            int length = Math.Min(buffer.Length, configuration.Length);
            configuration.AsSpan(0, length).CopyTo(buffer);
            return length;
        }

        public bool ControlIn(byte[] setup, byte[] buffer, out int read)
        {
            byte[] answer = setup[1] == 0x06 && setup[3] == 0x22 ? descriptor
                : setup[0] == 0xA1 && setup[1] == 0x01 && setup[2] == 0x02 ? [0x02, multiplierFeature]
                : [];
            read = Math.Min(answer.Length, buffer.Length);
            answer.AsSpan(0, read).CopyTo(buffer);
            return answer.Length > 0;
        }

        public bool ControlOut(byte[] setup, byte[] data) => true;

        public int ReadPipe(byte pipe, byte[] buffer, out int error)
        {
            if (Reports.TryTake(out var report, 100))
            {
                report.CopyTo(buffer, 0);
                error = 0;
                return report.Length;
            }
            // Cancelled once the channel closed, else the pipe's timeout.
            error = Reports.IsCompleted ? 995 : 121;
            return -1;
        }

        public void CancelIo() => Reports.CompleteAdding();

        public void Dispose()
        {
            Disposed = true;
            Reports.CompleteAdding();
        }
    }

    [Fact]
    public void AMouseChannelReadsItsWheelMultiplierAndDecodesReportsByItsDescriptor()
    {
        var usb = new FakeMouseUsb(MouseDescriptor, multiplierFeature: 1);
        // Buttons 1 and 3, X +5, Y -2, wheel -1.
        usb.Reports.Add([0x01, 0x05, 0x05, 0xFE, 0xFF]);

        using var channel = WinUsbKeyboardChannel.Open("mouse", usb, mouse: true)!;

        Assert.NotNull(channel);
        Assert.Null(channel.Reports);
        // Feature value 1 is the top of logical 0..1, so physical 8.
        Assert.Equal(8, channel.WheelMultiplier);
        Assert.Equal(5, channel.Pointer.LongestInputReport);
        var report = new byte[channel.ReadLength];
        Assert.True(channel.TryRead(report, out int length));
        int dx = 0, dy = 0, wheel = 0, buttons = 0;
        Assert.True(channel.Pointer.Decode(report.AsSpan(0, length), ref dx, ref dy, ref wheel, ref buttons));
        Assert.Equal((5, -2, -1, 0x05), (dx, dy, wheel, buttons));
    }

    [Fact]
    public void AKeyboardDescriptorOpenedAsAMouseIsRefusedAndTheDeviceLetGo()
    {
        // A boot keyboard: modifiers as bits, then six key slots; no pointer fields.
        byte[] keyboard =
        [
            0x05, 0x01, 0x09, 0x06, 0xA1, 0x01,
            0x05, 0x07, 0x19, 0xE0, 0x29, 0xE7, 0x15, 0x00, 0x25, 0x01, 0x75, 0x01, 0x95, 0x08, 0x81, 0x02,
            0x95, 0x01, 0x75, 0x08, 0x81, 0x01,
            0x95, 0x06, 0x75, 0x08, 0x15, 0x00, 0x25, 0x65, 0x19, 0x00, 0x29, 0x65, 0x81, 0x00,
            0xC0,
        ];
        var asMouse = new FakeMouseUsb(keyboard, 0);
        Assert.Null(WinUsbKeyboardChannel.Open("keyboard", asMouse, mouse: true));
        Assert.True(asMouse.Disposed);

        using var channel = WinUsbKeyboardChannel.Open("keyboard", new FakeMouseUsb(keyboard, 0))!;
        Assert.Equal(8, channel.Reports.LongestInputReport);
        Assert.Equal(8, channel.ReadLength);
    }
}
