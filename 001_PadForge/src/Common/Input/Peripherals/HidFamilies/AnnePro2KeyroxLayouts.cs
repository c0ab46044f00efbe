/*
 * Holds two fixed per-key LED layouts for two keyboard models. Each entry pairs a key name with an
 * LED index and two numbers that follow the key grid's row and column. Nothing here is computed at
 * runtime.
 */
using static PadForge.Common.Input.Peripherals.LightMap;

namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>Exact per-key matrix layouts published by OpenRGB for these keyboards.</summary>
static class AnnePro2KeyroxLayouts
{
    /// <summary>
    /// Records which revision of the published source the tables below were copied from. Update it
    /// together with the tables.
    /// </summary>
    internal const string OpenRgbCommit = "b9d903b544a40486709c4ca097d0b234b617db9c";

    /// <summary>
    /// There are 61 entries with LED indices 0–60, contiguous and in listing order. Rows run 0–4,
    /// holding 14, 14, 13, 12 and 8 keys. Columns skip values next to wide keys, for example Left
    /// Shift at column 0 and Z at column 2, so column numbers cannot be treated as a count of keys.
    /// </summary>
    internal static readonly AnneKeyroxLed[] AnnePro2 =
    {
        new( "Key: Escape",0,0,0),new("Key: 1",1,0,1),new("Key: 2",2,0,2),new("Key: 3",3,0,3),new("Key: 4",4,0,4),
        new("Key: 5",5,0,5),new("Key: 6",6,0,6),new("Key: 7",7,0,7),new("Key: 8",8,0,8),new("Key: 9",9,0,9),
        new("Key: 0",10,0,10),new("Key: -",11,0,11),new("Key: =",12,0,12),new("Key: Backspace",13,0,13),
        new("Key: Tab",14,1,0),new("Key: Q",15,1,1),new("Key: W",16,1,2),new("Key: E",17,1,3),new("Key: R",18,1,4),
        new("Key: T",19,1,5),new("Key: Y",20,1,6),new("Key: U",21,1,7),new("Key: I",22,1,8),new("Key: O",23,1,9),
        new("Key: P",24,1,10),new("Key: [",25,1,11),new("Key: ]",26,1,12),new("Key: \\ (ANSI)",27,1,13),
        new("Key: Caps Lock",28,2,0),new("Key: A",29,2,1),new("Key: S",30,2,2),new("Key: D",31,2,3),new("Key: F",32,2,4),
        new("Key: G",33,2,5),new("Key: H",34,2,6),new("Key: J",35,2,7),new("Key: K",36,2,8),new("Key: L",37,2,9),
        new("Key: ;",38,2,10),new("Key: '",39,2,11),new("Key: Enter",40,2,12),new("Key: Left Shift",41,3,0),
        new("Key: Z",42,3,2),new("Key: X",43,3,3),new("Key: C",44,3,4),new("Key: V",45,3,5),new("Key: B",46,3,6),
        new("Key: N",47,3,7),new("Key: M",48,3,8),new("Key: ,",49,3,9),new("Key: .",50,3,10),new("Key: /",51,3,11),
        new("Key: Right Shift",52,3,12),new("Key: Left Control",53,4,0),new("Key: Left Windows",54,4,2),
        new("Key: Left Alt",55,4,3),new("Key: Space",56,4,6),new("Key: Right Alt",57,4,9),new("Key: Right Fn",58,4,10),
        new("Key: Menu",59,4,11),new("Key: Right Control",60,4,12)
    };

    /// <summary>
    /// Here the LED indices are neither contiguous nor in listing order. For example, "\\ (ANSI)"
    /// uses 70 while Enter uses 50, and indices 33–36 and 54–57 are not used. Rows run 0–5 and
    /// columns up to 17. Code that reads this table must look up keys by their stored index, not by
    /// position in the array.
    /// </summary>
    internal static readonly AnneKeyroxLed[] KeyroxTkl =
    {
        new( "Key: Escape",0,0,0),new("Key: F1",1,0,2),new("Key: F2",2,0,3),new("Key: F3",3,0,4),new("Key: F4",4,0,5),
        new("Key: F5",5,0,6),new("Key: F6",6,0,7),new("Key: F7",7,0,8),new("Key: F8",8,0,9),new("Key: F9",9,0,11),
        new("Key: F10",10,0,12),new("Key: F11",11,0,13),new("Key: F12",12,0,14),new("Key: Print Screen",13,0,15),
        new("Key: Scroll Lock",14,0,16),new("Key: Pause/Break",15,0,17),new("Key: `",16,1,0),new("Key: 1",17,1,1),
        new("Key: 2",18,1,2),new("Key: 3",19,1,3),new("Key: 4",20,1,4),new("Key: 5",21,1,5),new("Key: 6",22,1,6),
        new("Key: 7",23,1,7),new("Key: 8",24,1,8),new("Key: 9",25,1,9),new("Key: 0",26,1,10),new("Key: -",27,1,11),
        new("Key: =",28,1,12),new("Key: Backspace",29,1,13),new("Key: Insert",30,1,15),new("Key: Home",31,1,16),
        new("Key: Page Up",32,1,17),new("Key: Tab",37,2,0),new("Key: Q",38,2,2),new("Key: W",39,2,3),
        new("Key: E",40,2,4),new("Key: R",41,2,5),new("Key: T",42,2,6),new("Key: Y",43,2,7),new("Key: U",44,2,8),
        new("Key: I",45,2,9),new("Key: O",46,2,10),new("Key: P",47,2,11),new("Key: [",48,2,12),new("Key: ]",49,2,13),
        new("Key: \\ (ANSI)",70,2,14),new("Key: Delete",51,2,15),new("Key: End",52,2,16),new("Key: Page Down",53,2,17),
        new("Key: Caps Lock",58,3,0),new("Key: A",59,3,2),new("Key: S",60,3,3),new("Key: D",61,3,4),new("Key: F",62,3,5),
        new("Key: G",63,3,6),new("Key: H",64,3,7),new("Key: J",65,3,8),new("Key: K",66,3,9),new("Key: L",67,3,10),
        new("Key: ;",68,3,11),new("Key: '",69,3,12),new("Key: Enter",50,3,14),new("Key: Left Shift",75,4,0),
        new("Key: Z",77,4,2),new("Key: X",78,4,3),new("Key: C",79,4,4),new("Key: V",80,4,5),new("Key: B",81,4,6),
        new("Key: N",82,4,7),new("Key: M",83,4,8),new("Key: ,",84,4,9),new("Key: .",85,4,10),new("Key: /",86,4,11),
        new("Key: Right Shift",88,4,13),new("Key: Up Arrow",89,4,16),new("Key: Left Control",94,5,0),
        new("Key: Left Windows",95,5,1),new("Key: Left Alt",96,5,2),new("Key: Space",98,5,6),new("Key: Right Alt",100,5,10),
        new("Key: Right Fn",101,5,11),new("Key: Menu",102,5,13),new("Key: Right Control",103,5,14),
        new("Key: Left Arrow",104,5,15),new("Key: Down Arrow",105,5,16),new("Key: Right Arrow",106,5,17)
    };
}
