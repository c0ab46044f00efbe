using System.Diagnostics;
using PadForge.Common.Input.Touchpads;
using PadForge.Engine;
using Contact = PadForge.Engine.PrecisionTouchpadReader.Contact;

namespace PadForge.Tests;

/// <summary>A captured touchpad as a mouse row: its fingers become pointer deltas, speed axes, scroll and clicks.</summary>
public sealed class TouchpadMouseDeviceTests
{
    private const string TouchpadPath = @"\\?\hid#vid_06cb&pid_cd40&col02#touchpad";
    private const string MousePath = @"\\?\hid#vid_06cb&pid_cd40&col01#mouse";

    [Fact]
    public void ACapturedTouchpadsFingerMovesThePointerAndItsButtonsClick()
    {
        using var reader = new PrecisionTouchpadReader();
        reader.CaptureForTest(TouchpadPath);
        long ticks = 0;
        var row = new TouchpadMouseDevice(TouchpadPath, MousePath, Guid.NewGuid(), "Precision touchpad", 0x06CB, 0xCD40, reader,
            timestamp: () => ticks += Stopwatch.Frequency / 1000);
        Assert.True(row.Open());

        // One finger lands, then travels 30 right and 10 up, with the right button held.
        reader.Feed(TouchpadPath, [new Contact(0, true, 100, 100)], 0);
        reader.Feed(TouchpadPath, [new Contact(0, true, 130, 90)], 0b10);
        var state = row.GetCurrentState()!;
        Assert.Equal(30, state.MouseRawDX);
        Assert.Equal(-10, state.MouseRawDY);
        Assert.Equal(TouchpadMouseDevice.AxisCenter + (int)(30 * 10 * 2.048f), state.Axis[0]);
        Assert.Equal(TouchpadMouseDevice.AxisCenter + (int)(-10 * 10 * 2.048f), state.Axis[1]);
        Assert.Equal(TouchpadMouseDevice.AxisCenter, state.Axis[2]);
        Assert.False(state.Buttons[0]);
        Assert.True(state.Buttons[2]);                              // right click, third in the row

        // The motion was taken: the next read has none.
        state = row.GetCurrentState()!;
        Assert.Equal(0, state.MouseRawDX);
        Assert.Equal(0, state.MouseRawDY);

        // A finger lifted and set down elsewhere does not jump the pointer.
        reader.Feed(TouchpadPath, [], 0);
        reader.Feed(TouchpadPath, [new Contact(1, true, 900, 500)], 0);
        Assert.Equal(0, row.GetCurrentState()!.MouseRawDX);

        // Two fingers moving up together scroll up and leave the pointer still.
        reader.Feed(TouchpadPath, [new Contact(1, true, 900, 500), new Contact(2, true, 950, 500)], 0);
        reader.Feed(TouchpadPath, [new Contact(1, true, 900, 480), new Contact(2, true, 950, 480)], 0b1);
        state = row.GetCurrentState()!;
        Assert.Equal(0, state.MouseRawDY);
        Assert.Equal(TouchpadMouseDevice.AxisCenter + (int)(20 * TouchpadMouseDevice.ScrollScale), state.Axis[2]);
        Assert.True(state.Buttons[0]);

        // Released by the reader, the row detaches for good.
        reader.Release(TouchpadPath);
        Assert.Null(row.GetCurrentState());
        Assert.False(row.IsAttached);
        Assert.False(row.Open());
    }

    [Fact]
    public void ATouchpadThatCannotBeOpenedIsNotCaptured()
    {
        using var reader = new PrecisionTouchpadReader();
        Assert.False(reader.Capture(@"\\?\hid#no_such_touchpad"));
        Assert.False(reader.ConsumeCapturedPointer(@"\\?\hid#no_such_touchpad", out _, out _, out _, out _));
    }
}
