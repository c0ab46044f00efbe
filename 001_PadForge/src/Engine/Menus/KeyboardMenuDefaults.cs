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

    // The actions each layout's keyboard reads (see OskEngine), with their default inputs. Every
    // layout also reads the common editing actions and MoveKeyboard; an action without a default
    // starts unbound.
    private static readonly Dictionary<KeyboardLayout, (KeyboardControlAction Action, KeyboardInput Input)[]> s_layouts = new()
    {
        // A focus moves over one key board and the type button presses the key under it.
        [KeyboardLayout.Grid] = new[]
        {
            (KeyboardControlAction.Up, Pad("DPadUp")),
            (KeyboardControlAction.Down, Pad("DPadDown")),
            (KeyboardControlAction.Left, Pad("DPadLeft")),
            (KeyboardControlAction.Right, Pad("DPadRight")),
            (KeyboardControlAction.Type, Pad("ButtonA")),
            (KeyboardControlAction.Shift, Pad("LeftStick")),
            (KeyboardControlAction.TogglePage, Pad("RightStick")),
            (KeyboardControlAction.Backspace, Pad("ButtonX")),
            (KeyboardControlAction.Space, Pad("ButtonY")),
            (KeyboardControlAction.CursorLeft, Pad("LeftShoulder")),
            (KeyboardControlAction.CursorRight, Pad("RightShoulder")),
            (KeyboardControlAction.Enter, Pad("ButtonStart")),
            (KeyboardControlAction.ExitAction, Pad("ButtonB")),
            (KeyboardControlAction.Suggestion0, KeyboardInput.None),
            (KeyboardControlAction.Suggestion1, KeyboardInput.None),
            (KeyboardControlAction.Suggestion2, KeyboardInput.None),
            (KeyboardControlAction.MoveKeyboard, Pad("ButtonBack")),
        },
        // Each stick steers over its half of the keyboard and that side's trigger types there.
        [KeyboardLayout.Split] = new[]
        {
            (KeyboardControlAction.TypeLeft, Pad("LeftTrigger")),
            (KeyboardControlAction.TypeRight, Pad("RightTrigger")),
            (KeyboardControlAction.Shift, Pad("LeftShoulder")),
            (KeyboardControlAction.Caps, Pad("LeftStick")),
            (KeyboardControlAction.TogglePage, Pad("RightShoulder")),
            (KeyboardControlAction.ArrowUp, Pad("DPadUp")),
            (KeyboardControlAction.ArrowDown, Pad("DPadDown")),
            (KeyboardControlAction.ArrowLeft, Pad("DPadLeft")),
            (KeyboardControlAction.ArrowRight, Pad("DPadRight")),
            (KeyboardControlAction.Backspace, Pad("ButtonX")),
            (KeyboardControlAction.Space, Pad("ButtonY")),
            (KeyboardControlAction.CursorLeft, KeyboardInput.None),
            (KeyboardControlAction.CursorRight, KeyboardInput.None),
            (KeyboardControlAction.Enter, Pad("ButtonStart")),
            (KeyboardControlAction.ExitAction, Pad("ButtonB")),
            (KeyboardControlAction.MoveKeyboard, Pad("ButtonBack")),
        },
        // The stick picks a petal, the held set buttons pick its characters, and the four face
        // actions type them.
        [KeyboardLayout.Wheel] = new[]
        {
            (KeyboardControlAction.Action0, Pad("ButtonX")),
            (KeyboardControlAction.Action1, Pad("ButtonY")),
            (KeyboardControlAction.Action2, Pad("ButtonB")),
            (KeyboardControlAction.Action3, Pad("ButtonA")),
            (KeyboardControlAction.MoveLeft, Pad("LeftTrigger")),
            (KeyboardControlAction.MoveRight, Pad("RightTrigger")),
            (KeyboardControlAction.MoveUp, Pad("DPadUp")),
            (KeyboardControlAction.MoveDown, Pad("DPadDown")),
            (KeyboardControlAction.Backspace, Pad("LeftShoulder")),
            (KeyboardControlAction.Space, Pad("RightShoulder")),
            (KeyboardControlAction.CursorLeft, Pad("DPadLeft")),
            (KeyboardControlAction.CursorRight, Pad("DPadRight")),
            (KeyboardControlAction.Enter, Pad("ButtonStart")),
            (KeyboardControlAction.ExitAction, Pad("ButtonBack")),
            (KeyboardControlAction.Suggestion0, KeyboardInput.None),
            (KeyboardControlAction.Suggestion1, KeyboardInput.None),
            (KeyboardControlAction.Suggestion2, KeyboardInput.None),
            (KeyboardControlAction.MoveKeyboard, Pad("RightStick")),
        },
    };

    /// <summary>
    /// The input that opens a keyboard menu by default: none, the menu opens from its layer (a
    /// shift activator's input or a macro's layer switch, see <see cref="MenuDefinitionEntry.LayerHoldsOpen"/>)
    /// or the pad page's open button.
    /// </summary>
    public static KeyboardInput DefaultOpenInput => KeyboardInput.None;

    /// <summary>
    /// The hosts a keyboard menu steers with (<see cref="MenuDefinitionEntry.HostDescriptor"/>): the
    /// pad's left stick (also when none is set), its right stick, or the first finger on the touch
    /// surface of the menu's device (else of the slot's devices). A recorded device axis steers with
    /// the axis pair it belongs to (0/1, 2/3, …).
    /// </summary>
    public const string LeftStickHost = "Gamepad LeftStick", RightStickHost = "Gamepad RightStick", TouchpadHost = "Touchpad 0";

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
        => action is KeyboardControlAction.Move;

    /// <summary>
    /// Whether the action steers: a stick picks where and its "And" input presses, so the main
    /// input may be a reading that presses nothing.
    /// </summary>
    public static bool IsSteer(KeyboardControlAction action)
        => action is KeyboardControlAction.TypeLeft or KeyboardControlAction.TypeRight;
}
