using System.Collections.Generic;
using System.Media;

namespace PadForge.Services;

/// <summary>The sounds macros play, per slot, so a slot's sounds can be stopped together.</summary>
internal static class SoundMacroService
{
    private static readonly object s_lock = new();
    private static readonly Dictionary<int, List<SoundPlayer>> s_playing = new();

    /// <summary>Plays a sound file for a slot's macro.</summary>
    internal static void Play(int slot, string path)
    {
        var player = new SoundPlayer(path);
        lock (s_lock)
        {
            if (!s_playing.TryGetValue(slot, out var list)) s_playing[slot] = list = new List<SoundPlayer>();
            list.Add(player);
        }
        player.Play();
    }

    /// <summary>Stops every sound still playing for the slot's macros.</summary>
    internal static void StopSlot(int slot)
    {
        List<SoundPlayer>? list;
        lock (s_lock)
        {
            if (!s_playing.Remove(slot, out list)) return;
        }
        foreach (var player in list)
        {
            player.Stop();
            player.Dispose();
        }
    }
}
