using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PadForge.Common.Input.OnScreenKeyboard;

/// <summary>The rows every skin is laid out as: function row, four character rows, modifiers, space.</summary>
public static class OskLayoutFrame
{
    /// <summary>The fallback symbol strip every hardcoded cell skin uses when its symbols setting is blank.</summary>
    public static readonly string DefaultSymbols =
        "€£¥¢§¶©®™°±×÷áéíóúñüçàèößø…–—«»“”‘’¿¡½¼¾µ²³≠≈≤≥";

    /// <summary>Extended scans carry their own prefix: these keys are inert without it.</summary>
    public const ushort Ext = 0xE000;

    // The character keys by scan code, one array per row.
    internal static readonly ushort[][] CharRows =
    [
        [41, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13],
        [16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 43],
        [30, 31, 32, 33, 34, 35, 36, 37, 38, 39, 40],
        [44, 45, 46, 47, 48, 49, 50, 51, 52, 53],
    ];

    // The scan each character row splits after.
    private static readonly ushort[] SplitAfter = [7, 20, 34, 48];

    /// <summary>
    /// Like the JIS keys below, this is shown only when the layout gives it text that no main
    /// character key already has.
    /// </summary>
    internal const ushort IsoKey = 86;
    internal const ushort JisYen = 125, JisRo = 115;

    /// <summary>
    /// Special keys default to width 1 and no text; Function keys carry their label in Text.
    /// </summary>
    private static OskKey Sp(OskSpecial s, ushort scan, float w = 1, string text = null) =>
        new() { Kind = OskKeyKind.Special, Special = s, Scan = scan, W = w, Text = text };

    internal static OskKey[] FunctionRow()
    {
        var row = new List<OskKey> { Sp(OskSpecial.Esc, 1) };
        // Labels come from the position in this array, not from the scan, so the order here fixes
        // F1 to F12.
        ushort[] scans = [59, 60, 61, 62, 63, 64, 65, 66, 67, 68, 87, 88];
        for (var i = 0; i < scans.Length; i++)
            row.Add(Sp(OskSpecial.Function, scans[i], 1, "F" + (i + 1).ToString(CultureInfo.InvariantCulture)));
        // Esc, twelve function keys and Delete make 14 keys, the width of every other row.
        row.Add(Sp(OskSpecial.Delete, (ushort)(Ext | 0x53)));
        return row.ToArray();
    }

    /// <summary>Returns the symbol pool or the default if it contains no displayable character.</summary>
    public static string SymbolsOrDefault(string symbols) =>
        string.IsNullOrWhiteSpace(symbols) ? DefaultSymbols
        : new string([.. symbols.Where(c => !char.IsControl(c))]) is var stripped && !string.IsNullOrWhiteSpace(stripped)
            ? stripped : DefaultSymbols;

