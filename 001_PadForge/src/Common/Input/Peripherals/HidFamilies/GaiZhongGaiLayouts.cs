/*
 * Holds fixed LED tables for several keyboard-family layouts, one static array per layout, built
 * once when the type is first used. Each entry pairs a number with a key or strip label and two
 * grid coordinates. Across the tables the third argument acts as a row, with 0 as the top row, and
 * the fourth acts as a column. The main boards number their LEDs from 0, the keypad tables reuse
 * 68 to 84, and strip entries start at 85, so a keypad's numbers follow directly after Pro68's 0
 * to 67.
 */
namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>
/// Immutable LED layout tables for the keyboard family. The physical coordinates
/// follow the OpenRGB keyboard controller at <see cref="OpenRgbCommit"/>.
/// </summary>
internal static class GaiZhongGaiLayouts
{
    internal const string OpenRgbCommit = "b9d903b544a40486709c4ca097d0b234b617db9c";

    /// <summary>
    /// Sixty-eight entries numbered 0 to 67, with each element's array position equal to its first
    /// argument. They are listed from the bottom row (4) up to the number row (0), left to right
    /// within each row. Columns run 0 to 16 with gaps where wide keys span cells, so Space sits
    /// alone at column 6 of row 4 and Right Shift jumps from column 11 to 13.
    /// </summary>
    internal static readonly GaiZhongGaiLed[] Pro68 =
    {
        new(0, "Key: Left Control", 4, 0), new(1, "Key: Left Windows", 4, 1),
        new(2, "Key: Left Alt", 4, 2), new(3, "Key: Space", 4, 6),
        new(4, "Key: Right Alt", 4, 10), new(5, "Key: Menu", 4, 11),
        new(6, "Key: Right Fn", 4, 12), new(7, "Key: Left Arrow", 4, 14),
        new(8, "Key: Down Arrow", 4, 15), new(9, "Key: Right Arrow", 4, 16),
        new(10, "Key: Left Shift", 3, 0), new(11, "Key: Z", 3, 2),
        new(12, "Key: X", 3, 3), new(13, "Key: C", 3, 4), new(14, "Key: V", 3, 5),
        new(15, "Key: B", 3, 6), new(16, "Key: N", 3, 7), new(17, "Key: M", 3, 8),
        new(18, "Key: ,", 3, 9), new(19, "Key: .", 3, 10), new(20, "Key: /", 3, 11),
        new(21, "Key: Right Shift", 3, 13), new(22, "Key: Up Arrow", 3, 15),
        new(23, "Key: Caps Lock", 2, 0), new(24, "Key: A", 2, 2),
        new(25, "Key: S", 2, 3), new(26, "Key: D", 2, 4), new(27, "Key: F", 2, 5),
        new(28, "Key: G", 2, 6), new(29, "Key: H", 2, 7), new(30, "Key: J", 2, 8),
        new(31, "Key: K", 2, 9), new(32, "Key: L", 2, 10),
        new(33, "Key: ;", 2, 11), new(34, "Key: '", 2, 12),
        new(35, "Key: Enter", 2, 14), new(36, "Key: Tab", 1, 0),
        new(37, "Key: Q", 1, 2), new(38, "Key: W", 1, 3), new(39, "Key: E", 1, 4),
        new(40, "Key: R", 1, 5), new(41, "Key: T", 1, 6), new(42, "Key: Y", 1, 7),
        new(43, "Key: U", 1, 8), new(44, "Key: I", 1, 9), new(45, "Key: O", 1, 10),
        new(46, "Key: P", 1, 11), new(47, "Key: [", 1, 12), new(48, "Key: ]", 1, 13),
        new(49, "Key: \\ (ANSI)", 1, 14), new(50, "Key: Delete", 1, 15),
        new(51, "Key: Page Down", 1, 16), new(52, "Key: Escape", 0, 0),
        new(53, "Key: 1", 0, 1), new(54, "Key: 2", 0, 2), new(55, "Key: 3", 0, 3),
        new(56, "Key: 4", 0, 4), new(57, "Key: 5", 0, 5), new(58, "Key: 6", 0, 6),
        new(59, "Key: 7", 0, 7), new(60, "Key: 8", 0, 8), new(61, "Key: 9", 0, 9),
        new(62, "Key: 0", 0, 10), new(63, "Key: -", 0, 11), new(64, "Key: =", 0, 12),
        new(65, "Key: Backspace", 0, 13), new(66, "Key: Print Screen", 0, 15),
        new(67, "Key: Page Up", 0, 16),
    };

