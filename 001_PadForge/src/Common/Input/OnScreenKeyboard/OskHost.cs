using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using PadForge.Engine;
using PadForge.Engine.Common.Mapping;
using PadForge.Engine.Menus;
using SDL;

namespace PadForge.Common.Input.OnScreenKeyboard;

/// <summary>
/// Runs the slots' on-screen keyboards. A slot's keyboard menu opens when its opening input is
/// pressed while the slot is on the menu's layer, as the slot comes onto the layer of a menu its
/// layer holds open, or when <see cref="Open"/> is called for it; while open, its
/// <see cref="OskEngine"/> is ticked every poll, with the menu's bindings read off the slot's pad
/// ("Gamepad …" reads) or off the device each binding names (its latest state as the engine keeps
/// it), the menu's host steering and the touch surface of the menu's (else the slot's) devices, and
/// types through its <see cref="IOskOutput"/>; moving the keyboard moves the menu's place on screen.
/// It closes when the engine asks to (<see cref="OskEngine.CloseRequested"/>), the overlay posts a
/// Close command or the slot leaves the layer that holds it open.
/// </summary>
public sealed class OskHost
{
    /// <summary>One slot's open keyboard.</summary>
    private sealed class Session(OskEngine engine, MenuDefinitionEntry menu)
    {
        public readonly OskEngine Engine = engine;
        public MenuDefinitionEntry Menu = menu;
        /// <summary>Looks up the suggestion row's words; the query version last asked for.</summary>
        public readonly OskPredictor Predictor = new();
        public int Asked = -1;
        /// <summary>Where the keyboard sits, in percent of the screen, with the parts of a percent moved.</summary>
        public float X = menu.PosXPercent, Y = menu.PosYPercent;
    }

    private readonly Func<IOskOutput> _output;
    private readonly Func<IOskLayout?> _layout;
    private readonly Dictionary<int, Session> _sessions = new();
    /// <summary>Whether each slot's menu opening input was held last poll: (slot, menu id).</summary>
    private readonly Dictionary<(int, int), bool> _openWas = new();
    /// <summary>Whether each slot was on the layer of each menu its layer holds open last poll: (slot, menu id).</summary>
    private readonly Dictionary<(int, int), bool> _layerWas = new();
    private readonly ConcurrentQueue<(int Slot, OskCommand Command)> _commands = new();
    private readonly ConcurrentQueue<(int Slot, int MenuId)> _opens = new();
    private readonly object _lock = new();
    /// <summary>The tick's device readings: the latest state of a device, and the slot's devices in order.</summary>
    private Func<Guid, CustomInputState?>? _states;
    private IReadOnlyList<Guid> _slotDevices = [];

    /// <param name="output">Where a keyboard's strokes go; by default the Windows SendInput path.</param>
    /// <param name="layout">The keyboard layout a keyboard shows when it opens; by default the
    /// foreground window's Windows layout.</param>
    public OskHost(Func<IOskOutput>? output = null, Func<IOskLayout?>? layout = null)
    {
        _output = output ?? (() => new OskWindowsOutput(OskWindowsKeyboard.ForegroundLayout, () => true));
        _layout = layout ?? (() => OperatingSystem.IsWindows() ? new OskWindowsLayout(OskWindowsKeyboard.ForegroundLayout()) : null);
    }

    /// <summary>Raised on the poll thread when a slot's keyboard opened, changed or closed.</summary>
    public event Action<int>? Changed;

    /// <summary>Opens the keyboard menu <paramref name="menuId"/> of the slot at its next tick.</summary>
    public void Open(int slot, int menuId) => _opens.Enqueue((slot, menuId));

    /// <summary>A command from the overlay, applied at the slot's next tick.</summary>
    internal void Post(int slot, OskCommand command) => _commands.Enqueue((slot, command));

