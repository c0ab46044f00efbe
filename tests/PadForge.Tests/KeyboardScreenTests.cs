/*
 * Exercises the screen routes below the host: LgsLcdScreens over an ILogitechLcd session,
 * ArxScreen over an ILogitechArx session, and G15HidScreens over in-memory HID hooks. It also
 * checks that vendor libraries which are not present fail to load. Each route is driven by calling
 * Step with frames, version numbers and a time in milliseconds, so retry waits, idle grace and
 * rescans are tested by choosing now values instead of sleeping. Frames are resent only when their
 * version changes, and the recorders count inits, shutdowns and writes to show this. G15HidScreens
 * also feeds the process-wide KeyboardScreenKeys, which those tests clear first.
 */
using PadForge.Common.Input.KeyboardScreens;
using PadForge.Engine.Common.Logitech;
using PadForge.Engine.Common.MadCatz;

namespace PadForge.Tests;

public class KeyboardScreenTests
{
    /// <summary>An LCD session in memory: records what the screens send it.</summary>
    private sealed class MemoryLcd : ILogitechLcd
    {
        /// <summary>
        /// InitResult sets what Init returns, and Inits records the kind passed on each call.
        /// </summary>
        public bool InitResult = true;
        public readonly List<int> Inits = [];
        public readonly List<byte[]> Mono = [];
        public readonly List<byte[]> Color = [];
        public int Updates, Shutdowns, Pressed;
        public bool MonoConnected = true, ColorConnected;

        public bool Init(string friendlyName, int lcdType) { Inits.Add(lcdType); return InitResult; }
        /// <summary>
        /// Kind 1 reads MonoConnected, and any other kind reads ColorConnected.
        /// </summary>
        public bool IsConnected(int lcdType) => lcdType == 1 ? MonoConnected : ColorConnected;
        /// <summary>
        /// Pressed is a bit mask. A button counts as pressed when any of its bits is set.
        /// </summary>
        public bool IsButtonPressed(int button) => (Pressed & button) != 0;
        public void Update() => Updates++;
        public bool MonoSetBackground(byte[] monoBitmap) { Mono.Add(monoBitmap); return true; }
        public bool ColorSetBackground(byte[] colorBitmap) { Color.Add(colorBitmap); return true; }
        public void Shutdown() => Shutdowns++;
    }

    /// <summary>An Arx session in memory.</summary>
    private sealed class MemoryArx : ILogitechArx
    {
        public bool InitResult = true;
        /// <summary>
        /// Fail makes every content, image, index and tag call return false. LastError lets the
        /// test set the error code that goes with such a failure.
        /// </summary>
        public bool Fail;
        public int Inits, Shutdowns;
        public int LastError { get; set; }
        public Action<uint, uint>? Events;
        public readonly List<string> Images = [];
        public readonly List<string> Calls = [];

        public bool Init(string identifier, string friendlyName, Action<uint, uint> onEvent)
        {
            Inits++;
            // Keeps the event callback so the test can raise session events itself.
            Events = onEvent;
            return InitResult;
        }

        public bool AddContent(byte[] content, string fileName, string mimeType) { Calls.Add("content " + fileName); return !Fail; }
        public bool AddImage(byte[] bgra, int width, int height, string fileName)
        {
            Calls.Add($"image {fileName} {width}x{height}");
            // A failed image upload is still logged in Calls but is not added to Images.
            if (!Fail) Images.Add(fileName);
            return !Fail;
        }
        public bool SetIndex(string fileName) { Calls.Add("index " + fileName); return !Fail; }
        public bool SetTagProperty(string tagId, string property, string value) { Calls.Add($"tag {tagId} {property} {value}"); return !Fail; }
        public void Shutdown() => Shutdowns++;
    }

    /// <summary>
    /// Builds a BGRA canvas with every byte, alpha included, set to one shade.
    /// </summary>
    private static byte[] Canvas(int width, int height, byte shade)
    {
        var bgra = new byte[width * height * 4];
        Array.Fill(bgra, shade);
        return bgra;
    }

