/*
 * Drives OskEngine, the on-screen keyboard, through a fake output that records key taps and typed
 * text, and a small fake layout. Tests feed Tick one OskControlState at a time with a millisecond
 * timestamp. A press acts only after a released state, so the tests put empty pads between
 * presses. Held Type repeats from RepeatDelayMs, the gesture that opened the keyboard stays inert
 * until released, and both triggers within ChordWindowMs type a space. TypeCharacter finds a
 * character's key and level in the layout or sends it as text. KbmDeviceCapsTests reads a
 * keyboard's and a mouse's HID report descriptors into capability flags.
 */
using PadForge.Common.Input.OnScreenKeyboard;
using PadForge.Engine.Menus;

namespace PadForge.Tests;

public class OskEngineTests
{
    /// <summary>
    /// Records every call in order, so tests compare whole sequences of taps and texts.
    /// </summary>
    private sealed class Output : IOskOutput
    {
        public readonly List<(ushort Scan, OskMods Mods)> Taps = [];
        public readonly List<string> Texts = [];
        public void TapKey(ushort scan, OskMods mods) => Taps.Add((scan, mods));
        public void TypeText(string text) => Texts.Add(text);
    }

    /// <summary>A US-like layout with letters on their keys and "&lt;"/"&gt;" on the ISO key.</summary>
    private sealed class Layout : IOskLayout
    {
        /// <summary>
        /// The first three texts of each key are its plain, shifted and AltGr characters, as the
        /// taps in TypedCharactersFindTheirKeyAndLevel confirm: "€" at the third place goes out
        /// with AltGr.
        /// </summary>
        private readonly Dictionary<ushort, OskKeyText> _keys = new()
        {
            [2] = new("1", "!", null!, null!),
            [16] = new("q", "Q", "@", null!),
            [17] = new("w", "W", null!, null!),
            [18] = new("e", "E", "€", null!),
            [30] = new("a", "A", null!, null!),
            [86] = new("<", ">", "|", null!),
        };
        public string Name => "Test";
        public string LanguageTag => "en-US";
        public bool HasAltGr => true;
        public bool CapsOn { get; set; }
        /// <summary>
        /// Scans not listed return default, and TypeCharacter then finds no key for the character,
        /// so "ß" goes out as text.
        /// </summary>
        public OskKeyText Text(ushort scan) => _keys.TryGetValue(scan, out var t) ? t : default;
    }

    /// <summary>
    /// Applies the style with force and opens with nothing held, so no press counts as part of the
    /// opening gesture.
    /// </summary>
    private static (OskEngine Engine, Output Out) Open(OskStyle style)
    {
        var output = new Output();
        var e = new OskEngine(output);
        e.SetLayout(new Layout());
        e.ApplySettings(new OskSettings { Style = style }, force: true);
        e.Open(new OskControlState());
        return (e, output);
    }

    /// <summary>
    /// Each action's enum value is its index into Down.
    /// </summary>
    private static OskControlState Pad(params KeyboardControlAction[] held)
    {
        var s = new OskControlState();
        foreach (var a in held) s.Down[(int)a] = true;
        return s;
    }

    [Fact]
    public void PadStepsToAKeyAndTypesIt()
    {
        var (e, output) = Open(OskStyle.Grid);
        long t = 0;
        // The first empty tick gives the engine a released state, so the next press counts as new.
        e.Tick(Pad(), t += 16);
        // The grid focus opens on the Q key; one step right lands on W.
        e.Tick(Pad(KeyboardControlAction.Right), t += 16);
        e.Tick(Pad(), t += 16);
        // The Shift press latches shift for the next stroke.
        e.Tick(Pad(KeyboardControlAction.Shift), t += 16);
        e.Tick(Pad(), t += 16);
        e.Tick(Pad(KeyboardControlAction.Type), t += 16);
        e.Tick(Pad(), t += 16);
        e.Tick(Pad(KeyboardControlAction.Type), t += 16);

        // The latched shift goes with the first stroke only.
        Assert.Equal([((ushort)17, OskMods.Shift), ((ushort)17, OskMods.None)], output.Taps);
        // After the shifted stroke, ShiftState is back to 0.
        Assert.Equal(0, e.ShiftState);
    }