    /// <summary>
    /// The rows a keyboard is drawn as: the optional function row, then the shared frame.
    /// A symbol pool replaces the layout's character keys; null → the layout's own keys.
    /// </summary>
    public static List<OskKey[]> Rows(IOskLayout layout, string symbols, bool functionRow)
    {
        var rows = new List<OskKey[]>();
        if (functionRow) rows.Add(FunctionRow());
        
        var symbolIndex = 0;
        // With a symbol pool, keys take its characters in row order; once it is used up they get
        // null text and are disabled.
        OskKey L(ushort scan) => symbols is null ? new() { Kind = OskKeyKind.Layout, Scan = scan, LayoutText = layout?.Text(scan) ?? default }
            : new() { Kind = OskKeyKind.Symbol, Text = symbolIndex < symbols.Length ? NextSymbol(symbols, ref symbolIndex) : null };
        
        // Extra keys are never shown in symbol mode, so the pool always fills the same 47
        // character cells.
        bool twinned(ushort scan) => symbols is null && layout is not null && !layout.Text(scan).IsEmpty
            && !CharRows.Any(row => row.Any(s => Duplicates(layout.Text(scan), layout.Text(s))));

        var main = new List<OskKey>();
        foreach (var scan in CharRows[0]) main.Add(L(scan));
        if (twinned(JisYen)) main.Add(L(JisYen));
        main.Add(Sp(OskSpecial.Backspace, 0x0E));
        rows.Add([.. main]);
        
        var top = new List<OskKey> { Sp(OskSpecial.Tab, 0x0F) };
        foreach (var scan in CharRows[1]) top.Add(L(scan));
        rows.Add([.. top]);
        
        var home = new List<OskKey> { Sp(OskSpecial.CapsLock, 0x3A) };
        foreach (var scan in CharRows[2]) home.Add(L(scan));
        home.Add(Sp(OskSpecial.Enter, 0x1C, 2));
        rows.Add([.. home]);
        
        var showIso = twinned(IsoKey);
        // Shift gives up one unit to the ISO key: 1 + 1 + 10 + 2 = 14, the same as 2 + 10 + 2.
        var shift = new List<OskKey> { Sp(OskSpecial.Shift, 0x2A, showIso ? 1 : 2) };
        if (showIso) shift.Add(L(IsoKey));
        foreach (var scan in CharRows[3]) shift.Add(L(scan));
        if (twinned(JisRo)) shift.Add(L(JisRo));
        shift.Add(Sp(OskSpecial.Shift, 0x36, 2));
        rows.Add([.. shift]);
        
        // Space shrinks from 4 to 3 to make room for AltGr: 6 + 3 + 1 + 4 arrows = 14.
        var showAltGr = layout?.HasAltGr ?? false;
        var bottom = new List<OskKey>
        {
            Sp(OskSpecial.Fn, 0), Sp(OskSpecial.Ctrl, 0x1D), Sp(OskSpecial.Win, Ext | 0x5B),
            Sp(OskSpecial.Alt, 0x38), Sp(OskSpecial.Page, 0), Sp(OskSpecial.Layout, 0),
            Sp(OskSpecial.Space, 0x39, showAltGr ? 3 : 4),
        };
        if (showAltGr) bottom.Add(Sp(OskSpecial.AltGr, Ext | 0x38));
        bottom.Add(Sp(OskSpecial.Left, Ext | 0x4B));
        bottom.Add(Sp(OskSpecial.Up, Ext | 0x48));
        bottom.Add(Sp(OskSpecial.Down, Ext | 0x50));
        bottom.Add(Sp(OskSpecial.Right, Ext | 0x4D));
        rows.Add([.. bottom]);
        return rows;
    }

    // Whether a key adds nothing: every state it defines is one its twin defines the same.
    internal static bool Duplicates(OskKeyText key, OskKeyText twin)
    {
        // A state the key leaves null matches anything. A defined state must match both the twin's
        // text and its dead flag.
        static bool Same(string a, bool deadA, string b, bool deadB) =>
            a is null || a == b && deadA == deadB;
        // A key with no base text never counts as a duplicate.
        return key.Base is not null && Same(key.Base, key.Dead, twin.Base, twin.Dead)
            && Same(key.Shift, key.DeadShift, twin.Shift, twin.DeadShift)
            && Same(key.AltGr, key.DeadAltGr, twin.AltGr, twin.DeadAltGr)
            && Same(key.ShiftAltGr, key.DeadShiftAltGr, twin.ShiftAltGr, twin.DeadShiftAltGr);
    }