    [Fact]
    public void Lcd_frames_reach_the_session_as_the_consoles_take_them_and_the_keys_come_back()
    {
        var lcd = new MemoryLcd { ColorConnected = true };
        // The session factory always returns the same recorder, and the process lister reports one
        // server process, 7.
        var screens = new LgsLcdScreens(_ => lcd, () => [7u]);

        byte[] mono = Canvas(KeyboardScreenFormats.MonoWidth, KeyboardScreenFormats.MonoHeight, 0);
        // The first pixel is white, every other one black.
        mono[0] = mono[1] = mono[2] = 255;
        byte[] color = Canvas(KeyboardScreenFormats.ColorWidth, KeyboardScreenFormats.ColorHeight, 40);
        // Two buttons are held at once, and ButtonFlags should carry both bits unchanged.
        lcd.Pressed = 0x0001 | 0x0400;

        // Both frames are at version 1, so both are new to the route.
        screens.Step(mono, 1, color, 1, now: 0);

        // One session for both kinds.
        Assert.Equal([3], lcd.Inits);
        Assert.True(screens.Active);
        // The mono frame is sent as one byte per pixel: the white first pixel becomes 0x00 and the
        // black ones 0xFF. The colour frame is passed on as the very same array.
        byte[] sent = Assert.Single(lcd.Mono);
        Assert.Equal(KeyboardScreenFormats.MonoWidth * KeyboardScreenFormats.MonoHeight, sent.Length);
        Assert.Equal(0x00, sent[0]);
        Assert.Equal(0xFF, sent[1]);
        Assert.Same(color, Assert.Single(lcd.Color));
        Assert.Equal(0x0001 | 0x0400, screens.ButtonFlags);
        Assert.True(screens.MonoConnected);
        Assert.True(screens.ColorConnected);

        // The same versions are not sent again; a new colour version is.
        screens.Step(mono, 1, color, 2, now: 20);
        Assert.Single(lcd.Mono);
        Assert.Equal(2, lcd.Color.Count);
        Assert.Equal(2, lcd.Updates);
    }

    [Fact]
    public void Lcd_session_retries_a_failed_init_reopens_for_a_new_kind_and_lets_go_after_the_idle_grace()
    {
        // Init fails until the test flips InitResult, so the first attempt is recorded and no
        // session becomes active.
        var lcd = new MemoryLcd { InitResult = false };
        var screens = new LgsLcdScreens(_ => lcd, () => [7u]);
        byte[] mono = Canvas(KeyboardScreenFormats.MonoWidth, KeyboardScreenFormats.MonoHeight, 0);

        screens.Step(mono, 1, null, 0, now: 0);
        // One millisecond before InitRetryMs no second attempt is made. At exactly InitRetryMs the
        // retry runs and succeeds.
        screens.Step(mono, 1, null, 0, now: LgsLcdScreens.InitRetryMs - 1);
        Assert.Single(lcd.Inits);
        Assert.False(screens.Active);

        lcd.InitResult = true;
        screens.Step(mono, 1, null, 0, now: LgsLcdScreens.InitRetryMs);
        Assert.Equal([1, 1], lcd.Inits);
        Assert.True(screens.Active);

        // A colour screen joining needs a session for both kinds.
        byte[] color = Canvas(KeyboardScreenFormats.ColorWidth, KeyboardScreenFormats.ColorHeight, 0);
        // Adding a colour frame needs kind 3 rather than kind 1, so the mono-only session is shut
        // down and a new one is opened.
        screens.Step(mono, 1, color, 1, now: LgsLcdScreens.InitRetryMs + 20);
        Assert.Equal([1, 1, 3], lcd.Inits);
        Assert.Equal(1, lcd.Shutdowns);
        // The new session gets the unchanged monochrome frame again.
        Assert.Equal(2, lcd.Mono.Count);

        // From here on no frames are given. The session stays up through 1999 ms of idleness and
        // is shut down at 2000 ms, its second shutdown.
        long idle = LgsLcdScreens.InitRetryMs + 40;
        screens.Step(null, 0, null, 0, idle);
        screens.Step(null, 0, null, 0, idle + 1999);
        Assert.True(screens.Active);
        screens.Step(null, 0, null, 0, idle + 2000);
        Assert.False(screens.Active);
        Assert.Equal(2, lcd.Shutdowns);
    }