    [Fact]
    public void HeldTypeButtonRepeatsAfterTheDelay()
    {
        var (e, output) = Open(OskStyle.Grid);
        e.Tick(Pad(), 0);
        e.Tick(Pad(KeyboardControlAction.Type), 10);
        // With a press at 10, one millisecond before 10 + RepeatDelayMs there is still one tap,
        // and at exactly 10 + RepeatDelayMs the repeat fires, so the delay's end is inclusive.
        e.Tick(Pad(KeyboardControlAction.Type), 10 + e.RepeatDelayMs - 1);
        Assert.Single(output.Taps);
        e.Tick(Pad(KeyboardControlAction.Type), 10 + e.RepeatDelayMs);
        Assert.Equal(2, output.Taps.Count);
    }

    [Fact]
    public void TheGestureThatOpensTheKeyboardTypesNothing()
    {
        var output = new Output();
        var e = new OskEngine(output);
        e.SetLayout(new Layout());
        // Type held while opening stays inert, even 1000 ms later when a repeat would be due; only
        // a release at 1016 and a new press at 1032 type.
        e.Open(Pad(KeyboardControlAction.Type));
        e.Tick(Pad(KeyboardControlAction.Type), 0);
        e.Tick(Pad(KeyboardControlAction.Type), 1000);
        Assert.Empty(output.Taps);
        e.Tick(Pad(), 1016);
        e.Tick(Pad(KeyboardControlAction.Type), 1032);
        Assert.Single(output.Taps);
    }

    [Fact]
    public void BothTriggersTogetherTypeASpaceAndALoneTriggerTypesItsSide()
    {
        var (e, output) = Open(OskStyle.Split);
        e.Tick(Pad(), 0);
        e.Tick(Pad(KeyboardControlAction.TypeLeft), 100);
        // The right trigger arrives exactly ChordWindowMs after the left, still inside the window.
        // The pair types scan 57 once, and the lone left press types nothing of its own.
        e.Tick(Pad(KeyboardControlAction.TypeLeft, KeyboardControlAction.TypeRight), 100 + OskEngine.ChordWindowMs);
        Assert.Equal([((ushort)57, OskMods.None)], output.Taps);

        e.Tick(Pad(), 300);
        e.Tick(Pad(KeyboardControlAction.TypeRight), 400);
        // Until the window has passed, the lone right press is held back in case the left trigger
        // joins it.
        Assert.Single(output.Taps);
        // Past the window the press types the right board's focused key.
        e.Tick(Pad(), 401 + OskEngine.ChordWindowMs);
        Assert.Equal(2, output.Taps.Count);
        Assert.NotEqual((ushort)57, output.Taps[1].Scan);
    }

    [Fact]
    public void TypedCharactersFindTheirKeyAndLevel()
    {
        var (e, output) = Open(OskStyle.Grid);
        // "A" is the shifted text of scan 30, so it is tapped with Shift.
        e.TypeCharacter("A");
        e.TypeCharacter("<");   // on the ISO key, outside the four character rows
        e.TypeCharacter("€");
        e.TypeCharacter("ß");   // on no key: goes out as text

        Assert.Equal(
            [((ushort)30, OskMods.Shift), ((ushort)86, OskMods.None), ((ushort)18, OskMods.AltGr)],
            output.Taps);
        Assert.Equal(["ß"], output.Texts);
    }

    [Fact]
    public void CapsLockInvertsTheShiftOfACasedKey()
    {
        var output = new Output();
        var e = new OskEngine(output);
        // Caps inverts Shift only on cased keys: "A" goes without Shift and "a" with it, while "!"
        // on the "1" key keeps Shift.
        e.SetLayout(new Layout { CapsOn = true });
        e.Open(new OskControlState());
        e.TypeCharacter("A");
        e.TypeCharacter("a");
        e.TypeCharacter("!");
        Assert.Equal([((ushort)30, OskMods.None), ((ushort)30, OskMods.Shift), ((ushort)2, OskMods.Shift)], output.Taps);
    }

