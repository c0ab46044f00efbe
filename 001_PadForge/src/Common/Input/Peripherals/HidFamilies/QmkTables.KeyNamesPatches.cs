/*
 * Two lookup tables for QmkTables. KeyNames pairs a ushort key-code index with a display label.
 * KeychronPatches pairs a ushort key with an array of KeychronPatchCell values, each built from
 * four integers. The private arrays above KeychronPatches are referenced only from it, and one
 * array is often shared by several keys; arrays are reference types, so a change to an array's
 * elements shows under every key that points at it. Static field initializers in one file run top
 * to bottom, so KeychronPatches must stay below every array it names, or it would capture null
 * references. KeyNames gives 0x00D8 and 0x00E1 the same label, and likewise 0x00D9 and 0x00E5, so
 * a label does not identify a single index.
 */
namespace PadForge.Common.Input.Peripherals.HidFamilies;

internal static partial class QmkTables
{
    /// <summary>
    /// Display labels for QMK key codes.
    /// </summary>
    internal static readonly (ushort Idx, string Label)[] KeyNames =
    [
        (0x0000, ""),
        (0x0001, "Key: Right Fn"),
        (0x0004, "Key: A"),
        (0x0005, "Key: B"),
        (0x0006, "Key: C"),
        (0x0007, "Key: D"),
        (0x0008, "Key: E"),
        (0x0009, "Key: F"),
        (0x000A, "Key: G"),
        (0x000B, "Key: H"),
        (0x000C, "Key: I"),
        (0x000D, "Key: J"),
        (0x000E, "Key: K"),
        (0x000F, "Key: L"),
        (0x0010, "Key: M"),
        (0x0011, "Key: N"),
        (0x0012, "Key: O"),
        (0x0013, "Key: P"),
        (0x0014, "Key: Q"),
        (0x0015, "Key: R"),
        (0x0016, "Key: S"),
        (0x0017, "Key: T"),
        (0x0018, "Key: U"),
        (0x0019, "Key: V"),
        (0x001A, "Key: W"),
        (0x001B, "Key: X"),
        (0x001C, "Key: Y"),
        (0x001D, "Key: Z"),
        (0x001E, "Key: 1"),
        (0x001F, "Key: 2"),
        (0x0020, "Key: 3"),
        (0x0021, "Key: 4"),
        (0x0022, "Key: 5"),
        (0x0023, "Key: 6"),
        (0x0024, "Key: 7"),
        (0x0025, "Key: 8"),
        (0x0026, "Key: 9"),
        (0x0027, "Key: 0"),
        (0x0028, "Key: Enter"),
        (0x0029, "Key: Escape"),
        (0x002A, "Key: Backspace"),
        (0x002B, "Key: Tab"),
        (0x002C, "Key: Space"),
        (0x002D, "Key: -"),
        (0x002E, "Key: ="),
        (0x002F, "Key: ["),
        (0x0030, "Key: ]"),
        (0x0031, "Key: \\ (ANSI)"),
        (0x0032, "Key: #"),
        (0x0033, "Key: ;"),
        (0x0034, "Key: '"),
        (0x0035, "Key: `"),
        (0x0036, "Key: ,"),
        (0x0037, "Key: ."),
        (0x0038, "Key: /"),
        (0x0039, "Key: Caps Lock"),
        (0x003A, "Key: F1"),
        (0x003B, "Key: F2"),
        (0x003C, "Key: F3"),
        (0x003D, "Key: F4"),
        (0x003E, "Key: F5"),
        (0x003F, "Key: F6"),
        (0x0040, "Key: F7"),
        (0x0041, "Key: F8"),
        (0x0042, "Key: F9"),
        (0x0043, "Key: F10"),
        (0x0044, "Key: F11"),
        (0x0045, "Key: F12"),
        (0x0046, "Key: Print Screen"),
        (0x0047, "Key: Scroll Lock"),
        (0x0048, "Key: Pause/Break"),
        (0x0049, "Key: Insert"),
        (0x004A, "Key: Home"),
        (0x004B, "Key: Page Up"),
        (0x004C, "Key: Delete"),
        (0x004D, "Key: End"),
        (0x004E, "Key: Page Down"),
        (0x004F, "Key: Right Arrow"),
        (0x0050, "Key: Left Arrow"),
        (0x0051, "Key: Down Arrow"),
        (0x0052, "Key: Up Arrow"),
        (0x0053, "Key: Num Lock"),
        (0x0054, "Key: Number Pad /"),
        (0x0055, "Key: Number Pad *"),
        (0x0056, "Key: Number Pad -"),
        (0x0057, "Key: Number Pad +"),
        (0x0058, "Key: Number Pad Enter"),
        (0x0059, "Key: Number Pad 1"),
        (0x005A, "Key: Number Pad 2"),
        (0x005B, "Key: Number Pad 3"),
        (0x005C, "Key: Number Pad 4"),
        (0x005D, "Key: Number Pad 5"),
        (0x005E, "Key: Number Pad 6"),
        (0x005F, "Key: Number Pad 7"),
        (0x0060, "Key: Number Pad 8"),
        (0x0061, "Key: Number Pad 9"),
        (0x0062, "Key: Number Pad 0"),
        (0x0063, "Key: Number Pad ."),
        (0x0064, "Key: \\ (ISO)"),
        (0x0065, "Key: Menu"),
        (0x0068, "Key: F13"),
        (0x0069, "Key: F14"),
        (0x006A, "Key: F15"),
        (0x006B, "Key: F16"),
        (0x006C, "Key: F17"),
        (0x006D, "Key: F18"),
        (0x006E, "Key: F19"),
        (0x006F, "Key: F20"),
        (0x0070, "Key: F21"),
        (0x0071, "Key: F22"),
        (0x0072, "Key: F23"),
        (0x0073, "Key: F24"),
        (0x00A8, "Key: Media Mute"),
        (0x00A9, "Key: Media Volume +"),
        (0x00AA, "Key: Media Volume -"),
        (0x00AB, "Key: Media Next"),
        (0x00AC, "Key: Media Previous"),
        (0x00AD, "Key: Media Stop"),
        (0x00AE, "Key: Media Play/Pause"),
        (0x00AF, "Key: Media Select"),
        (0x00B0, "Key: Media Eject"),
        (0x00BD, "Key: Brightness Up"),
        (0x00BE, "Key: Brightness Down"),
        (0x00C4, "Key: Task Manager"),
        (0x00CA, "Key: RGB Brightness Up"),
        (0x00CB, "Key: RGB Brightness Down"),
        (0x00D8, "Key: Left Shift"),
        (0x00D9, "Key: Right Shift"),
        (0x00E0, "Key: Left Control"),
        (0x00E1, "Key: Left Shift"),
        (0x00E2, "Key: Left Alt"),
        (0x00E3, "Key: Left Windows"),
        (0x00E4, "Key: Right Control"),
        (0x00E5, "Key: Right Shift"),
        (0x00E6, "Key: Right Alt"),
        (0x00E7, "Key: Right Windows"),
    ];

    /// <summary>
    /// Seven cells. Five sit on first argument 0, with second values 9 through 13 each paired with
    /// the next value: 9 goes with 10 and 13 with 14. Two cells at first arguments 3 and 4 take 13
    /// down to 12. In these comments "raised" or "lowered" means the fourth argument is above or
    /// below the second while the third repeats the first. Across the file the first and third
    /// arguments stay within 0 to 5, and the second and fourth within 0 to 21. Ten keys point here:
    /// 0x0106 to 0x0109, 0x0310 to 0x0313, 0x0610 and 0x0611.
    /// </summary>
    private static readonly KeychronPatchCell[] Q1V2Ansi0106Entries =
    [
        new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
        new(3, 13, 3, 12),
        new(4, 13, 4, 12),
    ];

    /// <summary>
    /// Q1V2Ansi0106Entries without its last cell (4, 13, 4, 12), so six cells. It is kept as a
    /// separate array because keys 0x010A, 0x010B, 0x0913, 0x0C10, 0x0C11, 0x0C13 and 0x0C14 use
    /// it, not the seven-cell one.
    /// </summary>
    private static readonly KeychronPatchCell[] Q1V2Jis010AEntries =
    [
        new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
        new(3, 13, 3, 12),
    ];

    /// <summary>
    /// Seven cells. Four raise 14 to 15 or 14 to 15 on first arguments 0, 1, 2 and 4, and (2, 13)
    /// and (3, 13) are lowered to 12. (2, 12, 4, 14) is the one cell whose third argument differs
    /// from its first. Keys 0x0110, 0x0112 and 0x0320 share it.
    /// </summary>
    private static readonly KeychronPatchCell[] Q2Ansi0110Entries =
    [
        new(0, 14, 0, 15),
        new(1, 14, 1, 15),
        new(2, 12, 4, 14), new(2, 13, 2, 12), new(2, 14, 2, 15),
        new(3, 13, 3, 12),
        new(4, 14, 4, 15),
    ];

    /// <summary>
    /// Identical to Q2Ansi0110Entries except that the leading (0, 14, 0, 15) cell is absent,
    /// leaving six cells. Keys 0x0111, 0x0113, 0x0321 and 0x0323 use it, so they differ from
    /// 0x0110, 0x0112 and 0x0320 in that one cell.
    /// </summary>
    private static readonly KeychronPatchCell[] Q2Ansi0111Entries =
    [
        new(1, 14, 1, 15),
        new(2, 12, 4, 14), new(2, 13, 2, 12), new(2, 14, 2, 15),
        new(3, 13, 3, 12),
        new(4, 14, 4, 15),
    ];

