using System;

namespace PadForge.Common.Input;

/// <summary>
/// Notifications of what the program's own virtual keyboards and mice send: each key press
/// and release with the lane that pressed it and its scan key, and each mouse button change,
/// so listeners can tell the program's own output from the user's input.
/// </summary>
internal static class OwnHidOutput
{
    /// <summary>Raised with (lane index, scan key, down) for each key the own output presses or releases.</summary>
    public static event Action<int, int, bool> KeyChanged;

    /// <summary>Raised with (hook button id, down) for each mouse button the own output presses or releases.</summary>
    public static event Action<int, bool> ButtonChanged;

    /// <summary>A key went down; <paramref name="scanKey"/> is -1 for a key without a scan code.</summary>
    public static void NoteKeyDown(int index, int scanKey) => KeyChanged?.Invoke(index, scanKey, true);

    /// <summary>A key went up; <paramref name="index"/> is the lane noted at its key-down.</summary>
    public static void NoteKeyUp(int index, int scanKey) => KeyChanged?.Invoke(index, scanKey, false);

    /// <summary>A mouse button changed: 0 left, 1 middle, 2 right, 3 and 4 the side buttons.</summary>
    public static void NoteButton(int hookId, bool down) => ButtonChanged?.Invoke(hookId, down);
}
