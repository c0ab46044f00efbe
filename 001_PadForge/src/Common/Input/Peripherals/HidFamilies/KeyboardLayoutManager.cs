using System;
using System.Collections.Generic;

namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>
/// Keeps the keyboard layout as a list of keys laid out where they sit.
/// </summary>
internal sealed class KeyboardLayoutManager
{
    public KeyboardLayoutManager(KeyboardLayout layout, KeyboardSize size)
        : this(layout, size, [], [])
    {
    }

    public KeyboardLayoutManager(KeyboardLayout layout, KeyboardSize size, uint[] defaultValues,
        (KeyboardLayout Core, KeyboardLed[] Keys)[] regionalOverlay)
    {
        _keymap = [];
        _name = "KLM";
        PhysicalSize = size;
        // None leaves an empty map with 0 rows and 0 columns, because the dimensions are never
        // computed.
        if (size == KeyboardSize.None)
        {
            return;
        }
        // Start with the proper sized board.
        if ((size & KeyboardSize.ZoneMain) != 0)
        {
            InsertKeys(KeyboardLayouts.ZoneMain);
        }
        if ((size & KeyboardSize.ZoneFnRow) != 0)
        {
            InsertKeys(KeyboardLayouts.ZoneFnRow);
        }
        if ((size & KeyboardSize.ZoneExtra) != 0)
        {
            InsertKeys(KeyboardLayouts.ZoneExtras);
        }
        if ((size & KeyboardSize.ZoneNumpad) != 0)
        {
            InsertKeys(KeyboardLayouts.ZoneNumpad);
        }
        defaultValues ??= [];
        // Values are matched by list position, not by row and column. They must therefore go in
        // after every zone is inserted and before any overlay moves keys. Extra values are
        // ignored, and keys past the end of the array keep their zone value.
        for (int xx = 0; xx < defaultValues.Length && xx < _keymap.Count; ++xx)
        {
            _keymap[xx] = _keymap[xx] with { Value = defaultValues[xx] };
        }
        switch (layout)
        {
            case KeyboardLayout.AnsiQwerty:
                // Ensure quirks for this layout are applied.
                ChangeKeys(KeyboardLayouts.AnsiQwertyOverlay);
                break;
            case KeyboardLayout.IsoQwerty:
                ChangeKeys(KeyboardLayouts.IsoQwertyOverlay);
                break;
            case KeyboardLayout.IsoAzerty:
                ChangeKeys(KeyboardLayouts.IsoAzertyOverlay);
                break;
            case KeyboardLayout.IsoQwertz:
                ChangeKeys(KeyboardLayouts.IsoQwertzOverlay);
                break;
            case KeyboardLayout.Jis:
                ChangeKeys(KeyboardLayouts.JisOverlay);
                break;
            case KeyboardLayout.Abnt2:
                ChangeKeys(KeyboardLayouts.Abnt2Overlay);
                break;
        }
        // Only the first entry whose core matches the layout is used. Its keys replace keys in
        // place and never shift neighbours.
        if (regionalOverlay is not null)
        {
            foreach ((KeyboardLayout core, KeyboardLed[] keys) in regionalOverlay)
            {
                if (core == layout)
                {
                    foreach (KeyboardLed key in keys)
                    {
                        SwapRegionalKey(key);
                    }
                    break;
                }
            }
        }
        // Only exact sizes get a name. A combination of zones that matches none of them gets the
        // numeric form.
        switch (size)
        {
            default:
                _name = $"Size ({((int)size).ToString(System.Globalization.CultureInfo.InvariantCulture)}) ";
                break;
            case KeyboardSize.ZoneMain:
                _name = "Sixty percent ";
                // RemoveRow must come first. It renumbers every later row up by one, so a key
                // swapped in before it would be moved or removed along with the row.
                RemoveRow(0);  // Esc is done with [FN][Esc].
                SwapKey(KeyboardLayouts.ZoneFnRow[0]);
                break;
            case KeyboardSize.SeventyFive:
                _name = "Seventy Five percent ";
                break;
            case KeyboardSize.Tkl:
                _name = "Tenkeyless ";
                break;
            case KeyboardSize.Full:
                _name = "Full 104 key ";
                break;
        }
        UpdateDimensions();
    }