    /// <summary>Whether the slot has a keyboard open.</summary>
    public bool IsOpen(int slot)
    {
        lock (_lock) return _sessions.ContainsKey(slot);
    }

    /// <summary>What the slot's keyboard shows now: its view, and the menu it runs; the closed
    /// view while none is open.</summary>
    public (OskView View, MenuDefinitionEntry? Menu) ViewOf(int slot, OskFamily family, long nowMs)
    {
        lock (_lock)
        {
            if (!_sessions.TryGetValue(slot, out var s)) return (OskView.Closed(nowMs), null);
            var layout = LayoutOf(s.Engine.Style);
            var bindings = new Dictionary<KeyboardControlAction, KeyboardInput>();
            foreach (var action in KeyboardMenuDefaults.Actions(layout))
                bindings[action] = KeyboardMenuDefaults.Effective(s.Menu, layout, action);
            // The hints show the host as what moves the keyboard's pointer.
            bindings[KeyboardControlAction.Move] = HostInput(s.Menu);
            return (OskView.Build(s.Engine, family, nowMs, slot, s.Menu.MenuId, bindings), s.Menu);
        }
    }

    /// <summary>
    /// One poll of a slot: opens its keyboard menu whose opening input went down (or that was
    /// asked for, or whose holding layer the slot came onto), applies the overlay's commands, ticks
    /// the open keyboard from the pad and closes it once it asks to or its holding layer is left.
    /// <paramref name="layer"/> is the slot's active layer (the base layer when null).
    /// </summary>
    public void Tick(int slot, IReadOnlyList<MenuDefinitionEntry>? menus, in Gamepad pad, long nowMs,
        Func<Guid, CustomInputState?>? states = null, IReadOnlyList<Guid>? slotDevices = null, string? layer = null)
    {
        bool changed = false;
        lock (_lock)
        {
            _states = states;
            _slotDevices = slotDevices ?? [];
            _sessions.TryGetValue(slot, out var session);
            int version = session?.Engine.Version ?? -1;

            // Opening inputs: a press edge on the menu's layer opens the menu unless a keyboard is
            // open already; a menu its layer holds open opens as the slot comes onto the layer (a
            // shift activator's input or a macro's layer switch) and closes as the slot leaves it.
            string on = layer ?? InputManager.BaseLayer;
            if (menus != null)
                foreach (var menu in menus)
                {
                    if (menu == null || menu.Kind != MenuKind.Keyboard) continue;
                    bool onLayer = string.IsNullOrEmpty(menu.LayerMask) || menu.LayerMask == on;
                    var open = KeyboardMenuDefaults.OpenInput(menu);
                    bool down = onLayer && !open.IsEmpty && Down(open, in pad);
                    _openWas.TryGetValue((slot, menu.MenuId), out bool was);
                    _openWas[(slot, menu.MenuId)] = down;
                    if (down && !was && session == null) { session = Start(slot, menu, in pad); changed = true; }
                    if (!menu.LayerHoldsOpen || string.IsNullOrEmpty(menu.LayerMask)) continue;
                    _layerWas.TryGetValue((slot, menu.MenuId), out bool wasOn);
                    _layerWas[(slot, menu.MenuId)] = onLayer;
                    if (onLayer && !wasOn && session == null) { session = Start(slot, menu, in pad); changed = true; }
                    else if (!onLayer && wasOn && session?.Menu.MenuId == menu.MenuId) session.Engine.CloseRequested = true;
                }
            var asked = new List<(int, int)>();
            while (_opens.TryDequeue(out var o)) asked.Add(o);
            foreach (var (s, menuId) in asked)
            {
                if (s != slot) { _opens.Enqueue((s, menuId)); continue; }
                if (session != null || menus == null) continue;
                foreach (var menu in menus)
                    if (menu != null && menu.Kind == MenuKind.Keyboard && menu.MenuId == menuId)
                    { session = Start(slot, menu, in pad); changed = true; break; }
            }

            // The overlay's commands for this slot; others wait for their own slot.
            var pending = new List<(int, OskCommand)>();
            while (_commands.TryDequeue(out var c)) pending.Add(c);
            foreach (var (s, command) in pending)
            {
                if (s != slot) { _commands.Enqueue((s, command)); continue; }
                if (session == null) continue;
                switch (command.Kind)
                {
                    case OskCommandKind.Close: session.Engine.CloseRequested = true; break;
                    case OskCommandKind.ClickKey: session.Engine.ClickKey(command.A, command.B, command.C); break;
                    case OskCommandKind.ClickWheel: session.Engine.ClickWheel(command.A, command.B); break;
                }
            }

            if (session != null)
            {
                if (!session.Engine.CloseRequested)
                    session.Engine.Tick(StateOf(session.Menu, LayoutOf(session.Engine.Style), in pad), nowMs);
                // The keyboard's own move shifts the menu's place; a place set meanwhile (a drag) is taken first.
                var (dx, dy) = session.Engine.TakeMove();
                if (dx != 0 || dy != 0)
                {
                    if ((int)MathF.Round(session.X) != session.Menu.PosXPercent) session.X = session.Menu.PosXPercent;
                    if ((int)MathF.Round(session.Y) != session.Menu.PosYPercent) session.Y = session.Menu.PosYPercent;
                    session.X = Math.Clamp(session.X + dx, 0, 100);
                    session.Y = Math.Clamp(session.Y + dy, 0, 100);
                    session.Menu.PosXPercent = (int)MathF.Round(session.X);
                    session.Menu.PosYPercent = (int)MathF.Round(session.Y);
                    changed = true;
                }
                // The suggestion lookup (Windows text prediction) follows the engine's query, and its answer goes back to the engine.
                var (word, previous, query) = session.Engine.SuggestionQuery;
                if (OperatingSystem.IsWindows() && session.Engine.Settings.Suggestions && query != session.Asked)
                    session.Predictor.Request(session.Engine.Layout?.LanguageTag!, word, previous, session.Asked = query);
                if (session.Predictor.TryTake(out int answered, out var words)) session.Engine.SetSuggestions(answered, words);
                if (session.Engine.CloseRequested)
                {
                    session.Engine.Close();
                    _sessions.Remove(slot);
                    changed = true;
                }
                else if (session.Engine.Version != version) changed = true;
            }
        }
        if (changed) Changed?.Invoke(slot);
    }

