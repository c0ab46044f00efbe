using PadForge.Engine.Menus;

namespace PadForge.Common.Input.OnScreenKeyboard;

/// <summary>
/// The keyboard's state and logic, independent of the overlay window: focus, modifier latches,
/// word tracking, special actions, settings, resetting.
/// </summary>
public sealed partial class OskEngine
{
    /// <summary>Per-style focus memory. Col is the target x-center within the row, in key units,
    /// so moving up/down keeps the column instead of snapping to horizontal centers.</summary>
    public sealed class Focus(int r, int i)
    {
        public int R = r;
        public int I = i;
        public float Col = -1;
    }

    public const int NavDelayMs = 380;
    public const int NavIntervalMs = 90;

    /// <summary>Delay before a held button starts repeating.</summary>
    public int RepeatDelayMs { get; set; } = 500;

    /// <summary>Interval between repeats once a held button repeats.</summary>
    public int RepeatIntervalMs { get; set; } = 33;

    /// <summary>How close together two trigger presses must be to type the space between two sides.</summary>
    public const int ChordWindowMs = 90;

    /// <summary>Share of the press threshold a stick must fall under to release a direction,
    /// so a direction does not flicker.</summary>
    public const float SteerReleaseShare = 0.7f;

    /// <summary>Percent a stick moves the pointer per second, at full deflection.</summary>
    public const float MovePercentPerSecond = 60;

    private readonly IOskOutput _out;
    private int _queryVersion;

    /// <summary>Pointer motion (percent) since the last <see cref="TakeMove"/>.</summary>
    private float _moveX, _moveY;

    /// <summary>Guard whatever is held at the next tick; set when the style changes.</summary>
    private bool _guardOnNextTick;

    /// <summary>Styles and rows the user has chosen for themselves. A settings push only takes
    /// over a setting when it changes it.</summary>
    private int _ownStyles, _ownRows;

    private OskBoard[]? _boards;

    public OskSettings Settings { get; private set; } = OskSettings.Default;

    public OskEngine(IOskOutput output) => _out = output;

    public IOskLayout? Layout { get; private set; }

    public OskStyle Style { get; private set; }

    /// <summary>Whether the function row is shown above the letters.</summary>
    public bool FunctionRow { get; private set; }

    public bool IsOpen { get; private set; }

    /// <summary>
    /// Bumped by anything that can change what the boards show (open, page, layout, row, style).
    /// The shell watches it even while closed, to rebuild when opened again.
    /// </summary>
    public int Version { get; private set; }

    /// <summary>Set when the exit action fires; the shell closes the overlay.</summary>
    public bool CloseRequested { get; set; }

    /// <summary>0 none, 1 latched, 2 locked.</summary>
    public int ShiftState { get; private set; }

    public int CtrlState { get; private set; }

    public int AltState { get; private set; }

    public int WinState { get; private set; }

    public int AltGrState { get; private set; }

    /// <summary>0 letters, 1 symbols.</summary>
    public int Page { get; private set; }

    /// <summary>The word being typed so far, and the one before it.</summary>
    private string _word = "", _prevWord = "";

    /// <summary>What the suggestion row offers now.</summary>
    public string[] Suggestions { get; private set; } = [];

    /// <summary>The word being typed, the word before it and the query version, for the suggestion lookup.</summary>
    public (string, string, int) SuggestionQuery => (_word, _prevWord, _queryVersion);

    public readonly Focus GridFocus = new(1, 1), LeftFocus = new(1, 1), RightFocus = new(1, 0);

    // --- input state ---

    /// <summary>Last pressed state pushed, per action.</summary>
    private readonly bool[] _was = new bool[48];

    /// <summary>Actions whose press belongs to the gesture that opened the keyboard. They are
    /// unheld in the pushed state until released, so opening with the direction still deflected
    /// neither clicks a key nor carries a repeat delay into keyboard input.</summary>
    private readonly bool[] _guard = new bool[48];
    private bool _guardSteer, _guardSteer2;
    private bool[] _touchGuard = new bool[4];

    private readonly bool[] _touchClickWas = new bool[4];

    private OskControlState _pad = new();
    private long _lastTickMs = -1;

    /// <summary>Which direction each stick is heading its menu in: index 0 left, 1 right.</summary>
    private readonly string?[] _steerDir = new string?[2];

    /// <summary>A trigger press waiting for its chord partner: which side, and since when.</summary>
    private (int side, long at)? _pendingTrigger;

    /// <summary>Whether the pointer moved while the move button was held. While it has, the release
    /// of a shared button does not fire.</summary>
    private bool _movedDuringHold;

    /// <summary>Flick threshold: enter and leave a petal differently so one sits on a boundary
    /// without flickering.</summary>
    private float SteerPress => Math.Clamp(Settings.SteerDeadzone, 0.01f, 0.95f);

    /// <summary>
    /// The deadzone is clamped to 0.01..0.95. A deadzone of 0.5 gives a release radius of 0.35.
    /// </summary>
    private float SteerRelease => SteerPress * SteerReleaseShare;

    /// <summary>Which character set the wheel shows, chosen by the held set buttons.</summary>
    public int WheelSet { get; private set; }

    /// <summary>Swaps the keyboard layout, dropping everything built from the old one.</summary>
    public void SetLayout(IOskLayout? layout)
    {
        // The same layout object keeps every cache.
        if (ReferenceEquals(layout, Layout)) return;
        Layout = layout;
        _boards = null;
        _wheel = null;
        _reverse = null;
        Version++;
    }

    /// <summary>Caps latched or released somewhere the engine does not own the key, to repaint
    /// the letters into their cased position.</summary>
    public void NoteCapsChanged() => Version++;

    // --- lifecycle ---

    /// <summary>Opens with whatever was held then guarded, clearing state.</summary>
    public void Open(OskControlState heldNow)
    {
        IsOpen = true;
        _guardOnNextTick = false;

        ShiftState = AltState = CtrlState = WinState = AltGrState = 0;
        Page = 0;
        _word = _prevWord = "";
        // Replies to queries from before opening are dropped.
        _queryVersion++;
        Suggestions = [];
        CloseRequested = false;
        _moveX = _moveY = 0;

        // ResetTransients clears the last-pressed state first, then the guard fills from what is
        // held now.
        ResetTransients();
        GuardEverything(heldNow);
        // Page is back on letters, so the boards rebuild.
        _boards = null;
        Version++;
    }