    [Fact]
    public void Lcd_session_starts_again_when_the_screen_server_processes_change()
    {
        var lcd = new MemoryLcd();
        uint[] running = [7u];
        // Clone hands each call its own array, so replacing running later changes what the next
        // check sees.
        var screens = new LgsLcdScreens(_ => lcd, () => (uint[])running.Clone());
        byte[] mono = Canvas(KeyboardScreenFormats.MonoWidth, KeyboardScreenFormats.MonoHeight, 0);

        screens.Step(mono, 1, null, 0, now: 0);
        screens.Step(mono, 1, null, 0, now: 20);
        // The first check adopts the set; the next one sees the server restarted.
        running = [9u];
        // At 20 + LgsCheckMs the process set is checked again. Process 9 differs from the adopted
        // 7, so the session is shut down and reopened with kind 1.
        screens.Step(mono, 1, null, 0, now: 20 + LgsLcdScreens.LgsCheckMs);
        Assert.Equal(1, lcd.Shutdowns);
        Assert.Equal([1, 1], lcd.Inits);
    }

    [Fact]
    public void Arx_frame_goes_up_with_its_page_and_a_lost_session_is_opened_again_later()
    {
        var arx = new MemoryArx();
        // ArxScreen takes a session factory, which here always returns the recorder.
        var screen = new ArxScreen(_ => arx);
        byte[] frame = Canvas(KeyboardScreenFormats.ArxWidth, KeyboardScreenFormats.ArxHeight, 10);

        // The first frame uploads the image as screen0.png at 480x320, adds the page, makes it the
        // index and points the page's screen tag at the image, in that order.
        screen.Step(frame, 1, now: 0);

        Assert.True(screen.Active);
        Assert.Equal(
        [
            "image screen0.png 480x320",
            "content index.html",
            "index index.html",
            "tag screen src screen0.png",
        ], arx.Calls);

        // A new frame goes up under the other name and the page is pointed at it.
        arx.Calls.Clear();
        // At MinImageMs the next version goes up as screen1.png. Only the image and the tag are
        // sent, because the page is already in place.
        screen.Step(frame, 2, now: ArxScreen.MinImageMs);
        Assert.Equal(["image screen1.png 480x320", "tag screen src screen1.png"], arx.Calls);

        // A phone connecting gets everything again.
        arx.Events!(8, 0);
        Assert.True(screen.OnPhone);

        // The session is gone (error 6): shut down, and opened again only after the retry time.
        arx.Fail = true;
        arx.LastError = 6;
        screen.Step(frame, 3, now: 2 * ArxScreen.MinImageMs);
        Assert.False(screen.Active);
        Assert.Equal(1, arx.Shutdowns);

        arx.Fail = false;
        // One millisecond later the session is not opened again. It reopens at 2 × MinImageMs +
        // InitRetryMs, one retry wait after the failure.
        screen.Step(frame, 3, now: 2 * ArxScreen.MinImageMs + 1);
        Assert.Equal(1, arx.Inits);
        screen.Step(frame, 3, now: 2 * ArxScreen.MinImageMs + ArxScreen.InitRetryMs);
        Assert.Equal(2, arx.Inits);
        Assert.True(screen.Active);
    }

    /// <summary>A G510's HID collections in memory: one screen collection and one key collection.</summary>
    private sealed class MemoryG510
    {
        public const string ScreenPath = @"\\?\hid#vid_046d&pid_c22d&mi_01&col02#1";
        public const string KeysPath = @"\\?\hid#vid_046d&pid_c22d&mi_01&col01#1";
        /// <summary>
        /// The screen id expected for this keyboard, built from the vendor and product in the paths
        /// and the container GUID in lower case.
        /// </summary>
        public const string ScreenId = "hid:046d:c22d:5ab1c2d3-0000-4000-8000-00000000f00d";

        /// <summary>
        /// Switches the tests flip to make the keyboard vanish, make writes fail, or make the key
        /// reader report detached or fail to open.
        /// </summary>
        public bool Present = true;
        public bool Accepts = true;
        /// <summary>
        /// Counts every device scan, so a test can see when a rescan happened.
        /// </summary>
        public int Scans;
        public readonly List<(string Path, byte[] Report)> Writes = [];
        public readonly List<string> Resets = [];
        public Action<byte[], int>? Keys;
        public bool ReaderAttached = true;
        public bool ReaderOpens = true;

