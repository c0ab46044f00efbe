/*
 * Checks that a keyboard screen's keys, fed through the in-memory HID hooks of G15HidScreens, come
 * out as the buttons of a KeyboardScreenDevice row. One Step pass lists the screen. The test then
 * opens a device for the listed KeyboardScreenInfo and pushes key reports through the callback
 * captured from OpenReader. KeyboardScreenKeys is cleared before and after, because the key state
 * it holds belongs to the whole process.
 */
using PadForge.Common.Input;
using PadForge.Common.Input.KeyboardScreens;

namespace PadForge.Tests;

/// <summary>The screen keys are process-wide, so these run alone.</summary>
[CollectionDefinition(nameof(KeyboardScreenDeviceTests), DisableParallelization = true)]
public sealed class KeyboardScreenDeviceCollection;

/// <summary>A keyboard screen's keys as a button row.</summary>
[Collection(nameof(KeyboardScreenDeviceTests))]
public sealed class KeyboardScreenDeviceTests
{
    private const string ScreenPath = @"\\?\hid#vid_046d&pid_c22d&mi_01&col02#7";
    private const string KeysPath = @"\\?\hid#vid_046d&pid_c22d&mi_01&col01#7";

    /// <summary>
    /// This reader always reports itself attached and has nothing to release. Key reports reach the
    /// test through the OpenReader callback instead.
    /// </summary>
    private sealed class KeyReader : G15HidScreens.IKeyReader
    {
        public bool IsAttached => true;
        public void Dispose() { }
    }

    [Fact]
    public void AG510sScreenKeysBecomeTheRowsButtons()
    {
        KeyboardScreenKeys.ClearAll();
        // Holds the report callback that G15HidScreens passes to OpenReader, so the test can send
        // key reports itself.
        Action<byte[], int>? keys = null;
        var hid = new G15HidScreens.Hid
        {
            Paths = () => [(ScreenPath, (ushort)0xC22D, "0C0FFEE0-0000-4000-8000-000000000001"), (KeysPath, (ushort)0xC22D, "0C0FFEE0-0000-4000-8000-000000000001")],
            ReadCaps = path => path == ScreenPath ? new G15HidScreens.Caps(992, 0, 0xFF00, 0x0001) : new G15HidScreens.Caps(0, 5, 0xFF00, 0x0002),
            OpenReader = (path, pid, length, onReport) => { keys = onReport; return new KeyReader(); },
            Write = (path, report) => true,
            Reset = path => { },
        };
        using var screens = new G15HidScreens(hid);
        // One pass with no frame for any screen. It lists the keyboard, so Screens should hold
        // exactly one entry.
        screens.Step(_ => (null, 0), draw: true, appletKeyOnly: false, now: 0);
        KeyboardScreenInfo info = Assert.Single(screens.Screens);

        // The device is built from the listed info, so its instance GUID and button count come
        // from that screen row.
        using var row = new KeyboardScreenDevice(info);
        Assert.Null(row.GetCurrentState());                         // not opened yet
        Assert.True(row.Open());
        Assert.Equal(KeyboardScreenFormats.MonoKeyCount, row.NumButtons);
        Assert.Equal("Screen Left", row.GetDeviceObjects()[0].Name);
        Assert.Equal(info.RowGuid, row.InstanceGuid);

        // The first and third screen keys held.
        keys!([3, 0, 0, 0, 0x02 | 0x08], 5);
        var state = row.GetCurrentState()!;
        Assert.True(state.Buttons[0]);
        Assert.False(state.Buttons[1]);
        Assert.True(state.Buttons[2]);

        // Released, and once the press pulse has run out, nothing reads held.
        keys!([3, 0, 0, 0, 0], 5);
        Thread.Sleep(KeyboardScreenKeys.PulseMs + 50);
        Assert.DoesNotContain(true, row.GetCurrentState()!.Buttons);

        row.Dispose();
        Assert.False(row.Open());
        Assert.Null(row.GetCurrentState());
        KeyboardScreenKeys.ClearAll();
    }
}