    public void Close()
    {
        IsOpen = false;
        CloseRequested = false;
        // Modifiers and words stay as they are; Open clears them.
        ResetTransients();
        Version++;
    }

    /// <summary>Returns the move accumulated since the last call, and clears it.</summary>
    public System.ValueTuple<float, float> TakeMove()
    {
        var m = (_moveX, _moveY);
        _moveX = _moveY = 0;
        return m;
    }

    /// <summary>The style's boards, built once and cached: one for the grid, two for the split.
    /// Wheel builds none and shows its rings from <see cref="WheelSets"/> instead.</summary>
    public OskBoard[] Boards()
    {
        if (_boards is not null) return _boards;

        if (Style == OskStyle.Wheel) return _boards = [];

        // The symbol page replaces the character rows; the letters page passes null.
        var rows = OskLayoutFrame.Rows(Layout, Page == 1 ? OskLayoutFrame.SymbolsOrDefault(Settings.Symbols) : null, FunctionRow);
        var suggestions = Settings.Suggestions;

        if (Style == OskStyle.Grid)
        {
            var max = rows.Max(r => r.Sum(k => k.W));
            // A widest row of 15 units gives groups of 5, 5 and 5; one of 14.5 gives 5, 5 and 4.5.
            var z = (float)Math.Ceiling(max / 3);
            var zo = (float)Math.Ceiling((max - z) / 2);
            // three column groups: a third, half of the rest, and what remains
            _boards = [OskBoard.Build(rows, false, suggestions, [z, zo, max - z - zo])];
        }
        else
        {
            var (upper, lower) = OskLayoutFrame.SplitRows(rows, FunctionRow);
            var listWidth = upper.Max(r => r.Sum(k => k.W));
            var strip = lower.Max(r => r.Sum(k => k.W));
            // The first group takes the rounded-up half: a strip of 11 units gives 6 and 5.
            var width = (float)Math.Ceiling(strip / 2);
            _boards =
            [
                OskBoard.Build(upper, true, suggestions, [listWidth]),
                OskBoard.Build(lower, false, suggestions, [width, strip - width]).WithSuggestionStart(1),
            ];
        }

        // Columns remembered against the old geometry are dropped. Normalize takes each again from
        // its focused key's center.
        foreach (var f in (List<Focus>)[GridFocus, LeftFocus, RightFocus]) f.Col = -1;
        return _boards;
    }

    /// <summary>The wheel's character sets, built once per layout.</summary>
    private object[][]? _wheel;

    public object[][] WheelSets() => _wheel ??= OskLayoutFrame.WheelSets(Layout);

    /// <summary>
    /// A suggestion key is enabled only while its slot holds a word.
    /// </summary>
    public bool IsEnabled(OskKey k) => k.Kind == OskKeyKind.Suggestion
        ? k.SuggestionIndex < Suggestions.Length && !string.IsNullOrEmpty(Suggestions[k.SuggestionIndex])
        : k.IsEnabled;

    /// <summary>Index of the enabled key in <paramref name="b"/>'s row <paramref name="br"/> whose
    /// span lies nearest the column, or -1 where the row has none.</summary>
    private int Nearest(OskBoard b, int br, float col)
    {
        int idx = -1;
        float min = float.MaxValue;
        var row = b.Rows[br];
        for (var i = 0; i < row.Length; i++)
        {
            if (!IsEnabled(row[i])) continue;
            float start = b.Starts[br][i], end = start + row[i].W;
            // Distance is 0 inside the span [start, end) and otherwise runs to the nearer edge. On
            // a tie the earlier key is kept.
            float dist = col >= start && col < end ? 0 : Math.Min(Math.Abs(col - start), Math.Abs(col - end));
            if (dist < min) { min = dist; idx = i; }
        }
        return idx;
    }

    public void Normalize(Focus f, OskBoard b)
    {
        // Count of rows below the suggestion rows. R is relative to them and runs from -Offset up
        // to first - 1.
        var first = b.Rows.Length - b.Offset;
        if (f.R < -b.Offset) f.R = 0;
        if (f.R >= first) f.R = first - 1;
        // negative rows are the suggestion row, where the board has one
        if (!b.HasSuggestionRow && f.R < 0) f.R = 0;

        var br = f.R + b.Offset;
        var row = b.Rows[br];
        if (f.I < 0) f.I = 0;
        if (f.I >= row.Length) f.I = row.Length - 1;
        // Col is only filled in when unset, so a remembered column survives vertical moves.
        if (f.Col < 0) f.Col = b.Starts[br][f.I] + row[f.I].W / 2;

        if (!IsEnabled(row[f.I]))
        {
            var n = Nearest(b, br, f.Col);
            // A row with nothing enabled, such as an empty suggestion row, sends the focus to row
            // 0. Math.Max keeps the index valid even if that row has nothing enabled either.
            if (n < 0) { f.R = 0; br = b.Offset; n = Math.Max(0, Nearest(b, br, f.Col)); }
            f.I = n;
        }
    }

    // --- navigation ---

    public void MoveFocus(Focus f, OskBoard b, string dir)
    {
        Normalize(f, b);
        var br = f.R + b.Offset;

        if (dir is "left" or "right")
        {
            // wraps around the row, skipping disabled keys
            var row = b.Rows[br];
            var n = row.Length;
            var i = f.I;
            for (var step = 0; step < n; step++)
            {
                // After a full lap with nothing enabled, the focus lands back where it started.
                i = (i + (dir == "right" ? 1 : -1) + n) % n;
                if (IsEnabled(row[i])) break;
            }
            f.I = i;
            // A horizontal move resets the target column to the new key's center.
            f.Col = b.Starts[br][i] + row[i].W / 2;
        }
        else
        {
            var rows = b.Rows.Length; // vertical: wraps through the board's rows, suggestions included
            for (var step = 0; step < rows; step++)
            {
                br = (br + (dir == "down" ? 1 : -1) + rows) % rows;
                // Col is left as it was, so crossing a short row does not pull the focus sideways.
                // The focus's own row is checked last, after a full lap.
                var n = Nearest(b, br, f.Col);
                if (n >= 0) { f.I = n; f.R = br - b.Offset; break; }
            }
        }
        Version++;
    }

