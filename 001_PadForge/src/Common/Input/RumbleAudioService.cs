using System;

namespace PadForge.Common.Input;

/// <summary>
/// The hand-off between the window and whatever plays the slots' rumble audio: a change to the
/// slots' rumble-audio settings asks for the playback to be brought in line with them.
/// </summary>
public static class RumbleAudioService
{
    /// <summary>Raised when the slots' rumble-audio settings changed and playback should follow them.</summary>
    public static event EventHandler? ReconcileRequested;

    /// <summary>Asks for the rumble-audio playback to be reconciled with the slots' settings.</summary>
    public static void RequestReconcile() => ReconcileRequested?.Invoke(null, EventArgs.Empty);
}
