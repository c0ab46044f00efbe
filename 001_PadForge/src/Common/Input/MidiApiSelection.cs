namespace PadForge.Common.Input;

/// <summary>
/// Which MIDI API the program uses and shows: Windows MIDI Services once its runtime is installed,
/// else the classic API; what the settings card shows while the engine has or has not started
/// one; and when a runtime install may be offered or switched to.
/// </summary>
internal static class MidiApiSelection
{
    /// <summary>The API the engine will pick: MIDI Services with the runtime installed, else the classic API.</summary>
    internal static MidiApiKind PredictForUi(bool runtimeInstalled)
    {
        if (!OperatingSystem.IsWindows())
            return MidiApiKind.None;
        return runtimeInstalled ? MidiApiKind.Services : MidiApiKind.Legacy;
    }

    /// <summary>
    /// What the card shows, and whether the API failed to start: nothing while MIDI is released
    /// for an uninstall; the engine's API once it runs; nothing, with the failure flagged, when
    /// its probe failed; else the predicted API while the engine is still starting it.
    /// </summary>
    internal static (MidiApiKind Kind, bool NotStarted) ForCard(MidiApiKind predicted, MidiApiKind active,
        bool probeFailed, bool suppressedForUninstall)
    {
        if (suppressedForUninstall)
            return (MidiApiKind.None, false);
        if (active != MidiApiKind.None)
            return (active, false);
        if (probeFailed)
            return (MidiApiKind.None, predicted != MidiApiKind.None);
        return (predicted, false);
    }

    /// <summary>Whether the card may offer to install the MIDI Services runtime.</summary>
    internal static bool CanOfferRuntimeInstall(bool runtimeInstalled) =>
        !runtimeInstalled && OperatingSystem.IsWindows();

    /// <summary>
    /// Whether an install whose outcome was unknown has now landed and the engine should switch to
    /// MIDI Services: the runtime is there, the engine is not on it yet, and MIDI is not held for
    /// an uninstall.
    /// </summary>
    internal static bool SwitchAfterPendingInstall(bool pending, bool runtimeInstalled, MidiApiKind engineActive,
        bool heldForUninstall) =>
        pending && runtimeInstalled && engineActive != MidiApiKind.Services && !heldForUninstall;
}
