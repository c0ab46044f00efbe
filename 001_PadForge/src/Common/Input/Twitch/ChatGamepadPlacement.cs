using System.Globalization;
using PadForge.Engine.Common;

namespace PadForge.Common.Input.Twitch;

/// <summary>
/// Where the default chat words land on the gamepad: each button, trigger and D-pad direction
/// labelled with the registry button that presses it, or left empty when no word holds it.
/// </summary>
internal static class ChatGamepadPlacement
{
    /// <summary>
    /// These numbers are indices into the buttons array built in For, not registry buttons.
    /// </summary>
    private static readonly (string Word, int Button)[] s_buttons =
    [
        ("a", 0), ("b", 1), ("x", 2), ("y", 3), ("lb", 4), ("rb", 5),
        ("select", 6), ("start", 7), ("ls", 8), ("rs", 9),
    ];

    private static readonly (string Word, int Trigger)[] s_triggers =
    [
        ("lt", 2), ("rt", 5),
    ];

    private static readonly string[] s_dpad = ["up", "down", "left", "right"];

    public static GamepadPlacement For()
    {
        // Slots not listed in the tables above stay null.
        var buttons = new string[22];
        var triggers = new string[6];
        var dpad = new string[s_dpad.Length];
        foreach (var (w, b) in s_buttons)
            buttons[b] = Source(w);
        foreach (var (w, t) in s_triggers)
            triggers[t] = Source(w);
        for (int i = 0; i < s_dpad.Length; i++)
            dpad[i] = Source(s_dpad[i]);
        return new GamepadPlacement(buttons, triggers, false, null, dpad);
    }

    private static string Source(string word)
    {
        int b = ChatCommandRegistry.ButtonFor(word);
        // ButtonFor returns -1 for a word not held, so that slot gets null. Otherwise the label
        // reads like "Button 13".
        return b > 0 ? "Button " + b.ToString(CultureInfo.InvariantCulture) : null;
    }
}