    public const uint NoKey = uint.MaxValue;

    /// <summary>
    /// What the keyboard physically is, before the OS keyboard layout changed what it types.
    /// </summary>
    public KeyboardSize PhysicalSize { get; }

    private byte _rows, _cols;
    private readonly List<KeyboardLed> _keymap;
    private string _name;

    /// <summary>
    /// The keys.
    /// </summary>
    public IReadOnlyList<KeyboardLed> Keys => _keymap;

    /// <summary>
    /// Applies layout quirks, a number of boards will not use standard layout.
    /// Standard remap for a qwerty board. Most boards only need this to change layouts.
    /// </summary>
    /// <param name="editKeys"> The keys to swap.</param>
    public void ChangeKeys(IReadOnlyList<KeyboardLed> editKeys)
    {
        foreach (KeyboardLed key in editKeys)
        {
            // Unknown opcodes are ignored. Dimensions are recomputed only after the whole batch,
            // so InsertRow checks the row count from before this batch.
            switch (key.Opcode)
            {
                case KeyboardOpcode.InsertShiftRight:
                    InsertKey(key);
                    break;  // Linear shift Right, addition only.
                case KeyboardOpcode.SwapOnly:
                    SwapKey(key);
                    break;  // Swap only   
                case KeyboardOpcode.RemoveShiftLeft:
                    RemoveKey(key);
                    break;  // Linear shift left, deletion only.
                case KeyboardOpcode.InsertRow:
                    // A row at or past the current row count is not inserted, and its key is not
                    // placed.
                    if (InsertRow(key.Row))
                    {
                        SwapKey(key);
                    }
                    break;  // Insert row.
                case KeyboardOpcode.RemoveRow:
                    RemoveRow(key.Row);
                    break;  // Delete a row.
                case KeyboardOpcode.AddAltName:
                    AddAltName(key);
                    break;  // AltName is all.
            }
        }

        UpdateDimensions();
    }

    #region Logical name and size

    /// <summary>
    /// The layout's logical name for the board.
    /// </summary>
    public string GetName() => _name;

    public int GetKeyCount() => _keymap.Count;
    public int GetRowCount() => _rows;
    public int GetColumnCount() => _cols;

    #endregion

    #region Get key name and value

    /// <summary>
    /// Out-of-range indices return an empty name. The row and column overloads scan the list and
    /// return the first match.
    /// </summary>
    public string GetKeyNameAt(int index) => index < 0 || index >= _keymap.Count ? "" : _keymap[index].Name;

    public string GetKeyNameAt(int row, int col)
    {
        foreach (KeyboardLed key in _keymap)
        {
            if (key.Row == row && key.Col == col)
            {
                return key.Name;
            }
        }
        return "";
    }

    public string GetKeyAltNameAt(int index) => index < 0 || index >= _keymap.Count ? "" : _keymap[index].AltName;

    public string GetKeyAltNameAt(int row, int col)
    {
        foreach (KeyboardLed key in _keymap)
        {
            if (key.Row == row && key.Col == col)
            {
                return key.AltName;
            }
        }
        return "";
    }

    /// <summary>
    /// Out-of-range indices return NoKey, just as the row and column lookup does for an empty
    /// place.
    /// </summary>
    public uint GetKeyValueAt(int index) => index < 0 || index >= _keymap.Count ? NoKey : _keymap[index].Value;

    public uint GetKeyValueAt(int row, int col)
    {
        foreach (KeyboardLed key in _keymap)
        {
            if (key.Row == row && key.Col == col)
            {
                return key.Value;
            }
        }
        return NoKey;
    }

    #endregion

