using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Resources.Strings;

namespace PadForge.Services;

// Switching profiles without the Profiles page: the profile shortcuts (a macro's or the page's)
// and the automatic switch that follows the program in the foreground.
public sealed partial class InputService
{
    private readonly SynchronizationContext? _context = SynchronizationContext.Current;

    /// <summary>
    /// Switches to the profile (null: the default settings), says so on the status line and
    /// marks the settings for saving.
    /// </summary>
    public void SwitchProfile(string? profileId)
    {
        if (profileId == null) RevertToDefault();
        else LoadProfile(profileId);
        _viewModel.StatusText = string.Format(Strings.Instance.Status_ProfileSwitched_Format, _viewModel.Settings.ActiveProfileInfo);
        SettingsService?.MarkDirty();
    }

    // ----- Shortcuts -----

    /// <summary>
    /// Runs a profile shortcut: ToggleWindow and ToggleVCsDisabled call the window's hooks;
    /// Next and Previous step through the default settings and the saved profiles in their
    /// order, wrapping round; Specific switches to <paramref name="profileId"/> (the Default
    /// row's id: the default settings). A switch counts as one by hand and runs on the thread
    /// the service was made on.
    /// </summary>
    internal void RunProfileShortcut(SwitchProfileMode mode, string? profileId)
    {
        switch (mode)
        {
            case SwitchProfileMode.ToggleWindow: ToggleMainWindow?.Invoke(); return;
            case SwitchProfileMode.ToggleVCsDisabled: ToggleVCsDisabled?.Invoke(); return;
        }
        var ids = new List<string?> { null };
        ids.AddRange(SettingsManager.Profiles.Where(p => p != null).Select(p => p.Id));
        int at = Math.Max(0, ids.IndexOf(SettingsManager.ActiveProfileId));
        string? target;
        if (mode == SwitchProfileMode.Next) target = ids[(at + 1) % ids.Count];
        else if (mode == SwitchProfileMode.Previous) target = ids[(at + ids.Count - 1) % ids.Count];
        else if (profileId == ViewModels.ProfileListItem.DefaultProfileId) target = null;
        else if (profileId != null && ids.Contains(profileId)) target = profileId;
        else return;
        if (target == SettingsManager.ActiveProfileId) return;
        OnWindowThread(() =>
        {
            NoteManualProfileSwitch();
            SwitchProfile(target);
        });
    }

    private void OnWindowThread(Action action)
    {
        if (_context != null && SynchronizationContext.Current != _context) _context.Post(_ => action(), null);
        else action();
    }

    private readonly Dictionary<string, bool> _shortcutsHeld = new();

    /// <summary>The settings' shortcut list last read, and those of its texts that parse, with the device each reads.</summary>
    private (string[]? Texts, (string Text, ProfileShortcut Shortcut, string? Device)[] Parsed) _shortcuts = (null, []);

    /// <summary>
    /// After each poll, on the engine's thread: a shortcut of the Profiles page runs when its
    /// input is pressed on its device (on any device when it names none), once per press. The
    /// page replaces the settings' list whole, so a list is parsed once.
    /// </summary>
    private void CheckProfileShortcuts(InputManager engine)
    {
        var texts = SettingsManager.Settings.ProfileShortcuts;
        if (!ReferenceEquals(texts, _shortcuts.Texts))
            _shortcuts = (texts, [.. (texts ?? []).Select(text => (text, ProfileShortcut.Parse(text)))
                .Where(p => p.Item2 != null)
                .Select(p => (p.text, p.Item2!, p.Item2!.Device == Guid.Empty ? null : p.Item2.Device.ToString()))]);
        foreach (var (text, shortcut, device) in _shortcuts.Parsed)
        {
            bool down = engine.InputPressed(shortcut.Input, device);
            bool wasDown = _shortcutsHeld.GetValueOrDefault(text);
            _shortcutsHeld[text] = down;
            if (down && !wasDown) RunProfileShortcut(shortcut.Mode, shortcut.ProfileId);
        }
    }

    // ----- Automatic switching -----

    /// <summary>How long after a switch by hand the automatic switch leaves the profile alone.</summary>
    public static readonly TimeSpan AutoSwitchQuietAfterManual = TimeSpan.FromSeconds(10);

    /// <summary>The full path of the program in the foreground; null when it can't be read.</summary>
    internal Func<string?> ForegroundProgram { get; set; } = ForegroundProgramPath.Read;

    /// <summary>The profile the automatic switch loaded last; null once it left it or another was chosen.</summary>
    private string? _autoLoadedProfileId;

    /// <summary>
    /// While automatic switching is on and no switch was made by hand just before: the profile
    /// whose programs include the foreground program is loaded, and when the foreground program
    /// belongs to no profile, a profile the automatic switch loaded is left for the default
    /// settings. PadForge's own window changes nothing.
    /// </summary>
    public void CheckAutoProfileSwitch()
    {
        if (!_viewModel.Settings.EnableAutoProfileSwitching
            || DateTime.UtcNow - LastManualProfileSwitchUtc < AutoSwitchQuietAfterManual) return;
        string? path = ForegroundProgram();
        if (string.IsNullOrEmpty(path)
            || string.Equals(path, Environment.ProcessPath, StringComparison.OrdinalIgnoreCase)) return;
        if (SettingsManager.ActiveProfileId != _autoLoadedProfileId) _autoLoadedProfileId = null;
        string? target = ProfileForProgram(path)?.Id;
        if (target == null && _autoLoadedProfileId == null) return;
        if (target == SettingsManager.ActiveProfileId) return;
        _autoLoadedProfileId = target;
        ApplyAutoProfileSwitch(target);
    }

    /// <summary>The first saved profile one of whose programs has the program's file name (in any case), or null.</summary>
    internal static ProfileData? ProfileForProgram(string path)
    {
        string name = ExeName(path);
        return SettingsManager.Profiles.FirstOrDefault(p => p != null && (p.ExecutableNames ?? "")
            .Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Any(e => string.Equals(ExeName(e), name, StringComparison.OrdinalIgnoreCase)));
    }
}