    /// <summary>The key under (x, y): fractions 0..1 across the board, with every column sized to
    /// the widest row. Empty ground snaps to the nearest key on its row instead of clearing the
    /// focus, so a click just off a key still lands on it; a row with no enabled key does nothing.</summary>
    public void PointFocus(Focus f, OskBoard b, float x01, float y01)
    {
        var br = Math.Clamp((int)(y01 * b.Rows.Length), 0, b.Rows.Length - 1);
        // 0.9999 keeps x01 = 1 inside the last column, since a key's span excludes its end.
        var col = Math.Clamp(x01, 0, 0.9999f) * b.MaxW;

        var i = Nearest(b, br, col);
        if (i < 0) return;

        var r = br - b.Offset;
        // Version only moves when the focus changes, so a pointer resting on one key causes no
        // repaints.
        if (f.R != r || f.I != i) Version++;
        f.R = r; f.I = i; f.Col = col;
    }

    public OskKey FocusedKey(Focus f, OskBoard b)
    {
        Normalize(f, b);
        return b.Rows[f.R + b.Offset][f.I];
    }

    // --- pad input, edge by edge ---

    private void ResetTransients()
    {
        _reps.Clear();
        Array.Clear(_steerDir);
        _pendingTrigger = null;
        _movedDuringHold = false;
        Petal = -1;
        WheelSet = 0;
        Array.Clear(_was);
    }

    /// <summary>Guards whatever is held now until it is released, so the gesture that opened
    /// the keyboard does nothing in it.</summary>
    private void GuardEverything(OskControlState? held)
    {
        Array.Clear(_guard);
        _guardSteer = _guardSteer2 = false;
        if (held is null) return;

        Array.Copy(held.Down, _guard, 48);
        // This uses the release radius, not the press one. A stick resting between the two still
        // counts as held, and must settle under the release radius before it steers.
        _guardSteer = MathF.Sqrt(held.SX * held.SX + held.SY * held.SY) > SteerRelease;
        _guardSteer2 = MathF.Sqrt(held.S2X * held.S2X + held.S2Y * held.S2Y) > SteerRelease;

        var n = held.Touch?.Length ?? 0;
        // The array only grows to fit the reported touches. Extra slots are cleared.
        if (_touchGuard.Length < n) _touchGuard = new bool[n];
        Array.Clear(_touchGuard);
        // A touch that is down or clicking at open stays inert until both end.
        for (var i = 0; i < n; i++) _touchGuard[i] = held.Touch![i].Down || held.Touch[i].Click;
    }

    // --- actions ---

    private bool Held(KeyboardControlAction a)
    {
        var i = (int)a;
        // Actions outside 0..47 never count as held.
        return i is >= 0 and < 48 && _pad.Down[i] && !_guard[i];
    }

    private bool Pressed(KeyboardControlAction a) => Held(a) && !_was[(int)a];

    private bool Released(KeyboardControlAction a) => !Held(a) && _was[(int)a];

    private string? DirButtons(KeyboardControlAction up, KeyboardControlAction down, KeyboardControlAction left, KeyboardControlAction right)
        => HeldFree(up) ? "up" : HeldFree(down) ? "down" : HeldFree(left) ? "left" : HeldFree(right) ? "right" : null;

    private bool HeldFree(KeyboardControlAction a) => !SharesMove(a) && Held(a);

    /// <summary>Direction from the buttons that share the move button, once per firing release.</summary>
    private string? DirTap(KeyboardControlAction up, KeyboardControlAction down, KeyboardControlAction left, KeyboardControlAction right)
        => SharesMove(up) && Fire(up) ? "up"
            : SharesMove(down) && Fire(down) ? "down"
            : SharesMove(left) && Fire(left) ? "left"
            : SharesMove(right) && Fire(right) ? "right"
            : null;

    /// <summary>Takes new settings. A forced push takes everything; otherwise the function row and
    /// style only move when the push changes them and the user has not picked them here.</summary>
    public void ApplySettings(OskSettings s, bool force = false)
    {
        if (s is null) s = OskSettings.Default;
        var old = Settings;
        Settings = s;

        if (force)
        {
            // A forced push also forgets the user's own picks.
            _ownRows = _ownStyles = 0;
            SetFunctionRow(s.FunctionRow);
            SetStyle(s.Style);
        }
        else
        {
            // A push takes over only when its value actually changed, and not where the user
            // picked a value here with Fn or Layout.
            if (old.FunctionRow != s.FunctionRow)
            {
                // The push now matches what is shown, so the user's own picks for this setting are
                // forgotten.
                if (s.FunctionRow == FunctionRow) _ownRows = 0;
                else if ((_ownRows & RowBit(s.FunctionRow)) == 0) { SetFunctionRow(s.FunctionRow); }
            }
            if (old.Style != s.Style)
            {
                if (s.Style == Style) _ownStyles = 0;
                else if ((_ownStyles & StyleBit(s.Style)) == 0) { SetStyle(s.Style); }
            }
        }
        // Turning suggestions off empties the row at once. SetSuggestions refuses replies from
        // then on.
        if (!s.Suggestions && Suggestions.Length != 0) Suggestions = [];
        _boards = null;
        Version++;
    }

    private void SetFunctionRow(bool on)
    {
        if (on == FunctionRow) return;
        foreach (var f in new List<Focus> { GridFocus, LeftFocus, RightFocus })
        {
            // The function row goes in above the letters, so key rows shift by one to keep each
            // focus on the same key. Suggestion rows, with negative R, do not move, and a focus on
            // row 0 stays there when the row is removed.
            if (on && f.R >= 0) f.R++;
            else if (!on && f.R > 0) f.R--;
        }
        FunctionRow = on;
        _boards = null;
        Version++;
    }

