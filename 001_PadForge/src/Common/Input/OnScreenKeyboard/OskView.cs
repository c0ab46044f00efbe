/*
 * Flattens an OskEngine's state into immutable view objects for rendering. Build returns the
 * closed view when the engine is null or not open. Otherwise it fills either one wheel or one
 * board per engine board, turning each key into an OskViewKey through ViewOf. It then stamps the
 * version, time, slot, menu id, bindings and the Shape text from ShapeOf.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PadForge.Engine;
using PadForge.Engine.Menus;

namespace PadForge.Common.Input.OnScreenKeyboard;

// The keyboard's render payload: an immutable snapshot of OskEngine state.
public sealed class OskViewKey
{
    public OskKeyKind Kind { get; init; }
    public OskSpecial Special { get; init; }

    // Layout: the level's text (caps/shift/altgr applied).
    // Suggestion: the word; other kinds: the key's own label.
    public string Label { get; init; }

    // Layout: the other level shown as a corner legend. Else null.
    public string Corner { get; init; }
    public float W { get; init; }

    // The key's start within its row, taken from the board.
    public float Start { get; init; }

    // Special: modifier state (0 unlatched / 1 latched / 2 locked).
    public int State { get; init; }
    /// <summary>
    /// Set from the engine's IsEnabled for the key.
    /// </summary>
    public bool Enabled { get; init; }

    // Layout: typing it arms compose.
    public bool Dead { get; init; }
}

// One board of key rows with its focus.
public sealed class OskViewBoard
{
    /// <summary>
    /// One array per row, keys in the board's order.
    /// </summary>
    public OskViewKey[][] Rows { get; init; }
    public float MaxW { get; init; }
    public bool AlignRight { get; init; }

    /// <summary>
    /// FocusRow is the engine row plus the board offset and RowOffset is minus that offset: offset
    /// 1 and engine row 2 give FocusRow 3 and RowOffset -1.
    /// </summary>
    public int FocusRow { get; init; }
    public int FocusIndex { get; init; }
    public int RowOffset { get; init; }
}

public sealed class OskViewWheel
{
    /// <summary>
    /// Labels and Specials always hold 32 entries; slots past the set's length stay null or
    /// default.
    /// </summary>
    public string[] Labels { get; init; }
    public OskSpecial[] Specials { get; init; }
    public int Petal { get; init; }
    /// <summary>
    /// The engine's raw wheel set index, not the clamped one used to pick labels.
    /// </summary>
    public int Set { get; init; }
}

public sealed class OskView
{
    public int Version { get; init; }
    public long StampMs { get; init; }
    public bool Open { get; init; }
    public OskStyle Style { get; init; }
    public bool FunctionRow { get; init; }
    public OskFamily Family { get; init; }
    public string LayoutName { get; init; }
    public int Page { get; init; }
    public bool Caps { get; init; }
    public int Shift { get; init; }
    public OskViewBoard[] Boards { get; init; }
    public OskViewWheel Wheel { get; init; }
    public OskSettings Settings { get; init; }

    // Owning slot (-1 when not given).
    public int Slot { get; init; } = -1;

    /// <summary>
    /// A closed view has no boards, no wheel and version 0.
    /// </summary>
    public static OskView Closed(long nowMs) => new()
    {
        Open = false,
        StampMs = nowMs,
        Boards = Array.Empty<OskViewBoard>()
    };

    /// <summary>
    /// One shared empty map, so Bindings is never null.
    /// </summary>
    internal static readonly IReadOnlyDictionary<KeyboardControlAction, KeyboardInput> EmptyBindings =
        new Dictionary<KeyboardControlAction, KeyboardInput>();

    // The button -> action bindings handed in for this build.
    public IReadOnlyDictionary<KeyboardControlAction, KeyboardInput> Bindings { get; init; } = EmptyBindings;

    public int MenuId { get; init; }

    public string Shape { get; init; }

    public static OskView Build(OskEngine e, OskFamily family, long nowMs, int slot = -1, int menuId = 0,
        IReadOnlyDictionary<KeyboardControlAction, KeyboardInput> bindings = null)
    {
        if (e is not { IsOpen: true }) return Closed(nowMs);

        var boards = new List<OskViewBoard>();
        OskViewWheel wheel = null;

        if (e.Style == OskStyle.Wheel)
        {
            var sets = e.WheelSets();
            // An out-of-range set index is clamped: index 5 with 3 sets picks the last set.
            var set = sets[Math.Clamp(e.WheelSet, 0, sets.Length - 1)];
            var labels = new string[32];
            var specials = new OskSpecial[32];
            // Items that are neither strings nor OskKeys leave their slot null.
            for (int i = 0; i < 32 && i < set.Length; i++)
                switch (set[i])
                {
                    case string s:
                        // Shift uppercases single letters only; longer strings keep their case.
                        labels[i] = e.ShiftState > 0 && s.Length == 1 && char.IsLetter(s[0])
                            ? s.ToUpperInvariant() : s;
                        break;
                    case OskKey k:
                        labels[i] = k.Text;
                        specials[i] = k.Special;
                        break;
                }
            wheel = new OskViewWheel { Labels = labels, Specials = specials, Petal = e.Petal, Set = e.WheelSet };
        }
        else
        {
            var boardList = e.Boards();
            for (int b = 0; b < boardList.Length; b++)
            {
                var board = boardList[b];
                // Grid style shares one focus; otherwise board 0 uses the left focus and every
                // later board the right.
                var focus = e.Style == OskStyle.Grid ? e.GridFocus
                    : b == 0 ? e.LeftFocus : e.RightFocus;
                // The focus is normalized against this board before its row and index are read.
                e.Normalize(focus, board);
                var rows = new OskViewKey[board.Rows.Length][];
                for (int r = 0; r < board.Rows.Length; r++)
                {
                    rows[r] = new OskViewKey[board.Rows[r].Length];
                    for (int i = 0; i < board.Rows[r].Length; i++)
                        rows[r][i] = ViewOf(e, board.Rows[r][i], board.Starts[r][i]);
                }
                boards.Add(new OskViewBoard
                {
                    Rows = rows,
                    MaxW = board.MaxW,
                    AlignRight = board.AlignRight,
                    FocusRow = focus.R + board.Offset,
                    FocusIndex = focus.I,
                    RowOffset = -board.Offset
                });
            }
        }

        return new OskView
        {
            Version = e.Version,
            StampMs = nowMs,
            Open = true,
            Style = e.Style,
            FunctionRow = e.FunctionRow,
            Family = family,
            LayoutName = e.Layout?.Name,
            Page = e.Page,
            Caps = e.Layout?.CapsOn ?? false,
            Shift = e.ShiftState,
            Boards = boards.ToArray(),
            Wheel = wheel,
            Settings = e.Settings,
            Slot = slot,
            MenuId = menuId,
            Bindings = bindings ?? EmptyBindings,
            Shape = ShapeOf(e)
        };
    }

    // A text key for the keyboard's shape: style, page, function row, suggestions, layout and row lengths.
    public static string ShapeOf(OskEngine e)
    {
        var b = new StringBuilder();
        // Fields are joined by bars, booleans as True or False, and a null layout name leaves an
        // empty field.
        b.Append((int)e.Style).Append('|').Append(e.Page).Append('|')
         .Append(e.FunctionRow).Append('|').Append(e.Settings.Suggestions).Append('|').Append(e.Layout?.Name);
        // Wheel shapes carry no row lengths; other styles end with each row's key count, so rows
        // of 10 and 12 keys end in |10|12.
        if (e.Style != OskStyle.Wheel)
            foreach (var board in e.Boards())
                for (int r = 0; r < board.Rows.Length; r++)
                    b.Append('|').Append(board.Rows[r].Length);
        return b.ToString();
    }

    private static OskViewKey ViewOf(OskEngine e, OskKey k, float start)
    {
        string label = null;
        string corner = null;
        int state = 0;
        bool dead = false;

        switch (k.Kind)
        {
            case OskKeyKind.Layout:
                var layout = k.LayoutText;
                label = e.LevelText(layout);
                dead = e.LevelDead(layout);
                // A key caps does not affect shows its other shift level as the corner: the base
                // when shifted, the shift level otherwise. A caps-affected key shows its AltGr
                // level only while AltGr is unlatched.
                if (!layout.CapsAffects)
                    corner = e.ShiftState > 0 ? layout.Base : layout.Shift;
                else if (e.AltGrState == 0 && layout.AltGr != null)
                    corner = layout.AltGr;
                // A corner equal to the main label is dropped.
                if (corner == label) corner = null;
                break;

            case OskKeyKind.Symbol:
                label = k.Text;
                if (label != null && e.ShiftState > 0 && label.Length == 1 && char.IsLetter(label[0]))
                    label = label.ToUpperInvariant();
                break;

            case OskKeyKind.Suggestion:
                // A slot past the suggestion count gets a null label.
                label = k.SuggestionIndex < e.Suggestions.Length ? e.Suggestions[k.SuggestionIndex] : null;
                break;

            default:
                label = k.Text;
                // Modifiers report their own 0, 1 or 2 state; CapsLock and Fn only ever report 0
                // or 2.
                state = k.Special switch
                {
                    OskSpecial.Shift => e.ShiftState,
                    OskSpecial.Ctrl => e.CtrlState,
                    OskSpecial.Alt => e.AltState,
                    OskSpecial.Win => e.WinState,
                    OskSpecial.AltGr => e.AltGrState,
                    OskSpecial.CapsLock => e.Layout?.CapsOn ?? false ? 2 : 0,
                    OskSpecial.Fn => e.FunctionRow ? 2 : 0,
                    _ => 0
                };
                break;
        }

        return new OskViewKey
        {
            Kind = k.Kind,
            Special = k.Special,
            Label = label,
            Corner = corner,
            W = k.W,
            Start = start,
            State = state,
            Enabled = e.IsEnabled(k),
            Dead = dead
        };
    }
}