    #region State maps (keyboard only)
    public KeyboardMatrix GetKeyMap() => this.GetKeyMap(KeyboardMapFill.Index, _rows, _cols);
    public KeyboardMatrix GetKeyMap(KeyboardMapFill fill) => this.GetKeyMap(fill, _rows, _cols);

    /// <summary>
    /// Get key map of different types.
    /// </summary>
    /// <param name="fill"> Fill type of the array.</param>
    /// <param name="height"> Height of the matrix 0 for all.</param>
    /// <param name="width"> Width, 0 for all. </param>
    /// <returns> A new key map that can be directly sent to FillReport.</returns>
    public KeyboardMatrix GetKeyMap(KeyboardMapFill fill, byte height, byte width)
    {
        // A height or width of 0 means the board's own size. A smaller size crops the keys that
        // fall outside it. With 22 columns, a key at row 2, column 5 lands in cell 2*22+5 = 49.
        int cols = width == 0 ? _cols : width;
        int rows = height == 0 ? _rows : height;
        uint[] matrix = new uint[cols * rows];
        Array.Fill(matrix, NoKey);
        for (int ix = 0; ix < _keymap.Count; ++ix)
        {
            KeyboardLed key = _keymap[ix];
            if (key.Row < rows && key.Col < cols)
            {
                int m = key.Row * cols + key.Col;
                // Count gives the key's list index, Value gives its key value, and anything else
                // gives the cell's own position.
                matrix[m] = fill switch
                {
                    KeyboardMapFill.Count => (uint)ix,
                    KeyboardMapFill.Value => key.Value,
                    _ => (uint)m
                };
            }
        }
        return new KeyboardMatrix(rows, cols, matrix);
    }

    #endregion
    #region Lights
    public IReadOnlyList<LightInfo> Lights(Func<int, KeyboardLed, int> address)
    {
        List<LightInfo> result = new(_keymap.Count);
        for (int ix = 0; ix < _keymap.Count; ix++)
        {
            KeyboardLed key = _keymap[ix];

            // A key name follows the OpenRGB key for the place it was written for, a name
            // OpenRGB has no entry for names the place the layout was written for.
            _ = TryResolve(key, out ushort usage, out LightLabel label, out int labelNumber);
            // A key with no usage becomes an Other light that carries its label and number
            // instead.
            LightInfo light = usage != 0
                ? new LightInfo(address(ix, key), LightKind.Key, usage, LightKeySource.Generated)
                : new LightInfo(address(ix, key), LightKind.Other, 0, LightKeySource.None)
                {
                    Label = label,
                    LabelNumber = labelNumber
                };
            // X is the column and Y is the row. Every key takes one grid cell whatever its keycap
            // size.
            result.Add(light with { X = key.Col, Y = key.Row, Width = 1, Height = 1, HasPosition = true });
        }
        return result;
    }
    #endregion
    #region Utility Methods

    #region ChangeKeys

    /// <summary>
    /// The key list stays sorted by row, then column. This finds the first key at or after the
    /// target place.
    /// </summary>
    private void InsertKey(KeyboardLed key)
    {
        int ix = 0;
        for (; ix < _keymap.Count; ++ix)
        {
            if (key.Row < _keymap[ix].Row)
            {
                break;
            }
            if (key.Row == _keymap[ix].Row && key.Col <= _keymap[ix].Col)
            {
                break;
            }
        }
        // Check to see if the key needs to be addded or modified.
        bool insert = true;
        // A place after every existing key is appended, and no keys are shifted.
        if (ix == _keymap.Count)
        {
            _keymap.Add(key);
            insert = false;
        }
        else if (key.Name.Length != 0)
        {
            // This is a new physical key, add it on.
            _keymap.Insert(ix, key);
            ++ix;
        }
        if (!insert)
        {
            return;
        }
        // Shift all keys to the right.
        for (; ix < _keymap.Count; ++ix)
        {
            if (_keymap[ix].Row == key.Row && _keymap[ix].Col >= key.Col)
            {
                _keymap[ix] = _keymap[ix] with { Col = (byte)(_keymap[ix].Col + 1) };
            }
            if (_keymap[ix].Row > key.Row)
            {
                // Every key after this one is in a later row, because the list is sorted.
                break; // New key in unused row, no point in continuing.
            }
        }
    }