    /// <summary>Closes every keyboard, as when the engine stops.</summary>
    public void CloseAll()
    {
        int[] slots;
        lock (_lock)
        {
            slots = new int[_sessions.Count];
            _sessions.Keys.CopyTo(slots, 0);
            foreach (var s in _sessions.Values) s.Engine.Close();
            _sessions.Clear();
        }
        foreach (var slot in slots) Changed?.Invoke(slot);
    }

    private Session Start(int slot, MenuDefinitionEntry menu, in Gamepad pad)
    {
        var engine = new OskEngine(_output());
        engine.SetLayout(_layout());
        var layout = LayoutOf(menu);
        engine.ApplySettings(new OskSettings { Style = StyleOf(layout) }, force: true);
        // What is held as the keyboard opens (its own opening input among it) stays guarded.
        engine.Open(StateOf(menu, layout, in pad));
        var session = new Session(engine, menu);
        _sessions[slot] = session;
        return session;
    }

    /// <summary>The control scheme a keyboard menu stores its bindings under.</summary>
    private static KeyboardLayout LayoutOf(MenuDefinitionEntry menu) => menu.KeyboardLayout;

    private static KeyboardLayout LayoutOf(OskStyle style) => style switch
    {
        OskStyle.Wheel => KeyboardLayout.Wheel,
        OskStyle.Grid => KeyboardLayout.Grid,
        _ => KeyboardLayout.Split,
    };

