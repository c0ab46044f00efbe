namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>The physical layouts a keyboard's key map is built for.</summary>
internal enum KeyboardLayout
{
    AnsiQwerty,
    IsoQwerty,
    IsoAzerty,
    IsoQwertz,
    Jis,
    Abnt2,
}

/// <summary>The zones a keyboard has; the named sizes are their usual sets.</summary>
[System.Flags]
internal enum KeyboardSize
{
    None = 0,
    /// <summary>The typing block (a sixty-percent board).</summary>
    ZoneMain = 1,
    /// <summary>The row of function keys.</summary>
    ZoneFnRow = 2,
    /// <summary>The navigation cluster and arrows.</summary>
    ZoneExtra = 4,
    ZoneNumpad = 8,
    SeventyFive = ZoneMain | ZoneFnRow,
    Tkl = ZoneMain | ZoneFnRow | ZoneExtra,
    Full = ZoneMain | ZoneFnRow | ZoneExtra | ZoneNumpad,
}

/// <summary>
/// One move in a keyboard's LED table: the LED the source table has at (SourceRow, SourceCol)
/// sits at (Row, Col) on this board.
/// </summary>
internal readonly record struct KeychronPatchCell(int SourceRow, int SourceCol, int Row, int Col);

/// <summary>What one entry of a layout overlay does to the key map.</summary>
internal enum KeyboardOpcode
{
    /// <summary>Inserts the key, shifting the rest of its row right.</summary>
    InsertShiftRight,
    /// <summary>Replaces the key at its place.</summary>
    SwapOnly,
    /// <summary>Removes the key, shifting the rest of its row left.</summary>
    RemoveShiftLeft,
    /// <summary>Inserts a row and places the key in it.</summary>
    InsertRow,
    /// <summary>Removes the key's row.</summary>
    RemoveRow,
    /// <summary>Gives the key at its place a second name.</summary>
    AddAltName,
}

/// <summary>What each cell of a key matrix holds.</summary>
internal enum KeyboardMapFill
{
    /// <summary>The cell's own position.</summary>
    Index,
    /// <summary>The key's place in the key list.</summary>
    Count,
    /// <summary>The key's value.</summary>
    Value,
}