    private void InsertKeys(KeyboardLed[] keys)
    {
        foreach (KeyboardLed key in keys)
        {
            InsertKey(key);
        }
        UpdateDimensions();
    }

    /// <summary>
    /// Swaps an existing key for a key provided, replacing both name and value.
    /// </summary>
    /// <param name="key">New key with coordinates for the key being changed.</param>
    private void SwapKey(KeyboardLed key)
    {
        // On an empty map the key is added as given.
        if (_keymap.Count == 0)
        {
            _keymap.Add(key);
            return;
        }
        // Slow search until we find the right key or corrcet position.
        for (int ix = 0; ix < _keymap.Count; ++ix)
        {
            if (key.Row == _keymap[ix].Row && key.Col == _keymap[ix].Col)
            {
                // An edit with no name removes the key.
                if (key.Name.Length == 0)
                {
                    _keymap.RemoveAt(ix);
                    return;
                }
                // Only the name and value are replaced. AltName and PlaceUsage stay with the
                // place.
                _keymap[ix] = _keymap[ix] with { Name = key.Name, Value = key.Value };
                return;
            }
            if (_keymap[ix].Row < key.Row || _keymap[ix].Row == key.Row && _keymap[ix].Col <= key.Col)
            {
                continue;
            }
            if (key.Name.Length == 0)
            {
                return; // The key doesn't exist and the edit doesn't require a new key made.
            }
            _keymap.Insert(ix, key);
            return;
        }
        // A named key placed after every existing key goes at the end.
        if (key.Name.Length != 0)
        {
            _keymap.Add(key);
        }
    }

    /// <summary>
    /// Places a regional keycap, carrying where the usages keycap goes when the place is Return or Backslash.
    /// </summary>
    private void SwapRegionalKey(KeyboardLed key)
    {
        // The old key's place usage is read before SwapKey replaces its name, then written onto
        // the new key. This way TryResolve still finds the place the regional keycap sits on.
        ushort placeUsage = 0;
        foreach (KeyboardLed current in _keymap)
        {
            if (current.Row == key.Row && current.Col == key.Col)
            {
                placeUsage = current.PlaceUsage;
                // The place of a regional Return is its keycap: the Backslash WOOT names right of an
                // ISO Return is the region's Return keycap.
                if (placeUsage == 0
                    && OpenRgbKeys.TryGet(current.Name, out ushort owner, out _)
                    && OpenRgbKeys.IsTypingUsage(owner))
                {
                    placeUsage = owner;
                }
                break;
            }
        }
        SwapKey(key);
        // A removed key, or a place with no usage, has nothing to carry over.
        if (placeUsage == 0 || key.Name.Length == 0)
        {
            return;
        }
        for (int ix = 0; ix < _keymap.Count; ++ix)
        {
            if (_keymap[ix].Row == key.Row && _keymap[ix].Col == key.Col)
            {
                _keymap[ix] = _keymap[ix] with { PlaceUsage = placeUsage };
                break;
            }
        }
    }

    /// <summary>
    /// Removing a key moves the rest of its row left by one column. If there is no key at that
    /// place, the later keys in the row still move left.
    /// </summary>
    private void RemoveKey(KeyboardLed key)
    {
        for (int ix = 0; ix < _keymap.Count; ++ix)
        {
            if (key.Row == _keymap[ix].Row && key.Col == _keymap[ix].Col)
            {
                _keymap.RemoveAt(ix);
                ShiftLeft(ix, key.Row);
                return;
            }
            if (key.Row == _keymap[ix].Row && key.Col < _keymap[ix].Col)
            {
                // Reached a new key.
                ShiftLeft(ix, key.Row);
                return;
            }
        }
    }

