using PadForge.Common.Input.KeyboardScreens;
using PadForge.Engine.Common.Logitech;
using PadForge.Engine.Common.MadCatz;

namespace PadForge.Tests;

public class KeyboardScreenTests
{
    /// <summary>An LCD session in memory: records what the screens send it.</summary>
    private sealed class MemoryLcd : ILogitechLcd
    {
        public bool InitResult = true;
        public readonly List<int> Inits = [];
        public readonly List<byte[]> Mono = [];
        public readonly List<byte[]> Color = [];
        public int Updates, Shutdowns, Pressed;
        public bool MonoConnected = true, ColorConnected;

        public bool Init(string friendlyName, int lcdType) { Inits.Add(lcdType); return InitResult; }
        public bool IsConnected(int lcdType) => lcdType == 1 ? MonoConnected : ColorConnected;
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
        public bool Fail;
        public int Inits, Shutdowns;
        public int LastError { get; set; }
        public Action<uint, uint>? Events;
        public readonly List<string> Images = [];
        public readonly List<string> Calls = [];

        public bool Init(string identifier, string friendlyName, Action<uint, uint> onEvent)
        {
            Inits++;
            Events = onEvent;
            return InitResult;
        }

        public bool AddContent(byte[] content, string fileName, string mimeType) { Calls.Add("content " + fileName); return !Fail; }
        public bool AddImage(byte[] bgra, int width, int height, string fileName)
        {
            Calls.Add($"image {fileName} {width}x{height}");
            if (!Fail) Images.Add(fileName);
            return !Fail;
        }
        public bool SetIndex(string fileName) { Calls.Add("index " + fileName); return !Fail; }
        public bool SetTagProperty(string tagId, string property, string value) { Calls.Add($"tag {tagId} {property} {value}"); return !Fail; }
        public void Shutdown() => Shutdowns++;
    }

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
        var screens = new LgsLcdScreens(_ => lcd, () => [7u]);

        byte[] mono = Canvas(KeyboardScreenFormats.MonoWidth, KeyboardScreenFormats.MonoHeight, 0);
        // The first pixel is white, every other one black.
        mono[0] = mono[1] = mono[2] = 255;
        byte[] color = Canvas(KeyboardScreenFormats.ColorWidth, KeyboardScreenFormats.ColorHeight, 40);
        lcd.Pressed = 0x0001 | 0x0400;

        screens.Step(mono, 1, color, 1, now: 0);

        // One session for both kinds.
        Assert.Equal([3], lcd.Inits);
        Assert.True(screens.Active);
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
        var lcd = new MemoryLcd { InitResult = false };
        var screens = new LgsLcdScreens(_ => lcd, () => [7u]);
        byte[] mono = Canvas(KeyboardScreenFormats.MonoWidth, KeyboardScreenFormats.MonoHeight, 0);

        screens.Step(mono, 1, null, 0, now: 0);
        screens.Step(mono, 1, null, 0, now: LgsLcdScreens.InitRetryMs - 1);
        Assert.Single(lcd.Inits);
        Assert.False(screens.Active);

        lcd.InitResult = true;
        screens.Step(mono, 1, null, 0, now: LgsLcdScreens.InitRetryMs);
        Assert.Equal([1, 1], lcd.Inits);
        Assert.True(screens.Active);

        // A colour screen joining needs a session for both kinds.
        byte[] color = Canvas(KeyboardScreenFormats.ColorWidth, KeyboardScreenFormats.ColorHeight, 0);
        screens.Step(mono, 1, color, 1, now: LgsLcdScreens.InitRetryMs + 20);
        Assert.Equal([1, 1, 3], lcd.Inits);
        Assert.Equal(1, lcd.Shutdowns);
        // The new session gets the unchanged monochrome frame again.
        Assert.Equal(2, lcd.Mono.Count);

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
        var screens = new LgsLcdScreens(_ => lcd, () => (uint[])running.Clone());
        byte[] mono = Canvas(KeyboardScreenFormats.MonoWidth, KeyboardScreenFormats.MonoHeight, 0);

        screens.Step(mono, 1, null, 0, now: 0);
        screens.Step(mono, 1, null, 0, now: 20);
        // The first check adopts the set; the next one sees the server restarted.
        running = [9u];
        screens.Step(mono, 1, null, 0, now: 20 + LgsLcdScreens.LgsCheckMs);
        Assert.Equal(1, lcd.Shutdowns);
        Assert.Equal([1, 1], lcd.Inits);
    }

    [Fact]
    public void Arx_frame_goes_up_with_its_page_and_a_lost_session_is_opened_again_later()
    {
        var arx = new MemoryArx();
        var screen = new ArxScreen(_ => arx);
        byte[] frame = Canvas(KeyboardScreenFormats.ArxWidth, KeyboardScreenFormats.ArxHeight, 10);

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
        screen.Step(frame, 3, now: 2 * ArxScreen.MinImageMs + 1);
        Assert.Equal(1, arx.Inits);
        screen.Step(frame, 3, now: 2 * ArxScreen.MinImageMs + ArxScreen.InitRetryMs);
        Assert.Equal(2, arx.Inits);
        Assert.True(screen.Active);
    }

    [Fact]
    public void Vendor_libraries_that_are_not_there_load_as_null_with_a_reason()
    {
        string reason = "missing";
        Assert.Null(LogitechLcdLibrary.TryLoad(ref reason));
        Assert.NotEqual(string.Empty, reason);

        Assert.Null(LogitechArxLibrary.TryLoad(out string arxReason));
        Assert.NotEqual(string.Empty, arxReason);

        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dll");
        Assert.Null(Strike7Library.TryLoad(path, out string strikeReason));
        Assert.NotEqual(string.Empty, strikeReason);
    }
}