        private sealed class Reader(MemoryG510 owner) : G15HidScreens.IKeyReader
        {
            public bool IsAttached => owner.ReaderAttached;
            public void Dispose() { }
        }

        public G15HidScreens.Hid Hid => new()
        {
            Paths = () =>
            {
                Scans++;
                return Present
                    ? [(ScreenPath, (ushort)0xC22D, "5AB1C2D3-0000-4000-8000-00000000F00D"),
                       (KeysPath, (ushort)0xC22D, "5AB1C2D3-0000-4000-8000-00000000F00D")]
                    : [];
            },
            ReadCaps = path => path == ScreenPath
                ? new G15HidScreens.Caps(992, 0, 0xFF00, 0x0001)
                : new G15HidScreens.Caps(0, 5, 0xFF00, 0x0002),
            OpenReader = (path, pid, length, onReport) =>
            {
                // Returning null is how a failed reader open reaches G15HidScreens.
                if (!ReaderOpens) return null;
                Keys = onReport;
                return new Reader(this);
            },
            Write = (path, report) =>
            {
                // A rejected write is not recorded and returns false.
                if (Accepts) Writes.Add((path, report));
                return Accepts;
            },
            Reset = path => Resets.Add(path),
        };
    }

    [Fact]
    public void Monochrome_keyboard_becomes_one_screen_its_frame_reaches_the_screen_collection_and_its_keys_come_back()
    {
        KeyboardScreenKeys.ClearAll();
        var g510 = new MemoryG510();
        using var screens = new G15HidScreens(g510.Hid);

        // Starts from a white canvas and darkens only the top-left pixel, so only bit 0 of the
        // first column byte should be set.
        byte[] frame = Canvas(KeyboardScreenFormats.MonoWidth, KeyboardScreenFormats.MonoHeight, 255);
        // The top-left pixel is dark.
        frame[0] = frame[1] = frame[2] = 0;
        // The version stays at 1, so a second Step with the same frame has nothing new to write.
        long version = 1;
        (byte[]? Frame, long Version) FrameOf(string id) => id == MemoryG510.ScreenId ? (frame, version) : (null, 0);

        screens.Step(FrameOf, draw: true, appletKeyOnly: false, now: 0);

        // Both collections belong to one keyboard, listed once by its container.
        KeyboardScreenInfo info = Assert.Single(screens.Screens);
        Assert.Equal(MemoryG510.ScreenId, info.Id);
        Assert.Equal(KeyboardScreenKind.Monochrome, info.Kind);
        Assert.Equal("G510", info.Model);

        (string path, byte[] report) = Assert.Single(g510.Writes);
        Assert.Equal(MemoryG510.ScreenPath, path);
        Assert.Equal(KeyboardScreenFormats.G15ReportLength, report.Length);
        Assert.Equal(KeyboardScreenFormats.G15ReportId, report[0]);
        Assert.Equal(0x01, report[KeyboardScreenFormats.G15PixelOffset]);
        Assert.Equal(0x00, report[KeyboardScreenFormats.G15PixelOffset + 1]);

        // The same frame version is not written again.
        screens.Step(FrameOf, draw: true, appletKeyOnly: false, now: 20);
        Assert.Single(g510.Writes);

        // The first screen key, from the key collection, is a pressed button of that screen.
        g510.Keys!([3, 0, 0, 0, 0x02], 5);
        var buttons = new bool[8];
        KeyboardScreenKeys.Read(MemoryG510.ScreenId, buttons, Environment.TickCount64);
        Assert.True(buttons[0]);
        Assert.True(screens.KeyRecentlyDown(MemoryG510.ScreenId, 0, Environment.TickCount64, 350));

        // With the frame gone the screen is blanked once.
        frame = null!;
        // A null frame makes the route write one blank report, whose first pixel byte is 0. The
        // following step writes nothing more.
        screens.Step(FrameOf, draw: true, appletKeyOnly: false, now: 40);
        Assert.Equal(2, g510.Writes.Count);
        Assert.Equal(0, g510.Writes[1].Report[KeyboardScreenFormats.G15PixelOffset]);
        screens.Step(FrameOf, draw: true, appletKeyOnly: false, now: 60);
        Assert.Equal(2, g510.Writes.Count);
    }