    /// <summary>A style change rebuilds the boards and takes transient state with it.</summary>
    private void SetStyle(OskStyle style)
    {
        if (style == Style) return;
        Style = style;
        ResetTransients();
        _guardOnNextTick = true;
        _boards = null;
        Version++;
    }

    private static int StyleBit(OskStyle s) => 1 << (int)s;

    /// <summary>
    /// Bit 2 marks the row picked shown, bit 1 marks it picked hidden.
    /// </summary>
    private static int RowBit(bool on) => on ? 2 : 1;

    /// <summary>Cycles the three styles.</summary>
    internal static OskStyle NextStyle(OskStyle s) => s switch
    {
        OskStyle.Grid => OskStyle.Split,
        OskStyle.Split => OskStyle.Wheel,
        _ => OskStyle.Grid,
    };

    /// <summary>
    /// A nonzero Shared value equal to the move button's means both actions sit on the same
    /// control. A value of 0 shares with nothing, and the move button never shares with itself.
    /// </summary>
    private bool SharesMove(KeyboardControlAction a)
        => a != KeyboardControlAction.MoveKeyboard
        && _pad.Shared[(int)a] is var n && n != 0 && n == _pad.Shared[(int)KeyboardControlAction.MoveKeyboard];

    /// <summary>A button shared with the move button fires on release unless the pointer moved
    /// meanwhile; any other fires on press.</summary>
    private bool Fire(KeyboardControlAction a)
        => SharesMove(a)
            ? Released(a) && !_movedDuringHold
            : Pressed(a);

    private bool SteerFree => !Held(KeyboardControlAction.MoveKeyboard);

    /// <summary>Picks the stick's direction: the axis it sits farther along wins. It must pass
    /// the press threshold to start and fall under the release threshold to stop.</summary>
    private string? DirSteer(int which)
    {
        float x, y;
        if (which == 0)
        {
            // The left stick steers the pointer while the move button is held, so it picks no
            // direction then.
            if (_guardSteer || !SteerFree) return null;
            x = _pad.SX; y = _pad.SY;
        }
        else
        {
            if (_guardSteer2) return null;
            x = _pad.S2X; y = _pad.S2Y;
        }
        // With no direction active the stick must reach the press radius; with one active it only
        // has to stay above the release radius.
        if (MathF.Sqrt(x * x + y * y) < (_steerDir[which] is null ? SteerPress : SteerRelease)) { _steerDir[which] = null; return null; }
        // Ties between the axes go vertical. Positive y is down.
        var dir = MathF.Abs(x) > MathF.Abs(y) ? x > 0 ? "right" : "left" : y > 0 ? "down" : "up";
        _steerDir[which] = dir;
        return dir;
    }

    private readonly Dictionary<string, (string? v, long next)> _reps = [];

    /// <summary>
    /// Fires once as soon as a value appears or changes, then once the delay has passed, then every
    /// interval. With the navigation timings a held direction moves at 0, 380, 470 and 560 ms. A
    /// change of value restarts the delay, and null forgets the value so the next one fires at
    /// once.
    /// </summary>
    private void Repeat(string name, string? val, long now, int delay, int interval, Action<string, bool> fn)
    {
        // A name not seen before reads as (null, 0).
        _reps.TryGetValue(name, out var st);
        if (val is null) { if (st.v != null) _reps[name] = (null, 0); return; }
        if (st.v != val) { _reps[name] = (val, now + delay); fn(val, false); }
        else if (now >= st.next) { _reps[name] = (val, now + interval); fn(val, true); }
    }

    /// <summary>A button shared with the move button fires once on release; any other repeats
    /// while held.</summary>
    private void RepeatButton(string name, KeyboardControlAction a, long now, Action<bool> fn)
    {
        if (SharesMove(a))
        {
            if (Fire(a)) fn(false);
        }
        else Repeat(name, Held(a) ? "held" : null, now, RepeatDelayMs, RepeatIntervalMs, (_, rep) => fn(rep));
    }

    /// <summary>Advances one pad frame: guards, pointer movement, then the current style's controls.</summary>
    public void Tick(OskControlState? pad, long nowMs)
    {
        // A missing pad reads as nothing held, which also releases the guards.
        _pad = pad ?? new OskControlState();
        // Milliseconds since the last tick, for pointer speed. The first tick moves nothing and a
        // clock step backwards gives 0. A stall counts as at most 50 ms, which is 3 percent at
        // full deflection.
        var dt = _lastTickMs < 0 ? 0L : Math.Clamp(nowMs - _lastTickMs, 0, 50);
        _lastTickMs = nowMs;

        // a style change asks to guard what is held now, before any edge runs
        if (_guardOnNextTick) { _guardOnNextTick = false; GuardEverything(_pad); }
        // Guards drop on the first frame their control is up, so the next press is a clean edge.
        ReleaseGuards();
        // controls act only while open; the edge state below is tracked regardless
        if (IsOpen)
        {
            // a fresh hold counts from where it is now
            if (Pressed(KeyboardControlAction.MoveKeyboard)) _movedDuringHold = false;
            // holding the move button steers the pointer with the stick past the release radius
            if (Held(KeyboardControlAction.MoveKeyboard) && !_guardSteer
                && MathF.Sqrt(_pad.SX * _pad.SX + _pad.SY * _pad.SY) > SteerRelease)
            {
                // Percent per unit of deflection this tick: at dt 16, 60 * 16 / 1000 = 0.96.
                var b = MovePercentPerSecond * dt / 1000;
                _moveX += _pad.SX * b;
                _moveY += _pad.SY * b;
                _movedDuringHold = true;
            }

            switch (Style)
            {
                case OskStyle.Split: TickSplit(nowMs); break;
                case OskStyle.Wheel: TickWheel(nowMs); break;
                default: TickGrid(nowMs); break;
            }

            if (Style != OskStyle.Wheel) TickTouch(nowMs);
        }

        // Recorded after the style has run, so the next frame's edges compare against this one. A
        // guarded action counts as unheld here. Letting go of it therefore never yields a release
        // edge, which would fire a button shared with the move button.
        for (var i = 0; i < 48; i++) _was[i] = _pad.Down[i] && !_guard[i];
    }