    /// <summary>
    /// Moves past a whole surrogate pair so that one astral character stays in one cell. A lone
    /// surrogate is returned by itself. Returns null at the end of the string.
    /// </summary>
    internal static string NextSymbol(string s, ref int i)
    {
        if (i >= s.Length) return null;
        if (char.IsHighSurrogate(s[i]) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]))
        {
            var c = s.Substring(i, 2); i += 2; return c;
        }
        return s[i++].ToString();
    }

    /// <summary>Splits the assembled rows into a left and a right half.</summary>
    public static (List<OskKey[]> defaults, List<OskKey[]> rest) SplitRows(
        List<OskKey[]> rows, bool functionRow)
    {
        var defaults = new List<OskKey[]>();
        var rest = new List<OskKey[]>();
        for (var r = 0; r < rows.Count; r++)
        {
            var row = rows[r];
            // The index within the shared frame: 0 is the digit row and 4 is the bottom row.
            var main = functionRow ? r - 1 : r;
            if (functionRow && r == 0) // Esc through F6 on the left, the rest on the right.
            {
                // Esc plus F1 to F6 is seven keys.
                defaults.Add(row.Take(7).ToArray());
                rest.Add(row.Skip(7).ToArray());
                continue;
            }
            if (main == 4) // Shared bottom row: half the space bar on each side.
            {
                // This relies on the bottom row from Rows always holding a Space key.
                var space = Array.FindIndex(row, k => k.Special == OskSpecial.Space);
                var bar = row[space];
                var half = bar.W / 2;
                var left = row.Take(space).ToList();
                // The left half takes the ceiling and the right half the floor, so the total width
                // is kept: 4 splits as 2 + 2, and 3 splits as 2 + 1. Both halves send the same
                // scan.
                left.Add(new OskKey { Kind = OskKeyKind.Special, Special = OskSpecial.Space, Scan = bar.Scan, W = (float)Math.Ceiling(half) });
                var right = new List<OskKey>
                {
                    new() { Kind = OskKeyKind.Special, Special = OskSpecial.Space, Scan = bar.Scan, W = (float)Math.Floor(half) },
                };
                right.AddRange(row.Skip(space + 1));
                defaults.Add([.. left]); rest.Add([.. right]);
                continue;
            }
            var split = SplitAfter[Math.Clamp(main, 0, SplitAfter.Length - 1)];
            var at = -1;
            for (var i = 0; i < row.Length; i++)
                if (row[i].Kind != OskKeyKind.Special && ScanOfPlace(main, row, i) == split) { at = i; break; }
            // If the split scan is not found, the row is cut at its middle.
            if (at < 0) at = row.Length / 2 - 1;
            defaults.Add(row.Take(at + 1).ToArray());
            rest.Add(row.Skip(at + 1).ToArray());
        }
        return (defaults, rest);
    }

    // A layout key's scan, or for any other key the scan of the character key that holds its place.
    private static ushort ScanOfPlace(int mainRow, OskKey[] row, int index)
    {
        if (row[index].Kind == OskKeyKind.Layout) return row[index].Scan;
        var n = 0;
        for (var i = 0; i < index; i++) if (row[i].Kind != OskKeyKind.Special) n++;
        // Counts only non-special keys, so Tab, Caps Lock and Shift do not shift the column. Past
        // the last column the result is 0, which matches no split scan.
        var cols = CharRows[Math.Clamp(mainRow, 0, CharRows.Length - 1)];
        return n < cols.Length ? cols[n] : (ushort)0;
    }

    /// <summary>
    /// The four sets the wheel cycles, in order: lowercase, uppercase, digits and punctuation,
    /// then keys. A layout whose letters are exactly a–z, or one without letters, gets the ASCII
    /// sets; any other layout gets its own letters in its culture's order.
    /// </summary>
    public static object[][] WheelSets(IOskLayout layout)
    {
        var lower = new List<string>();
        var upper = new List<string>();
        if (layout is not null)
        {
            CultureInfo culture;
            // An unknown or invalid tag falls back to the invariant culture instead of throwing.
            try { culture = CultureInfo.GetCultureInfo(layout.LanguageTag ?? "en-US"); }
            catch (CultureNotFoundException) { culture = CultureInfo.InvariantCulture; }
            void Add(ushort scan)
            {
                var t = layout.Text(scan);
                // Only single, non-dead letters from the base state are collected; a letter
                // reached from more than one key is kept once.
                if (t.Base is null || t.Base.Length != 1 || !char.IsLetter(t.Base[0]) || t.Dead) return;
                if (lower.Contains(t.Base)) return; // repeats
                // Where Shift doesn't give the capital, the culture's own uppercase stands in.
                var upperCase = t.CapsAffects ? t.Shift : t.Base.ToUpper(culture);
                lower.Add(t.Base);
                upper.Add(upperCase);
            }
            foreach (var row in CharRows)
                foreach (var scan in row)
                    Add(scan);
            Add(IsoKey);
        }
        // The ASCII sets are used only for exactly 26 distinct letters, all in a–z. The first two
        // sets are 32 entries each and the third is 28.
        var ascii = lower.Count == 26 && lower.All(s => s[0] is >= 'a' and <= 'z');
        if (lower.Count == 0 || ascii)
        {
            return
            [
                Chars("abcdefghijklmnopqrstuvwxyz?!;\\&-"),
                Chars("ABCDEFGHIJKLMNOPQRSTUVWXYZ+.@#$%"),
                Chars("0123456789*,_=\"'()[]{}:~^<>|"),
                KeysSet(),
            ];
        }
        // The culture's own collation, not ordinal code unit manipulation.
        CompareInfo cmp;
        try { cmp = CultureInfo.GetCultureInfo(layout?.LanguageTag ?? "en-US").CompareInfo; }
        catch (CultureNotFoundException) { cmp = CultureInfo.InvariantCulture.CompareInfo; }
        // Sorts indices rather than strings, so each lowercase letter stays paired with its
        // uppercase.
        var order = Enumerable.Range(0, lower.Count).OrderBy(i => lower[i], Comparer<string>.Create((a, b) => cmp.Compare(a, b))).ToList();
        var lo = order.Select(i => lower[i]).ToList();
        var up = order.Select(i => upper[i]).ToList();
        // A wheel set holds at most 32 entries. For 40 letters, 32 fill set one, and set three
        // starts with the other 8 lowercase, then 8 uppercase, then 16 digits and punctuation.
        var letters = lo.Skip(32).ToList();
        var uppers = up.Skip(32).ToList();
        lo = lo.Take(32).ToList();
        up = up.Take(32).ToList();
        // Padding stops at six marks, so a layout with fewer than 26 letters leaves a set shorter
        // than 32.
        foreach (var s in new[] { "?", "!", ".", ",", "'", "-" }) if (lo.Count < 32) lo.Add(s);
        foreach (var s in new[] { "@", "#", "$", "%", "+", "=" }) if (up.Count < 32) up.Add(s);
        var rest = new List<string>(letters); rest.AddRange(uppers);
        rest.AddRange(Chars("0123456789*,_=\"'()[]{}:~^<>|").Cast<string>());
        return
        [
            lo.Cast<object>().ToArray(), up.Cast<object>().ToArray(),
            rest.Take(32).Cast<object>().ToArray(), KeysSet(),
        ];
    }

    /// <summary>
    /// Each UTF-16 code unit becomes its own entry.
    /// </summary>
    private static object[] Chars(string s) => [.. s.Select(c => (object)c.ToString())];

    // The last wheel set: modifiers, navigation, editing and function keys.
    private static object[] KeysSet() =>
    [
        Sp(OskSpecial.Ctrl, 0x1D), Sp(OskSpecial.Alt, 0x38), Sp(OskSpecial.Win, Ext | 0x5B),
        Sp(OskSpecial.Shift, 0x2A), Sp(OskSpecial.Home, Ext | 0x47), Sp(OskSpecial.PageUp, Ext | 0x49),
        Sp(OskSpecial.End, Ext | 0x4F), Sp(OskSpecial.PageDown, Ext | 0x51),
        Sp(OskSpecial.Left, Ext | 0x4B), Sp(OskSpecial.Up, Ext | 0x48),
        Sp(OskSpecial.Right, Ext | 0x4D), Sp(OskSpecial.Down, Ext | 0x50),
        Sp(OskSpecial.Esc, 0x01), Sp(OskSpecial.Tab, 0x0F), Sp(OskSpecial.Delete, Ext | 0x53),
        Sp(OskSpecial.CapsLock, 0x3A), Sp(OskSpecial.Function, 59, text: "F1"),
        Sp(OskSpecial.Function, 60, text: "F2"), Sp(OskSpecial.Function, 61, text: "F3"),
        Sp(OskSpecial.Function, 62, text: "F4"), Sp(OskSpecial.Function, 63, text: "F5"),
        Sp(OskSpecial.Function, 64, text: "F6"), Sp(OskSpecial.Function, 65, text: "F7"),
        Sp(OskSpecial.Function, 66, text: "F8"), Sp(OskSpecial.Function, 67, text: "F9"),
        Sp(OskSpecial.Function, 68, text: "F10"), Sp(OskSpecial.Function, 87, text: "F11"),
        Sp(OskSpecial.Function, 88, text: "F12"), Sp(OskSpecial.Insert, Ext | 0x52),
        Sp(OskSpecial.PrintScreen, Ext | 0x37), Sp(OskSpecial.Layout, 0),
        Sp(OskSpecial.Backspace, 0x0E),
    ];
}
