using System.Collections.Generic;
using System.Linq;

namespace PadForge.Engine.Menus;

/// <summary>
/// The actions of each keyboard-menu layout, the virtual-pad input each is bound to by default,
/// and a menu's own bindings over those defaults. A menu stores only what differs from the
/// defaults; an explicit empty binding unbinds an action.
/// </summary>
public static class KeyboardMenuDefaults
{
    private static KeyboardInput Pad(string name, string and = "")
        => new("Gamepad " + name, "", and.Length > 0 ? "Gamepad " + and : "");

    private static readonly Dictionary<KeyboardLayout, (KeyboardControlAction Action, KeyboardInput Input)[]> s_layouts = new()
    {
        // Each stick steers over one half of the keyboard and its trigger types there.
        [KeyboardLayout.Split] = new[]
        {
            (KeyboardControlAction.TypeLeft, Pad("LeftStickX", "LeftTrigger")),
            (KeyboardControlAction.TypeRight, Pad("RightStickX", "RightTrigger")),
            (KeyboardControlAction.Backspace, Pad("ButtonX")),
            (KeyboardControlAction.Space, Pad("ButtonY")),
            (KeyboardControlAction.Shift, Pad("LeftShoulder")),
            (KeyboardControlAction.ShiftLock, Pad("LeftStick")),
            (KeyboardControlAction.Symbols, Pad("RightShoulder")),
            (KeyboardControlAction.Enter, Pad("ButtonStart")),
            (KeyboardControlAction.Close, Pad("ButtonB")),
            (KeyboardControlAction.Move, Pad("DPadUp")),
        },
        // The stick picks a wheel sector and the face buttons type its four letters.
        [KeyboardLayout.Wheel] = new[]
        {
            (KeyboardControlAction.WheelWest, Pad("ButtonX")),
            (KeyboardControlAction.WheelNorth, Pad("ButtonY")),
            (KeyboardControlAction.WheelEast, Pad("ButtonB")),
            (KeyboardControlAction.WheelSouth, Pad("ButtonA")),
            (KeyboardControlAction.Backspace, Pad("LeftShoulder")),
            (KeyboardControlAction.Space, Pad("RightShoulder")),
            (KeyboardControlAction.Capitals, Pad("LeftTrigger")),
            (KeyboardControlAction.Numbers, Pad("RightTrigger")),
            (KeyboardControlAction.Enter, Pad("ButtonStart")),
            (KeyboardControlAction.Close, Pad("ButtonBack")),
            (KeyboardControlAction.Move, Pad("RightStickX")),
        },
        // A pointer moves over a key grid and presses the key under it.
        [KeyboardLayout.Grid] = new[]
        {
            (KeyboardControlAction.Move, Pad("LeftStickX")),
            (KeyboardControlAction.Press, Pad("ButtonA")),
            (KeyboardControlAction.Backspace, Pad("ButtonX")),
            (KeyboardControlAction.Space, Pad("ButtonY")),
            (KeyboardControlAction.Enter, Pad("ButtonStart")),
            (KeyboardControlAction.CursorLeft, Pad("LeftShoulder")),
            (KeyboardControlAction.CursorRight, Pad("RightShoulder")),
            (KeyboardControlAction.Shift, Pad("LeftStick")),
            (KeyboardControlAction.Symbols, Pad("RightStick")),
            (KeyboardControlAction.SuggestionPrevious, Pad("DPadLeft")),
            (KeyboardControlAction.SuggestionAccept, Pad("DPadUp")),
            (KeyboardControlAction.SuggestionNext, Pad("DPadRight")),
            (KeyboardControlAction.Close, Pad("ButtonB")),
        },
    };

    /// <summary>The input that opens a keyboard menu by default: none, the menu opens from a macro or row.</summary>
    public static KeyboardInput DefaultOpenInput => KeyboardInput.None;

    /// <summary>The actions of a layout, in display order.</summary>
    public static IReadOnlyList<KeyboardControlAction> Actions(KeyboardLayout layout)
        => s_layouts.TryGetValue(layout, out var rows) ? rows.Select(r => r.Action).ToArray() : System.Array.Empty<KeyboardControlAction>();

    /// <summary>The input an action of a layout is bound to when the menu does not say otherwise.</summary>
    public static KeyboardInput DefaultInput(KeyboardLayout layout, KeyboardControlAction action)
    {
        if (s_layouts.TryGetValue(layout, out var rows))
            foreach (var row in rows)
                if (row.Action == action) return row.Input;
        return KeyboardInput.None;
    }

    /// <summary>The input the menu binds an action of a layout to: its own binding, else the default.</summary>
    public static KeyboardInput Effective(MenuDefinitionEntry menu, KeyboardLayout layout, KeyboardControlAction action)
    {
        var own = menu?.KeyboardBindings?.FirstOrDefault(b => b != null && b.Layout == layout && b.Action == action);
        return own != null ? own.ToInput() : DefaultInput(layout, action);
    }

    /// <summary>Binds an action of a layout; binding the default back drops the menu's own binding.</summary>
    public static void Set(MenuDefinitionEntry menu, KeyboardLayout layout, KeyboardControlAction action, KeyboardInput input)
    {
        menu.KeyboardBindings ??= new List<KeyboardBindingData>();
        menu.KeyboardBindings.RemoveAll(b => b == null || (b.Layout == layout && b.Action == action));
        var fallback = DefaultInput(layout, action);
        if (input.SameAs(ref fallback) && input.Threshold == fallback.Threshold) return;
        menu.KeyboardBindings.Add(KeyboardBindingData.From(layout, action, input));
    }

    /// <summary>The input that opens the menu.</summary>
    public static KeyboardInput OpenInput(MenuDefinitionEntry menu)
        => menu?.KeyboardOpen?.ToInput() ?? DefaultOpenInput;

    /// <summary>Sets the input that opens the menu.</summary>
    public static void SetOpenInput(MenuDefinitionEntry menu, KeyboardInput input)
        => menu.KeyboardOpen = input.IsEmpty && !input.HasAnd ? null : KeyboardBindingData.From(default, default, input);

    /// <summary>Whether the action is recorded as a stick position rather than a press.</summary>
    public static bool IsPointerAxis(KeyboardControlAction action)
        => action is KeyboardControlAction.Move or KeyboardControlAction.MoveKeyboard;

    /// <summary>
    /// Whether the action steers: a stick picks where and its "And" input presses, so the main
    /// input may be a reading that presses nothing.
    /// </summary>
    public static bool IsSteer(KeyboardControlAction action)
        => action is KeyboardControlAction.TypeLeft or KeyboardControlAction.TypeRight;
}