    public int Petal { get; private set; } = -1;

    private void ReleaseGuards()
    {
        for (var i = 0; i < 48; i++)
            if (_guard[i] && !_pad.Down[i]) _guard[i] = false;
        if (_guardSteer && MathF.Sqrt(_pad.SX * _pad.SX + _pad.SY * _pad.SY) < SteerRelease) _guardSteer = false;
        if (_guardSteer2 && MathF.Sqrt(_pad.S2X * _pad.S2X + _pad.S2Y * _pad.S2Y) < SteerRelease) _guardSteer2 = false;
        var t = _pad.Touch ?? [];
        for (var i = 0; i < _touchGuard.Length; i++)
            if (_touchGuard[i] && (i >= t.Length || (!t[i].Down && !t[i].Click))) _touchGuard[i] = false;
    }

    // --- styles ---

    private void TickGrid(long now)
    {
        var b = Boards()[0];
        var dir = DirButtons(KeyboardControlAction.Up, KeyboardControlAction.Down, KeyboardControlAction.Left, KeyboardControlAction.Right)
                  ?? DirSteer(0);
        // Direction buttons take precedence over the stick.
        Repeat("nav", dir, now, NavDelayMs, NavIntervalMs, (d, _) => MoveFocus(GridFocus, b, d));

        // direction buttons shared with the move button step once per firing release
        var tap = DirTap(KeyboardControlAction.Up, KeyboardControlAction.Down, KeyboardControlAction.Left, KeyboardControlAction.Right);
        if (tap != null) MoveFocus(GridFocus, b, tap);

        // the type button repeats while held, like backspace
        RepeatButton("type", KeyboardControlAction.Type, now, rep => Activate(FocusedKey(GridFocus, Boards()[0]), rep));

        Common(now);
        if (Fire(KeyboardControlAction.Shift)) Cycle(OskSpecial.Shift);
        if (Fire(KeyboardControlAction.TogglePage)) TogglePage();
        SuggestionControls();
    }

    /// <summary>Each stick steers its own board; the triggers type from their side, and both
    /// together type a space.</summary>
    private void TickSplit(long now)
    {
        var boards = Boards();
        Repeat("navL", DirSteer(0), now, NavDelayMs, NavIntervalMs, (d, _) => MoveFocus(LeftFocus, boards[0], d));
        Repeat("navR", DirSteer(1), now, NavDelayMs, NavIntervalMs, (d, _) => MoveFocus(RightFocus, boards[1], d));

        if (Fire(KeyboardControlAction.TypeLeft)) TriggerPress(0, now);
        if (Fire(KeyboardControlAction.TypeRight)) TriggerPress(1, now);

        // This runs after this frame's presses, so a partner arriving now is still paired. A lone
        // trigger therefore types only once the window has passed.
        if (_pendingTrigger is { } ph && now - ph.at > ChordWindowMs)
        {
            _pendingTrigger = null;
            TypeSide(ph.side);
        }

        Common(now);
        // the caps button cycles shift as well
        if (Fire(KeyboardControlAction.Shift) || Fire(KeyboardControlAction.Caps)) Cycle(OskSpecial.Shift);

        if (Fire(KeyboardControlAction.TogglePage)) TogglePage();
        // the arrow buttons send arrow keys, repeating while held
        Repeat("arrows", DirButtons(KeyboardControlAction.ArrowUp, KeyboardControlAction.ArrowDown, KeyboardControlAction.ArrowLeft,
            KeyboardControlAction.ArrowRight), now, RepeatDelayMs, RepeatIntervalMs, (d, _) => Special(ArrowOf(d)));
        var atap = DirTap(KeyboardControlAction.ArrowUp, KeyboardControlAction.ArrowDown, KeyboardControlAction.ArrowLeft, KeyboardControlAction.ArrowRight);
        if (atap != null) Special(ArrowOf(atap));
    }

    private void TypeSide(int side)
    {
        var boards = Boards();
        // Only the split style has two boards; otherwise this types nothing.
        if (boards.Length < 2) return;
        Activate(FocusedKey(side == 0 ? LeftFocus : RightFocus, boards[side]), false);
    }

    private void TriggerPress(int side, long now)
    {
        // The other trigger inside the window turns both presses into one space, and neither side
        // types.
        if (_pendingTrigger is { } p && p.side != side && now - p.at <= ChordWindowMs)
        {
            _pendingTrigger = null;
            Special(OskSpecial.Space);
            return;
        }
        // A pending press left unpaired types its own side before the new press starts waiting.
        // This covers the same trigger pressed again, or the other one arriving too late.
        if (_pendingTrigger is { } prev) { _pendingTrigger = null; TypeSide(prev.side); }
        _pendingTrigger = (side, now);
    }

    // --- wheel ---

    private void TickWheel(long now)
    {
        var petal = PetalOf();
        // the held set buttons pick which characters the petals carry
        var up = HoldUntilMoved(KeyboardControlAction.MoveLeft);
        var down = HoldUntilMoved(KeyboardControlAction.MoveRight);
        var set = up && down ? 3 : up ? 1 : down ? 2 : 0;
        if (petal != Petal || set != WheelSet) { Petal = petal; WheelSet = set; Version++; }

        // the four face actions type the petal's characters
        if (Fire(KeyboardControlAction.Action0)) Pick(0);
        if (Fire(KeyboardControlAction.Action1)) Pick(1);
        if (Fire(KeyboardControlAction.Action2)) Pick(2);
        if (Fire(KeyboardControlAction.Action3)) Pick(3);

        Common(now);
        if (Fire(KeyboardControlAction.MoveUp)) Special(OskSpecial.Home);
        if (Fire(KeyboardControlAction.MoveDown)) Special(OskSpecial.End);

        SuggestionControls();
    }

    private bool HoldUntilMoved(KeyboardControlAction a) => Held(a) && (!SharesMove(a) || !_movedDuringHold);

