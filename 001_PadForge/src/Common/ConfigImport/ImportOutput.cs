using PadForge.Common.Input;
using PadForge.Common.Input.Macro;
using PadForge.Engine;
using PadForge.Engine.Data;

namespace PadForge.Common.ConfigImport;

/// <summary>
/// An output a translated binding or macro step drives: a key, a mouse button, move or wheel, or a
/// virtual pad's button, trigger or stick direction. It names its mapping-row target and gives the
/// macro actions that press, release, flip or tap it.
/// </summary>
internal sealed class ImportOutput
{
    /// <summary>The mouse buttons' virtual keys, by button index (left, right, middle, X1, X2).</summary>
    private static readonly int[] MouseVirtualKeys = [0x01, 0x02, 0x04, 0x05, 0x06];
    private static readonly string[] MouseNames = ["Left", "Right", "Middle", "X1", "X2"];

    /// <summary>The virtual key of a key, or the button index of a mouse button.</summary>
    private int _code;

    public ImportOutputKind Kind { get; private init; }

    /// <summary>The mapping-row target, e.g. "ButtonA", "LeftThumbAxisX", "KbmMouseX".</summary>
    public string Target { get; private init; } = "";

    public string Label { get; private init; } = "";

    /// <summary>Drives the target's negative direction (stick up or left, mouse up or left).</summary>
    public bool Negative { get; private init; }

    /// <summary>The virtual pad a pad output goes to; keyboard/mouse outputs ignore it.</summary>
    public int PadId { get; set; } = 1;

    /// <summary>A pad button's bit in the virtual controller's button mask; 0 when it has none.</summary>
    public ushort PadBit { get; private init; }

    /// <summary>A stick deflection below full, as a fraction; 0 when full.</summary>
    public double Scale { get; set; }

    /// <summary>The output accumulates instead of holding a value.</summary>
    public bool Relative { get; set; }

    /// <summary>Keyboard and mouse outputs belong to the keyboard/mouse slot.</summary>
    public bool IsKbm => Kind is ImportOutputKind.Key or ImportOutputKind.MouseButton or ImportOutputKind.MouseMove or ImportOutputKind.MouseWheel;

    /// <summary>Whether a mapping row can carry the output; a scaled or accumulating stick needs a macro.</summary>
    public bool HasRow => Kind is not (ImportOutputKind.StickX or ImportOutputKind.StickY) || (!Relative && Scale == 0);

    /// <summary>A key's name, e.g. "Space" or "F5".</summary>
    public static string KeyName(int vk) => SdlKeyboardWrapper.KeyName(vk);

    public static ImportOutput Key(int vk) => new()
    {
        Kind = ImportOutputKind.Key, _code = vk, Target = "KbmKey" + vk, Label = KeyName(vk),
    };

    /// <summary>A mouse button by index: 0 left, 1 right, 2 middle, 3 X1, 4 X2.</summary>
    public static ImportOutput Mouse(int button) => new()
    {
        Kind = ImportOutputKind.MouseButton, _code = button,
        Target = "KbmMouse" + MouseNames[button], Label = "Mouse " + MouseNames[button],
    };

    public static ImportOutput MouseMove(bool horizontal, bool negative) => new()
    {
        Kind = ImportOutputKind.MouseMove, Negative = negative, Relative = true,
        Target = (horizontal ? "KbmMouseX" : "KbmMouseY") + (negative ? "Neg" : ""),
        Label = "Mouse " + (horizontal ? (negative ? "Left" : "Right") : (negative ? "Up" : "Down")),
    };

    public static ImportOutput MouseWheel(bool horizontal, bool negative) => new()
    {
        Kind = ImportOutputKind.MouseWheel, Negative = negative, Relative = true,
        Target = (horizontal ? "KbmWheelX" : "KbmWheelY") + (negative ? "Neg" : ""),
        Label = "Wheel " + (horizontal ? (negative ? "Left" : "Right") : (negative ? "Up" : "Down")),
    };

    /// <summary>A virtual pad button by its target name.</summary>
    public static ImportOutput Pad(string target) => new()
    {
        Kind = ImportOutputKind.PadButton, Target = target, Label = target, PadBit = BitOf(target),
    };

    public static ImportOutput Trigger(string target) => new()
    {
        Kind = ImportOutputKind.TriggerValue, Target = target, Label = target.Replace("Trigger", " trigger"),
    };

    /// <summary>A stick axis target ("LeftThumbAxisX" … "RightThumbAxisY") pushed one way.</summary>
    public static ImportOutput Stick(string target, bool negative = false)
    {
        bool vertical = target.EndsWith('Y');
        var side = target.StartsWith("Left", StringComparison.Ordinal) ? "Left" : "Right";
        return new ImportOutput
        {
            Kind = vertical ? ImportOutputKind.StickY : ImportOutputKind.StickX, Target = target, Negative = negative,
            Label = side + " stick " + (vertical ? (negative ? "Up" : "Down") : (negative ? "Left" : "Right")),
        };
    }