    /// <summary>
    /// Eighteen cells. The first twelve form the twelve-step run used by many arrays below: second
    /// values 1 to 12 on first argument 0, each paired with the next value, so 1 goes with 2 and 12
    /// with 13. Four of the last six cells send a second value on first argument 3 or 4 to a fourth
    /// value of 16 with third arguments 2, 0, 1 and 5. The other two lower (3, 13) and (4, 13) to
    /// 12. Keys 0x0120, 0x0122, 0x0330 and 0x0332.
    /// </summary>
    private static readonly KeychronPatchCell[] Q3Ansi0120Entries =
    [
        new(0, 1, 0, 2), new(0, 2, 0, 3), new(0, 3, 0, 4), new(0, 4, 0, 5), new(0, 5, 0, 6), new(0, 6, 0, 7),
        new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13),
        new(3, 12, 2, 16), new(3, 13, 3, 12), new(3, 14, 0, 16), new(3, 15, 1, 16),
        new(4, 13, 4, 12), new(4, 14, 5, 16),
    ];

    /// <summary>
    /// Only the six-cell tail of Q3Ansi0120Entries, without the twelve cells on first argument 0.
    /// The four cells that end at 16 each use a different third argument, so their (third, fourth)
    /// combinations are distinct. Keys 0x0121 and 0x0331.
    /// </summary>
    private static readonly KeychronPatchCell[] Q3Ansi0121Entries =
    [
        new(3, 12, 2, 16), new(3, 13, 3, 12), new(3, 14, 0, 16), new(3, 15, 1, 16),
        new(4, 13, 4, 12), new(4, 14, 5, 16),
    ];

    /// <summary>
    /// A shorter leading run than Q3Ansi0120Entries: second values 9 through 12 on first argument
    /// 0, each raised by one. It is followed by the same six cells that close Q3Ansi0120Entries and
    /// Q3Ansi0121Entries. Keys 0x0123 and 0x0333.
    /// </summary>
    private static readonly KeychronPatchCell[] Q3Iso0123Entries =
    [
        new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13),
        new(3, 12, 2, 16), new(3, 13, 3, 12), new(3, 14, 0, 16), new(3, 15, 1, 16),
        new(4, 13, 4, 12), new(4, 14, 5, 16),
    ];

    /// <summary>
    /// Two cells, (2, 13) and (3, 13), each lowered to 12. Seventeen keys in KeychronPatches point
    /// at this one array, from 0x0140 through 0x0A90, so an edit here reaches all seventeen.
    /// </summary>
    private static readonly KeychronPatchCell[] Q4AnsiEntries =
    [
        new(2, 13, 2, 12),
        new(3, 13, 3, 12),
    ];

    /// <summary>
    /// Nine cells. Four end at a fourth value of 18 with different third arguments: (2, 14) on 2,
    /// (3, 12) on 0, (3, 14) on 1 and (5, 5) on 4. The last three on first argument 5 step 10, 11
    /// and 12 down to 9, 10 and 11. Keys 0x0150 and 0x0152.
    /// </summary>
    private static readonly KeychronPatchCell[] Q5Ansi0150Entries =
    [
        new(2, 14, 2, 18),
        new(3, 12, 0, 18), new(3, 13, 3, 12), new(3, 14, 1, 18),
        new(4, 13, 4, 12),
        new(5, 5, 4, 18), new(5, 10, 5, 9), new(5, 11, 5, 10), new(5, 12, 5, 11),
    ];

    /// <summary>
    /// Thirty-seven cells, mostly lowered by one, for example (0, 7) to 6 up through (0, 17) to 16.
    /// On first argument 2, 14 goes to 17 while 15, 16 and 17 each go one lower, so the four values
    /// 14 to 17 are rotated. (3, 14, 1, 17) and (5, 5, 4, 17) move to other first arguments. Used
    /// only by key 0x0151.
    /// </summary>
    private static readonly KeychronPatchCell[] Q5Ansi0151Entries =
    [
        new(0, 7, 0, 6), new(0, 8, 0, 7), new(0, 9, 0, 8), new(0, 10, 0, 9), new(0, 11, 0, 10), new(0, 12, 0, 11),
        new(0, 13, 0, 12), new(0, 14, 0, 13), new(0, 15, 0, 14), new(0, 16, 0, 15), new(0, 17, 0, 16),
        new(1, 15, 1, 14), new(1, 16, 1, 15), new(1, 17, 1, 16),
        new(2, 14, 2, 17), new(2, 15, 2, 14), new(2, 16, 2, 15), new(2, 17, 2, 16),
        new(3, 13, 3, 12), new(3, 14, 1, 17), new(3, 15, 3, 14), new(3, 16, 3, 15), new(3, 17, 3, 16),
        new(4, 13, 4, 12), new(4, 14, 4, 13), new(4, 15, 4, 14), new(4, 16, 4, 15), new(4, 17, 4, 16),
        new(5, 5, 4, 17), new(5, 10, 5, 9), new(5, 11, 5, 10), new(5, 12, 5, 11), new(5, 13, 5, 12),
        new(5, 14, 5, 13), new(5, 15, 5, 14), new(5, 16, 5, 15), new(5, 17, 5, 16),
    ];

    /// <summary>
    /// Q5Ansi0150Entries without the (3, 12, 0, 18) cell, so only three cells end at a fourth value
    /// of 18 here. Key 0x0153 is its only user.
    /// </summary>
    private static readonly KeychronPatchCell[] Q5Iso0153Entries =
    [
        new(2, 14, 2, 18),
        new(3, 13, 3, 12), new(3, 14, 1, 18),
        new(4, 13, 4, 12),
        new(5, 5, 4, 18), new(5, 10, 5, 9), new(5, 11, 5, 10), new(5, 12, 5, 11),
    ];

    /// <summary>
    /// Twenty-six cells. After the twelve-step run come cells that move values in the 17 to 20
    /// range between first arguments, such as (0, 17) to (1, 19), (1, 19) to (0, 18) and (3, 19) to
    /// (0, 20), while (0, 19, 0, 17) stays on first argument 0. Keys 0x0160, 0x0162, 0x0360 and
    /// 0x0362.
    /// </summary>
    private static readonly KeychronPatchCell[] Q6Ansi0160Entries =
    [
        new(0, 1, 0, 2), new(0, 2, 0, 3), new(0, 3, 0, 4), new(0, 4, 0, 5), new(0, 5, 0, 6), new(0, 6, 0, 7),
        new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13),
        new(0, 17, 1, 19), new(0, 18, 1, 20), new(0, 19, 0, 17),
        new(1, 19, 0, 18),
        new(2, 19, 0, 19),
        new(3, 13, 3, 12), new(3, 14, 2, 19), new(3, 15, 2, 20), new(3, 16, 3, 19), new(3, 19, 0, 20),
        new(4, 13, 4, 12), new(4, 14, 4, 19), new(4, 16, 4, 20),
        new(5, 18, 5, 19),
    ];

    /// <summary>
    /// Same cells as Q6Ansi0160Entries, except that the leading run on first argument 0 starts at
    /// second value 9 instead of 1, giving 18 cells. Keys 0x0161, 0x0163 and 0x0361.
    /// </summary>
    private static readonly KeychronPatchCell[] Q6Ansi0161Entries =
    [
        new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13),
        new(0, 17, 1, 19), new(0, 18, 1, 20), new(0, 19, 0, 17),
        new(1, 19, 0, 18),
        new(2, 19, 0, 19),
        new(3, 13, 3, 12), new(3, 14, 2, 19), new(3, 15, 2, 20), new(3, 16, 3, 19), new(3, 19, 0, 20),
        new(4, 13, 4, 12), new(4, 14, 4, 19), new(4, 16, 4, 20),
        new(5, 18, 5, 19),
    ];

    /// <summary>
    /// Nine cells, all raised. Most go up by one, but (4, 9, 4, 11) goes up by two, so 10 appears
    /// nowhere as a fourth value on first argument 4. Keys 0x0180 and 0x0182.
    /// </summary>
    private static readonly KeychronPatchCell[] Q8Ansi0180Entries =
    [
        new(0, 14, 0, 15),
        new(1, 14, 1, 15),
        new(2, 14, 2, 15),
        new(4, 2, 4, 3), new(4, 3, 4, 4), new(4, 9, 4, 11), new(4, 12, 4, 13), new(4, 13, 4, 14), new(4, 14, 4, 15),
    ];

    /// <summary>
    /// Q8Ansi0180Entries without (0, 14, 0, 15), eight cells, shared by 0x0181, 0x0183, 0x0381 and
    /// 0x0680. The first-argument-0 cell therefore applies only to the two keys that use the longer
    /// array.
    /// </summary>
    private static readonly KeychronPatchCell[] Q8Ansi0181Entries =
    [
        new(1, 14, 1, 15),
        new(2, 14, 2, 15),
        new(4, 2, 4, 3), new(4, 3, 4, 4), new(4, 9, 4, 11), new(4, 12, 4, 13), new(4, 13, 4, 14), new(4, 14, 4, 15),
    ];

    /// <summary>
    /// Seventeen cells, each raised by exactly one: 8 through 15 on first argument 0, 15 on first
    /// arguments 1, 2 and 3, and six values on first argument 5. No cell uses first argument 4.
    /// Keys 0x01A1 and 0x03A1.
    /// </summary>
    private static readonly KeychronPatchCell[] Q10AnsiEntries =
    [
        new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12),
        new(0, 12, 0, 13), new(0, 13, 0, 14), new(0, 14, 0, 15), new(0, 15, 0, 16),
        new(1, 15, 1, 16),
        new(2, 15, 2, 16),
        new(3, 15, 3, 16),
        new(5, 3, 5, 4), new(5, 4, 5, 5), new(5, 9, 5, 10), new(5, 13, 5, 14), new(5, 14, 5, 15), new(5, 15, 5, 16),
    ];

    /// <summary>
    /// Shares its first eleven cells with Q10AnsiEntries but ends differently on first argument 5.
    /// (5, 7, 5, 5) goes down by two, and the 3-to-4 and 4-to-5 steps are absent, giving fifteen
    /// cells. Key 0x01A3.
    /// </summary>
    private static readonly KeychronPatchCell[] Q10IsoEntries =
    [
        new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12),
        new(0, 12, 0, 13), new(0, 13, 0, 14), new(0, 14, 0, 15), new(0, 15, 0, 16),
        new(1, 15, 1, 16),
        new(2, 15, 2, 16),
        new(3, 15, 3, 16),
        new(5, 7, 5, 5), new(5, 13, 5, 14), new(5, 14, 5, 15), new(5, 15, 5, 16),
    ];

    /// <summary>
    /// Two cells going opposite ways: (2, 14) lowered to 13 and (3, 1) raised to 2. Key 0x01B1
    /// only.
    /// </summary>
    private static readonly KeychronPatchCell[] Q65AnsiEntries =
    [
        new(2, 14, 2, 13),
        new(3, 1, 3, 2),
    ];

    /// <summary>
    /// Six cells. The last, (4, 12, 0, 14), is the only one that changes first argument, ending on
    /// first argument 0 at 14. The rest raise 0, 1, 10 and 11 on first argument 4 by one, and lower
    /// (2, 13) to 12. Key 0x01C0.
    /// </summary>
    private static readonly KeychronPatchCell[] Q60AnsiEntries =
    [
        new(2, 13, 2, 12),
        new(4, 0, 4, 1), new(4, 1, 4, 2), new(4, 10, 4, 11), new(4, 11, 4, 12), new(4, 12, 0, 14),
    ];

    /// <summary>
    /// Ninety-odd cells covering nearly every second value 0 to 17 on each first argument, mostly
    /// four or five higher: (0, 0) goes to 4, but (0, 5) goes to 10. On first arguments 1 to 4, 15,
    /// 16 and 17 wrap round to 0, 1 and 2. A few cells cross first arguments, such as (3, 12, 4,
    /// 3), (5, 5, 1, 3), (5, 7, 2, 3) and (5, 16, 0, 3). Key 0x01D1.
    /// </summary>
    private static readonly KeychronPatchCell[] Q12AnsiEntries =
    [
        new(0, 0, 0, 4), new(0, 1, 0, 5), new(0, 2, 0, 6), new(0, 3, 0, 7), new(0, 4, 0, 8), new(0, 5, 0, 10),
        new(0, 6, 0, 11), new(0, 7, 0, 12), new(0, 8, 0, 13), new(0, 9, 0, 14), new(0, 10, 0, 15), new(0, 11, 0, 16),
        new(0, 12, 0, 17), new(0, 13, 0, 18), new(0, 14, 0, 19), new(0, 16, 0, 1), new(0, 17, 0, 2),
        new(1, 0, 1, 4), new(1, 1, 1, 5), new(1, 2, 1, 6), new(1, 3, 1, 7), new(1, 4, 1, 8), new(1, 5, 1, 9),
        new(1, 6, 1, 10), new(1, 7, 1, 11), new(1, 8, 1, 12), new(1, 9, 1, 13), new(1, 10, 1, 14), new(1, 11, 1, 15),
        new(1, 12, 1, 16), new(1, 13, 1, 17), new(1, 14, 1, 19), new(1, 15, 1, 0), new(1, 16, 1, 1), new(1, 17, 1, 2),
        new(2, 0, 2, 4), new(2, 1, 2, 5), new(2, 2, 2, 6), new(2, 3, 2, 7), new(2, 4, 2, 8), new(2, 5, 2, 9),
        new(2, 6, 2, 10), new(2, 7, 2, 11), new(2, 8, 2, 12), new(2, 9, 2, 13), new(2, 10, 2, 14), new(2, 11, 2, 15),
        new(2, 12, 2, 16), new(2, 13, 2, 17), new(2, 14, 2, 19), new(2, 15, 2, 0), new(2, 16, 2, 1), new(2, 17, 2, 2),
        new(3, 0, 3, 4), new(3, 1, 3, 6), new(3, 2, 3, 7), new(3, 3, 3, 8), new(3, 4, 3, 9), new(3, 5, 3, 10),
        new(3, 6, 3, 11), new(3, 7, 3, 12), new(3, 8, 3, 13), new(3, 9, 3, 14), new(3, 10, 3, 15), new(3, 11, 3, 16),
        new(3, 12, 4, 3), new(3, 13, 3, 17), new(3, 14, 3, 19), new(3, 15, 3, 0), new(3, 16, 3, 1), new(3, 17, 3, 2),
        new(4, 0, 4, 4), new(4, 2, 4, 6), new(4, 3, 4, 7), new(4, 4, 4, 8), new(4, 5, 4, 9), new(4, 6, 4, 10),
        new(4, 7, 4, 11), new(4, 8, 4, 12), new(4, 9, 4, 13), new(4, 10, 4, 14), new(4, 11, 4, 15), new(4, 13, 4, 16),
        new(4, 14, 4, 18), new(4, 15, 4, 0), new(4, 16, 4, 1), new(4, 17, 4, 2),
        new(5, 0, 5, 4), new(5, 1, 5, 5), new(5, 2, 5, 6), new(5, 5, 1, 3), new(5, 6, 5, 9), new(5, 7, 2, 3),
        new(5, 9, 5, 13), new(5, 10, 5, 14), new(5, 11, 5, 15), new(5, 12, 5, 17), new(5, 13, 5, 18), new(5, 14, 5, 19),
        new(5, 15, 5, 0), new(5, 16, 0, 3), new(5, 17, 5, 2),
    ];

    /// <summary>
    /// Follows Q12AnsiEntries closely, with these differences. On first argument 0, 5 to 8 go to 9
    /// to 12 rather than 10 to 13. It adds a (4, 1, 4, 5) cell. On first argument 5, 0, 1 and 2 go
    /// to 3, 4 and 5 instead of 4, 5 and 6, and 17 goes to 1 instead of 2. Key 0x01D3.
    /// </summary>
    private static readonly KeychronPatchCell[] Q12IsoEntries =
    [
        new(0, 0, 0, 4), new(0, 1, 0, 5), new(0, 2, 0, 6), new(0, 3, 0, 7), new(0, 4, 0, 8), new(0, 5, 0, 9),
        new(0, 6, 0, 10), new(0, 7, 0, 11), new(0, 8, 0, 12), new(0, 9, 0, 14), new(0, 10, 0, 15), new(0, 11, 0, 16),
        new(0, 12, 0, 17), new(0, 13, 0, 18), new(0, 14, 0, 19), new(0, 16, 0, 1), new(0, 17, 0, 2),
        new(1, 0, 1, 4), new(1, 1, 1, 5), new(1, 2, 1, 6), new(1, 3, 1, 7), new(1, 4, 1, 8), new(1, 5, 1, 9),
        new(1, 6, 1, 10), new(1, 7, 1, 11), new(1, 8, 1, 12), new(1, 9, 1, 13), new(1, 10, 1, 14), new(1, 11, 1, 15),
        new(1, 12, 1, 16), new(1, 13, 1, 17), new(1, 14, 1, 19), new(1, 15, 1, 0), new(1, 16, 1, 1), new(1, 17, 1, 2),
        new(2, 0, 2, 4), new(2, 1, 2, 5), new(2, 2, 2, 6), new(2, 3, 2, 7), new(2, 4, 2, 8), new(2, 5, 2, 9),
        new(2, 6, 2, 10), new(2, 7, 2, 11), new(2, 8, 2, 12), new(2, 9, 2, 13), new(2, 10, 2, 14), new(2, 11, 2, 15),
        new(2, 12, 2, 16), new(2, 13, 2, 17), new(2, 14, 2, 19), new(2, 15, 2, 0), new(2, 16, 2, 1), new(2, 17, 2, 2),
        new(3, 0, 3, 4), new(3, 1, 3, 6), new(3, 2, 3, 7), new(3, 3, 3, 8), new(3, 4, 3, 9), new(3, 5, 3, 10),
        new(3, 6, 3, 11), new(3, 7, 3, 12), new(3, 8, 3, 13), new(3, 9, 3, 14), new(3, 10, 3, 15), new(3, 11, 3, 16),
        new(3, 12, 4, 3), new(3, 13, 3, 17), new(3, 14, 3, 19), new(3, 15, 3, 0), new(3, 16, 3, 1), new(3, 17, 3, 2),
        new(4, 0, 4, 4), new(4, 1, 4, 5), new(4, 2, 4, 6), new(4, 3, 4, 7), new(4, 4, 4, 8), new(4, 5, 4, 9),
        new(4, 6, 4, 10), new(4, 7, 4, 11), new(4, 8, 4, 12), new(4, 9, 4, 13), new(4, 10, 4, 14), new(4, 11, 4, 15),
        new(4, 13, 4, 16), new(4, 14, 4, 18), new(4, 15, 4, 0), new(4, 16, 4, 1), new(4, 17, 4, 2),
        new(5, 0, 5, 3), new(5, 1, 5, 4), new(5, 2, 5, 5), new(5, 5, 1, 3), new(5, 6, 5, 9), new(5, 7, 2, 3),
        new(5, 9, 5, 13), new(5, 10, 5, 14), new(5, 11, 5, 15), new(5, 12, 5, 17), new(5, 13, 5, 18), new(5, 14, 5, 19),
        new(5, 15, 5, 0), new(5, 16, 0, 3), new(5, 17, 5, 1),
    ];

    /// <summary>
    /// Fourteen cells: the twelve-step run on first argument 0 plus (3, 13) and (4, 13) lowered to
    /// 12. Nine keys point here: 0x0211, 0x0250, 0x0251, 0x0280, 0x02A0, 0x02A1, 0x0A50, 0x0A51 and
    /// 0x1680.
    /// </summary>
    private static readonly KeychronPatchCell[] K1ProIsoRgbEntries =
    [
        new(0, 1, 0, 2), new(0, 2, 0, 3), new(0, 3, 0, 4), new(0, 4, 0, 5), new(0, 5, 0, 6), new(0, 6, 0, 7),
        new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13),
        new(3, 13, 3, 12),
        new(4, 13, 4, 12),
    ];

    /// <summary>
    /// Seven cells. Apart from (3, 13, 3, 12), each is raised by one: (4, 13) to 14, and a run of 9
    /// to 13 on first argument 5 that ends at 14. Keys 0x0220, 0x0A20, 0x0A21 and 0x0D40.
    /// </summary>
    private static readonly KeychronPatchCell[] K2ProRgbEntries =
    [
        new(3, 13, 3, 12),
        new(4, 13, 4, 14),
        new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13), new(5, 13, 5, 14),
    ];

    /// <summary>
    /// The two-cell pair that recurs inside many other arrays: (3, 13) and (4, 13), each lowered to
    /// 12. More keys point here than at any other array, from 0x0230 to 0x1631, so changing it
    /// changes every one of them.
    /// </summary>
    private static readonly KeychronPatchCell[] K3Pro0230Entries =
    [
        new(3, 13, 3, 12),
        new(4, 13, 4, 12),
    ];

    /// <summary>
    /// Eighteen cells, all on first arguments 1 to 4. First arguments 1 and 2 raise 14 to 17 by
    /// one, and first argument 4 raises 13 to 17 by one. First argument 3 lowers 13 to 12, raises
    /// 14 to 16 by one and sends 17 to (0, 18). Keys 0x0240, 0x0A40 and 0x0A41.
    /// </summary>
    private static readonly KeychronPatchCell[] K4ProAnsiRgbEntries =
    [
        new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17), new(1, 17, 1, 18),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17), new(2, 17, 2, 18),
        new(3, 13, 3, 12), new(3, 14, 3, 15), new(3, 15, 3, 16), new(3, 16, 3, 17), new(3, 17, 0, 18),
        new(4, 13, 4, 14), new(4, 14, 4, 15), new(4, 15, 4, 16), new(4, 16, 4, 17), new(4, 17, 4, 18),
    ];

    /// <summary>
    /// One cell lowering (2, 13) to 12. Shared by 0x0260, 0x0261, 0x0A76, 0x0B20, 0x0E60 and
    /// 0x0E61; Q4AnsiEntries is this cell plus (3, 13, 3, 12).
    /// </summary>
    private static readonly KeychronPatchCell[] K6ProRgbEntries =
    [
        new(2, 13, 2, 12),
    ];

    /// <summary>
    /// Twenty-seven cells. The run on first argument 0 steps by one from 1 to 8, by two from 9 to
    /// 12 (9 to 11, 12 to 14), sends 13 to (1, 14), and then steps 14 to 16 by one. First arguments
    /// 1, 2 and 5 raise 14 to 16 by one, (3, 13) is lowered to 12 and (4, 15) is raised to 16. Key
    /// 0x0282.
    /// </summary>
    private static readonly KeychronPatchCell[] K8ProJisRgbEntries =
    [
        new(0, 1, 0, 2), new(0, 2, 0, 3), new(0, 3, 0, 4), new(0, 4, 0, 5), new(0, 5, 0, 6), new(0, 6, 0, 7),
        new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 11), new(0, 10, 0, 12), new(0, 11, 0, 13), new(0, 12, 0, 14),
        new(0, 13, 1, 14), new(0, 14, 0, 15), new(0, 15, 0, 16), new(0, 16, 0, 17),
        new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17),
        new(3, 13, 3, 12),
        new(4, 15, 4, 16),
        new(5, 14, 5, 15), new(5, 15, 5, 16), new(5, 16, 5, 17),
    ];

    /// <summary>
    /// Forty-eight cells extending the K8ProJisRgbEntries pattern to higher second values. The
    /// first-argument-0 run continues by one up to 20 to 21, and first arguments 1 and 2 raise 14
    /// through 20 by one. First arguments 3, 4 and 5 add one-step runs from 17, 17 and 14, and (5,
    /// 18) has no cell while 19 goes to 20. Keys 0x02A2, 0x0A52 and 0x0A58.
    /// </summary>
    private static readonly KeychronPatchCell[] K10ProJisRgbEntries =
    [
        new(0, 1, 0, 2), new(0, 2, 0, 3), new(0, 3, 0, 4), new(0, 4, 0, 5), new(0, 5, 0, 6), new(0, 6, 0, 7),
        new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 11), new(0, 10, 0, 12), new(0, 11, 0, 13), new(0, 12, 0, 14),
        new(0, 13, 1, 14), new(0, 14, 0, 15), new(0, 15, 0, 16), new(0, 16, 0, 17), new(0, 17, 0, 18), new(0, 18, 0, 19),
        new(0, 19, 0, 20), new(0, 20, 0, 21),
        new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17), new(1, 17, 1, 18), new(1, 18, 1, 19), new(1, 19, 1, 20),
        new(1, 20, 1, 21),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17), new(2, 17, 2, 18), new(2, 18, 2, 19), new(2, 19, 2, 20),
        new(2, 20, 2, 21),
        new(3, 13, 3, 12), new(3, 17, 3, 18), new(3, 18, 3, 19), new(3, 19, 3, 20),
        new(4, 15, 4, 16), new(4, 17, 4, 18), new(4, 18, 4, 19), new(4, 19, 4, 20), new(4, 20, 4, 21),
        new(5, 14, 5, 15), new(5, 15, 5, 16), new(5, 16, 5, 17), new(5, 17, 5, 18), new(5, 19, 5, 20),
    ];

    /// <summary>
    /// One cell, (3, 13) lowered to 12, the first half of K3Pro0230Entries. Keys 0x0317, 0x041D,
    /// 0x044D, 0x0451, 0x0452, 0x0536, 0x0A22, 0x1620 and 0x1621.
    /// </summary>
    private static readonly KeychronPatchCell[] V1BrEntries =
    [
        new(3, 13, 3, 12),
    ];

    /// <summary>
    /// Q2Ansi0111Entries without (3, 13, 3, 12): five cells, still including (2, 12, 4, 14), which
    /// changes first argument. Key 0x0327 alone.
    /// </summary>
    private static readonly KeychronPatchCell[] V2BrEntries =
    [
        new(1, 14, 1, 15),
        new(2, 12, 4, 14), new(2, 13, 2, 12), new(2, 14, 2, 15),
        new(4, 14, 4, 15),
    ];

    /// <summary>
    /// Only the four-step run on first argument 0, with 9 to 12 each raised by one; the same four
    /// cells open Q3Iso0123Entries. Keys 0x0337 and 0x1032.
    /// </summary>
    private static readonly KeychronPatchCell[] V3BrEntries =
    [
        new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13),
    ];

    /// <summary>
    /// The first six cells of Q5Ansi0150Entries, leaving out its three lowering cells on first
    /// argument 5. Keys 0x0350 and 0x0352.
    /// </summary>
    private static readonly KeychronPatchCell[] V5Ansi0350Entries =
    [
        new(2, 14, 2, 18),
        new(3, 12, 0, 18), new(3, 13, 3, 12), new(3, 14, 1, 18),
        new(4, 13, 4, 12),
        new(5, 5, 4, 18),
    ];

    /// <summary>
    /// V5Ansi0350Entries minus (3, 12, 0, 18), five cells. It differs from V5Ansi0350Entries the
    /// same way Q5Iso0153Entries differs from Q5Ansi0150Entries. Keys 0x0351 and 0x0353.
    /// </summary>
    private static readonly KeychronPatchCell[] V5Ansi0351Entries =
    [
        new(2, 14, 2, 18),
        new(3, 13, 3, 12), new(3, 14, 1, 18),
        new(4, 13, 4, 12),
        new(5, 5, 4, 18),
    ];

    /// <summary>
    /// Q6Ansi0161Entries without its leading run on first argument 0, plus one extra cell, (4, 19,
    /// 0, 13), which sends a high second value on first argument 4 to a low fourth value on first
    /// argument 0. Fifteen cells, key 0x0363 only.
    /// </summary>
    private static readonly KeychronPatchCell[] V6Iso0363Entries =
    [
        new(0, 17, 1, 19), new(0, 18, 1, 20), new(0, 19, 0, 17),
        new(1, 19, 0, 18),
        new(2, 19, 0, 19),
        new(3, 13, 3, 12), new(3, 14, 2, 19), new(3, 15, 2, 20), new(3, 16, 3, 19), new(3, 19, 0, 20),
        new(4, 13, 4, 12), new(4, 14, 4, 19), new(4, 16, 4, 20), new(4, 19, 0, 13),
        new(5, 18, 5, 19),
    ];

    /// <summary>
    /// Five cells. Four send second values 13 to 16 on first argument 3 to a fourth value of 20
    /// with third arguments 0, 1, 2 and 4. (5, 18) is lowered to 17. Key 0x0367.
    /// </summary>
    private static readonly KeychronPatchCell[] V6BrEntries =
    [
        new(3, 13, 0, 20), new(3, 14, 1, 20), new(3, 15, 2, 20), new(3, 16, 4, 20),
        new(5, 18, 5, 17),
    ];

    /// <summary>
    /// Matches Q10AnsiEntries except that (5, 9) goes to 11 instead of 10, a step of two. Seventeen
    /// cells, key 0x03A3 only; Q10IsoEntries is a separate array under 0x01A3.
    /// </summary>
    private static readonly KeychronPatchCell[] V10IsoEntries =
    [
        new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12),
        new(0, 12, 0, 13), new(0, 13, 0, 14), new(0, 14, 0, 15), new(0, 15, 0, 16),
        new(1, 15, 1, 16),
        new(2, 15, 2, 16),
        new(3, 15, 3, 16),
        new(5, 3, 5, 4), new(5, 4, 5, 5), new(5, 9, 5, 11), new(5, 13, 5, 14), new(5, 14, 5, 15), new(5, 15, 5, 16),
    ];

    /// <summary>
    /// Sixteen cells. Most are raised by one: 9 to 13 on first argument 0, 14 on first arguments 1
    /// and 2, and 9 to 14 on first argument 5. (3, 13) goes up by two to 15, and first argument 4
    /// lowers 12 and 13 to 11 and 12. Keys 0x0402, 0x0403, 0x0B10 and 0x0B11.
    /// </summary>
    private static readonly KeychronPatchCell[] P1HeDayzEntries =
    [
        new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
        new(1, 14, 1, 15),
        new(2, 14, 2, 15),
        new(3, 13, 3, 15),
        new(4, 12, 4, 11), new(4, 13, 4, 12),
        new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13), new(5, 13, 5, 14), new(5, 14, 5, 15),
    ];

    /// <summary>
    /// Seventeen cells: the twelve-step run, (1, 14) and (2, 14) each lowered to 13, and first
    /// argument 5 lowering 10, 11 and 12 to 9, 10 and 11. Keys 0x0405, 0x0406, 0x0456 and 0x0463.
    /// </summary>
    private static readonly KeychronPatchCell[] J1Entries =
    [
        new(0, 1, 0, 2), new(0, 2, 0, 3), new(0, 3, 0, 4), new(0, 4, 0, 5), new(0, 5, 0, 6), new(0, 6, 0, 7),
        new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13),
        new(1, 14, 1, 13),
        new(2, 14, 2, 13),
        new(5, 10, 5, 9), new(5, 11, 5, 10), new(5, 12, 5, 11),
    ];

    /// <summary>
    /// Fifteen cells at high second values. First arguments 0, 1 and 2 raise 18 to 19. First
    /// argument 3 sends 13, 14, 15 and 16 to a fourth value of 18 with third arguments 3, 2, 1 and
    /// 0, counting down as the second value counts up. Cells on first arguments 4 and 5 end at
    /// fourth values from 18 to 20. Key 0x0409.
    /// </summary>
    private static readonly KeychronPatchCell[] J5Entries =
    [
        new(0, 18, 0, 19),
        new(1, 18, 1, 19),
        new(2, 18, 2, 19),
        new(3, 13, 3, 18), new(3, 14, 2, 18), new(3, 15, 1, 18), new(3, 16, 0, 18), new(3, 18, 3, 19),
        new(4, 13, 4, 18), new(4, 14, 1, 20), new(4, 16, 0, 20), new(4, 18, 4, 19),
        new(5, 8, 5, 20), new(5, 9, 2, 20), new(5, 18, 5, 19),
    ];

    /// <summary>
    /// One cell that moves (5, 20) to third argument 4 with the same fourth value, 20. Keys 0x040A,
    /// 0x040D and 0x0420; J6FullSize8KEntries holds this cell plus (3, 20, 2, 20).
    /// </summary>
    private static readonly KeychronPatchCell[] Z6UltraEntries =
    [
        new(5, 20, 4, 20),
    ];

    /// <summary>
    /// Sixteen cells. A thirteen-step run on first argument 0 raises 1 to 13 by one, one step
    /// longer than the twelve-step runs elsewhere. Then (3, 13) and (4, 13) are lowered to 12 and
    /// (5, 16) is lowered to 15. Keys 0x040C, 0x045E and 0x045F.
    /// </summary>
    private static readonly KeychronPatchCell[] J3HeAnsiEntries =
    [
        new(0, 1, 0, 2), new(0, 2, 0, 3), new(0, 3, 0, 4), new(0, 4, 0, 5), new(0, 5, 0, 6), new(0, 6, 0, 7),
        new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13),
        new(0, 13, 0, 14),
        new(3, 13, 3, 12),
        new(4, 13, 4, 12),
        new(5, 16, 5, 15),
    ];

    /// <summary>
    /// Four cells, each lowered by one: (3, 13) to 12, and on first argument 4, 13, 14 and 15 to
    /// 12, 13 and 14. Keys 0x0414, 0x1632 and 0x1634.
    /// </summary>
    private static readonly KeychronPatchCell[] J9JisEntries =
    [
        new(3, 13, 3, 12),
        new(4, 13, 4, 12), new(4, 14, 4, 13), new(4, 15, 4, 14),
    ];

    /// <summary>
    /// Twenty-eight cells, all lowered by one. On first arguments 0 to 4 each run starts at 8 and
    /// ends at 9, 14, 14, 13 and 13 in turn; first argument 5 has no cells. Key 0x0416.
    /// </summary>
    private static readonly KeychronPatchCell[] J2He8KAnsiEntries =
    [
        new(0, 8, 0, 7), new(0, 9, 0, 8),
        new(1, 8, 1, 7), new(1, 9, 1, 8), new(1, 10, 1, 9), new(1, 11, 1, 10), new(1, 12, 1, 11), new(1, 13, 1, 12),
        new(1, 14, 1, 13),
        new(2, 8, 2, 7), new(2, 9, 2, 8), new(2, 10, 2, 9), new(2, 11, 2, 10), new(2, 12, 2, 11), new(2, 13, 2, 12),
        new(2, 14, 2, 13),
        new(3, 8, 3, 7), new(3, 9, 3, 8), new(3, 10, 3, 9), new(3, 11, 3, 10), new(3, 12, 3, 11), new(3, 13, 3, 12),
        new(4, 8, 4, 7), new(4, 9, 4, 8), new(4, 10, 4, 9), new(4, 11, 4, 10), new(4, 12, 4, 11), new(4, 13, 4, 12),
    ];

    /// <summary>
    /// Sixteen cells. First argument 0 raises 5 through 13 by one, first arguments 1 to 3 raise 14
    /// to 15, (4, 13) is lowered to 12, and first argument 5 raises 12, 13 and 14 by one. Keys
    /// 0x0417, 0x045A, 0x1010 and 0x1016.
    /// </summary>
    private static readonly KeychronPatchCell[] J8He8KAnsiEntries =
    [
        new(0, 5, 0, 6), new(0, 6, 0, 7), new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11),
        new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
        new(1, 14, 1, 15),
        new(2, 14, 2, 15),
        new(3, 14, 3, 15),
        new(4, 13, 4, 12),
        new(5, 12, 5, 13), new(5, 13, 5, 14), new(5, 14, 5, 15),
    ];

    /// <summary>
    /// Differs from J8He8KAnsiEntries in where its runs start: first argument 0 from 9 rather than
    /// 5, and first argument 5 from 9 rather than 12, giving fifteen cells. Keys 0x0418, 0x0B14,
    /// 0x0B15 and 0x1011.
    /// </summary>
    private static readonly KeychronPatchCell[] J8He8KIsoEntries =
    [
        new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
        new(1, 14, 1, 15),
        new(2, 14, 2, 15),
        new(3, 14, 3, 15),
        new(4, 13, 4, 12),
        new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13), new(5, 13, 5, 14), new(5, 14, 5, 15),
    ];

    /// <summary>
    /// Fourteen cells, none on first argument 1 or 4. 9 to 13 on first argument 0 and 8 to 14 on
    /// first argument 5 are each raised by one, and (2, 14) and (3, 14) are raised to 15. Keys
    /// 0x0419, 0x0460 and 0x1012.
    /// </summary>
    private static readonly KeychronPatchCell[] J8He8KJisEntries =
    [
        new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
        new(2, 14, 2, 15),
        new(3, 14, 3, 15),
        new(5, 8, 5, 9), new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13), new(5, 13, 5, 14),
        new(5, 14, 5, 15),
    ];

    /// <summary>
    /// Eleven cells: first argument 0 raises 5 through 12 by one, and first argument 3 lowers 15,
    /// 16 and 17 by one. Key 0x041B.
    /// </summary>
    private static readonly KeychronPatchCell[] J14HeEntries =
    [
        new(0, 5, 0, 6), new(0, 6, 0, 7), new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11),
        new(0, 11, 0, 12), new(0, 12, 0, 13),
        new(3, 15, 3, 14), new(3, 16, 3, 15), new(3, 17, 3, 16),
    ];

    /// <summary>
    /// Fourteen cells. It shares the 5-to-12 run of J14HeEntries, then raises (1, 14) and (2, 14)
    /// to 15, raises (3, 13) by two to 15, and raises 12 to 14 on first argument 5 by one. Key
    /// 0x041C.
    /// </summary>
    private static readonly KeychronPatchCell[] J12HeEntries =
    [
        new(0, 5, 0, 6), new(0, 6, 0, 7), new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11),
        new(0, 11, 0, 12), new(0, 12, 0, 13),
        new(1, 14, 1, 15),
        new(2, 14, 2, 15),
        new(3, 13, 3, 15),
        new(5, 12, 5, 13), new(5, 13, 5, 14), new(5, 14, 5, 15),
    ];

    /// <summary>
    /// Six cells. First argument 3 sends 13, 14 and 15 to a fourth value of 16 with third arguments
    /// 0, 1 and 2. First argument 4 lowers 12 and 13 by one, and (5, 9) goes up to 16. Key 0x041F.
    /// </summary>
    private static readonly KeychronPatchCell[] J4HeAnsiEntries =
    [
        new(3, 13, 0, 16), new(3, 14, 1, 16), new(3, 15, 2, 16),
        new(4, 12, 4, 11), new(4, 13, 4, 12),
        new(5, 9, 5, 16),
    ];

    /// <summary>
    /// Two cells: (4, 13) lowered to 12 and (5, 18) raised to 19. Keys 0x0429, 0x1060 and 0x1061;
    /// X3AnsiRgbEntries is this pair plus (3, 13, 3, 12).
    /// </summary>
    private static readonly KeychronPatchCell[] J15HeRgbEntries =
    [
        new(4, 13, 4, 12),
        new(5, 18, 5, 19),
    ];

    /// <summary>
    /// Three cells: the K3Pro0230Entries pair plus (5, 18) raised to 19. Keys 0x042A, 0x0AAC and
    /// 0x0DA0.
    /// </summary>
    private static readonly KeychronPatchCell[] X3AnsiRgbEntries =
    [
        new(3, 13, 3, 12),
        new(4, 13, 4, 12),
        new(5, 18, 5, 19),
    ];

    /// <summary>
    /// Five cells. Three end at a fourth value of 18: (3, 14) with third argument 2, (4, 14) with 4
    /// and (5, 17) with 1. The others lower (3, 13) to 12 and raise (5, 16) to 17. Keys 0x042D and
    /// 0x044E.
    /// </summary>
    private static readonly KeychronPatchCell[] J3SeEntries =
    [
        new(3, 13, 3, 12), new(3, 14, 2, 18),
        new(4, 14, 4, 18),
        new(5, 16, 5, 17), new(5, 17, 1, 18),
    ];

    /// <summary>
    /// Three cells: (3, 13) lowered to 12, and two cells that keep second value 18 while the first
    /// argument changes from 3 to 2 and from 5 to 4. Keys 0x042E, 0x044C and 0x044F.
    /// </summary>
    private static readonly KeychronPatchCell[] Z598Ultra8KAnsiEntries =
    [
        new(3, 13, 3, 12), new(3, 18, 2, 18),
        new(5, 18, 4, 18),
    ];

    /// <summary>
    /// Sixteen cells: J12HeEntries plus two first-argument-4 cells lowering 12 and 13 by one. Key
    /// 0x042F.
    /// </summary>
    private static readonly KeychronPatchCell[] V1HeAnsiEntries =
    [
        new(0, 5, 0, 6), new(0, 6, 0, 7), new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11),
        new(0, 11, 0, 12), new(0, 12, 0, 13),
        new(1, 14, 1, 15),
        new(2, 14, 2, 15),
        new(3, 13, 3, 15),
        new(4, 12, 4, 11), new(4, 13, 4, 12),
        new(5, 12, 5, 13), new(5, 13, 5, 14), new(5, 14, 5, 15),
    ];

    /// <summary>
    /// Six cells, each lowered by one: 15 to 14 on first arguments 0 and 2, 2 to 1 on 1 and 3, and
    /// 6 and 9 on first argument 4. Key 0x0442; Z11UltraREntries is under the next key, 0x0443.
    /// </summary>
    private static readonly KeychronPatchCell[] Z11UltraLEntries =
    [
        new(0, 15, 0, 14),
        new(1, 2, 1, 1),
        new(2, 15, 2, 14),
        new(3, 2, 3, 1),
        new(4, 6, 4, 5), new(4, 9, 4, 8),
    ];

    /// <summary>
    /// Thirty-five cells that mostly subtract eight from the second value on the same first
    /// argument, so 8 becomes 0 and 13 becomes 5. Where the second values skip, the fourth values
    /// do not: on first argument 0, 15 becomes 6 right after 13 became 5. First argument 4 has 9 to
    /// 0, 11 to 3, 13 to 5, then 14 and 15 to 6 and 7. Key 0x0443.
    /// </summary>
    private static readonly KeychronPatchCell[] Z11UltraREntries =
    [
        new(0, 8, 0, 0), new(0, 9, 0, 1), new(0, 10, 0, 2), new(0, 11, 0, 3), new(0, 12, 0, 4), new(0, 13, 0, 5),
        new(0, 15, 0, 6),
        new(1, 8, 1, 0), new(1, 9, 1, 1), new(1, 10, 1, 2), new(1, 11, 1, 3), new(1, 12, 1, 4), new(1, 13, 1, 5),
        new(1, 14, 1, 6), new(1, 15, 1, 7),
        new(2, 8, 2, 0), new(2, 9, 2, 1), new(2, 10, 2, 2), new(2, 11, 2, 3), new(2, 12, 2, 4), new(2, 13, 2, 5),
        new(2, 15, 2, 6),
        new(3, 8, 3, 0), new(3, 9, 3, 1), new(3, 10, 3, 2), new(3, 11, 3, 3), new(3, 12, 3, 4), new(3, 13, 3, 5),
        new(3, 14, 3, 6), new(3, 15, 3, 7),
        new(4, 9, 4, 0), new(4, 11, 4, 3), new(4, 13, 4, 5), new(4, 14, 4, 6), new(4, 15, 4, 7),
    ];

    /// <summary>
    /// Twenty cells: an eighteen-step run on first argument 0, with 1 through 18 each raised by one
    /// up to 19, then (4, 13) lowered to 12 and (5, 18) raised to 19. Key 0x0446.
    /// </summary>
    private static readonly KeychronPatchCell[] J5He8KIsoEntries =
    [
        new(0, 1, 0, 2), new(0, 2, 0, 3), new(0, 3, 0, 4), new(0, 4, 0, 5), new(0, 5, 0, 6), new(0, 6, 0, 7),
        new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13),
        new(0, 13, 0, 14), new(0, 14, 0, 15), new(0, 15, 0, 16), new(0, 16, 0, 17), new(0, 17, 0, 18), new(0, 18, 0, 19),
        new(4, 13, 4, 12),
        new(5, 18, 5, 19),
    ];

    /// <summary>
    /// Ten cells: first argument 0 raises 5 through 12 by one, and (1, 14) and (2, 14) are each
    /// lowered to 13. Key 0x0447.
    /// </summary>
    private static readonly KeychronPatchCell[] J2Ultra8KAnsiEntries =
    [
        new(0, 5, 0, 6), new(0, 6, 0, 7), new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11),
        new(0, 11, 0, 12), new(0, 12, 0, 13),
        new(1, 14, 1, 13),
        new(2, 14, 2, 13),
    ];

    /// <summary>
    /// Twenty-three cells. It opens with the same eighteen-step run as J5He8KIsoEntries and lowers
    /// (3, 13) and (4, 13) to 12. Three cells end at a fourth value of 20 on another first
    /// argument: (3, 15) on 1, (3, 16) on 2 and (5, 18) on 4. Keys 0x0448 and 0x0469.
    /// </summary>
    private static readonly KeychronPatchCell[] J5Ultra8KEntries =
    [
        new(0, 1, 0, 2), new(0, 2, 0, 3), new(0, 3, 0, 4), new(0, 4, 0, 5), new(0, 5, 0, 6), new(0, 6, 0, 7),
        new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13),
        new(0, 13, 0, 14), new(0, 14, 0, 15), new(0, 15, 0, 16), new(0, 16, 0, 17), new(0, 17, 0, 18), new(0, 18, 0, 19),
        new(3, 13, 3, 12), new(3, 15, 1, 20), new(3, 16, 2, 20),
        new(4, 13, 4, 12),
        new(5, 18, 4, 20),
    ];

    /// <summary>
    /// Twelve cells on first arguments 3, 4 and 5; they are exactly the last twelve cells of
    /// K5V2AnsiRgbEntries. Most land on fourth values 19 or 20 with third arguments 0 to 4,
    /// alongside (3, 13) and (4, 13) lowered to 12 and (5, 18) raised to 19. Keys 0x0458 and
    /// 0x0461.
    /// </summary>
    private static readonly KeychronPatchCell[] J6AnsiEntries =
    [
        new(3, 12, 0, 19), new(3, 13, 3, 12), new(3, 14, 1, 19), new(3, 15, 2, 19), new(3, 16, 3, 19),
        new(4, 13, 4, 12), new(4, 14, 4, 19), new(4, 16, 4, 20),
        new(5, 7, 0, 20), new(5, 8, 1, 20), new(5, 9, 2, 20), new(5, 18, 5, 19),
    ];

    /// <summary>
    /// Thirty-one cells. First argument 0 steps 1 to 8 by one and then 9 through 15 by two,
    /// reaching 17. First arguments 1 and 2 raise 14 to 17 by one, first argument 3 raises 13 to 15
    /// by two, and first argument 4 raises 13 to 17 by one. Key 0x045C.
    /// </summary>
    private static readonly KeychronPatchCell[] Ex99He8KAnsiEntries =
    [
        new(0, 1, 0, 2), new(0, 2, 0, 3), new(0, 3, 0, 4), new(0, 4, 0, 5), new(0, 5, 0, 6), new(0, 6, 0, 7),
        new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 11), new(0, 10, 0, 12), new(0, 11, 0, 13), new(0, 12, 0, 14),
        new(0, 13, 0, 15), new(0, 14, 0, 16), new(0, 15, 0, 17),
        new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17), new(1, 17, 1, 18),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17), new(2, 17, 2, 18),
        new(3, 13, 3, 15), new(3, 14, 3, 16), new(3, 15, 3, 17),
        new(4, 13, 4, 14), new(4, 14, 4, 15), new(4, 15, 4, 16), new(4, 16, 4, 17), new(4, 17, 4, 18),
    ];

    /// <summary>
    /// Two cells that keep second value 20 while the first argument changes from 3 to 2 and from 5
    /// to 4. Keys 0x0467, 0x0478, 0x0960, 0x0961 and 0x0F61.
    /// </summary>
    private static readonly KeychronPatchCell[] J6FullSize8KEntries =
    [
        new(3, 20, 2, 20),
        new(5, 20, 4, 20),
    ];

    /// <summary>
    /// Three cells, each lowered by one: (2, 14) to 13, then (3, 13) and (4, 13) to 12. Keys
    /// 0x0468, 0x0F10 and 0x0F11.
    /// </summary>
    private static readonly KeychronPatchCell[] J2Tkl8KEntries =
    [
        new(2, 14, 2, 13),
        new(3, 13, 3, 12),
        new(4, 13, 4, 12),
    ];

    /// <summary>
    /// Ten cells. 9 to 13 on first argument 0 and 14 on first arguments 1 and 2 are raised by one.
    /// (3, 13) is lowered to 12, (3, 14) is raised to 15, and (4, 13) is sent to first argument 5
    /// with fourth value 15. Key 0x046B.
    /// </summary>
    private static readonly KeychronPatchCell[] J8Entries =
    [
        new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
        new(1, 14, 1, 15),
        new(2, 14, 2, 15),
        new(3, 13, 3, 12), new(3, 14, 3, 15),
        new(4, 13, 5, 15),
    ];

    /// <summary>
    /// Nineteen cells. First argument 0 raises 10 through 16 by one, first arguments 1, 2 and 5
    /// raise 14 to 16, and (4, 15) goes to 16. On first argument 3, 12 is sent to (1, 14) while 13
    /// is lowered to 12. Key 0x051E.
    /// </summary>
    private static readonly KeychronPatchCell[] C1Pro8KJisRgbEntries =
    [
        new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14), new(0, 14, 0, 15),
        new(0, 15, 0, 16), new(0, 16, 0, 17),
        new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17),
        new(3, 12, 1, 14), new(3, 13, 3, 12),
        new(4, 15, 4, 16),
        new(5, 14, 5, 15), new(5, 15, 5, 16), new(5, 16, 5, 17),
    ];

    /// <summary>
    /// Ten cells, most ending at fourth values 19 or 20 from first arguments 3, 4 and 5, for
    /// example (3, 14) to (1, 19) and (5, 8) to (2, 20). (3, 13) and (4, 13) are lowered to 12.
    /// Keys 0x0522 and 0x052D.
    /// </summary>
    private static readonly KeychronPatchCell[] C2Pro8KAnsiRgbEntries =
    [
        new(3, 13, 3, 12), new(3, 14, 1, 19), new(3, 15, 2, 19), new(3, 16, 3, 19),
        new(4, 12, 4, 19), new(4, 13, 4, 12), new(4, 14, 4, 20),
        new(5, 7, 1, 20), new(5, 8, 2, 20), new(5, 18, 5, 19),
    ];

    /// <summary>
    /// Twenty cells that differ from C1Pro8KJisRgbEntries on first arguments 1 and 3. Here first
    /// argument 1 also raises 13 to 14, and (3, 14) goes to (1, 13) in place of (3, 12) to (1, 14).
    /// Key 0x0532.
    /// </summary>
    private static readonly KeychronPatchCell[] C3Pro8KJisEntries =
    [
        new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14), new(0, 14, 0, 15),
        new(0, 15, 0, 16), new(0, 16, 0, 17),
        new(1, 13, 1, 14), new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17),
        new(3, 13, 3, 12), new(3, 14, 1, 13),
        new(4, 15, 4, 16),
        new(5, 14, 5, 15), new(5, 15, 5, 16), new(5, 16, 5, 17),
    ];

    /// <summary>
    /// Thirty-six cells. First argument 0 raises 10 through 16 by one, and first arguments 1 and 2
    /// raise 14 through 20 by one to end at 21. (3, 13) goes to (2, 13), and that pair has its own
    /// cell sending it on to (1, 14). Later first arguments raise shorter runs, and (5, 18) goes up
    /// by two to 20. Key 0x0542.
    /// </summary>
    private static readonly KeychronPatchCell[] C4ProJisRgbEntries =
    [
        new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14), new(0, 14, 0, 15),
        new(0, 15, 0, 16), new(0, 16, 0, 17),
        new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17), new(1, 17, 1, 18), new(1, 18, 1, 19),
        new(1, 19, 1, 20), new(1, 20, 1, 21),
        new(2, 13, 1, 14), new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17), new(2, 17, 2, 18),
        new(2, 18, 2, 19), new(2, 19, 2, 20), new(2, 20, 2, 21),
        new(3, 13, 2, 13), new(3, 17, 3, 18), new(3, 18, 3, 19), new(3, 19, 3, 20),
        new(4, 15, 4, 16), new(4, 17, 4, 18), new(4, 18, 4, 19), new(4, 19, 4, 20), new(4, 20, 4, 21),
        new(5, 14, 5, 15), new(5, 15, 5, 16), new(5, 16, 5, 17), new(5, 17, 5, 18), new(5, 18, 5, 20),
    ];

    /// <summary>
    /// Eighty-seven cells. On first argument 1 every second value 0 to 17 appears once and is
    /// raised by one, with 17 wrapping to 0, so all eighteen values are rotated. First arguments 4
    /// and 5 also send 17 to 0, and (3, 17) goes to (2, 0). Key 0x0630 only.
    /// </summary>
    private static readonly KeychronPatchCell[] Q3ProEntries =
    [
        new(0, 2, 0, 3), new(0, 3, 0, 4), new(0, 4, 0, 5), new(0, 5, 0, 6), new(0, 6, 0, 7), new(0, 7, 0, 8),
        new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
        new(0, 14, 0, 15), new(0, 15, 0, 16), new(0, 16, 0, 17),
        new(1, 0, 1, 1), new(1, 1, 1, 2), new(1, 2, 1, 3), new(1, 3, 1, 4), new(1, 4, 1, 5), new(1, 5, 1, 6),
        new(1, 6, 1, 7), new(1, 7, 1, 8), new(1, 8, 1, 9), new(1, 9, 1, 10), new(1, 10, 1, 11), new(1, 11, 1, 12),
        new(1, 12, 1, 13), new(1, 13, 1, 14), new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17), new(1, 17, 1, 0),
        new(2, 0, 2, 1), new(2, 1, 2, 2), new(2, 2, 2, 3), new(2, 3, 2, 4), new(2, 4, 2, 5), new(2, 5, 2, 6),
        new(2, 6, 2, 7), new(2, 7, 2, 8), new(2, 8, 2, 9), new(2, 9, 2, 10), new(2, 10, 2, 11), new(2, 11, 2, 12),
        new(2, 12, 2, 13), new(2, 13, 2, 14), new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17),
        new(3, 1, 3, 2), new(3, 2, 3, 3), new(3, 3, 3, 4), new(3, 4, 3, 5), new(3, 5, 3, 6), new(3, 6, 3, 7),
        new(3, 7, 3, 8), new(3, 8, 3, 9), new(3, 9, 3, 10), new(3, 10, 3, 11), new(3, 11, 3, 12), new(3, 17, 2, 0),
        new(4, 0, 4, 1), new(4, 2, 4, 3), new(4, 3, 4, 4), new(4, 4, 4, 5), new(4, 5, 4, 6), new(4, 6, 4, 7),
        new(4, 7, 4, 8), new(4, 8, 4, 9), new(4, 9, 4, 10), new(4, 10, 4, 11), new(4, 11, 4, 12), new(4, 15, 4, 16),
        new(4, 17, 4, 0),
        new(5, 0, 5, 1), new(5, 1, 5, 2), new(5, 2, 5, 3), new(5, 6, 5, 7), new(5, 10, 5, 11), new(5, 11, 5, 12),
        new(5, 12, 5, 13), new(5, 13, 5, 14), new(5, 14, 5, 15), new(5, 15, 5, 16), new(5, 16, 5, 17), new(5, 17, 5, 0),
    ];

    /// <summary>
    /// Six cells shaped like Q3Ansi0121Entries but with other third arguments: (3, 12) to (0, 16),
    /// (3, 14) to (1, 16), (3, 15) to (2, 16) and (4, 14) to (5, 16), plus (3, 13) and (4, 13)
    /// lowered to 12. Keys 0x0633 and 0x0634.
    /// </summary>
    private static readonly KeychronPatchCell[] Q3ProAnsiEntries =
    [
        new(3, 12, 0, 16), new(3, 13, 3, 12), new(3, 14, 1, 16), new(3, 15, 2, 16),
        new(4, 13, 4, 12), new(4, 14, 5, 16),
    ];

    /// <summary>
    /// Three cells: the K3Pro0230Entries pair plus (5, 17) lowered to 16. Key 0x0650.
    /// </summary>
    private static readonly KeychronPatchCell[] Q5ProAnsiEntries =
    [
        new(3, 13, 3, 12),
        new(4, 13, 4, 12),
        new(5, 17, 5, 16),
    ];

    /// <summary>
    /// Q5ProAnsiEntries preceded by four cells raising 10 through 13 on first argument 0 by one.
    /// Key 0x0651.
    /// </summary>
    private static readonly KeychronPatchCell[] Q5ProIsoEntries =
    [
        new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
        new(3, 13, 3, 12),
        new(4, 13, 4, 12),
        new(5, 17, 5, 16),
    ];

    /// <summary>
    /// Three cells: (3, 13) and (4, 13) lowered to 12 and (5, 18) lowered to 17, the opposite
    /// direction from the (5, 18, 5, 19) cell in X3AnsiRgbEntries. Keys 0x0660 and 0x0661.
    /// </summary>
    private static readonly KeychronPatchCell[] Q6ProAnsiEntries =
    [
        new(3, 13, 3, 12),
        new(4, 13, 4, 12),
        new(5, 18, 5, 17),
    ];

    /// <summary>
    /// Nineteen cells. It follows Q10AnsiEntries, adds (4, 1) raised to 2, and adds (5, 10) raised
    /// by two to 12 after (5, 9) goes to 10. Key 0x06A0.
    /// </summary>
    private static readonly KeychronPatchCell[] Q10ProAnsiEntries =
    [
        new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12),
        new(0, 12, 0, 13), new(0, 13, 0, 14), new(0, 14, 0, 15), new(0, 15, 0, 16),
        new(1, 15, 1, 16),
        new(2, 15, 2, 16),
        new(3, 15, 3, 16),
        new(4, 1, 4, 2),
        new(5, 3, 5, 4), new(5, 4, 5, 5), new(5, 9, 5, 10), new(5, 10, 5, 12), new(5, 13, 5, 14), new(5, 14, 5, 15),
        new(5, 15, 5, 16),
    ];

    /// <summary>
    /// Same cells as P1HeDayzEntries except that first argument 4 only lowers 13 to 12, without the
    /// 12-to-11 cell, giving fifteen. Keys 0x0810, 0x0811, 0x1210, 0x1211 and 0x1213.
    /// </summary>
    private static readonly KeychronPatchCell[] Q1MaxAnsiEntries =
    [
        new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
        new(1, 14, 1, 15),
        new(2, 14, 2, 15),
        new(3, 13, 3, 15),
        new(4, 13, 4, 12),
        new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13), new(5, 13, 5, 14), new(5, 14, 5, 15),
    ];

    /// <summary>
    /// Fifteen cells. 9 to 13 on first argument 0 are raised by one and (2, 14) goes to 15. (3, 13)
    /// is raised by two to 15 and (3, 14) is sent to (1, 15). First argument 5 raises 8 through 14
    /// by one. Key 0x0812.
    /// </summary>
    private static readonly KeychronPatchCell[] Q1MaxJisEntries =
    [
        new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
        new(2, 14, 2, 15),
        new(3, 13, 3, 15), new(3, 14, 1, 15),
        new(5, 8, 5, 9), new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13), new(5, 13, 5, 14),
        new(5, 14, 5, 15),
    ];

    /// <summary>
    /// Nine cells: (1, 14) raised to 15, (2, 13) raised by two to 15, (3, 13) lowered to 12, and
    /// first argument 4 raising 9 through 14 by one. Keys 0x0820 and 0x0821.
    /// </summary>
    private static readonly KeychronPatchCell[] Q2MaxAnsiEntries =
    [
        new(1, 14, 1, 15),
        new(2, 13, 2, 15),
        new(3, 13, 3, 12),
        new(4, 9, 4, 10), new(4, 10, 4, 11), new(4, 11, 4, 12), new(4, 12, 4, 13), new(4, 13, 4, 14), new(4, 14, 4, 15),
    ];

    /// <summary>
    /// One cell, (4, 13) lowered to 12, the second half of K3Pro0230Entries. Keys 0x0831, 0x1030
    /// and 0x1031.
    /// </summary>
    private static readonly KeychronPatchCell[] Q3MaxIsoEntries =
    [
        new(4, 13, 4, 12),
    ];

    /// <summary>
    /// Twenty cells: the thirteen-step run on first argument 0, (4, 13) raised to 14, and first
    /// argument 5 raising 9 through 14 by one. Key 0x0850.
    /// </summary>
    private static readonly KeychronPatchCell[] Q5MaxAnsiEntries =
    [
        new(0, 1, 0, 2), new(0, 2, 0, 3), new(0, 3, 0, 4), new(0, 4, 0, 5), new(0, 5, 0, 6), new(0, 6, 0, 7),
        new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13),
        new(0, 13, 0, 14),
        new(4, 13, 4, 14),
        new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13), new(5, 13, 5, 14), new(5, 14, 5, 15),
    ];

    /// <summary>
    /// Fifteen cells with the same thirteen-step run as Q5MaxAnsiEntries, then (3, 13) raised to 14
    /// and (5, 16) lowered to 15. Key 0x0851.
    /// </summary>
    private static readonly KeychronPatchCell[] Q5MaxIsoEntries =
    [
        new(0, 1, 0, 2), new(0, 2, 0, 3), new(0, 3, 0, 4), new(0, 4, 0, 5), new(0, 5, 0, 6), new(0, 6, 0, 7),
        new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13),
        new(0, 13, 0, 14),
        new(3, 13, 3, 14),
        new(5, 16, 5, 15),
    ];

    /// <summary>
    /// Forty-four cells. The first-argument-0 run steps by one to 8 and by two from 9 to 13, sends
    /// 14 to (1, 15), then steps 15 to 17 by one. The other first arguments mostly step by one,
    /// with two-steps such as (3, 13) to 15 and (5, 12) to 14. Key 0x0852.
    /// </summary>
    private static readonly KeychronPatchCell[] Q5MaxJisEntries =
    [
        new(0, 1, 0, 2), new(0, 2, 0, 3), new(0, 3, 0, 4), new(0, 4, 0, 5), new(0, 5, 0, 6), new(0, 6, 0, 7),
        new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 11), new(0, 10, 0, 12), new(0, 11, 0, 13), new(0, 12, 0, 14),
        new(0, 13, 0, 15), new(0, 14, 1, 15), new(0, 15, 0, 16), new(0, 16, 0, 17), new(0, 17, 0, 18),
        new(1, 15, 1, 16), new(1, 16, 1, 17), new(1, 17, 1, 18), new(1, 18, 1, 19),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17), new(2, 17, 2, 18), new(2, 18, 2, 19),
        new(3, 13, 3, 15), new(3, 15, 3, 16), new(3, 16, 3, 17), new(3, 17, 3, 18),
        new(4, 14, 4, 15), new(4, 15, 4, 16), new(4, 16, 4, 17), new(4, 17, 4, 18), new(4, 18, 4, 19),
        new(5, 8, 5, 9), new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 14), new(5, 13, 5, 15),
        new(5, 14, 5, 16), new(5, 16, 5, 17), new(5, 17, 5, 18),
    ];

    /// <summary>
    /// Six cells: the four first-argument-3 cells of V6BrEntries that end at 20, its (5, 18) to 17
    /// cell, and (4, 13) lowered to 12. Keys 0x0860, 0x0861, 0x0AA0, 0x0AA1, 0x13A9, 0x13AA, 0x16A0
    /// and 0x16A1.
    /// </summary>
    private static readonly KeychronPatchCell[] Q6MaxAnsiEntries =
    [
        new(3, 13, 0, 20), new(3, 14, 1, 20), new(3, 15, 2, 20), new(3, 16, 4, 20),
        new(4, 13, 4, 12),
        new(5, 18, 5, 17),
    ];

    /// <summary>
    /// Thirty-four cells running in two directions. First arguments 0 and 1 raise 7 to 13 and 6 to
    /// 14 by one, and (2, 14) goes to 15, while first argument 3 lowers 2 through 13 by one. First
    /// argument 4 mixes these: 6 down to 5, 9 up by two to 11, and 12 to 14 up by one. Key 0x0880.
    /// </summary>
    private static readonly KeychronPatchCell[] Q8MaxAnsiEntries =
    [
        new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13),
        new(0, 13, 0, 14),
        new(1, 6, 1, 7), new(1, 7, 1, 8), new(1, 8, 1, 9), new(1, 9, 1, 10), new(1, 10, 1, 11), new(1, 11, 1, 12),
        new(1, 12, 1, 13), new(1, 13, 1, 14), new(1, 14, 1, 15),
        new(2, 14, 2, 15),
        new(3, 2, 3, 1), new(3, 3, 3, 2), new(3, 4, 3, 3), new(3, 5, 3, 4), new(3, 6, 3, 5), new(3, 7, 3, 6),
        new(3, 8, 3, 7), new(3, 9, 3, 8), new(3, 10, 3, 9), new(3, 11, 3, 10), new(3, 12, 3, 11), new(3, 13, 3, 12),
        new(4, 6, 4, 5), new(4, 9, 4, 11), new(4, 12, 4, 13), new(4, 13, 4, 14), new(4, 14, 4, 15),
    ];

    /// <summary>
    /// Twenty cells. It shares Q10AnsiEntries's first eleven cells and exchanges (4, 7) and (5, 7),
    /// each sent to the other. First argument 5 also raises 9 and 10 by two. Key 0x08A0.
    /// </summary>
    private static readonly KeychronPatchCell[] Q10MaxAnsiEntries =
    [
        new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12),
        new(0, 12, 0, 13), new(0, 13, 0, 14), new(0, 14, 0, 15), new(0, 15, 0, 16),
        new(1, 15, 1, 16),
        new(2, 15, 2, 16),
        new(3, 15, 3, 16),
        new(4, 7, 5, 7),
        new(5, 3, 5, 4), new(5, 4, 5, 5), new(5, 7, 4, 7), new(5, 9, 5, 11), new(5, 10, 5, 12), new(5, 13, 5, 14),
        new(5, 14, 5, 15), new(5, 15, 5, 16),
    ];

    /// <summary>
    /// Sixteen cells: Q10MaxAnsiEntries without the (4, 7) and (5, 7) exchange and without the
    /// 3-to-4 and 4-to-5 steps on first argument 5. Key 0x08A1.
    /// </summary>
    private static readonly KeychronPatchCell[] Q10MaxIsoEntries =
    [
        new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12),
        new(0, 12, 0, 13), new(0, 13, 0, 14), new(0, 14, 0, 15), new(0, 15, 0, 16),
        new(1, 15, 1, 16),
        new(2, 15, 2, 16),
        new(3, 15, 3, 16),
        new(5, 9, 5, 11), new(5, 10, 5, 12), new(5, 13, 5, 14), new(5, 14, 5, 15), new(5, 15, 5, 16),
    ];

    /// <summary>
    /// Nine cells: first arguments 0 and 1 raise 15 to 16, (2, 14) goes up by two to 16, and first
    /// argument 4 raises 10 through 15 by one. Key 0x08B0.
    /// </summary>
    private static readonly KeychronPatchCell[] Q65MaxAnsiEntries =
    [
        new(0, 15, 0, 16),
        new(1, 15, 1, 16),
        new(2, 14, 2, 16),
        new(4, 10, 4, 11), new(4, 11, 4, 12), new(4, 12, 4, 13), new(4, 13, 4, 14), new(4, 14, 4, 15), new(4, 15, 4, 16),
    ];

    /// <summary>
    /// Forty-seven cells that, like Z11UltraREntries, mostly subtract eight, so on first argument 0
    /// the values 8 to 15 become 0 to 7. On first arguments 4 and 5 the offset is seven, for
    /// example (4, 8) to 1 and (5, 15) to 8. Second value 16 maps to 9 on first arguments 1, 2, 3
    /// and 5. Key 0x08BA.
    /// </summary>
    private static readonly KeychronPatchCell[] Q11Ultra8KREntries =
    [
        new(0, 8, 0, 0), new(0, 9, 0, 1), new(0, 10, 0, 2), new(0, 11, 0, 3), new(0, 12, 0, 4), new(0, 13, 0, 5),
        new(0, 14, 0, 6), new(0, 15, 0, 7),
        new(1, 8, 1, 0), new(1, 9, 1, 1), new(1, 10, 1, 2), new(1, 11, 1, 3), new(1, 12, 1, 4), new(1, 13, 1, 5),
        new(1, 14, 1, 6), new(1, 16, 1, 9),
        new(2, 8, 2, 0), new(2, 9, 2, 1), new(2, 10, 2, 2), new(2, 11, 2, 3), new(2, 12, 2, 4), new(2, 13, 2, 5),
        new(2, 14, 2, 6), new(2, 15, 2, 7), new(2, 16, 2, 9),
        new(3, 8, 3, 0), new(3, 9, 3, 1), new(3, 10, 3, 2), new(3, 11, 3, 3), new(3, 12, 3, 4), new(3, 13, 3, 5),
        new(3, 14, 3, 6), new(3, 16, 3, 9),
        new(4, 8, 4, 1), new(4, 9, 4, 2), new(4, 10, 4, 3), new(4, 11, 4, 4), new(4, 12, 4, 5), new(4, 13, 4, 6),
        new(4, 15, 4, 8),
        new(5, 8, 5, 1), new(5, 11, 5, 4), new(5, 12, 5, 5), new(5, 13, 5, 6), new(5, 14, 5, 7), new(5, 15, 5, 8),
        new(5, 16, 5, 9),
    ];

    /// <summary>
    /// One cell raising (3, 13) to 14. Key 0x08C0.
    /// </summary>
    private static readonly KeychronPatchCell[] Q60MaxEntries =
    [
        new(3, 13, 3, 14),
    ];

    /// <summary>
    /// Two cells: (3, 17) raised to 18 and (5, 1) lowered to 0. Keys 0x08C3 and 0x08C4;
    /// Q12HeAnsiEntries contains both.
    /// </summary>
    private static readonly KeychronPatchCell[] Q12MaxAnsiEntries =
    [
        new(3, 17, 3, 18),
        new(5, 1, 5, 0),
    ];

    /// <summary>
    /// Nine cells, all lowered. On first argument 4, 3 through 7 go down by one. On first argument
    /// 5, 4 goes to 3, 6 to 4 (a step of two), 7 to 6 and 9 to 8. Key 0x08D0.
    /// </summary>
    private static readonly KeychronPatchCell[] Q13MaxAnsiEntries =
    [
        new(4, 3, 4, 2), new(4, 4, 4, 3), new(4, 5, 4, 4), new(4, 6, 4, 5), new(4, 7, 4, 6),
        new(5, 4, 5, 3), new(5, 6, 5, 4), new(5, 7, 5, 6), new(5, 9, 5, 8),
    ];

    /// <summary>
    /// Two cells on first argument 5: 6 lowered to 5 and 9 lowered to 8. Key 0x08D2.
    /// </summary>
    private static readonly KeychronPatchCell[] Q13MaxJisEntries =
    [
        new(5, 6, 5, 5), new(5, 9, 5, 8),
    ];

    /// <summary>
    /// Two cells on first argument 5, lowering 9 to 8 and 12 to 11. Key 0x08E0.
    /// </summary>
    private static readonly KeychronPatchCell[] Q14MaxAnsiEntries =
    [
        new(5, 9, 5, 8), new(5, 12, 5, 11),
    ];

    /// <summary>
    /// One cell lowering (4, 7) to 6. Key 0x08F0.
    /// </summary>
    private static readonly KeychronPatchCell[] Q15MaxAnsiEntries =
    [
        new(4, 7, 4, 6),
    ];

    /// <summary>
    /// Six cells: 9 through 13 on first argument 0 raised by one, and (3, 13) moved to first
    /// argument 2 with fourth value 13. Keys 0x0914 and 0x0915.
    /// </summary>
    private static readonly KeychronPatchCell[] V2UltraIsoEntries =
    [
        new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
        new(3, 13, 2, 13),
    ];

    /// <summary>
    /// Eighteen cells. First argument 0 raises 9 to 12 and 14 to 16 by one, skipping 13. First
    /// argument 1 rotates 14 to 17, with 17 going back to 14. First arguments 2 and 5 raise 14 to
    /// 16, and (4, 15) goes to 16. Key 0x0935.
    /// </summary>
    private static readonly KeychronPatchCell[] V3MaxJisEntries =
    [
        new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 14, 0, 15),
        new(0, 15, 0, 16), new(0, 16, 0, 17),
        new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17), new(1, 17, 1, 14),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17),
        new(4, 15, 4, 16),
        new(5, 14, 5, 15), new(5, 15, 5, 16), new(5, 16, 5, 17),
    ];

    /// <summary>
    /// One cell moving (3, 18) to first argument 2 with fourth value 18. Keys 0x0950 to 0x0952,
    /// 0x0C50 to 0x0C52, 0x1250, 0x1251 and 0x1253.
    /// </summary>
    private static readonly KeychronPatchCell[] V5MaxAnsiEntries =
    [
        new(3, 18, 2, 18),
    ];

    /// <summary>
    /// Thirty-nine cells. Runs on first arguments 0, 1 and 2 are raised by one up to 21 or 20,
    /// skipping 13 on first argument 0. (3, 13) goes to (1, 14), (3, 20) to (2, 21) and (5, 20) to
    /// (4, 21). Key 0x0962.
    /// </summary>
    private static readonly KeychronPatchCell[] V6MaxJisEntries =
    [
        new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 14, 0, 15),
        new(0, 15, 0, 16), new(0, 16, 0, 17), new(0, 17, 0, 18), new(0, 18, 0, 19), new(0, 19, 0, 20),
        new(0, 20, 0, 21),
        new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17), new(1, 17, 1, 18), new(1, 18, 1, 19),
        new(1, 19, 1, 20), new(1, 20, 1, 21),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17), new(2, 17, 2, 18), new(2, 18, 2, 19),
        new(2, 19, 2, 20),
        new(3, 13, 1, 14), new(3, 17, 3, 18), new(3, 18, 3, 19), new(3, 19, 3, 20), new(3, 20, 2, 21),
        new(4, 15, 4, 16), new(4, 17, 4, 18), new(4, 18, 4, 19), new(4, 19, 4, 20),
        new(5, 14, 5, 15), new(5, 15, 5, 16), new(5, 16, 5, 17), new(5, 17, 5, 18), new(5, 19, 5, 20),
        new(5, 20, 4, 21),
    ];

    /// <summary>
    /// Four cells, each lowered by one: (0, 14) and (2, 14) to 13, and (4, 5) and (4, 9) to 4 and
    /// 8. Key 0x0980.
    /// </summary>
    private static readonly KeychronPatchCell[] V8MaxAnsiEntries =
    [
        new(0, 14, 0, 13),
        new(2, 14, 2, 13),
        new(4, 5, 4, 4), new(4, 9, 4, 8),
    ];

    /// <summary>
    /// Nine cells: first argument 0 raises 8 through 14 by one, and first argument 5 lowers 6 to 5
    /// and 9 to 8, the same pair as Q13MaxJisEntries. Keys 0x09A0, 0x09A1 and 0x0CA0.
    /// </summary>
    private static readonly KeychronPatchCell[] V10MaxAnsiEntries =
    [
        new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12),
        new(0, 12, 0, 13), new(0, 13, 0, 14), new(0, 14, 0, 15),
        new(5, 6, 5, 5), new(5, 9, 5, 8),
    ];

    /// <summary>
    /// Three cells, each lowered by one: (1, 14) and (2, 14) to 13, and (3, 13) to 12. Keys 0x0A00
    /// and 0x0A01.
    /// </summary>
    private static readonly KeychronPatchCell[] K17MaxAnsiRgbEntries =
    [
        new(1, 14, 1, 13),
        new(2, 14, 2, 13),
        new(3, 13, 3, 12),
    ];

    /// <summary>
    /// One cell moving (5, 4) to first argument 4 with fourth value 4. Keys 0x0A06 and 0x0A09.
    /// </summary>
    private static readonly KeychronPatchCell[] K0MaxRgbEntries =
    [
        new(5, 4, 4, 4),
    ];

    /// <summary>
    /// Twelve cells: (2, 14) lowered to 13, (3, 13) to 12 and (4, 14) to 13, then first argument 5
    /// raising 8 through 16 by one. Key 0x0A07.
    /// </summary>
    private static readonly KeychronPatchCell[] K17MaxJisRgbEntries =
    [
        new(2, 14, 2, 13),
        new(3, 13, 3, 12),
        new(4, 14, 4, 13),
        new(5, 8, 5, 9), new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13), new(5, 13, 5, 14),
        new(5, 14, 5, 15), new(5, 15, 5, 16), new(5, 16, 5, 17),
    ];

    /// <summary>
    /// Sixteen cells. First argument 0 raises 10 through 16, first arguments 2 and 5 raise 14 to
    /// 16, and (4, 15) goes to 16. On first argument 3, 12 is sent to (1, 17) while 13 is lowered
    /// to 12. Keys 0x0A12 and 0x0A16.
    /// </summary>
    private static readonly KeychronPatchCell[] K1MaxJisRgb0A12Entries =
    [
        new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14), new(0, 14, 0, 15),
        new(0, 15, 0, 16), new(0, 16, 0, 17),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17),
        new(3, 12, 1, 17), new(3, 13, 3, 12),
        new(4, 15, 4, 16),
        new(5, 14, 5, 15), new(5, 15, 5, 16), new(5, 16, 5, 17),
    ];

    /// <summary>
    /// Three cells: (3, 13) lowered to 12, and on first argument 4, 13 and 14 lowered to 12 and 13.
    /// Keys 0x0A32, 0x0A39, 0x0A3B, 0x0D22, 0x0D32 and 0x0E42.
    /// </summary>
    private static readonly KeychronPatchCell[] K3MaxJisRgb0A32Entries =
    [
        new(3, 13, 3, 12),
        new(4, 13, 4, 12), new(4, 14, 4, 13),
    ];

    /// <summary>
    /// Twenty-one cells like K4ProAnsiRgbEntries, but first argument 1 starts one step lower at 13.
    /// It also sends (3, 12) to (4, 13) and (5, 8) to (1, 13). Key 0x0A42.
    /// </summary>
    private static readonly KeychronPatchCell[] K4MaxJisRgbEntries =
    [
        new(1, 13, 1, 14), new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17), new(1, 17, 1, 18),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17), new(2, 17, 2, 18),
        new(3, 12, 4, 13), new(3, 13, 3, 12), new(3, 14, 3, 15), new(3, 15, 3, 16), new(3, 16, 3, 17), new(3, 17, 0, 18),
        new(4, 13, 4, 14), new(4, 14, 4, 15), new(4, 15, 4, 16), new(4, 16, 4, 17), new(4, 17, 4, 18),
        new(5, 8, 1, 13),
    ];

    /// <summary>
    /// Thirty-nine cells. First argument 0 raises 10 to 18 by one and 19 by two to 21. First
    /// arguments 1 and 2 raise runs from 13 or 14 up to 20. On first argument 3, 13 to 16 end at
    /// fourth values 20 or 21 with third arguments 0, 1, 2 and 4, and (4, 16) goes to (1, 13). Key
    /// 0x0AA2.
    /// </summary>
    private static readonly KeychronPatchCell[] K10MaxJisRgbEntries =
    [
        new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14), new(0, 14, 0, 15),
        new(0, 15, 0, 16), new(0, 16, 0, 17), new(0, 17, 0, 18), new(0, 18, 0, 19), new(0, 19, 0, 21),
        new(1, 13, 1, 14), new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17), new(1, 17, 1, 18),
        new(1, 18, 1, 19), new(1, 19, 1, 20),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17), new(2, 17, 2, 18), new(2, 18, 2, 19),
        new(2, 19, 2, 20),
        new(3, 13, 0, 20), new(3, 14, 1, 21), new(3, 15, 2, 21), new(3, 16, 4, 21), new(3, 17, 3, 18),
        new(3, 18, 3, 19), new(3, 19, 3, 20),
        new(4, 15, 4, 16), new(4, 16, 1, 13), new(4, 17, 4, 18), new(4, 18, 4, 19), new(4, 19, 4, 20),
        new(5, 14, 5, 15), new(5, 15, 5, 16), new(5, 16, 5, 17), new(5, 19, 5, 20),
    ];

    /// <summary>
    /// Eight cells. (2, 13) and first argument 3's 13, 14 and 15 are each lowered by one. First
    /// argument 4 raises 2 to 3 and lowers 5, 9 and 12 by one. Keys 0x0AB3 and 0x0AB4.
    /// </summary>
    private static readonly KeychronPatchCell[] K11MaxAnsiRgbEntries =
    [
        new(2, 13, 2, 12),
        new(3, 13, 3, 12), new(3, 14, 3, 13), new(3, 15, 3, 14),
        new(4, 2, 4, 3), new(4, 5, 4, 4), new(4, 9, 4, 8), new(4, 12, 4, 11),
    ];

    /// <summary>
    /// Twenty-four cells. First argument 2 raises 6 through 11 by one, and first argument 3 lowers
    /// 2 through 15 by one. First argument 4 lowers 6 and 7 by one, 9 by two to 7, and 11 by one.
    /// Key 0x0AB5.
    /// </summary>
    private static readonly KeychronPatchCell[] K11MaxJisRgbEntries =
    [
        new(2, 6, 2, 7), new(2, 7, 2, 8), new(2, 8, 2, 9), new(2, 9, 2, 10), new(2, 10, 2, 11), new(2, 11, 2, 12),
        new(3, 2, 3, 1), new(3, 3, 3, 2), new(3, 4, 3, 3), new(3, 5, 3, 4), new(3, 6, 3, 5), new(3, 7, 3, 6),
        new(3, 8, 3, 7), new(3, 9, 3, 8), new(3, 10, 3, 9), new(3, 11, 3, 10), new(3, 12, 3, 11), new(3, 13, 3, 12),
        new(3, 14, 3, 13), new(3, 15, 3, 14),
        new(4, 6, 4, 5), new(4, 7, 4, 6), new(4, 9, 4, 7), new(4, 11, 4, 10),
    ];

    /// <summary>
    /// Nineteen cells: K1MaxJisRgb0A12Entries plus first argument 3 raising 14, 15 and 16 by one.
    /// Key 0x0AD2.
    /// </summary>
    private static readonly KeychronPatchCell[] K13MaxJisRgbEntries =
    [
        new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14), new(0, 14, 0, 15),
        new(0, 15, 0, 16), new(0, 16, 0, 17),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17),
        new(3, 12, 1, 17), new(3, 13, 3, 12), new(3, 14, 3, 15), new(3, 15, 3, 16), new(3, 16, 3, 17),
        new(4, 15, 4, 16),
        new(5, 14, 5, 15), new(5, 15, 5, 16), new(5, 16, 5, 17),
    ];

    /// <summary>
    /// Ten cells. 15 is raised to 16 on first arguments 0 to 3, and (3, 7) is lowered to 6. First
    /// argument 5 raises 3 and 13 to 15 by one and lowers 9 to 8. Key 0x0AF0.
    /// </summary>
    private static readonly KeychronPatchCell[] K15MaxAnsiRgbEntries =
    [
        new(0, 15, 0, 16),
        new(1, 15, 1, 16),
        new(2, 15, 2, 16),
        new(3, 7, 3, 6), new(3, 15, 3, 16),
        new(5, 3, 5, 4), new(5, 9, 5, 8), new(5, 13, 5, 14), new(5, 14, 5, 15), new(5, 15, 5, 16),
    ];

    /// <summary>
    /// Eleven cells: K15MaxAnsiRgbEntries without the first-argument-0 cell, and with first
    /// argument 5 also raising 10 and 11 by one. Key 0x0AF1.
    /// </summary>
    private static readonly KeychronPatchCell[] K15MaxIsoRgbEntries =
    [
        new(1, 15, 1, 16),
        new(2, 15, 2, 16),
        new(3, 7, 3, 6), new(3, 15, 3, 16),
        new(5, 3, 5, 4), new(5, 9, 5, 8), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 13, 5, 14),
        new(5, 14, 5, 15), new(5, 15, 5, 16),
    ];

    /// <summary>
    /// Nineteen cells. First argument 0 raises 8 through 15 by one, and (2, 15) and (3, 15) go up
    /// by two to 17. On first argument 5, 8 goes to (1, 17), 12 to (4, 16), and 13 to 15 go up by
    /// two. Key 0x0AF2.
    /// </summary>
    private static readonly KeychronPatchCell[] K15MaxJisRgbEntries =
    [
        new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12),
        new(0, 12, 0, 13), new(0, 13, 0, 14), new(0, 14, 0, 15), new(0, 15, 0, 16),
        new(2, 15, 2, 17),
        new(3, 7, 3, 6), new(3, 15, 3, 17),
        new(5, 8, 1, 17), new(5, 9, 5, 8), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 4, 16),
        new(5, 13, 5, 15), new(5, 14, 5, 16), new(5, 15, 5, 17),
    ];

    /// <summary>
    /// Twelve cells. 9 through 13 on first argument 0 and 14 on first arguments 1 and 2 are raised
    /// by one. (3, 13) goes up by two to 15 and (3, 14) is sent to (1, 14). First argument 5 raises
    /// 12 to 14. Key 0x0B12.
    /// </summary>
    private static readonly KeychronPatchCell[] Q1HeJisEntries =
    [
        new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
        new(1, 14, 1, 15),
        new(2, 14, 2, 15),
        new(3, 13, 3, 15), new(3, 14, 1, 14),
        new(5, 12, 5, 13), new(5, 13, 5, 14), new(5, 14, 5, 15),
    ];

    /// <summary>
    /// Fourteen cells. First argument 0 raises 13 to 15, and (3, 13) and (4, 13) are lowered to 12.
    /// (3, 14) and (3, 15) go to fourth value 16 with third arguments 1 and 2, and first argument 5
    /// raises 9 through 15. Keys 0x0B30 and 0x0B31.
    /// </summary>
    private static readonly KeychronPatchCell[] Q3HeAnsiEntries =
    [
        new(0, 13, 0, 14), new(0, 14, 0, 15), new(0, 15, 0, 16),
        new(3, 13, 3, 12), new(3, 14, 1, 16), new(3, 15, 2, 16),
        new(4, 13, 4, 12),
        new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13), new(5, 13, 5, 14),
        new(5, 14, 5, 15), new(5, 15, 5, 16),
    ];

    /// <summary>
    /// Twenty-eight cells. First argument 0 raises 5 to 12 by one and 13 to 15 by two. On first
    /// argument 3, 12 goes to (1, 14), 13 to 12, and 14 and 15 to fourth value 17 with third
    /// arguments 1 and 2. First argument 5 raises 8 to 12 by one and 13 to 15 by two. Key 0x0B32.
    /// </summary>
    private static readonly KeychronPatchCell[] Q3HeJisEntries =
    [
        new(0, 5, 0, 6), new(0, 6, 0, 7), new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11),
        new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 15), new(0, 14, 0, 16), new(0, 15, 0, 17),
        new(1, 14, 1, 15), new(1, 15, 1, 16),
        new(2, 14, 2, 15), new(2, 15, 2, 16),
        new(3, 12, 1, 14), new(3, 13, 3, 12), new(3, 14, 1, 17), new(3, 15, 2, 17),
        new(4, 15, 4, 16),
        new(5, 8, 5, 9), new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13),
        new(5, 13, 5, 15), new(5, 14, 5, 16), new(5, 15, 5, 17),
    ];

    /// <summary>
    /// Four cells: (2, 13) lowered to 12 and first argument 4 raising 9, 10 and 11 by one. Key
    /// 0x0B40.
    /// </summary>
    private static readonly KeychronPatchCell[] Q4HeAnsiEntries =
    [
        new(2, 13, 2, 12),
        new(4, 9, 4, 10), new(4, 10, 4, 11), new(4, 11, 4, 12),
    ];

    /// <summary>
    /// Thirty-four cells, almost all raised by one across first arguments 0 to 5. First argument 4
    /// lowers 12 and 13 by one before raising 15 through 18. First argument 5 has no cell for 15 or
    /// 16 and raises 17 to 18. Key 0x0B50.
    /// </summary>
    private static readonly KeychronPatchCell[] Q5HeAnsiEntries =
    [
        new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
        new(0, 14, 0, 15), new(0, 15, 0, 16), new(0, 16, 0, 17), new(0, 17, 0, 18),
        new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17), new(1, 17, 1, 18), new(1, 18, 1, 19),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17), new(2, 17, 2, 18), new(2, 18, 2, 19),
        new(3, 15, 3, 16), new(3, 16, 3, 17), new(3, 17, 3, 18),
        new(4, 12, 4, 11), new(4, 13, 4, 12), new(4, 15, 4, 16), new(4, 16, 4, 17), new(4, 17, 4, 18),
        new(4, 18, 4, 19),
        new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13), new(5, 13, 5, 14),
        new(5, 14, 5, 15), new(5, 17, 5, 18),
    ];

    /// <summary>
    /// Q5HeAnsiEntries with one extra cell, (3, 13) raised by two to 15, for thirty-five cells. Key
    /// 0x0B51.
    /// </summary>
    private static readonly KeychronPatchCell[] Q5HeIsoEntries =
    [
        new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
        new(0, 14, 0, 15), new(0, 15, 0, 16), new(0, 16, 0, 17), new(0, 17, 0, 18),
        new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17), new(1, 17, 1, 18), new(1, 18, 1, 19),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17), new(2, 17, 2, 18), new(2, 18, 2, 19),
        new(3, 13, 3, 15), new(3, 15, 3, 16), new(3, 16, 3, 17), new(3, 17, 3, 18),
        new(4, 12, 4, 11), new(4, 13, 4, 12), new(4, 15, 4, 16), new(4, 16, 4, 17), new(4, 17, 4, 18),
        new(4, 18, 4, 19),
        new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13), new(5, 13, 5, 14),
        new(5, 14, 5, 15), new(5, 17, 5, 18),
    ];

    /// <summary>
    /// Thirty-seven cells, like Q5HeIsoEntries on first arguments 0 to 2. First argument 3 adds (3,
    /// 14) to (1, 14), and first argument 4 raises 14 through 18 without lowering 12 and 13. First
    /// argument 5 starts at 8 and steps 11 through 14 by two. Key 0x0B52.
    /// </summary>
    private static readonly KeychronPatchCell[] Q5HeJisEntries =
    [
        new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
        new(0, 14, 0, 15), new(0, 15, 0, 16), new(0, 16, 0, 17), new(0, 17, 0, 18),
        new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17), new(1, 17, 1, 18), new(1, 18, 1, 19),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17), new(2, 17, 2, 18), new(2, 18, 2, 19),
        new(3, 13, 3, 15), new(3, 14, 1, 14), new(3, 15, 3, 16), new(3, 16, 3, 17), new(3, 17, 3, 18),
        new(4, 14, 4, 15), new(4, 15, 4, 16), new(4, 16, 4, 17), new(4, 17, 4, 18), new(4, 18, 4, 19),
        new(5, 8, 5, 9), new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 13), new(5, 12, 5, 14),
        new(5, 13, 5, 15), new(5, 14, 5, 16), new(5, 16, 5, 17), new(5, 17, 5, 18),
    ];

    /// <summary>
    /// Six cells: (4, 13) lowered to 12, first argument 5 raising 9 through 12 by one, and (5, 18)
    /// raised to 19. Keys 0x0B60, 0x0B61, 0x0B63, 0x0B64, 0x0EA4 and 0x0EA7.
    /// </summary>
    private static readonly KeychronPatchCell[] Q6HeAnsi0B60Entries =
    [
        new(4, 13, 4, 12),
        new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13), new(5, 18, 5, 19),
    ];

    /// <summary>
    /// Forty-four cells. First argument 0 raises 9 to 20 by one, except 13, which goes to (1, 14).
    /// First arguments 1 and 2 raise 14 to 20. Later first arguments raise shorter runs, and (5,
    /// 18) goes up by two to 20. Key 0x0B62.
    /// </summary>
    private static readonly KeychronPatchCell[] Q6HeJisEntries =
    [
        new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 1, 14),
        new(0, 14, 0, 15), new(0, 15, 0, 16), new(0, 16, 0, 17), new(0, 17, 0, 18), new(0, 18, 0, 19),
        new(0, 19, 0, 20), new(0, 20, 0, 21),
        new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17), new(1, 17, 1, 18), new(1, 18, 1, 19),
        new(1, 19, 1, 20), new(1, 20, 1, 21),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17), new(2, 17, 2, 18), new(2, 18, 2, 19),
        new(2, 19, 2, 20), new(2, 20, 2, 21),
        new(3, 17, 3, 18), new(3, 18, 3, 19), new(3, 19, 3, 20),
        new(4, 15, 4, 16), new(4, 17, 4, 18), new(4, 18, 4, 19), new(4, 19, 4, 20), new(4, 20, 4, 21),
        new(5, 8, 5, 9), new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13),
        new(5, 14, 5, 15), new(5, 15, 5, 16), new(5, 16, 5, 17), new(5, 17, 5, 18), new(5, 18, 5, 20),
    ];

    /// <summary>
    /// Five cells: the two cells of Q12MaxAnsiEntries plus first argument 4 lowering 16, 17 and 18
    /// by one. Keys 0x0BC0, 0x0BC1 and 0xD014, the last key in KeychronPatches.
    /// </summary>
    private static readonly KeychronPatchCell[] Q12HeAnsiEntries =
    [
        new(3, 17, 3, 18),
        new(4, 16, 4, 15), new(4, 17, 4, 16), new(4, 18, 4, 17),
        new(5, 1, 5, 0),
    ];

    /// <summary>
    /// One cell lowering (5, 2) to 1. Key 0x0C00.
    /// </summary>
    private static readonly KeychronPatchCell[] V0Ultra8KAnsiEntries =
    [
        new(5, 2, 5, 1),
    ];

    /// <summary>
    /// Only the five-step run on first argument 0, with 9 through 13 each raised by one; the same
    /// cells open Q1V2Ansi0106Entries. Key 0x0C12.
    /// </summary>
    private static readonly KeychronPatchCell[] V1Ultra8KJisEntries =
    [
        new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
    ];

    /// <summary>
    /// Eighteen cells matching V3MaxJisEntries except on first argument 1, where 14 to 16 are
    /// raised without sending 17 back to 14. It also adds (3, 13) sent to (1, 14). Key 0x0C32.
    /// </summary>
    private static readonly KeychronPatchCell[] V3Ultra8KJisEntries =
    [
        new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 14, 0, 15),
        new(0, 15, 0, 16), new(0, 16, 0, 17),
        new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17),
        new(3, 13, 1, 14),
        new(4, 15, 4, 16),
        new(5, 14, 5, 15), new(5, 15, 5, 16), new(5, 16, 5, 17),
    ];

    /// <summary>
    /// Four cells ending at fourth value 20. First argument 3's 14, 15 and 16 take third arguments
    /// 2, 1 and 0, counting down as the second value rises, and (5, 18) takes third argument 4.
    /// Keys 0x0C60, 0x0C61 and 0x0C63.
    /// </summary>
    private static readonly KeychronPatchCell[] V6Ultra8KAnsiEntries =
    [
        new(3, 14, 2, 20), new(3, 15, 1, 20), new(3, 16, 0, 20),
        new(5, 18, 4, 20),
    ];

    /// <summary>
    /// Twenty-nine cells. First arguments 1 and 2 raise 14 to 19 by one. On first argument 3, 13
    /// goes to (1, 14), 14 and 15 go to fourth value 21 with third arguments 2 and 1, 16 goes to
    /// (0, 20), and 17 to 19 are raised. (5, 18) goes to (4, 21). Key 0x0C62.
    /// </summary>
    private static readonly KeychronPatchCell[] V6Ultra8KJisEntries =
    [
        new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17), new(1, 17, 1, 18), new(1, 18, 1, 19),
        new(1, 19, 1, 20),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17), new(2, 17, 2, 18), new(2, 18, 2, 19),
        new(2, 19, 2, 20),
        new(3, 13, 1, 14), new(3, 14, 2, 21), new(3, 15, 1, 21), new(3, 16, 0, 20), new(3, 17, 3, 18),
        new(3, 18, 3, 19), new(3, 19, 3, 20),
        new(4, 15, 4, 16), new(4, 17, 4, 18), new(4, 18, 4, 19), new(4, 19, 4, 20),
        new(5, 14, 5, 15), new(5, 15, 5, 16), new(5, 16, 5, 17), new(5, 17, 5, 18), new(5, 18, 4, 21),
        new(5, 19, 5, 20),
    ];

    /// <summary>
    /// Nineteen cells. First argument 0 sends 1 to (1, 14) and raises 10 through 16. First
    /// arguments 1, 2 and 5 raise 14 to 16, (3, 13) is lowered to 12 and (4, 15) is raised to 16.
    /// Key 0x0D12.
    /// </summary>
    private static readonly KeychronPatchCell[] K1V6JisRgbEntries =
    [
        new(0, 1, 1, 14), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
        new(0, 14, 0, 15), new(0, 15, 0, 16), new(0, 16, 0, 17),
        new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17),
        new(3, 13, 3, 12),
        new(4, 15, 4, 16),
        new(5, 14, 5, 15), new(5, 15, 5, 16), new(5, 16, 5, 17),
    ];

    /// <summary>
    /// Seventeen cells: (3, 13) lowered to 12, a long first-argument-4 run raising 1 through 13 by
    /// one, and first argument 5 lowering 15, 16 and 17 by one. Key 0x0D41.
    /// </summary>
    private static readonly KeychronPatchCell[] K4V3IsoRgbEntries =
    [
        new(3, 13, 3, 12),
        new(4, 1, 4, 2), new(4, 2, 4, 3), new(4, 3, 4, 4), new(4, 4, 4, 5), new(4, 5, 4, 6), new(4, 6, 4, 7),
        new(4, 7, 4, 8), new(4, 8, 4, 9), new(4, 9, 4, 10), new(4, 10, 4, 11), new(4, 11, 4, 12), new(4, 12, 4, 13),
        new(4, 13, 4, 14),
        new(5, 15, 5, 14), new(5, 16, 5, 15), new(5, 17, 5, 16),
    ];

    /// <summary>
    /// Twenty-four cells: the twelve-step run on first argument 0 followed by exactly the twelve
    /// cells of J6AnsiEntries. Keys 0x0D50 and 0x0D51.
    /// </summary>
    private static readonly KeychronPatchCell[] K5V2AnsiRgbEntries =
    [
        new(0, 1, 0, 2), new(0, 2, 0, 3), new(0, 3, 0, 4), new(0, 4, 0, 5), new(0, 5, 0, 6), new(0, 6, 0, 7),
        new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13),
        new(3, 12, 0, 19), new(3, 13, 3, 12), new(3, 14, 1, 19), new(3, 15, 2, 19), new(3, 16, 3, 19),
        new(4, 13, 4, 12), new(4, 14, 4, 19), new(4, 16, 4, 20),
        new(5, 7, 0, 20), new(5, 8, 1, 20), new(5, 9, 2, 20), new(5, 18, 5, 19),
    ];

    /// <summary>
    /// Forty-eight cells. The first-argument-0 run steps by one to 8 and by two from 9 to 12, sends
    /// 13 to (1, 14), and continues by one to 19. First arguments 1 and 2 raise 14 to 18. First
    /// arguments 3 to 5 send several cells to fourth values 20 or 21 on other first arguments, for
    /// example (5, 5) to (2, 21). Key 0x0D52.
    /// </summary>
    private static readonly KeychronPatchCell[] K5V2JisRgbEntries =
    [
        new(0, 1, 0, 2), new(0, 2, 0, 3), new(0, 3, 0, 4), new(0, 4, 0, 5), new(0, 5, 0, 6), new(0, 6, 0, 7),
        new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 11), new(0, 10, 0, 12), new(0, 11, 0, 13), new(0, 12, 0, 14),
        new(0, 13, 1, 14), new(0, 14, 0, 15), new(0, 15, 0, 16), new(0, 16, 0, 17), new(0, 17, 0, 18),
        new(0, 18, 0, 19),
        new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17), new(1, 17, 1, 18), new(1, 18, 1, 19),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17), new(2, 17, 2, 18), new(2, 18, 2, 19),
        new(3, 12, 0, 20), new(3, 13, 3, 12), new(3, 14, 1, 20), new(3, 15, 2, 20), new(3, 16, 3, 20),
        new(3, 17, 3, 18), new(3, 18, 3, 19),
        new(4, 14, 4, 20), new(4, 15, 4, 16), new(4, 16, 4, 21), new(4, 17, 4, 18), new(4, 18, 4, 19),
        new(5, 5, 2, 21), new(5, 7, 0, 21), new(5, 8, 1, 21), new(5, 14, 5, 15), new(5, 15, 5, 16),
        new(5, 16, 5, 17), new(5, 17, 5, 18), new(5, 18, 5, 20),
    ];

    /// <summary>
    /// Three cells, each lowered by one: (0, 14) and (1, 14) to 13, and (2, 13) to 12. Key 0x0D60.
    /// </summary>
    private static readonly KeychronPatchCell[] K6XUsRgbEntries =
    [
        new(0, 14, 0, 13),
        new(1, 14, 1, 13),
        new(2, 13, 2, 12),
    ];

    /// <summary>
    /// Eleven cells. 14 is raised to 15 on first arguments 1 and 2, and (3, 13) goes up by two to
    /// 15. First argument 4 raises 13 and 14, and first argument 5 raises 9 through 14. Keys
    /// 0x0E20, 0x0E21, 0x0E30 and 0x0E31.
    /// </summary>
    private static readonly KeychronPatchCell[] K2HeAnsiRgbEntries =
    [
        new(1, 14, 1, 15),
        new(2, 14, 2, 15),
        new(3, 13, 3, 15),
        new(4, 13, 4, 14), new(4, 14, 4, 15),
        new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13), new(5, 13, 5, 14), new(5, 14, 5, 15),
    ];

    /// <summary>
    /// Eleven cells: (2, 14) raised to 15, (3, 13) raised by two to 15, (4, 14) raised to 15, and
    /// first argument 5 raising 8 through 14 by one. Key 0x0E22.
    /// </summary>
    private static readonly KeychronPatchCell[] K2HeJisRgbEntries =
    [
        new(2, 14, 2, 15),
        new(3, 13, 3, 15),
        new(4, 14, 4, 15),
        new(5, 8, 5, 9), new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13), new(5, 13, 5, 14),
        new(5, 14, 5, 15),
    ];

    /// <summary>
    /// Nine cells: K2HeAnsiRgbEntries without its (3, 13) and (4, 13) cells. Key 0x0E23.
    /// </summary>
    private static readonly KeychronPatchCell[] K2HeBrRgbEntries =
    [
        new(1, 14, 1, 15),
        new(2, 14, 2, 15),
        new(4, 14, 4, 15),
        new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13), new(5, 13, 5, 14), new(5, 14, 5, 15),
    ];

    /// <summary>
    /// Eleven cells: K2HeAnsiRgbEntries with (3, 14) raised to 15 in place of (3, 13) raised to 15.
    /// Keys 0x0E25, 0x0E26 and 0x1014.
    /// </summary>
    private static readonly KeychronPatchCell[] K2HeV2SilentAnsiEntries =
    [
        new(1, 14, 1, 15),
        new(2, 14, 2, 15),
        new(3, 14, 3, 15),
        new(4, 13, 4, 14), new(4, 14, 4, 15),
        new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13), new(5, 13, 5, 14), new(5, 14, 5, 15),
    ];

    /// <summary>
    /// Nine cells: K2HeJisRgbEntries without (4, 14, 4, 15). Key 0x0E32.
    /// </summary>
    private static readonly KeychronPatchCell[] K3HeJisEntries =
    [
        new(2, 14, 2, 15),
        new(3, 13, 3, 15),
        new(5, 8, 5, 9), new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13), new(5, 13, 5, 14),
        new(5, 14, 5, 15),
    ];

    /// <summary>
    /// Three cells, each lowered by one: (1, 14) to 13, and (3, 13) and (4, 13) to 12. Keys 0x0E40
    /// and 0x0E41.
    /// </summary>
    private static readonly KeychronPatchCell[] K4HeAnsiEntries =
    [
        new(1, 14, 1, 13),
        new(3, 13, 3, 12),
        new(4, 13, 4, 12),
    ];

    /// <summary>
    /// Twenty-six cells. First argument 0 raises 1 through 15 by one, and (3, 13) and (4, 13) are
    /// lowered to 12. (3, 14) and (3, 15) go to fourth value 16 with third arguments 1 and 2, and
    /// first argument 5 raises 9 through 15. Every cell of Q3HeAnsiEntries also appears here. Keys
    /// 0x0E80 and 0x0E81.
    /// </summary>
    private static readonly KeychronPatchCell[] K8HeAnsiEntries =
    [
        new(0, 1, 0, 2), new(0, 2, 0, 3), new(0, 3, 0, 4), new(0, 4, 0, 5), new(0, 5, 0, 6), new(0, 6, 0, 7),
        new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13),
        new(0, 13, 0, 14), new(0, 14, 0, 15), new(0, 15, 0, 16),
        new(3, 13, 3, 12), new(3, 14, 1, 16), new(3, 15, 2, 16),
        new(4, 13, 4, 12),
        new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13), new(5, 13, 5, 14),
        new(5, 14, 5, 15), new(5, 15, 5, 16),
    ];

    /// <summary>
    /// Thirty-three cells. First argument 0 steps by one to 8 and then 9 through 15 by two up to
    /// 17. On first argument 3, 12 goes to (1, 13), 13 to 12, and 14 and 15 to fourth value 17 with
    /// third arguments 1 and 2. First argument 5 raises by one to 12, then steps 13 to 15 by two.
    /// Key 0x0E82.
    /// </summary>
    private static readonly KeychronPatchCell[] K8HeJisEntries =
    [
        new(0, 1, 0, 2), new(0, 2, 0, 3), new(0, 3, 0, 4), new(0, 4, 0, 5), new(0, 5, 0, 6), new(0, 6, 0, 7),
        new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 11), new(0, 10, 0, 12), new(0, 11, 0, 13), new(0, 12, 0, 14),
        new(0, 13, 0, 15), new(0, 14, 0, 16), new(0, 15, 0, 17),
        new(1, 13, 1, 14), new(1, 14, 1, 15), new(1, 15, 1, 16),
        new(2, 14, 2, 15), new(2, 15, 2, 16),
        new(3, 12, 1, 13), new(3, 13, 3, 12), new(3, 14, 1, 17), new(3, 15, 2, 17),
        new(4, 15, 4, 16),
        new(5, 8, 5, 9), new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13),
        new(5, 13, 5, 15), new(5, 14, 5, 16), new(5, 15, 5, 17),
    ];

    /// <summary>
    /// Thirty-five cells matching K10ProJisRgbEntries from first argument 1 onward, except that (3,
    /// 13) goes to (1, 14) instead of being lowered to 12. First argument 0 only raises 10 through
    /// 16. Key 0x0EA2.
    /// </summary>
    private static readonly KeychronPatchCell[] K10HeJisEntries =
    [
        new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14), new(0, 14, 0, 15),
        new(0, 15, 0, 16), new(0, 16, 0, 17),
        new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17), new(1, 17, 1, 18), new(1, 18, 1, 19),
        new(1, 19, 1, 20), new(1, 20, 1, 21),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17), new(2, 17, 2, 18), new(2, 18, 2, 19),
        new(2, 19, 2, 20), new(2, 20, 2, 21),
        new(3, 13, 1, 14), new(3, 17, 3, 18), new(3, 18, 3, 19), new(3, 19, 3, 20),
        new(4, 15, 4, 16), new(4, 17, 4, 18), new(4, 18, 4, 19), new(4, 19, 4, 20), new(4, 20, 4, 21),
        new(5, 14, 5, 15), new(5, 15, 5, 16), new(5, 16, 5, 17), new(5, 17, 5, 18), new(5, 19, 5, 20),
    ];

    /// <summary>
    /// Five cells: first argument 5 raising 9 through 12 and 18 by one; Q6HeAnsi0B60Entries is this
    /// set plus (4, 13, 4, 12). Key 0x0EA5.
    /// </summary>
    private static readonly KeychronPatchCell[] K10HeAbnt2Entries =
    [
        new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13), new(5, 18, 5, 19),
    ];

    /// <summary>
    /// Four cells raising 10 through 13 on first argument 0 by one. Keys 0x0F50, 0x0F51 and 0x0F53.
    /// </summary>
    private static readonly KeychronPatchCell[] V58KAnsi0F50Entries =
    [
        new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
    ];

    /// <summary>
    /// Three cells: J6FullSize8KEntries plus (5, 19) lowered to 18. Key 0x0F60.
    /// </summary>
    private static readonly KeychronPatchCell[] V68KAnsiEntries =
    [
        new(3, 20, 2, 20),
        new(5, 19, 5, 18), new(5, 20, 4, 20),
    ];

    /// <summary>
    /// Two cells on first argument 3, each lowered by one: 12 to 11 and 13 to 12, so 12 appears
    /// both as a second and as a fourth value. Key 0x1005.
    /// </summary>
    private static readonly KeychronPatchCell[] Q19He8KEntries =
    [
        new(3, 12, 3, 11), new(3, 13, 3, 12),
    ];

    /// <summary>
    /// Eighteen cells, each raised by one: 5 through 13 on first argument 0, 14 on first arguments
    /// 1, 2 and 3, and 9 through 14 on first argument 5. Key 0x1013.
    /// </summary>
    private static readonly KeychronPatchCell[] Q1He8KAbnt2Entries =
    [
        new(0, 5, 0, 6), new(0, 6, 0, 7), new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11),
        new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
        new(1, 14, 1, 15),
        new(2, 14, 2, 15),
        new(3, 14, 3, 15),
        new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13), new(5, 13, 5, 14), new(5, 14, 5, 15),
    ];

    /// <summary>
    /// Two cells on first argument 3, each lowered by one: 13 to 12 and 14 to 13. Key 0x1020.
    /// </summary>
    private static readonly KeychronPatchCell[] Q2He8KEntries =
    [
        new(3, 13, 3, 12), new(3, 14, 3, 13),
    ];

    /// <summary>
    /// Thirty-four cells matching Q5HeAnsiEntries except on first arguments 3 and 4. First argument
    /// 3 also raises 14 to 15, and first argument 4 lowers only 13 to 12. Key 0x1050.
    /// </summary>
    private static readonly KeychronPatchCell[] Q5He8KEntries =
    [
        new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
        new(0, 14, 0, 15), new(0, 15, 0, 16), new(0, 16, 0, 17), new(0, 17, 0, 18),
        new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17), new(1, 17, 1, 18), new(1, 18, 1, 19),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17), new(2, 17, 2, 18), new(2, 18, 2, 19),
        new(3, 14, 3, 15), new(3, 15, 3, 16), new(3, 16, 3, 17), new(3, 17, 3, 18),
        new(4, 13, 4, 12), new(4, 15, 4, 16), new(4, 16, 4, 17), new(4, 17, 4, 18), new(4, 18, 4, 19),
        new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13), new(5, 13, 5, 14),
        new(5, 14, 5, 15), new(5, 17, 5, 18),
    ];

    /// <summary>
    /// Twelve cells: first argument 0 raises 9 to 12 and 14 to 20 by one, skipping 13, and (5, 19)
    /// goes to 20. Key 0x1062.
    /// </summary>
    private static readonly KeychronPatchCell[] Q6He8KJisEntries =
    [
        new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 14, 0, 15),
        new(0, 15, 0, 16), new(0, 16, 0, 17), new(0, 17, 0, 18), new(0, 18, 0, 19), new(0, 19, 0, 20),
        new(0, 20, 0, 21),
        new(5, 19, 5, 20),
    ];

    /// <summary>
    /// Eleven cells. 14 is raised to 15 on first arguments 0, 1 and 2, first argument 3 raises 13
    /// and 14, and first argument 4 raises 9 through 14. Key 0x10F4.
    /// </summary>
    private static readonly KeychronPatchCell[] Q16He8KIsoEntries =
    [
        new(0, 14, 0, 15),
        new(1, 14, 1, 15),
        new(2, 14, 2, 15),
        new(3, 13, 3, 14), new(3, 14, 3, 15),
        new(4, 9, 4, 10), new(4, 10, 4, 11), new(4, 11, 4, 12), new(4, 12, 4, 13), new(4, 13, 4, 14), new(4, 14, 4, 15),
    ];

    /// <summary>
    /// Sixteen cells: Q1MaxJisEntries plus (1, 14) raised to 15, and with (3, 14) sent to (1, 14)
    /// rather than (1, 15). Key 0x1212.
    /// </summary>
    private static readonly KeychronPatchCell[] Q1Ultra8KJisEntries =
    [
        new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
        new(1, 14, 1, 15),
        new(2, 14, 2, 15),
        new(3, 13, 3, 15), new(3, 14, 1, 14),
        new(5, 8, 5, 9), new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13), new(5, 13, 5, 14),
        new(5, 14, 5, 15),
    ];

    /// <summary>
    /// Nineteen cells: V3Ultra8KJisEntries with first argument 3 changed so that 12 goes to (1, 14)
    /// and 13 is lowered to 12. Key 0x1232.
    /// </summary>
    private static readonly KeychronPatchCell[] Q3Ultra8KJisRgbEntries =
    [
        new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 14, 0, 15),
        new(0, 15, 0, 16), new(0, 16, 0, 17),
        new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17),
        new(3, 12, 1, 14), new(3, 13, 3, 12),
        new(4, 15, 4, 16),
        new(5, 14, 5, 15), new(5, 15, 5, 16), new(5, 16, 5, 17),
    ];

    /// <summary>
    /// Thirty-one cells, each on a run that starts at 14. On first argument 0, 14 to 17 go up by
    /// one and 19 returns to 14. (1, 19) and (5, 19) also return to 14, while (2, 19) goes to 13
    /// and (3, 18) to (2, 19). Key 0x1252.
    /// </summary>
    private static readonly KeychronPatchCell[] Q5Ultra8KJisEntries =
    [
        new(0, 14, 0, 15), new(0, 15, 0, 16), new(0, 16, 0, 17), new(0, 17, 0, 18), new(0, 19, 0, 14),
        new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17), new(1, 17, 1, 18), new(1, 18, 1, 19),
        new(1, 19, 1, 14),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17), new(2, 17, 2, 18), new(2, 19, 2, 13),
        new(3, 14, 3, 15), new(3, 15, 3, 16), new(3, 16, 3, 17), new(3, 17, 3, 18), new(3, 18, 2, 19),
        new(4, 14, 4, 15), new(4, 15, 4, 16), new(4, 16, 4, 17), new(4, 17, 4, 18), new(4, 18, 4, 19),
        new(5, 14, 5, 15), new(5, 15, 5, 16), new(5, 16, 5, 17), new(5, 17, 5, 18), new(5, 19, 5, 14),
    ];

    /// <summary>
    /// Five cells: the three first-argument-3 cells of V6Ultra8KAnsiEntries ending at 20, then (5,
    /// 18) raised to 19 and (5, 19) sent to (4, 20). Keys 0x1260 and 0x1261.
    /// </summary>
    private static readonly KeychronPatchCell[] Q6Ultra8KAnsiEntries =
    [
        new(3, 14, 2, 20), new(3, 15, 1, 20), new(3, 16, 0, 20),
        new(5, 18, 5, 19), new(5, 19, 4, 20),
    ];

    /// <summary>
    /// Forty-three cells close to V6Ultra8KJisEntries. It adds a first-argument-0 run raising 5 to
    /// 12 and 14 to 19 by one, and sends (3, 16) to (0, 21) instead of (0, 20). On first argument
    /// 5, 18 goes to 20 and 19 goes to (4, 21). Key 0x1262.
    /// </summary>
    private static readonly KeychronPatchCell[] Q6Ultra8KJisRgbEntries =
    [
        new(0, 5, 0, 6), new(0, 6, 0, 7), new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11),
        new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 14, 0, 15), new(0, 15, 0, 16), new(0, 16, 0, 17),
        new(0, 17, 0, 18), new(0, 18, 0, 19), new(0, 19, 0, 20),
        new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17), new(1, 17, 1, 18), new(1, 18, 1, 19),
        new(1, 19, 1, 20),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17), new(2, 17, 2, 18), new(2, 18, 2, 19),
        new(2, 19, 2, 20),
        new(3, 13, 1, 14), new(3, 14, 2, 21), new(3, 15, 1, 21), new(3, 16, 0, 21), new(3, 17, 3, 18),
        new(3, 18, 3, 19), new(3, 19, 3, 20),
        new(4, 15, 4, 16), new(4, 17, 4, 18), new(4, 18, 4, 19), new(4, 19, 4, 20),
        new(5, 14, 5, 15), new(5, 15, 5, 16), new(5, 16, 5, 17), new(5, 17, 5, 18), new(5, 18, 5, 20),
        new(5, 19, 4, 21),
    ];

    /// <summary>
    /// Fifteen cells: Q13MaxAnsiEntries plus a first-argument-0 run raising 8 through 13 by one.
    /// Key 0x12D0.
    /// </summary>
    private static readonly KeychronPatchCell[] Q13Ultra8KRgbEntries =
    [
        new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
        new(4, 3, 4, 2), new(4, 4, 4, 3), new(4, 5, 4, 4), new(4, 6, 4, 5), new(4, 7, 4, 6),
        new(5, 4, 5, 3), new(5, 6, 5, 4), new(5, 7, 5, 6), new(5, 9, 5, 8),
    ];

    /// <summary>
    /// Eleven cells. 14 is raised to 15 on first arguments 1, 2 and 3, (2, 13) is sent to (0, 15),
    /// and first argument 4 raises 8 through 14. Key 0x1362.
    /// </summary>
    private static readonly KeychronPatchCell[] K6UltraZmkJisEntries =
    [
        new(1, 14, 1, 15),
        new(2, 13, 0, 15), new(2, 14, 2, 15),
        new(3, 14, 3, 15),
        new(4, 8, 4, 9), new(4, 9, 4, 10), new(4, 10, 4, 11), new(4, 11, 4, 12), new(4, 12, 4, 13), new(4, 13, 4, 14),
        new(4, 14, 4, 15),
    ];

    /// <summary>
    /// Fifteen cells. First argument 0 raises 10 to 13, and first arguments 1, 2 and 5 raise 14 to
    /// 16. (3, 13) goes to (1, 14) and (4, 15) to 16. Key 0x1432.
    /// </summary>
    private static readonly KeychronPatchCell[] R3JisRgbEntries =
    [
        new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14),
        new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17),
        new(3, 13, 1, 14),
        new(4, 15, 4, 16),
        new(5, 14, 5, 15), new(5, 15, 5, 16), new(5, 16, 5, 17),
    ];

    /// <summary>
    /// Two cells that keep second value 17 while the first argument changes from 3 to 2 and from 5
    /// to 4. Key 0x1450.
    /// </summary>
    private static readonly KeychronPatchCell[] R5AnsiRgbEntries =
    [
        new(3, 17, 2, 17),
        new(5, 17, 4, 17),
    ];

    /// <summary>
    /// Three cells: the K3Pro0230Entries pair plus (5, 20) moved to first argument 4, the same cell
    /// as Z6UltraEntries. Keys 0x1460 and 0x1463.
    /// </summary>
    private static readonly KeychronPatchCell[] R6AnsiRgb1460Entries =
    [
        new(3, 13, 3, 12),
        new(4, 13, 4, 12),
        new(5, 20, 4, 20),
    ];

    /// <summary>
    /// Twelve cells, all on first argument 0: 1 to 8 raised by one and 9 to 12 raised by two, up to
    /// 14. Key 0x1532.
    /// </summary>
    private static readonly KeychronPatchCell[] C3He8KJisEntries =
    [
        new(0, 1, 0, 2), new(0, 2, 0, 3), new(0, 3, 0, 4), new(0, 4, 0, 5), new(0, 5, 0, 6), new(0, 6, 0, 7),
        new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 11), new(0, 10, 0, 12), new(0, 11, 0, 13), new(0, 12, 0, 14),
    ];

    /// <summary>
    /// Fourteen cells: the twelve-step run, (4, 13) lowered to 12 and (5, 18) raised to 19. Keys
    /// 0x1540 and 0x1541.
    /// </summary>
    private static readonly KeychronPatchCell[] C4He8KAnsi1540Entries =
    [
        new(0, 1, 0, 2), new(0, 2, 0, 3), new(0, 3, 0, 4), new(0, 4, 0, 5), new(0, 5, 0, 6), new(0, 6, 0, 7),
        new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13),
        new(4, 13, 4, 12),
        new(5, 18, 5, 19),
    ];

    /// <summary>
    /// Three cells, each lowered by one: (3, 13) to 12, and on first argument 4, 14 and 15 to 13
    /// and 14. Key 0x1622.
    /// </summary>
    private static readonly KeychronPatchCell[] K2Ultra8KJisEntries =
    [
        new(3, 13, 3, 12),
        new(4, 14, 4, 13), new(4, 15, 4, 14),
    ];

    /// <summary>
    /// Nine cells. (1, 14) is lowered to 13, and (3, 18) and (5, 18) move to first arguments 2 and
    /// 4 with 18 kept. First argument 5 raises 9 through 14. Keys 0x1640, 0x1641 and 0x1643.
    /// </summary>
    private static readonly KeychronPatchCell[] K4Ultra8KRgbEntries =
    [
        new(1, 14, 1, 13),
        new(3, 18, 2, 18),
        new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13), new(5, 13, 5, 14),
        new(5, 14, 5, 15), new(5, 18, 4, 18),
    ];

    /// <summary>
    /// Nine cells: K4Ultra8KRgbEntries without (1, 14, 1, 13), and with the first-argument-5 run
    /// starting at 8 instead of 9. Key 0x1642.
    /// </summary>
    private static readonly KeychronPatchCell[] K4Ultra8KJisEntries =
    [
        new(3, 18, 2, 18),
        new(5, 8, 5, 9), new(5, 9, 5, 10), new(5, 10, 5, 11), new(5, 11, 5, 12), new(5, 12, 5, 13),
        new(5, 13, 5, 14), new(5, 14, 5, 15), new(5, 18, 4, 18),
    ];

    /// <summary>
    /// Six cells. (3, 13) and (4, 13) are lowered to 12. First argument 3's 14, 15 and 16 go to
    /// fourth value 20 with third arguments 0, 1 and 2, and (5, 18) goes to (4, 20). Keys 0x1650
    /// and 0x1651.
    /// </summary>
    private static readonly KeychronPatchCell[] K5Ultra8KAnsiEntries =
    [
        new(3, 13, 3, 12), new(3, 14, 0, 20), new(3, 15, 1, 20), new(3, 16, 2, 20),
        new(4, 13, 4, 12),
        new(5, 18, 4, 20),
    ];

    /// <summary>
    /// K5Ultra8KAnsiEntries without (4, 13, 4, 12), five cells. Key 0x1653.
    /// </summary>
    private static readonly KeychronPatchCell[] K5Ultra8KAbnt2Entries =
    [
        new(3, 13, 3, 12), new(3, 14, 0, 20), new(3, 15, 1, 20), new(3, 16, 2, 20),
        new(5, 18, 4, 20),
    ];

    /// <summary>
    /// Thirteen cells: the twelve-step run plus (4, 13) lowered to 12; K1ProIsoRgbEntries is this
    /// set plus (3, 13, 3, 12). Key 0x1681.
    /// </summary>
    private static readonly KeychronPatchCell[] K8Ultra8KIsoEntries =
    [
        new(0, 1, 0, 2), new(0, 2, 0, 3), new(0, 3, 0, 4), new(0, 4, 0, 5), new(0, 5, 0, 6), new(0, 6, 0, 7),
        new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 10), new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13),
        new(4, 13, 4, 12),
    ];

    /// <summary>
    /// Twenty-four cells. First argument 0 steps by one to 8, then by two from 9 to 15 to reach 17,
    /// and sends 16 to (1, 17). First arguments 2 and 5 raise 14 to 16, (3, 13) is lowered to 12
    /// and (4, 15) goes to 16. Key 0x1682.
    /// </summary>
    private static readonly KeychronPatchCell[] K8Ultra8KJisEntries =
    [
        new(0, 1, 0, 2), new(0, 2, 0, 3), new(0, 3, 0, 4), new(0, 4, 0, 5), new(0, 5, 0, 6), new(0, 6, 0, 7),
        new(0, 7, 0, 8), new(0, 8, 0, 9), new(0, 9, 0, 11), new(0, 10, 0, 12), new(0, 11, 0, 13), new(0, 12, 0, 14),
        new(0, 13, 0, 15), new(0, 14, 0, 16), new(0, 15, 0, 17), new(0, 16, 1, 17),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17),
        new(3, 13, 3, 12),
        new(4, 15, 4, 16),
        new(5, 14, 5, 15), new(5, 15, 5, 16), new(5, 16, 5, 17),
    ];

    /// <summary>
    /// Forty cells. First argument 0 raises 10 through 19 by one, and first arguments 1 and 2 raise
    /// 14 to 19. On first argument 3, 13 to 16 go to fourth value 21 with third arguments 0, 1, 2
    /// and 4, and (4, 14) goes to (1, 14). First argument 5 raises 3 to 4 but lowers 6 to 5. Key
    /// 0x16A2.
    /// </summary>
    private static readonly KeychronPatchCell[] K10Ultra8KJisEntries =
    [
        new(0, 10, 0, 11), new(0, 11, 0, 12), new(0, 12, 0, 13), new(0, 13, 0, 14), new(0, 14, 0, 15),
        new(0, 15, 0, 16), new(0, 16, 0, 17), new(0, 17, 0, 18), new(0, 18, 0, 19), new(0, 19, 0, 20),
        new(1, 14, 1, 15), new(1, 15, 1, 16), new(1, 16, 1, 17), new(1, 17, 1, 18), new(1, 18, 1, 19),
        new(1, 19, 1, 20),
        new(2, 14, 2, 15), new(2, 15, 2, 16), new(2, 16, 2, 17), new(2, 17, 2, 18), new(2, 18, 2, 19),
        new(2, 19, 2, 20),
        new(3, 13, 0, 21), new(3, 14, 1, 21), new(3, 15, 2, 21), new(3, 16, 4, 21), new(3, 17, 3, 18),
        new(3, 18, 3, 19), new(3, 19, 3, 20),
        new(4, 14, 1, 14), new(4, 15, 4, 16), new(4, 17, 4, 18), new(4, 18, 4, 19), new(4, 19, 4, 20),
        new(5, 3, 5, 4), new(5, 6, 5, 5), new(5, 14, 5, 15), new(5, 15, 5, 16), new(5, 16, 5, 17), new(5, 19, 5, 20),
    ];

    /// <summary>
    /// Five cells. First argument 3's 14, 15 and 16 go to fourth value 20 with third arguments 1, 2
    /// and 4. (4, 13) is lowered to 12 and (5, 18) is lowered to 17. Key 0x16A3.
    /// </summary>
    private static readonly KeychronPatchCell[] K10Ultra8KIsoRgbEntries =
    [
        new(3, 14, 1, 20), new(3, 15, 2, 20), new(3, 16, 4, 20),
        new(4, 13, 4, 12),
        new(5, 18, 5, 17),
    ];

    /// <summary>
    /// Layout patches keyed by the keyboard's layout code.
    /// </summary>
    internal static readonly (ushort Key, KeychronPatchCell[] Entries)[] KeychronPatches =
    [
        (0x0106, Q1V2Ansi0106Entries),
        (0x0107, Q1V2Ansi0106Entries),
        (0x0108, Q1V2Ansi0106Entries),
        (0x0109, Q1V2Ansi0106Entries),
        (0x010A, Q1V2Jis010AEntries),
        (0x010B, Q1V2Jis010AEntries),
        (0x0110, Q2Ansi0110Entries),
        (0x0111, Q2Ansi0111Entries),
        (0x0112, Q2Ansi0110Entries),
        (0x0113, Q2Ansi0111Entries),
        (0x0120, Q3Ansi0120Entries),
        (0x0121, Q3Ansi0121Entries),
        (0x0122, Q3Ansi0120Entries),
        (0x0123, Q3Iso0123Entries),
        (0x0140, Q4AnsiEntries),
        (0x0142, Q4AnsiEntries),
        (0x0150, Q5Ansi0150Entries),
        (0x0151, Q5Ansi0151Entries),
        (0x0152, Q5Ansi0150Entries),
        (0x0153, Q5Iso0153Entries),
        (0x0160, Q6Ansi0160Entries),
        (0x0161, Q6Ansi0161Entries),
        (0x0162, Q6Ansi0160Entries),
        (0x0163, Q6Ansi0161Entries),
        (0x0170, Q4AnsiEntries),
        (0x0172, Q4AnsiEntries),
        (0x0180, Q8Ansi0180Entries),
        (0x0181, Q8Ansi0181Entries),
        (0x0182, Q8Ansi0180Entries),
        (0x0183, Q8Ansi0181Entries),
        (0x01A1, Q10AnsiEntries),
        (0x01A3, Q10IsoEntries),
        (0x01B1, Q65AnsiEntries),
        (0x01C0, Q60AnsiEntries),
        (0x01D1, Q12AnsiEntries),
        (0x01D3, Q12IsoEntries),
        (0x0211, K1ProIsoRgbEntries),
        (0x0220, K2ProRgbEntries),
        (0x0230, K3Pro0230Entries),
        (0x0231, K3Pro0230Entries),
        (0x0240, K4ProAnsiRgbEntries),
        (0x0250, K1ProIsoRgbEntries),
        (0x0251, K1ProIsoRgbEntries),
        (0x0260, K6ProRgbEntries),
        (0x0261, K6ProRgbEntries),
        (0x0270, Q4AnsiEntries),
        (0x0271, Q4AnsiEntries),
        (0x0280, K1ProIsoRgbEntries),
        (0x0282, K8ProJisRgbEntries),
        (0x02A0, K1ProIsoRgbEntries),
        (0x02A1, K1ProIsoRgbEntries),
        (0x02A2, K10ProJisRgbEntries),
        (0x0310, Q1V2Ansi0106Entries),
        (0x0311, Q1V2Ansi0106Entries),
        (0x0312, Q1V2Ansi0106Entries),
        (0x0313, Q1V2Ansi0106Entries),
        (0x0317, V1BrEntries),
        (0x0320, Q2Ansi0110Entries),
        (0x0321, Q2Ansi0111Entries),
        (0x0323, Q2Ansi0111Entries),
        (0x0327, V2BrEntries),
        (0x0330, Q3Ansi0120Entries),
        (0x0331, Q3Ansi0121Entries),
        (0x0332, Q3Ansi0120Entries),
        (0x0333, Q3Iso0123Entries),
        (0x0337, V3BrEntries),
        (0x0340, Q4AnsiEntries),
        (0x0342, Q4AnsiEntries),
        (0x0350, V5Ansi0350Entries),
        (0x0351, V5Ansi0351Entries),
        (0x0352, V5Ansi0350Entries),
        (0x0353, V5Ansi0351Entries),
        (0x0360, Q6Ansi0160Entries),
        (0x0361, Q6Ansi0161Entries),
        (0x0362, Q6Ansi0160Entries),
        (0x0363, V6Iso0363Entries),
        (0x0367, V6BrEntries),
        (0x0370, Q4AnsiEntries),
        (0x0372, Q4AnsiEntries),
        (0x0381, Q8Ansi0181Entries),
        (0x03A1, Q10AnsiEntries),
        (0x03A3, V10IsoEntries),
        (0x0402, P1HeDayzEntries),
        (0x0403, P1HeDayzEntries),
        (0x0405, J1Entries),
        (0x0406, J1Entries),
        (0x0408, K3Pro0230Entries),
        (0x0409, J5Entries),
        (0x040A, Z6UltraEntries),
        (0x040C, J3HeAnsiEntries),
        (0x040D, Z6UltraEntries),
        (0x0412, K3Pro0230Entries),
        (0x0413, K3Pro0230Entries),
        (0x0414, J9JisEntries),
        (0x0416, J2He8KAnsiEntries),
        (0x0417, J8He8KAnsiEntries),
        (0x0418, J8He8KIsoEntries),
        (0x0419, J8He8KJisEntries),
        (0x041A, K3Pro0230Entries),
        (0x041B, J14HeEntries),
        (0x041C, J12HeEntries),
        (0x041D, V1BrEntries),
        (0x041F, J4HeAnsiEntries),
        (0x0420, Z6UltraEntries),
        (0x0429, J15HeRgbEntries),
        (0x042A, X3AnsiRgbEntries),
        (0x042B, K3Pro0230Entries),
        (0x042D, J3SeEntries),
        (0x042E, Z598Ultra8KAnsiEntries),
        (0x042F, V1HeAnsiEntries),
        (0x0437, K3Pro0230Entries),
        (0x043A, K3Pro0230Entries),
        (0x0442, Z11UltraLEntries),
        (0x0443, Z11UltraREntries),
        (0x0446, J5He8KIsoEntries),
        (0x0447, J2Ultra8KAnsiEntries),
        (0x0448, J5Ultra8KEntries),
        (0x044C, Z598Ultra8KAnsiEntries),
        (0x044D, V1BrEntries),
        (0x044E, J3SeEntries),
        (0x044F, Z598Ultra8KAnsiEntries),
        (0x0451, V1BrEntries),
        (0x0452, V1BrEntries),
        (0x0453, K3Pro0230Entries),
        (0x0456, J1Entries),
        (0x0457, K3Pro0230Entries),
        (0x0458, J6AnsiEntries),
        (0x045A, J8He8KAnsiEntries),
        (0x045C, Ex99He8KAnsiEntries),
        (0x045E, J3HeAnsiEntries),
        (0x045F, J3HeAnsiEntries),
        (0x0460, J8He8KJisEntries),
        (0x0461, J6AnsiEntries),
        (0x0463, J1Entries),
        (0x0467, J6FullSize8KEntries),
        (0x0468, J2Tkl8KEntries),
        (0x0469, J5Ultra8KEntries),
        (0x046B, J8Entries),
        (0x0478, J6FullSize8KEntries),
        (0x0479, K3Pro0230Entries),
        (0x051D, K3Pro0230Entries),
        (0x051E, C1Pro8KJisRgbEntries),
        (0x0521, K3Pro0230Entries),
        (0x0522, C2Pro8KAnsiRgbEntries),
        (0x052D, C2Pro8KAnsiRgbEntries),
        (0x0530, K3Pro0230Entries),
        (0x0531, K3Pro0230Entries),
        (0x0532, C3Pro8KJisEntries),
        (0x0536, V1BrEntries),
        (0x0542, C4ProJisRgbEntries),
        (0x0610, Q1V2Ansi0106Entries),
        (0x0611, Q1V2Ansi0106Entries),
        (0x0620, Q4AnsiEntries),
        (0x0621, Q4AnsiEntries),
        (0x0630, Q3ProEntries),
        (0x0633, Q3ProAnsiEntries),
        (0x0634, Q3ProAnsiEntries),
        (0x0640, Q4AnsiEntries),
        (0x0650, Q5ProAnsiEntries),
        (0x0651, Q5ProIsoEntries),
        (0x0660, Q6ProAnsiEntries),
        (0x0661, Q6ProAnsiEntries),
        (0x0680, Q8Ansi0181Entries),
        (0x06A0, Q10ProAnsiEntries),
        (0x0810, Q1MaxAnsiEntries),
        (0x0811, Q1MaxAnsiEntries),
        (0x0812, Q1MaxJisEntries),
        (0x0820, Q2MaxAnsiEntries),
        (0x0821, Q2MaxAnsiEntries),
        (0x0830, K3Pro0230Entries),
        (0x0831, Q3MaxIsoEntries),
        (0x0850, Q5MaxAnsiEntries),
        (0x0851, Q5MaxIsoEntries),
        (0x0852, Q5MaxJisEntries),
        (0x0860, Q6MaxAnsiEntries),
        (0x0861, Q6MaxAnsiEntries),
        (0x0880, Q8MaxAnsiEntries),
        (0x08A0, Q10MaxAnsiEntries),
        (0x08A1, Q10MaxIsoEntries),
        (0x08B0, Q65MaxAnsiEntries),
        (0x08BA, Q11Ultra8KREntries),
        (0x08C0, Q60MaxEntries),
        (0x08C3, Q12MaxAnsiEntries),
        (0x08C4, Q12MaxAnsiEntries),
        (0x08D0, Q13MaxAnsiEntries),
        (0x08D2, Q13MaxJisEntries),
        (0x08E0, Q14MaxAnsiEntries),
        (0x08F0, Q15MaxAnsiEntries),
        (0x0913, Q1V2Jis010AEntries),
        (0x0914, V2UltraIsoEntries),
        (0x0915, V2UltraIsoEntries),
        (0x0935, V3MaxJisEntries),
        (0x0940, Q4AnsiEntries),
        (0x0950, V5MaxAnsiEntries),
        (0x0951, V5MaxAnsiEntries),
        (0x0952, V5MaxAnsiEntries),
        (0x0960, J6FullSize8KEntries),
        (0x0961, J6FullSize8KEntries),
        (0x0962, V6MaxJisEntries),
        (0x0980, V8MaxAnsiEntries),
        (0x09A0, V10MaxAnsiEntries),
        (0x09A1, V10MaxAnsiEntries),
        (0x0A00, K17MaxAnsiRgbEntries),
        (0x0A01, K17MaxAnsiRgbEntries),
        (0x0A06, K0MaxRgbEntries),
        (0x0A07, K17MaxJisRgbEntries),
        (0x0A09, K0MaxRgbEntries),
        (0x0A10, K3Pro0230Entries),
        (0x0A11, K3Pro0230Entries),
        (0x0A12, K1MaxJisRgb0A12Entries),
        (0x0A16, K1MaxJisRgb0A12Entries),
        (0x0A20, K2ProRgbEntries),
        (0x0A21, K2ProRgbEntries),
        (0x0A22, V1BrEntries),
        (0x0A30, K3Pro0230Entries),
        (0x0A31, K3Pro0230Entries),
        (0x0A32, K3MaxJisRgb0A32Entries),
        (0x0A39, K3MaxJisRgb0A32Entries),
        (0x0A3B, K3MaxJisRgb0A32Entries),
        (0x0A3F, K3Pro0230Entries),
        (0x0A40, K4ProAnsiRgbEntries),
        (0x0A41, K4ProAnsiRgbEntries),
        (0x0A42, K4MaxJisRgbEntries),
        (0x0A50, K1ProIsoRgbEntries),
        (0x0A51, K1ProIsoRgbEntries),
        (0x0A52, K10ProJisRgbEntries),
        (0x0A58, K10ProJisRgbEntries),
        (0x0A70, Q4AnsiEntries),
        (0x0A71, Q4AnsiEntries),
        (0x0A76, K6ProRgbEntries),
        (0x0A80, K3Pro0230Entries),
        (0x0A81, K3Pro0230Entries),
        (0x0A90, Q4AnsiEntries),
        (0x0AA0, Q6MaxAnsiEntries),
        (0x0AA1, Q6MaxAnsiEntries),
        (0x0AA2, K10MaxJisRgbEntries),
        (0x0AAC, X3AnsiRgbEntries),
        (0x0AB3, K11MaxAnsiRgbEntries),
        (0x0AB4, K11MaxAnsiRgbEntries),
        (0x0AB5, K11MaxJisRgbEntries),
        (0x0AD0, K3Pro0230Entries),
        (0x0AD1, K3Pro0230Entries),
        (0x0AD2, K13MaxJisRgbEntries),
        (0x0AF0, K15MaxAnsiRgbEntries),
        (0x0AF1, K15MaxIsoRgbEntries),
        (0x0AF2, K15MaxJisRgbEntries),
        (0x0B10, P1HeDayzEntries),
        (0x0B11, P1HeDayzEntries),
        (0x0B12, Q1HeJisEntries),
        (0x0B14, J8He8KIsoEntries),
        (0x0B15, J8He8KIsoEntries),
        (0x0B20, K6ProRgbEntries),
        (0x0B30, Q3HeAnsiEntries),
        (0x0B31, Q3HeAnsiEntries),
        (0x0B32, Q3HeJisEntries),
        (0x0B40, Q4HeAnsiEntries),
        (0x0B50, Q5HeAnsiEntries),
        (0x0B51, Q5HeIsoEntries),
        (0x0B52, Q5HeJisEntries),
        (0x0B60, Q6HeAnsi0B60Entries),
        (0x0B61, Q6HeAnsi0B60Entries),
        (0x0B62, Q6HeJisEntries),
        (0x0B63, Q6HeAnsi0B60Entries),
        (0x0B64, Q6HeAnsi0B60Entries),
        (0x0BC0, Q12HeAnsiEntries),
        (0x0BC1, Q12HeAnsiEntries),
        (0x0C00, V0Ultra8KAnsiEntries),
        (0x0C10, Q1V2Jis010AEntries),
        (0x0C11, Q1V2Jis010AEntries),
        (0x0C12, V1Ultra8KJisEntries),
        (0x0C13, Q1V2Jis010AEntries),
        (0x0C14, Q1V2Jis010AEntries),
        (0x0C32, V3Ultra8KJisEntries),
        (0x0C50, V5MaxAnsiEntries),
        (0x0C51, V5MaxAnsiEntries),
        (0x0C52, V5MaxAnsiEntries),
        (0x0C60, V6Ultra8KAnsiEntries),
        (0x0C61, V6Ultra8KAnsiEntries),
        (0x0C62, V6Ultra8KJisEntries),
        (0x0C63, V6Ultra8KAnsiEntries),
        (0x0CA0, V10MaxAnsiEntries),
        (0x0D10, K3Pro0230Entries),
        (0x0D11, K3Pro0230Entries),
        (0x0D12, K1V6JisRgbEntries),
        (0x0D20, K3Pro0230Entries),
        (0x0D21, K3Pro0230Entries),
        (0x0D22, K3MaxJisRgb0A32Entries),
        (0x0D30, K3Pro0230Entries),
        (0x0D31, K3Pro0230Entries),
        (0x0D32, K3MaxJisRgb0A32Entries),
        (0x0D3B, K3Pro0230Entries),
        (0x0D40, K2ProRgbEntries),
        (0x0D41, K4V3IsoRgbEntries),
        (0x0D50, K5V2AnsiRgbEntries),
        (0x0D51, K5V2AnsiRgbEntries),
        (0x0D52, K5V2JisRgbEntries),
        (0x0D60, K6XUsRgbEntries),
        (0x0D80, K3Pro0230Entries),
        (0x0DA0, X3AnsiRgbEntries),
        (0x0E20, K2HeAnsiRgbEntries),
        (0x0E21, K2HeAnsiRgbEntries),
        (0x0E22, K2HeJisRgbEntries),
        (0x0E23, K2HeBrRgbEntries),
        (0x0E25, K2HeV2SilentAnsiEntries),
        (0x0E26, K2HeV2SilentAnsiEntries),
        (0x0E30, K2HeAnsiRgbEntries),
        (0x0E31, K2HeAnsiRgbEntries),
        (0x0E32, K3HeJisEntries),
        (0x0E40, K4HeAnsiEntries),
        (0x0E41, K4HeAnsiEntries),
        (0x0E42, K3MaxJisRgb0A32Entries),
        (0x0E60, K6ProRgbEntries),
        (0x0E61, K6ProRgbEntries),
        (0x0E80, K8HeAnsiEntries),
        (0x0E81, K8HeAnsiEntries),
        (0x0E82, K8HeJisEntries),
        (0x0EA2, K10HeJisEntries),
        (0x0EA4, Q6HeAnsi0B60Entries),
        (0x0EA5, K10HeAbnt2Entries),
        (0x0EA7, Q6HeAnsi0B60Entries),
        (0x0F10, J2Tkl8KEntries),
        (0x0F11, J2Tkl8KEntries),
        (0x0F30, K3Pro0230Entries),
        (0x0F31, K3Pro0230Entries),
        (0x0F50, V58KAnsi0F50Entries),
        (0x0F51, V58KAnsi0F50Entries),
        (0x0F53, V58KAnsi0F50Entries),
        (0x0F60, V68KAnsiEntries),
        (0x0F61, J6FullSize8KEntries),
        (0x1005, Q19He8KEntries),
        (0x1010, J8He8KAnsiEntries),
        (0x1011, J8He8KIsoEntries),
        (0x1012, J8He8KJisEntries),
        (0x1013, Q1He8KAbnt2Entries),
        (0x1014, K2HeV2SilentAnsiEntries),
        (0x1016, J8He8KAnsiEntries),
        (0x1020, Q2He8KEntries),
        (0x1030, Q3MaxIsoEntries),
        (0x1031, Q3MaxIsoEntries),
        (0x1032, V3BrEntries),
        (0x1050, Q5He8KEntries),
        (0x1060, J15HeRgbEntries),
        (0x1061, J15HeRgbEntries),
        (0x1062, Q6He8KJisEntries),
        (0x10F4, Q16He8KIsoEntries),
        (0x1210, Q1MaxAnsiEntries),
        (0x1211, Q1MaxAnsiEntries),
        (0x1212, Q1Ultra8KJisEntries),
        (0x1213, Q1MaxAnsiEntries),
        (0x1230, K3Pro0230Entries),
        (0x1231, K3Pro0230Entries),
        (0x1232, Q3Ultra8KJisRgbEntries),
        (0x1250, V5MaxAnsiEntries),
        (0x1251, V5MaxAnsiEntries),
        (0x1252, Q5Ultra8KJisEntries),
        (0x1253, V5MaxAnsiEntries),
        (0x1260, Q6Ultra8KAnsiEntries),
        (0x1261, Q6Ultra8KAnsiEntries),
        (0x1262, Q6Ultra8KJisRgbEntries),
        (0x12D0, Q13Ultra8KRgbEntries),
        (0x1362, K6UltraZmkJisEntries),
        (0x13A9, Q6MaxAnsiEntries),
        (0x13AA, Q6MaxAnsiEntries),
        (0x1432, R3JisRgbEntries),
        (0x1450, R5AnsiRgbEntries),
        (0x1460, R6AnsiRgb1460Entries),
        (0x1463, R6AnsiRgb1460Entries),
        (0x1532, C3He8KJisEntries),
        (0x1540, C4He8KAnsi1540Entries),
        (0x1541, C4He8KAnsi1540Entries),
        (0x1610, K3Pro0230Entries),
        (0x1611, K3Pro0230Entries),
        (0x1620, V1BrEntries),
        (0x1621, V1BrEntries),
        (0x1622, K2Ultra8KJisEntries),
        (0x1630, K3Pro0230Entries),
        (0x1631, K3Pro0230Entries),
        (0x1632, J9JisEntries),
        (0x1634, J9JisEntries),
        (0x1640, K4Ultra8KRgbEntries),
        (0x1641, K4Ultra8KRgbEntries),
        (0x1642, K4Ultra8KJisEntries),
        (0x1643, K4Ultra8KRgbEntries),
        (0x1650, K5Ultra8KAnsiEntries),
        (0x1651, K5Ultra8KAnsiEntries),
        (0x1653, K5Ultra8KAbnt2Entries),
        (0x1680, K1ProIsoRgbEntries),
        (0x1681, K8Ultra8KIsoEntries),
        (0x1682, K8Ultra8KJisEntries),
        (0x16A0, Q6MaxAnsiEntries),
        (0x16A1, Q6MaxAnsiEntries),
        (0x16A2, K10Ultra8KJisEntries),
        (0x16A3, K10Ultra8KIsoRgbEntries),
        (0xD014, Q12HeAnsiEntries),
    ];
}