    private int PetalOf()
    {
        // a held petal stays until the stick falls under the release radius
        if (!_guardSteer && SteerFree)
        {
            var x = _pad.SX;
            var y = _pad.SY;
            // A petal is entered at the press radius and kept down to the release radius, also
            // when the stick swings to a neighbouring petal.
            if (MathF.Sqrt(x * x + y * y) >= (Petal >= 0 ? SteerRelease : SteerPress))
                return (int)Math.Round((Math.Atan2(x, -y) * 180 / Math.PI + 360) % 360 / 45) % 8;
        }
        return -1;
    }

    private void Pick(int k)
    {
        if (Petal < 0) return;
        var sets = WheelSets();
        // A set index beyond the built sets falls back to the last one.
        var set = sets[Math.Clamp(WheelSet, 0, sets.Length - 1)];
        // Each petal carries four entries in the flat set, one per face action: petal 3, action 2
        // reads entry 14.
        var idx = Petal * 4 + k;
        if (idx >= set.Length) return; // a petal with no character in this set
        switch (set[idx])
        {
            case string ch: TypeCharacter(ch); break;
            case OskKey key: Activate(key, false); break;
        }
    }

    private void Common(long now)
    {
        RepeatButton("bk", KeyboardControlAction.Backspace, now, _ => Special(OskSpecial.Backspace));
        RepeatButton("sp", KeyboardControlAction.Space, now, _ => Special(OskSpecial.Space));

        RepeatButton("cl", KeyboardControlAction.CursorLeft, now, _ => Special(OskSpecial.Left));
        RepeatButton("cr", KeyboardControlAction.CursorRight, now, _ => Special(OskSpecial.Right));
        if (Fire(KeyboardControlAction.Enter)) Special(OskSpecial.Enter);
        if (Fire(KeyboardControlAction.ExitAction)) CloseRequested = true;
    }

    private void SuggestionControls()
    {
        if (Fire(KeyboardControlAction.Suggestion0)) PickSuggestion(0);
        if (Fire(KeyboardControlAction.Suggestion1)) PickSuggestion(1);
        if (Fire(KeyboardControlAction.Suggestion2)) PickSuggestion(2);
    }

    // --- mouse / touch ---

    /// <summary>Presses a key by board, row and index from the shell: focuses it, then activates it.
    /// Row counts as <see cref="Focus.R"/> does, from the board's offset.</summary>
    public void ClickKey(int board, int row, int index)
    {
        if (!IsOpen) return;
        var boards = Boards();
        if (board < 0 || board >= boards.Length) return;
        var b = boards[board];
        var r = row + b.Offset;
        if (r < 0 || r >= b.Rows.Length || index < 0 || index >= b.Rows[r].Length) return;

        var f = Style == OskStyle.Grid ? GridFocus : board == 0 ? LeftFocus : RightFocus;
        f.R = row; f.I = index; f.Col = -1;
        Activate(b.Rows[r][index], false);
        Version++;
    }

    /// <summary>Picks a petal's character from the shell: focuses the petal, then types.</summary>
    public void ClickWheel(int petal, int k)
    {
        // The ranges match PetalOf's eight petals and Pick's four entries per petal.
        if (!IsOpen || petal is < 0 or > 7 || k is < 0 or > 3) return;
        Petal = petal;
        Pick(k);
        Version++;
    }

    // --- acting on a key ---

    /// <summary>Modifiers the next stroke carries, lock included.</summary>
    public OskMods CurrentMods()
    {
        var m = OskMods.None;
        if (ShiftState > 0) m |= OskMods.Shift;
        if (CtrlState > 0) m |= OskMods.Ctrl;
        if (AltState > 0) m |= OskMods.Alt;
        if (WinState > 0) m |= OskMods.Win;
        if (AltGrState > 0) m |= OskMods.AltGr;
        return m;
    }

    /// <summary>
    /// Shift and AltGr only pick the character, so they do not make a stroke a shortcut.
    /// </summary>
    private bool ShortcutMods => CtrlState > 0 || AltState > 0 || WinState > 0;

    /// <summary>After the key goes: latches release, locks stay.</summary>
    private void ReleaseOnce()
    {
        if (ShiftState == 1) ShiftState = 0;
        if (CtrlState == 1) CtrlState = 0;
        if (AltState == 1) AltState = 0;
        if (WinState == 1) WinState = 0;
        if (AltGrState == 1) AltGrState = 0;
        Version++;
    }

    /// <summary>The text a layout key produces at the current levels. Empty where the combination
    /// puts nothing on it.</summary>
    public string LevelText(OskKeyText t)
    {
        // Because caps flips shift, a latched shift on a caps-affected key with caps on gives the
        // base text.
        var shift = LevelShift(t);
        return AltGrState > 0 ? shift ? t.ShiftAltGr : t.AltGr : shift ? t.Shift : t.Base;
    }

    /// <summary>Whether a layout key starts a sequence at the current levels.</summary>
    public bool LevelDead(OskKeyText t) => t.DeadAt(LevelShift(t), AltGrState > 0);

    private bool LevelShift(OskKeyText t)
    {
        var shift = ShiftState > 0;
        // caps lock flips shift on the keys it affects
        if (t.CapsAffects) shift ^= Layout?.CapsOn ?? false;
        return shift;
    }

    public void Activate(OskKey? k, bool repeat)
    {
        // Disabled keys, including empty suggestion slots, do nothing.
        if (k is null || !IsEnabled(k)) return;
        // A held type button repeats only on keys that allow it; other keys fire once per press.
        if (repeat && !k.Repeats) return;

        switch (k.Kind)
        {
            case OskKeyKind.Layout:
                var mods = CurrentMods(); // captured before the latches release
                _out.TapKey(k.Scan, mods);
                // Read before ReleaseOnce clears the latches. A dead key produces nothing yet, so
                // it is not tracked.
                if (ShortcutMods) ResetWords();
                else if (!LevelDead(k.LayoutText!)) Track(LevelText(k.LayoutText!));
                ReleaseOnce();
                break;
            case OskKeyKind.Symbol:
                // shift uppercases a single letter
                var typed = k.Text!;
                if (ShiftState > 0 && typed.Length == 1 && char.IsLetter(typed[0])) typed = typed.ToUpperInvariant();
                _out.TypeText(typed);
                Track(typed);
                ReleaseOnce();
                break;
            case OskKeyKind.Suggestion:
                PickSuggestion(k.SuggestionIndex);
                break;
            default:
                Special(k.Special, k.Scan);
                break;
        }
    }