    /// <summary>The macro axis a trigger or stick output drives (a mouse move or wheel: its X or Y), and the
    /// value it holds there.</summary>
    public (MacroAxisTarget Axis, short Value) AxisPayload()
    {
        var axis = Target switch
        {
            "LeftThumbAxisX" => MacroAxisTarget.LeftStickX,
            "LeftThumbAxisY" => MacroAxisTarget.LeftStickY,
            "RightThumbAxisX" => MacroAxisTarget.RightStickX,
            "RightThumbAxisY" => MacroAxisTarget.RightStickY,
            "LeftTrigger" => MacroAxisTarget.LeftTrigger,
            "RightTrigger" => MacroAxisTarget.RightTrigger,
            "KbmMouseX" or "KbmMouseXNeg" or "KbmWheelX" or "KbmWheelXNeg" => MacroAxisTarget.LeftStickX,
            "KbmMouseY" or "KbmMouseYNeg" or "KbmWheelY" or "KbmWheelYNeg" => MacroAxisTarget.LeftStickY,
            _ => MacroAxisTarget.None,
        };
        var full = Scale > 0 ? Scale : 1.0;
        var value = Negative ? Math.Round(short.MinValue * full) : Math.Round(short.MaxValue * full);
        return (axis, (short)value);
    }

    /// <summary>Presses the output and keeps it down; null when it has nothing to hold.</summary>
    public ActionData? Down() => Latch(MacroLatchDirection.On);

    /// <summary>Lets the output go; null when it has nothing to release.</summary>
    public ActionData? Up() => Latch(MacroLatchDirection.Off);

    /// <summary>Flips the output between down and up; null for axes, moves and the wheel.</summary>
    public ActionData? Flip() => Kind is ImportOutputKind.TriggerValue or ImportOutputKind.StickX or ImportOutputKind.StickY
        ? null : Latch(MacroLatchDirection.Toggle);

    /// <summary>Presses the output for <paramref name="ms"/> and lets it go; null when the macro model
    /// has no action for it (a pad button without a bit, mouse moves and the wheel).</summary>
    public ActionData? Tap(int ms) => Kind switch
    {
        ImportOutputKind.Key => new ActionData { Type = MacroActionType.KeyPress, KeyCode = _code, DurationMs = ms },
        ImportOutputKind.MouseButton => new ActionData { Type = MacroActionType.KeyPress, KeyCode = MouseVirtualKeys[_code], DurationMs = ms },
        ImportOutputKind.PadButton when PadBit != 0 => new ActionData { Type = MacroActionType.KeyPress, ButtonFlags = PadBit, DurationMs = ms },
        ImportOutputKind.TriggerValue or ImportOutputKind.StickX or ImportOutputKind.StickY => Axis(MacroActionType.AxisSetLatched, ms),
        _ => null,
    };

    /// <summary>One beat of a pulsing output, repeated while the macro is held: a tap of
    /// <paramref name="ms"/>. Null where there is no tap.</summary>
    public ActionData? Pulse(int ms) => Kind is ImportOutputKind.TriggerValue or ImportOutputKind.StickX or ImportOutputKind.StickY ? null : Tap(ms);

    /// <summary>An accumulating step held for <paramref name="ms"/>: a stick adds its push to its axis, a
    /// mouse move nudges the pointer as far as a full push moves it in that time, and the wheel turns a
    /// detent, held at least as long as a fully pushed wheel row takes for one.</summary>
    public ActionData? Add(int ms) => Kind switch
    {
        ImportOutputKind.StickX or ImportOutputKind.StickY => Axis(MacroActionType.AxisAdd, ms),
        ImportOutputKind.MouseMove => Axis(MacroActionType.MouseNudge, ms),
        ImportOutputKind.MouseWheel => Axis(MacroActionType.MouseWheelTap, Math.Max(ms, (int)(1000 / InputManager.KbmWheelDetentsPerSecond))),
        _ => null,
    };

    private ActionData? Latch(MacroLatchDirection direction) => Kind switch
    {
        ImportOutputKind.Key => new ActionData { Type = MacroActionType.ToggleKey, KeyCode = _code, LatchDirection = direction },
        ImportOutputKind.MouseButton => new ActionData { Type = MacroActionType.ToggleMouseButton, MouseButton = _code, LatchDirection = direction },
        ImportOutputKind.PadButton when PadBit != 0 => new ActionData { Type = MacroActionType.ToggleVcButton, ButtonFlags = PadBit, LatchDirection = direction },
        ImportOutputKind.TriggerValue or ImportOutputKind.StickX or ImportOutputKind.StickY => direction switch
        {
            MacroLatchDirection.On => Axis(MacroActionType.AxisSetLatched, 0),
            MacroLatchDirection.Off => new ActionData { Type = MacroActionType.AxisLatchRelease, AxisTarget = AxisPayload().Axis },
            _ => null,
        },
        _ => null,
    };

    private ActionData Axis(MacroActionType type, int ms)
    {
        var (axis, value) = AxisPayload();
        return new ActionData { Type = type, AxisTarget = axis, AxisValue = value, DurationMs = ms };
    }

    private static ushort BitOf(string target) => target switch
    {
        "DPadUp" => Gamepad.DPadUp,
        "DPadDown" => Gamepad.DPadDown,
        "DPadLeft" => Gamepad.DPadLeft,
        "DPadRight" => Gamepad.DPadRight,
        "ButtonStart" => Gamepad.Start,
        "ButtonBack" => Gamepad.Back,
        "LeftThumbButton" => Gamepad.LeftThumb,
        "RightThumbButton" => Gamepad.RightThumb,
        "LeftShoulder" => Gamepad.LeftShoulder,
        "RightShoulder" => Gamepad.RightShoulder,
        "ButtonGuide" => Gamepad.Guide,
        "ButtonA" => Gamepad.A,
        "ButtonB" => Gamepad.B,
        "ButtonX" => Gamepad.X,
        "ButtonY" => Gamepad.Y,
        _ => 0,
    };
}
