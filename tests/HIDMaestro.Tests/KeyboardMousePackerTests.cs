/*
 * Checks KeyboardMousePacker against a combined keyboard, mouse and consumer descriptor. Each Pack
 * call returns whole frames, id first, built with the KeyboardMouseBuffers passed in, and
 * DecodeLeds reads LED bits back from an output report. PackMouse takes lastExtra and extraSent by
 * reference, state that lives with the caller between calls. Later tests cover key rollover, the
 * zeroed frame that ReleaseOf writes into the buffers, and a descriptor holding only the mouse
 * collection.
 */
using HIDMaestro;
using HIDMaestro.Internal;

namespace HIDMaestro.Tests;

public class KeyboardMousePackerTests
{
    // Keyboard (id 1: modifiers, a reserved byte, six key slots; LED output), mouse (id 2: five
    // buttons, relative X/Y/wheel of -127..127) and consumer control (id 3: two 16-bit slots).
    internal static readonly byte[] Descriptor =
    [
        0x05, 0x01, 0x09, 0x06, 0xA1, 0x01, 0x85, 0x01,
        0x05, 0x07, 0x19, 0xE0, 0x29, 0xE7, 0x15, 0x00, 0x25, 0x01, 0x75, 0x01, 0x95, 0x08, 0x81, 0x02,
        0x95, 0x01, 0x75, 0x08, 0x81, 0x01,
        0x95, 0x05, 0x75, 0x01, 0x05, 0x08, 0x19, 0x01, 0x29, 0x05, 0x91, 0x02,
        0x95, 0x01, 0x75, 0x03, 0x91, 0x01,
        0x95, 0x06, 0x75, 0x08, 0x15, 0x00, 0x25, 0x65, 0x05, 0x07, 0x19, 0x00, 0x29, 0x65, 0x81, 0x00,
        0xC0,
        0x05, 0x01, 0x09, 0x02, 0xA1, 0x01, 0x85, 0x02, 0x09, 0x01, 0xA1, 0x00,
        0x05, 0x09, 0x19, 0x01, 0x29, 0x05, 0x15, 0x00, 0x25, 0x01, 0x95, 0x05, 0x75, 0x01, 0x81, 0x02,
        0x95, 0x01, 0x75, 0x03, 0x81, 0x01,
        0x05, 0x01, 0x09, 0x30, 0x09, 0x31, 0x09, 0x38, 0x15, 0x81, 0x25, 0x7F, 0x75, 0x08, 0x95, 0x03, 0x81, 0x06,
        0xC0, 0xC0,
        0x05, 0x0C, 0x09, 0x01, 0xA1, 0x01, 0x85, 0x03,
        0x15, 0x00, 0x26, 0xFF, 0x03, 0x19, 0x00, 0x2A, 0xFF, 0x03, 0x75, 0x10, 0x95, 0x02, 0x81, 0x00,
        0xC0,
    ];

    [Fact]
    public void PacksKeyboardMouseAndConsumerAndDecodesLeds()
    {
        var packer = new KeyboardMousePacker(Descriptor);
        var b = new KeyboardMouseBuffers();

        // B before A: the slots still come out in ascending usage order.
        byte[] keys = packer.PackKeyboard(HMKeyModifiers.LeftShift, [HMKey.B, HMKey.A], b);
        Assert.Equal(new byte[] { 0x01, 0x02, 0x00, 0x04, 0x05, 0x00, 0x00, 0x00, 0x00 }, keys);

        uint lastExtra = 0;
        bool extraSent = false;
        var mouse = new HMMouseState { Buttons = HMMouseButtons.Left | HMMouseButtons.Middle, X = 300, Y = -5 };
        List<byte[]> frames = packer.PackMouse(in mouse, ref lastExtra, ref extraSent, b);
        // X of 300 exceeds the 127 limit, so the motion is split into 127, 127 and the remaining
        // 46. Y of -5, written as 0xFB, goes only in the first frame, and every frame repeats
        // buttons 0x05.
        Assert.Equal(3, frames.Count);
        Assert.Equal(new byte[] { 0x02, 0x05, 127, 0xFB, 0x00 }, frames[0]);
        Assert.Equal(new byte[] { 0x02, 0x05, 127, 0x00, 0x00 }, frames[1]);
        Assert.Equal(new byte[] { 0x02, 0x05, 46, 0x00, 0x00 }, frames[2]);

        byte[] consumer = packer.PackConsumer([0x00E9, 0x00CD], b);
        // Each 16-bit usage goes out little-endian, so 0x00E9 is written as E9 00.
        Assert.Equal(new byte[] { 0x03, 0xE9, 0x00, 0xCD, 0x00 }, consumer);

        // Bits 0 and 1 of report 1's LED byte decode to Num Lock and Caps Lock. Report 2 is given
        // no LED decoding, so it yields null.
        Assert.Equal(HMKeyboardLeds.NumLock | HMKeyboardLeds.CapsLock, packer.DecodeLeds(0x01, [0x03]));
        Assert.Null(packer.DecodeLeds(0x02, [0x03]));
    }

    [Fact]
    public void MoreKeysThanSlotsFillEverySlotWithRollover()
    {
        var packer = new KeyboardMousePacker(Descriptor);
        HMKey[] seven = [HMKey.A, HMKey.B, HMKey.C, HMKey.D, HMKey.E, HMKey.F, HMKey.G];
        byte[] frame = packer.PackKeyboard(HMKeyModifiers.None, seven, new KeyboardMouseBuffers());
        // Seven keys for six slots put 0x01, the HID keyboard page's ErrorRollOver usage, in every
        // slot instead of any key.
        Assert.Equal(new byte[] { 0x01, 0x00, 0x00, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01 }, frame);
    }

    [Fact]
    public void ReleaseKeepsTheIdAndClearsButtonsAndMotion()
    {
        var packer = new KeyboardMousePacker(Descriptor);
        var b = new KeyboardMouseBuffers();
        // ReleaseOf returns the frame length, here 5, and writes the release into b.Release, of
        // which only the first 5 bytes are compared.
        Assert.Equal(5, packer.ReleaseOf([0x02, 0x07, 0x10, 0x20, 0x01], b));
        Assert.Equal(new byte[] { 0x02, 0x00, 0x00, 0x00, 0x00 }, b.Release![..5]);
        // An id the descriptor has no input report for, and a frame shorter than its report.
        Assert.Equal(-1, packer.ReleaseOf([0x09, 0x00], b));
        Assert.Equal(-1, packer.ReleaseOf([0x02, 0x00], b));
    }

    [Fact]
    public void ADeviceWithoutTheCollectionRefusesToPackIt()
    {
        // The mouse collection alone.
        byte[] mouseOnly = Descriptor[65..119];
        var packer = new KeyboardMousePacker(mouseOnly);
        Assert.True(packer.HasMouse);
        Assert.False(packer.HasKeyboard);
        Assert.Throws<InvalidOperationException>(() => packer.PackKeyboard(HMKeyModifiers.None, [HMKey.A], new KeyboardMouseBuffers()));
        Assert.Throws<InvalidOperationException>(() => packer.PackConsumer([0x00E9], new KeyboardMouseBuffers()));
        Assert.Null(packer.DecodeLeds(0, [0x01]));
    }
}