    /// <summary>The arrow key for a direction.</summary>
    private static OskSpecial ArrowOf(string d) => d switch
    {
        "left" => OskSpecial.Left, "right" => OskSpecial.Right, "up" => OskSpecial.Up, _ => OskSpecial.Down
    };

    /// <summary>Scan code of a special key, extended keys with 0xE0 in the high byte; 0 where it has none.</summary>
    public static ushort ScanOf(OskSpecial s) => s switch
    {
        OskSpecial.Backspace => 14,
        OskSpecial.Tab => 15,
        OskSpecial.CapsLock => 58,
        OskSpecial.Enter => 28,
        OskSpecial.Space => 57,
        OskSpecial.Esc => 1,
        OskSpecial.Left => 0xE04B,
        OskSpecial.Up => 0xE048,
        OskSpecial.Down => 0xE050,
        OskSpecial.Right => 0xE04D,
        OskSpecial.Home => 0xE047,
        OskSpecial.End => 0xE04F,
        OskSpecial.PageUp => 0xE049,
        OskSpecial.PageDown => 0xE051,
        OskSpecial.Insert => 0xE052,
        OskSpecial.Delete => 0xE053,
        OskSpecial.PrintScreen => 0xE037,
        _ => 0,
    };

    private void Special(OskSpecial s, ushort scan = 0)
    {
        switch (s)
        {
            case OskSpecial.Shift:
            case OskSpecial.Ctrl:
            case OskSpecial.Win:
            case OskSpecial.Alt:
            case OskSpecial.AltGr:
                Cycle(s);
                break;

            case OskSpecial.Page:
                TogglePage();
                break;

            case OskSpecial.Fn:
                SetFunctionRow(!FunctionRow);
                // Recorded with the state now shown, so a later push for that same state does not
                // override it.
                _ownRows |= RowBit(FunctionRow);
                break;

            case OskSpecial.Layout:
                SetStyle(NextStyle(Style));
                // Recorded with the style now shown, as for the function row.
                _ownStyles |= StyleBit(Style);
                break;

            case OskSpecial.CapsLock:
                // Caps lock is tapped bare and skips ReleaseOnce, so latched modifiers wait for
                // the next key. The Version bump repaints the letter case.
                _out.TapKey(58, OskMods.None);
                Version++;
                break;

            default:
                // A key's own scan code wins over the table. With neither, nothing is sent and the
                // latches stay.
                if (scan == 0) scan = ScanOf(s);
                if (scan == 0) break;
                _out.TapKey(scan, CurrentMods());
                // Ctrl, Alt or Win make the stroke a shortcut, so the tracked words are forgotten.
                if (ShortcutMods) ResetWords();
                else switch (s)
                {
                    case OskSpecial.Backspace:
                        // Backspace trims the current word. With none left it forgets the previous
                        // word rather than reaching back into it.
                        if (_word.Length > 0) _word = _word[..^1];
                        else _prevWord = "";
                        QueryChanged();
                        break;
                    case OskSpecial.Space:
                        Track(" ");
                        break;
                    case OskSpecial.Esc: case OskSpecial.Function:
                    case OskSpecial.Insert: case OskSpecial.PrintScreen:
                        break; // keys that leave the text and caret as they are
                    default:
                        // Any other key, such as an arrow or Delete, can move the caret, so
                        // tracking starts over.
                        ResetWords();
                        break;
                }
                ReleaseOnce();
                break;
        }
    }

    private void Cycle(OskSpecial s)
    {
        switch (s)
        {
            // Each tap steps 0 off, 1 latched, 2 locked, then back to 0.
            case OskSpecial.Shift: ShiftState = (ShiftState + 1) % 3; break;
            case OskSpecial.Ctrl: CtrlState = (CtrlState + 1) % 3; break;
            case OskSpecial.Alt: AltState = (AltState + 1) % 3; break;
            case OskSpecial.Win: WinState = (WinState + 1) % 3; break;
            case OskSpecial.AltGr: AltGrState = (AltGrState + 1) % 3; break;
        }
        Version++;
    }

    /// <summary>Flips between letters and symbols, dropping the built boards so they rebuild.</summary>
    private void TogglePage()
    {
        Page = Page == 0 ? 1 : 0;
        _boards = null;
        Version++;
    }

    private Dictionary<string, (ushort scan, OskMods mods)>? _reverse;

    /// <summary>The key and levels that <i>type</i> a character, searching the layout's character
    /// rows plus three extra keys. The first level carrying the character wins, plain before held.</summary>
    private bool FindKey(string ch, out ushort scan, out OskMods mods)
    {
        // Built once per layout and dropped by SetLayout. Without a layout the map stays empty and
        // every character goes out as text.
        if (_reverse is null)
        {
            // Ordinal keys keep "a" and "A" apart, each mapped to its own level.
            _reverse = new Dictionary<string, (ushort, OskMods)>(StringComparer.Ordinal);
            var codes = OskLayoutFrame.CharRows.SelectMany(r => r).Concat<ushort>([86, 125, 115]);
            // plain first, so where two keys produce one character the unshifted key wins
            (Func<OskKeyText, string?> Lvl, Func<OskKeyText, bool> Dead, OskMods Mods)[] order =
            {
                (t => t.Base, t => t.Dead, OskMods.None),
                (t => t.Shift, t => t.DeadShift, OskMods.Shift),
                (t => t.AltGr, t => t.DeadAltGr, OskMods.AltGr),
                (t => t.ShiftAltGr, t => t.DeadShiftAltGr, OskMods.Shift | OskMods.AltGr),
            };
            // Levels are the outer loop, so every key's plain level is entered before any shifted
            // one. TryAdd keeps the first entry.
            if (Layout is not null)
                foreach (var (lvl, dead, levelMods) in order)
                    foreach (var c in codes)
                    {
                        var txt = Layout.Text(c);
                        var s = lvl(txt);
                        // Dead levels are skipped, since tapping them starts a sequence instead of
                        // typing the character.
                        if (s is not null && !dead(txt))
                            _reverse.TryAdd(s, (c, levelMods));
                    }
        }
        if (_reverse.TryGetValue(ch, out var hit)) { scan = hit.scan; mods = hit.mods; return true; }
        scan = 0;
        mods = OskMods.None;
        return false;
    }