    [Fact]
    public void Monochrome_screen_hands_back_a_rejecting_collection_passes_only_the_applet_key_and_forgets_a_keyboard_that_left()
    {
        KeyboardScreenKeys.ClearAll();
        // Writes fail from the start, so the first Step resets the screen collection.
        var g510 = new MemoryG510 { Accepts = false };
        using var screens = new G15HidScreens(g510.Hid);
        byte[] frame = Canvas(KeyboardScreenFormats.MonoWidth, KeyboardScreenFormats.MonoHeight, 0);
        (byte[]? Frame, long Version) FrameOf(string id) => (frame, 1);

        screens.Step(FrameOf, draw: true, appletKeyOnly: false, now: 0);
        Assert.Equal([MemoryG510.ScreenPath], g510.Resets);
        // A rejected write looks for the devices again on the next pass, before ScanMs is up.
        screens.Step(FrameOf, draw: true, appletKeyOnly: false, now: 1);
        // Two scans so far: the first pass, and the rescan that the rejected write forced at now
        // 1, long before ScanMs.
        Assert.Equal(2, g510.Scans);
        g510.Accepts = true;
        screens.Step(FrameOf, draw: true, appletKeyOnly: false, now: 2);
        Assert.Single(g510.Writes);

        // While the applet owns the panel only its key (bit 4) reaches the screen's buttons.
        screens.Step(FrameOf, draw: false, appletKeyOnly: true, now: 3);
        // 0x03 sets both the first key and the applet key. With appletKeyOnly set, only the applet
        // key, at button 4, is passed on.
        g510.Keys!([3, 0, 0, 0, 0x03], 5);
        var buttons = new bool[8];
        KeyboardScreenKeys.Read(MemoryG510.ScreenId, buttons, 0);
        Assert.Equal([false, false, false, false, true, false, false, false], buttons);
        // The key itself is still seen as down for the applet's dealing.
        Assert.True(screens.KeyRecentlyDown(MemoryG510.ScreenId, 0, Environment.TickCount64, 350));

        // The keyboard leaves. At 3 + ScanMs the next scan drops the screen, and its buttons all
        // read as up.
        g510.Present = false;
        screens.Step(FrameOf, draw: true, appletKeyOnly: false, now: 3 + G15HidScreens.ScanMs);
        Assert.Empty(screens.Screens);
        KeyboardScreenKeys.Read(MemoryG510.ScreenId, buttons, 0);
        Assert.All(buttons, Assert.False);
    }

    [Fact]
    public void Monochrome_key_reader_that_failed_to_open_is_opened_again_on_the_next_scan()
    {
        KeyboardScreenKeys.ClearAll();
        // The reader fails to open on the first scan, so no key callback is captured.
        var g510 = new MemoryG510 { ReaderOpens = false };
        using var screens = new G15HidScreens(g510.Hid);
        (byte[]? Frame, long Version) FrameOf(string id) => (null, 0);

        screens.Step(FrameOf, draw: false, appletKeyOnly: false, now: 0);
        Assert.Null(g510.Keys);
        g510.ReaderOpens = true;
        // At ScanMs the rescan opens the reader, and a key report then reads as button 0.
        screens.Step(FrameOf, draw: false, appletKeyOnly: false, now: G15HidScreens.ScanMs);

        g510.Keys!([3, 0, 0, 0, 0x02], 5);
        var buttons = new bool[8];
        KeyboardScreenKeys.Read(MemoryG510.ScreenId, buttons, Environment.TickCount64);
        Assert.True(buttons[0]);
    }

    [Fact]
    public void Vendor_libraries_that_are_not_there_load_as_null_with_a_reason()
    {
        // TryLoad sets reason through ref whenever it returns null.
        string reason = "";
        Assert.Null(LogitechLcdLibrary.TryLoad(ref reason));
        Assert.Equal(OperatingSystem.IsWindows() ? "missing" : "platform", reason);

        Assert.Null(LogitechArxLibrary.TryLoad(out string arxReason));
        Assert.NotEqual(string.Empty, arxReason);

        // A random file name in the temp folder that does not exist, so Strike7Library has to fail
        // and give a reason.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dll");
        Assert.Null(Strike7Library.TryLoad(path, out string strikeReason));
        Assert.NotEqual(string.Empty, strikeReason);
    }
}