    private static OskStyle StyleOf(KeyboardLayout layout) => layout switch
    {
        KeyboardLayout.Wheel => OskStyle.Wheel,
        KeyboardLayout.Grid => OskStyle.Grid,
        _ => OskStyle.Split,
    };

    /// <summary>
    /// The menu's actions of a layout as read now; the menu's host steers as the first stick and the
    /// pad's other stick as the second (the right one beside any host but the right stick); the
    /// fingers on the touch surface of the first of the menu's devices that has one down (a press of
    /// the surface clicks each), unless that surface is the host.
    /// </summary>
    internal OskControlState StateOf(MenuDefinitionEntry menu, KeyboardLayout layout, in Gamepad pad)
    {
        var state = new OskControlState();
        foreach (var action in KeyboardMenuDefaults.Actions(layout))
        {
            if ((int)action >= OskControlState.ActionCount) continue;
            var input = KeyboardMenuDefaults.Effective(menu, layout, action);
            state.Down[(int)action] = !input.IsEmpty && Down(input, in pad);
        }
        // Stick up is negative y, as the keyboard steers down the screen.
        float lx = pad.ThumbLX / 32767f, ly = -pad.ThumbLY / 32767f, rx = pad.ThumbRX / 32767f, ry = -pad.ThumbRY / 32767f;
        var host = SourceCoercion.StripLegacyPrefix((menu.HostDescriptor ?? "").Trim(), out _, out _);
        bool right = host.StartsWith(KeyboardMenuDefaults.RightStickHost, StringComparison.Ordinal);
        (state.SX, state.SY, state.S2X, state.S2Y) = right ? (rx, ry, lx, ly) : (lx, ly, rx, ry);
        CustomInputState? touched = null;
        foreach (var device in DevicesOf(menu))
            if (_states?.Invoke(device) is { } read && Array.IndexOf(read.TouchDown, true) >= 0) { touched = read; break; }
        if (host == KeyboardMenuDefaults.TouchpadHost)
        {
            int f = touched == null ? -1 : Array.IndexOf(touched.TouchDown, true);
            (state.SX, state.SY) = f < 0 ? (0f, 0f) : (touched!.TouchX[f] * 2 - 1, touched.TouchY[f] * 2 - 1);
            return state;
        }
        if (host.StartsWith("Axis ", StringComparison.Ordinal) && int.TryParse(host[5..], out int axis) && axis >= 0)
            foreach (var device in DevicesOf(menu))
            {
                if (_states?.Invoke(device) is not { } read) continue;
                state.SX = (float)InputManager.ReadDescriptor(read, "Axis " + (axis & ~1)).Value;
                state.SY = (float)InputManager.ReadDescriptor(read, "Axis " + (axis | 1)).Value;
                break;
            }
        if (touched != null)
        {
            bool click = touched.Buttons[(int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_TOUCHPAD];
            state.Touch = new OskTouch[CustomInputState.MaxTouchFingers];
            for (int f = 0; f < state.Touch.Length; f++)
                state.Touch[f] = new OskTouch(touched.TouchDown[f], touched.TouchX[f], touched.TouchY[f], click);
        }
        return state;
    }

    /// <summary>The devices the menu's host and touch surface are read on: its own device, else the slot's.</summary>
    private IReadOnlyList<Guid> DevicesOf(MenuDefinitionEntry menu)
        => Guid.TryParse(menu.DeviceGuid, out var own) ? [own] : _slotDevices;

    /// <summary>The menu's host as an input: a stick as its X reading, else the host read on the menu's device.</summary>
    private static KeyboardInput HostInput(MenuDefinitionEntry menu)
    {
        var host = menu.HostDescriptor ?? "";
        if (host.StartsWith(KeyboardMenuDefaults.RightStickHost, StringComparison.Ordinal)) return new("Gamepad RightStickX");
        if (host.Length == 0 || host.StartsWith(KeyboardMenuDefaults.LeftStickHost, StringComparison.Ordinal)) return new("Gamepad LeftStickX");
        return new(host, menu.DeviceGuid ?? "");
    }

    /// <summary>
    /// Whether an input (and its "And" half) is held: on the slot's pad when it names no device,
    /// else on the device it names, as the recorder stores it ("Button n", "POV n Up", "Axis n"
    /// with the legacy "I"/"H" flags).
    /// </summary>
    private bool Down(KeyboardInput input, in Gamepad pad)
    {
        if (!HeldOn(input.Descriptor, input.DeviceGuid, input.ThresholdPercent, in pad)) return false;
        return !input.HasAnd || HeldOn(input.AndDescriptor, input.AndDeviceGuid, input.ThresholdPercent, in pad);
    }

    private bool HeldOn(string descriptor, string deviceGuid, int thresholdPercent, in Gamepad pad)
    {
        if (string.IsNullOrEmpty(deviceGuid)) return Held(descriptor, thresholdPercent, in pad);
        if (!Guid.TryParse(deviceGuid, out var guid) || _states?.Invoke(guid) is not { } state) return false;
        var name = SourceCoercion.StripLegacyPrefix((descriptor ?? "").Trim(), out bool invert, out _);
        var read = InputManager.ReadDescriptor(state, name);
        if (read.Kind == InputManager.ReadKind.None) return false;
        // An axis is pressed past the threshold in its direction (the other one when inverted).
        return read.Kind == InputManager.ReadKind.Axis
            ? (invert ? -read.Value : read.Value) >= thresholdPercent / 100.0
            : (invert ? 1 - read.Value : read.Value) >= 0.5;
    }

    private static bool Held(string descriptor, int thresholdPercent, in Gamepad pad)
    {
        var name = SourceCoercion.StripLegacyPrefix((descriptor ?? "").Trim(), out bool negative, out _);
        if (!name.StartsWith("Gamepad ", StringComparison.Ordinal)) return false;
        float limit = thresholdPercent / 100f;
        float Axis(short v) => (negative ? -v : v) / 32767f;
        return name["Gamepad ".Length..] switch
        {
            "ButtonA" => pad.IsButtonPressed(Gamepad.A),
            "ButtonB" => pad.IsButtonPressed(Gamepad.B),
            "ButtonX" => pad.IsButtonPressed(Gamepad.X),
            "ButtonY" => pad.IsButtonPressed(Gamepad.Y),
            "LeftShoulder" => pad.IsButtonPressed(Gamepad.LeftShoulder),
            "RightShoulder" => pad.IsButtonPressed(Gamepad.RightShoulder),
            "ButtonBack" => pad.IsButtonPressed(Gamepad.Back),
            "ButtonStart" => pad.IsButtonPressed(Gamepad.Start),
            "ButtonGuide" => pad.IsButtonPressed(Gamepad.Guide),
            "LeftStick" => pad.IsButtonPressed(Gamepad.LeftThumb),
            "RightStick" => pad.IsButtonPressed(Gamepad.RightThumb),
            "DPadUp" => pad.IsButtonPressed(Gamepad.DPadUp),
            "DPadDown" => pad.IsButtonPressed(Gamepad.DPadDown),
            "DPadLeft" => pad.IsButtonPressed(Gamepad.DPadLeft),
            "DPadRight" => pad.IsButtonPressed(Gamepad.DPadRight),
            "LeftTrigger" => pad.LeftTrigger / 65535f >= limit,
            "RightTrigger" => pad.RightTrigger / 65535f >= limit,
            "LeftStickX" => Axis(pad.ThumbLX) >= limit,
            "LeftStickY" => Axis(pad.ThumbLY) >= limit,
            "RightStickX" => Axis(pad.ThumbRX) >= limit,
            "RightStickY" => Axis(pad.ThumbRY) >= limit,
            _ => false,
        };
    }
}