    [Fact]
    public void ATouchClickTypesTheKeyUnderTheFinger()
    {
        var (e, output) = Open(OskStyle.Split);
        e.Tick(Pad(), 0);
        // In the split style, board 0 is the left board.
        var board = e.Boards()[0];
        // Left half of the surface: the left board. Aim at the middle of its "Q" row's first letter.
        var row = Array.FindIndex(board.Rows, r => r.Any(k => k.Scan == 16));
        var col = Array.FindIndex(board.Rows[row], k => k.Scan == 16);
        // x is the key's centre divided by the board's widest row, MaxW, then halved because the
        // left board covers the left half of the surface; y is the middle of the row over the row
        // count.
        var x = (board.Starts[row][col] + board.Rows[row][col].W / 2) / board.MaxW / 2;
        var y = (row + 0.5f) / board.Rows.Length;

        var touch = Pad();
        touch.Touch = [new OskTouch(true, x, y, false)];
        // A resting finger without a click types nothing.
        e.Tick(touch, 16);
        Assert.Empty(output.Taps);
        var click = Pad();
        click.Touch = [new OskTouch(true, x, y, true)];
        e.Tick(click, 32);
        e.Tick(click, 48);

        Assert.Equal([((ushort)16, OskMods.None)], output.Taps);
    }

    [Fact]
    public void AFingerClickingWhenTheKeyboardOpensStaysInertUntilLifted()
    {
        var output = new Output();
        var e = new OskEngine(output);
        e.SetLayout(new Layout());
        var held = Pad();
        held.Touch = [new OskTouch(true, 0.1f, 0.5f, true)];
        // The finger is already clicking at open; it types nothing until a tick without touch,
        // after which the same click types once.
        e.Open(held);
        e.Tick(held, 0);
        Assert.Empty(output.Taps);

        e.Tick(Pad(), 16);
        e.Tick(held, 32);
        Assert.Single(output.Taps);
    }
}

public class KbmDeviceCapsTests
{
    /// <summary>
    /// Turns a string of space-separated hex pairs into bytes.
    /// </summary>
    private static byte[] Hex(string s) => s.Split(' ').Select(b => Convert.ToByte(b, 16)).ToArray();

    [Fact]
    public void ABootKeyboardHoldsSixKeysBesideItsModifierBits()
    {
        // The asserts expect keys split by how they are reported: 0x04 only through the six-slot
        // array, so CanSendKey is true and IsKeyBit false, and 0xE0 as a bit.
        var caps = PadForge.Common.Input.KbmDeviceCaps.FromDescriptor(Hex(
            "05 01 09 06 A1 01 05 07 19 E0 29 E7 15 00 25 01 75 01 95 08 81 02 95 01 75 08 81 01 " +
            "95 05 75 01 05 08 19 01 29 05 91 02 95 01 75 03 91 01 " +
            "95 06 75 08 15 00 25 65 05 07 19 00 29 65 81 00 C0"));

        Assert.True(caps.HasKeyboard);
        Assert.True(caps.HasKeyboardLeds);
        Assert.Equal(6, caps.KeyArraySlots);
        Assert.False(caps.NKeyRollover);
        Assert.True(caps.CanSendKey(0x04));     // A, in the array
        Assert.False(caps.IsKeyBit(0x04));
        Assert.True(caps.IsKeyBit(0xE0));       // Left Control, a bit of its own
        Assert.False(caps.CanSendKey(0x66));    // past the array's logical maximum
        Assert.False(caps.HasMouse);
    }

    [Fact]
    public void AThreeButtonWheelMouse()
    {
        // Three buttons make indices 0 to 2 sendable: 2 passes and 3 fails, so mouse button
        // numbers count from zero.
        var caps = PadForge.Common.Input.KbmDeviceCaps.FromDescriptor(Hex(
            "05 01 09 02 A1 01 09 01 A1 00 05 09 19 01 29 03 15 00 25 01 95 03 75 01 81 02 " +
            "95 01 75 05 81 01 05 01 09 30 09 31 09 38 15 81 25 7F 75 08 95 03 81 06 C0 C0"));

        Assert.True(caps.HasMouse);
        Assert.Equal(3, caps.MouseButtonCount);
        Assert.True(caps.CanSendMouseButton(2));
        Assert.False(caps.CanSendMouseButton(3));
        Assert.True(caps.HasWheel);
        Assert.False(caps.HasPan);
        Assert.False(caps.HasKeyboard);
    }
}