    /// <summary>Types a character through the layout key that produces it, carrying the shortcut
    /// modifiers, or as text where no key does.</summary>
    public void TypeCharacter(string ch)
    {
        if (string.IsNullOrEmpty(ch)) return;
        if (ch == " ") { Special(OskSpecial.Space); return; } // between words it is the space key
        // A latched shift uppercases a single letter before the lookup, so the shifted level is
        // found.
        if (ShiftState > 0 && ch.Length == 1 && char.IsLetter(ch[0])) ch = ch.ToUpperInvariant();
        if (FindKey(ch, out var scan, out var mods))
        {
            // Layout is non-null here, since the map only fills when there is one. With caps on
            // the found shift is inverted: "A" on the shift level goes out unshifted.
            if (Layout!.Text(scan).CapsAffects && Layout.CapsOn && !mods.HasFlag(OskMods.AltGr))
                mods ^= OskMods.Shift; // caps lock inverts shift on cased keys outside AltGr
            // Shift and AltGr come from the found level, not the latches. Only the shortcut
            // modifiers are carried over.
            mods |= CurrentMods() & (OskMods.Ctrl | OskMods.Alt | OskMods.Win);
            _out.TapKey(scan, mods);
        }
        else _out.TypeText(ch);
        if (ShortcutMods) ResetWords();
        else Track(ch);
        ReleaseOnce();
    }

    // --- suggestions ---

    private static bool IsWordChar(char c) => char.IsLetter(c) || c == '\'' || c == '\u2019';

    /// <summary>Feeds produced text to the query. Whitespace and commas end the word and keep it
    /// as the previous one; any other break forgets it too.</summary>
    private void Track(string produced)
    {
        if (string.IsNullOrEmpty(produced)) return;

        foreach (var c in produced)
        {
            if (IsWordChar(c)) _word += c;
            else
            {
                if (_word.Length > 0) _prevWord = _word;
                _word = "";
                // Sentence ends, newline and any other character that is neither whitespace nor a
                // comma also forget the previous word. "hi, " leaves "hi" as the previous word;
                // "hi. " leaves none.
                if (c is '.' or '!' or '?' or '\n' || (!char.IsWhiteSpace(c) && c != ',')) _prevWord = "";
                continue;
            }
        }
        QueryChanged();
    }

    /// <summary>Forgets the tracked words, after a shortcut or a key that moves the caret.</summary>
    private void ResetWords()
    {
        _word = _prevWord = "";
        QueryChanged();
    }

    private void QueryChanged()
    {
        // A new version makes any reply still pending for the old word stale.
        _queryVersion++;
        // Until a reply comes, the shown suggestions narrow to those still extending the word. An
        // empty word shows none.
        if (Suggestions.Length != 0)
            Suggestions = _word.Length == 0 ? [] : Suggestions.Where(s => s.Length > _word.Length
                && s.StartsWith(_word, StringComparison.CurrentCultureIgnoreCase)).ToArray();
        Version++;
    }

    /// <summary>Results from the query that asked: a reply for a word no longer being typed
    /// is dropped, whoever produced it.</summary>
    public void SetSuggestions(int queryVersion, IEnumerable<string>? words)
    {
        if (queryVersion != _queryVersion || !Settings.Suggestions) return;

        var list = new List<string>();
        foreach (var w in words ?? [])
        {
            // Blank and multi-word entries are skipped.
            if (string.IsNullOrWhiteSpace(w) || w.Contains(' ')) continue;
            // A suggestion must be strictly longer than the word and start with it, ignoring case.
            if (_word.Length > 0 && (w.Length <= _word.Length
                || !w.StartsWith(_word, StringComparison.CurrentCultureIgnoreCase))) continue;
            var shown = Shape(w);
            // Duplicates after shaping are dropped, ignoring case. At most three are kept.
            if (!list.Contains(shown, StringComparer.CurrentCultureIgnoreCase)) list.Add(shown);
            if (list.Count == 3) break;
        }
        Suggestions = list.ToArray();
        Version++;
    }

    /// <summary>The word in the case the user wrote it: a shouted word gets a shouted suggestion,
    /// otherwise the suggestion's own casing wins.</summary>
    private string Shape(string w)
    {
        if (_word.Length == 0) return w;
        // Two or more characters with every letter uppercase count as shouting. A single capital
        // does not.
        if (_word.Length > 1 && _word.All(c => !char.IsLetter(c) || char.IsUpper(c))) return w.ToUpperInvariant();
        var stem = _word[..Math.Min(_word.Length, w.Length)];
        // Otherwise the typed prefix keeps its casing: "Hel" with "hello" gives "Hello".
        return stem + w[stem.Length..];
    }

    /// <summary>Picking a suggestion types the rest of the word and a space after it.</summary>
    public void PickSuggestion(int index)
    {
        if (index < 0 || index >= Suggestions.Length) return;
        var s = Suggestions[index];
        if (string.IsNullOrEmpty(s)) return;
        // Only the untyped rest goes out: with the word "Hel", "Hello" types "lo ".
        var rest = s.StartsWith(_word, StringComparison.CurrentCultureIgnoreCase) ? s[_word.Length..] : s;
        _out.TypeText(rest + " ");
        // The picked word becomes the previous one and the version moves, so the next query asks
        // for what follows it.
        _prevWord = s;
        _word = "";
        Suggestions = [];
        _queryVersion++;
        // Latched modifiers release as after any key. ReleaseOnce also bumps Version.
        ReleaseOnce();
    }
}