    /// <summary>
    /// Stops at the first key of another row, which relies on the list being sorted by row.
    /// </summary>
    private void ShiftLeft(int idx, byte row)
    {
        for (; idx < _keymap.Count; ++idx)
        {
            if (_keymap[idx].Row != row)
            {
                break;
            }
            _keymap[idx] = _keymap[idx] with { Col = (byte)(_keymap[idx].Col - 1) };
        }
    }

    /// <summary>
    /// Renumbers the given row and every row after it down by one, leaving that row empty for the
    /// key that follows. Since the list is sorted, every key from the first match onward is moved.
    /// </summary>
    private bool InsertRow(byte row)
    {
        if (row >= _rows)
        {
            // This is a new row being added, its extending the layout not inserting.
            return false;
        }

        int ix = 0;
        for (; ix < _keymap.Count; ++ix)
        {
            if (row <= _keymap[ix].Row)
            {
                break;
            }
        }

        // No point in checking the Column, its row is always 0.
        if (ix < _keymap.Count && row <= _keymap[ix].Row)
        {
            for (; ix < _keymap.Count; ++ix)
            {
                _keymap[ix] = _keymap[ix] with { Row = (byte)(_keymap[ix].Row + 1) };
            }
        }
        return true;
    }

    /// <summary>
    /// Row numbers at or past the row count are ignored. All keys in the row are removed, then
    /// every later row moves up by one.
    /// </summary>
    private void RemoveRow(byte row)
    {
        if (row >= _rows)
        {
            return;
        }
        int ix = 0;

        while (ix < _keymap.Count && row >= _keymap[ix].Row)
        {
            if (row == _keymap[ix].Row)
            {
                _keymap.RemoveAt(ix);
                continue;
            }
            ++ix;
        }
        if (ix < _keymap.Count && row < _keymap[ix].Row)
        {
            for (; ix < _keymap.Count; ++ix)
            {
                _keymap[ix] = _keymap[ix] with { Row = (byte)(_keymap[ix].Row - 1) };
            }
        }
    }

    private void AddAltName(KeyboardLed key)
    {
        for (int ix = 0; ix < _keymap.Count; ++ix)
        {
            if (key.Row == _keymap[ix].Row && key.Col == _keymap[ix].Col)
            {
                _keymap[ix] = _keymap[ix] with { AltName = key.AltName };
                return;
            }
        }
    }

    /// <summary>
    /// Sizes are the highest index plus one, so empty rows and columns still count. A highest row
    /// of 5 and a highest column of 20 give 6 rows by 21 columns. An empty map gives 1 by 1.
    /// </summary>
    private void UpdateDimensions()
    {
        byte rows = 0; byte cols = 0;
        foreach (KeyboardLed key in _keymap)
        {
            if (key.Row > rows) rows = key.Row;
            if (key.Col > cols) cols = key.Col;
        }
        _rows = (byte)(rows + 1);
        _cols = (byte)(cols + 1);
    }
    #endregion

    #endregion
    public bool TryResolveAt(int row, int col, out ushort usage, out LightLabel label, out int number)
    {
        foreach (KeyboardLed key in _keymap)
        {
            if (key.Row == row && key.Col == col)
            {
                return TryResolve(key, out usage, out label, out number);
            }
        }
        usage = 0;
        label = LightLabel.None;
        number = 0;
        return false;
    }

    /// <summary>
    /// Resolves the key a light is by its name and the place it was written for.
    /// </summary>
    public static bool TryResolve(KeyboardLed key, out ushort usage, out LightLabel label, out int number)
    {
        bool named = OpenRgbKeys.TryGet(key.Name, out usage, out label, out number);
        // The place usage wins when the name does not resolve, or when it resolves to a typing
        // usage. A name that resolves to a non-typing usage, or only to a label, keeps its own
        // result.
        if (key.PlaceUsage != 0 && (!named || usage != 0 && OpenRgbKeys.IsTypingUsage(usage)))
        {
            usage = key.PlaceUsage;
            label = LightLabel.None;
            number = 0;
            return true;
        }
        return named;
    }
}