    /// <summary>
    /// Forty-two entries numbered 0 to 41 in array order, listed right to left from Right Arrow at
    /// row 3, column 11 to Escape at row 0, column 0. The grid is 4 rows by 12 columns with no
    /// number row. Row 1 leaves column 10 empty between L at 9 and Enter at 11.
    /// </summary>
    internal static readonly GaiZhongGaiLed[] Pro42 =
    {
        new(0, "Key: Right Arrow", 3, 11), new(1, "Key: Down Arrow", 3, 10),
        new(2, "Key: Left Arrow", 3, 9), new(3, "Key: Right Fn", 3, 7),
        new(4, "Key: Space", 3, 4), new(5, "Key: Left Alt", 3, 2),
        new(6, "Key: Left Windows", 3, 1), new(7, "Key: Left Control", 3, 0),
        new(8, "Key: Right Shift", 2, 11), new(9, "Key: Up Arrow", 2, 10),
        new(10, "Key: /", 2, 9), new(11, "Key: M", 2, 8), new(12, "Key: N", 2, 7),
        new(13, "Key: B", 2, 6), new(14, "Key: V", 2, 5), new(15, "Key: C", 2, 4),
        new(16, "Key: X", 2, 3), new(17, "Key: Z", 2, 2),
        new(18, "Key: Left Shift", 2, 0), new(19, "Key: Enter", 1, 11),
        new(20, "Key: L", 1, 9), new(21, "Key: K", 1, 8), new(22, "Key: J", 1, 7),
        new(23, "Key: H", 1, 6), new(24, "Key: G", 1, 5), new(25, "Key: F", 1, 4),
        new(26, "Key: D", 1, 3), new(27, "Key: S", 1, 2), new(28, "Key: A", 1, 1),
        new(29, "Key: Caps Lock", 1, 0), new(30, "Key: Backspace", 0, 11),
        new(31, "Key: P", 0, 10), new(32, "Key: O", 0, 9), new(33, "Key: I", 0, 8),
        new(34, "Key: U", 0, 7), new(35, "Key: Y", 0, 6), new(36, "Key: T", 0, 5),
        new(37, "Key: R", 0, 4), new(38, "Key: E", 0, 3), new(39, "Key: W", 0, 2),
        new(40, "Key: Q", 0, 1), new(41, "Key: Escape", 0, 0),
    };

    /// <summary>
    /// Four strip entries numbered 85 to 88 on a 2 by 2 grid, going clockwise from strip 1 at the
    /// top right through bottom right and bottom left to strip 4 at the top left. Pad20 and
    /// PadTouch reuse 85 to 87 with other coordinates.
    /// </summary>
    internal static readonly GaiZhongGaiLed[] Dial =
    {
        new(85, "RGB Strip 1", 0, 1), new(86, "RGB Strip 2", 1, 1),
        new(87, "RGB Strip 3", 1, 0), new(88, "RGB Strip 4", 0, 0),
    };

    /// <summary>
    /// Seventeen keypad entries numbered 68 to 84, listed from Enter back to Num Lock, on a 5 row
    /// by 4 column grid. Tall and wide keys take one cell each, so Enter holds only row 3 and plus
    /// only row 1 of column 3, and row 4 has just 0 at column 0 and the point at column 2.
    /// </summary>
    internal static readonly GaiZhongGaiLed[] Pad17 =
    {
        new(68, "Key: Number Pad Enter", 3, 3), new(69, "Key: Number Pad .", 4, 2),
        new(70, "Key: Number Pad 0", 4, 0), new(71, "Key: Number Pad 3", 3, 2),
        new(72, "Key: Number Pad 2", 3, 1), new(73, "Key: Number Pad 1", 3, 0),
        new(74, "Key: Number Pad 6", 2, 2), new(75, "Key: Number Pad 5", 2, 1),
        new(76, "Key: Number Pad 4", 2, 0), new(77, "Key: Number Pad +", 1, 3),
        new(78, "Key: Number Pad 9", 1, 2), new(79, "Key: Number Pad 8", 1, 1),
        new(80, "Key: Number Pad 7", 1, 0), new(81, "Key: Number Pad -", 0, 3),
        new(82, "Key: Number Pad *", 0, 2), new(83, "Key: Number Pad /", 0, 1),
        new(84, "Key: Num Lock", 0, 0),
    };
    /// <summary>
    /// Uses the same seventeen keypad numbers as Pad17, each moved down one row (Num Lock goes from
    /// row 0 to row 1). This frees row 0 for strips 85 to 87 at columns 2, 0 and 1.
    /// </summary>
    internal static readonly GaiZhongGaiLed[] Pad20 =
    {
        new(68, "Key: Number Pad Enter", 4, 3), new(69, "Key: Number Pad .", 5, 2),
        new(70, "Key: Number Pad 0", 5, 0), new(71, "Key: Number Pad 3", 4, 2),
        new(72, "Key: Number Pad 2", 4, 1), new(73, "Key: Number Pad 1", 4, 0),
        new(74, "Key: Number Pad 6", 3, 2), new(75, "Key: Number Pad 5", 3, 1),
        new(76, "Key: Number Pad 4", 3, 0), new(77, "Key: Number Pad +", 2, 3),
        new(78, "Key: Number Pad 9", 2, 2), new(79, "Key: Number Pad 8", 2, 1),
        new(80, "Key: Number Pad 7", 2, 0), new(81, "Key: Number Pad -", 1, 3),
        new(82, "Key: Number Pad *", 1, 2), new(83, "Key: Number Pad /", 1, 1),
        new(84, "Key: Num Lock", 1, 0), new(85, "RGB Strip 1", 0, 2),
        new(86, "RGB Strip 2", 0, 0), new(87, "RGB Strip 3", 0, 1),
    };
    /// <summary>
    /// Keypad coordinates match Pad17 exactly, with strips 85 to 87 added in a fifth column (4) at
    /// rows 1, 2 and 3.
    /// </summary>
    internal static readonly GaiZhongGaiLed[] PadTouch =
    {
        new(68, "Key: Number Pad Enter", 3, 3), new(69, "Key: Number Pad .", 4, 2),
        new(70, "Key: Number Pad 0", 4, 0), new(71, "Key: Number Pad 3", 3, 2),
        new(72, "Key: Number Pad 2", 3, 1), new(73, "Key: Number Pad 1", 3, 0),
        new(74, "Key: Number Pad 6", 2, 2), new(75, "Key: Number Pad 5", 2, 1),
        new(76, "Key: Number Pad 4", 2, 0), new(77, "Key: Number Pad +", 1, 3),
        new(78, "Key: Number Pad 9", 1, 2), new(79, "Key: Number Pad 8", 1, 1),
        new(80, "Key: Number Pad 7", 1, 0), new(81, "Key: Number Pad -", 0, 3),
        new(82, "Key: Number Pad *", 0, 2), new(83, "Key: Number Pad /", 0, 1),
        new(84, "Key: Num Lock", 0, 0), new(85, "RGB Strip 1", 1, 4),
        new(86, "RGB Strip 2", 2, 4), new(87, "RGB Strip 3", 3, 4),
    };
}
