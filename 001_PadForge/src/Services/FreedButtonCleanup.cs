using System.Reflection;
using PadForge.Common.Input;
using PadForge.Common.Input.Twitch;
using PadForge.Engine.Common.Mapping;
using PadForge.Engine.Data;
using PadForge.Engine.Menus;
using PadForge.Engine.Mouse;
using PadForge.ViewModels;

namespace PadForge.Services;

/// <summary>
/// A binding must not outlive the control it names. When a device button goes away, rows and gates still
/// naming it keep resolving through their raw descriptor and fire from a button the user no longer has.
/// One sweep frees them: slot mapping sets, user settings, profiles, the pending default snapshot, global
/// macros and the live pad views.
/// </summary>
internal static class FreedButtonCleanup
{
    /// <summary>Twitch chat words pointing at a vanished device button.</summary>
    public static void ForChatWord(int button, IEnumerable<PadViewModel> pads)
        => Clear(ButtonOn(new[] { TwitchChatDevice.Identity }, button), pads);

    /// <summary>Voice phrases — the device-row type and the every-pad controller type alike — on a
    /// vanished device button.</summary>
    public static void ForVoicePhrase(int button, IEnumerable<PadViewModel> pads)
    {
        // Device-row phrases match "Button N" on devices whose type is 31. The every-pad type
        // matches the same button shifted by 200, so button 5 is looked for as "Button 205".
        var onRow = ButtonOn(DevicesOfType(31), button);
        var onPad = ButtonOn(DevicesWhere(d => d.CapType == 21 || d.HasVoicePhrases),
            200 + button);
        // The pulse descriptor is matched on any device, because IsDescriptor ignores the device
        // id.
        var pulse = SourceCoercion.VoicePhraseDescriptorForButton(button);
        Clear((device, d) => onRow(device, d) || onPad(device, d) || IsDescriptor(d, pulse), pads);
    }

    /// <summary>NFC tags on a vanished device button, by their row binding or by the tag's pulse
    /// descriptor.</summary>
    public static void ForNfcTag(int button, IEnumerable<PadViewModel> pads)
    {
        // As with voice phrases, the pulse descriptor matches regardless of which device carries
        // it.
        var onRow = ButtonOn(DevicesOfType(28), button);
        var pulse = SourceCoercion.NfcTagDescriptorForButton(button);
        Clear((device, d) => onRow(device, d) || IsDescriptor(d, pulse), pads);
    }

    /// <summary>Handheld-button slots bound to a vanished device button.</summary>
    public static void ForHandheldButton(int button, IEnumerable<PadViewModel> pads)
        => Clear(ButtonOn(DevicesOfType(32), button), pads);

    /// <summary>Device ids of the roster's devices with the given resolved capability.</summary>
    private static HashSet<Guid> DevicesOfType(int type)
        => DevicesWhere(d => d.CapType == type);

    /// <summary>Device ids of the roster's devices matching a predicate.</summary>
    private static HashSet<Guid> DevicesWhere(Func<UserDevice, bool> test)
    {
        // The roster lock is held only while the ids are copied into a new set, so the predicates
        // built from it never touch the roster again.
        lock (SettingsManager.UserDevices.SyncRoot)
        {
            return SettingsManager.UserDevices.Items
                .Where(d => d is not null && test(d)).Select(d => d.InstanceGuid).ToHashSet();
        }
    }

    /// <summary>Matches a "Button N" descriptor on a device from the given set.</summary>
    private static NamesButton ButtonOn(IEnumerable<Guid> devices, int button)
    {
        // A HashSet is reused as is; any other sequence is copied once, so each match is a set
        // lookup.
        var set = devices as HashSet<Guid> ?? devices.ToHashSet();
        var name = $"Button {button}";
        // A device string that is not a GUID never matches, and that includes an empty one.
        return (device, d) => Guid.TryParse(device, out var guid) && set.Contains(guid) && IsDescriptor(d, name);
    }

    /// <summary>True when the descriptor, with any source prefix stripped, is exactly the given name.</summary>
    private static bool IsDescriptor(string? descriptor, string name)
        => !string.IsNullOrEmpty(descriptor)
           && string.Equals(SettingsService.StripSourcePrefix(descriptor), name, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Frees every binding the predicate names, on every stored and live surface.
    /// </summary>
    internal static void Clear(NamesButton names, IEnumerable<PadViewModel>? pads)
    {
        // Slots whose mapping set changed get their mappings republished to the pad's view model below.
        var stale = new HashSet<int>();
        // The mapping-set index is used as the slot index and later compared with PadIndex, so the
        // two must line up.
        var mappingSets = SettingsManager.SlotMappingSets;
        if (mappingSets is not null)
        {
            for (int i = 0; i < mappingSets.Length; i++)
                if (ClearSet(mappingSets[i], names))
                    stale.Add(i);
        }

        var userSettings = SettingsManager.UserSettings;
        if (userSettings is not null)
        {
            // The roster's SyncRoot stays held while its settings are read and replaced.
            lock (userSettings.SyncRoot)
            {
                foreach (var settings in userSettings.Items)
                {
                    if (settings is null) continue;
                    // WithoutButton returns a rewritten clone, or null when nothing named the
                    // button. Untouched settings are never replaced.
                    var cleaned = WithoutButton(settings.GetPadSetting(), settings.InstanceGuid.ToString(), names);
                    if (cleaned is not null)
                    {
                        settings.SetPadSetting(cleaned);
                        // The stored checksum is taken from the clone after UpdateChecksum, so it
                        // matches the new content.
                        settings.PadSettingChecksum = cleaned.PadSettingChecksum;
                    }
                }
            }
        }

        if (SettingsManager.Profiles is not null)
            foreach (var profile in SettingsManager.Profiles) ClearProfile(profile, names);
        // The pending default snapshot is a profile too, and gets the same sweep.
        ClearProfile(SettingsManager.PendingDefaultSnapshot, names);

        if (SettingsManager.GlobalMacros is not null)
        {
            foreach (var macro in SettingsManager.GlobalMacros)
            {
                if (macro?.TriggerEntries is null) continue;
                // Null and axis entries are kept untested. Only button entries are turned into
                // "Button N" for the match.
                macro.TriggerEntries = macro.TriggerEntries
                    .Where(e => e is null || e.IsAxis
                                || !names(e.DeviceInstanceGuid.ToString(), $"Button {e.ButtonIndex}"))
                    .ToArray();
            }
        }

        // Stored surfaces are already cleared at this point, even when no pads are given.
        if (pads is null) return;
        foreach (var pad in pads)
        {
            if (pad is null) continue;
            ClearPadView(pad, names);
            // Mappings are republished only for slots whose set changed, and not while
            // VmMappingsStale is set.
            if (stale.Contains(pad.PadIndex) && !InputService.VmMappingsStale)
                InputService.RefreshMappingsToViewModel(pad);
        }
    }

    /// <summary>One MappingSet's bindings of a device button — shared sources, shift activators, and Menu
    /// bindings.</summary>
    internal static bool ClearSet(MappingSet? ms, NamesButton names)
    {
        if (ms is null) return false;

        // changed also picks up blanked gates and parameter rows on sources that stay, because
        // ClearSource sets it by ref.
        bool changed = false;
        SettingsService.RemoveSourcesFromSet(ms, s =>
        {
            bool remove = ClearSource(s, names, ref changed);
            changed |= remove;
            return remove;
        });

        if (ms.ShiftActivators is not null)
            foreach (var shift in ms.ShiftActivators)
            {
                if (shift is null) continue;
                // Each shift field is tested against its own device id. Fields are blanked to ""
                // and the activator itself stays.
                if (names(shift.DeviceGuid, shift.Descriptor)) { shift.Descriptor = ""; changed = true; }
                if (names(shift.ChordSecondDeviceGuid, shift.ChordSecondDescriptor))
                { shift.ChordSecondDescriptor = ""; changed = true; }
                if (names(shift.CyclePrevDeviceGuid, shift.CyclePrevDescriptor))
                { shift.CyclePrevDescriptor = ""; changed = true; }
            }

        if (ms.Menus is not null)
            foreach (var menu in ms.Menus)
            {
                if (menu is null) continue;
                // Every menu descriptor is tested against the menu's single device id.
                if (names(menu.DeviceGuid, menu.ClickDescriptor)) { menu.ClickDescriptor = ""; changed = true; }
                if (names(menu.DeviceGuid, menu.CustomXDescriptor)) { menu.CustomXDescriptor = ""; changed = true; }
                if (names(menu.DeviceGuid, menu.CustomYDescriptor)) { menu.CustomYDescriptor = ""; changed = true; }
                if (names(menu.DeviceGuid, menu.HotbarShowDescriptor)) { menu.HotbarShowDescriptor = ""; changed = true; }
                if (names(menu.DeviceGuid, menu.HotbarPreviousDescriptor)) { menu.HotbarPreviousDescriptor = ""; changed = true; }
                if (names(menu.DeviceGuid, menu.HotbarNextDescriptor)) { menu.HotbarNextDescriptor = ""; changed = true; }
                if (names(menu.DeviceGuid, menu.HotbarFireDescriptor)) { menu.HotbarFireDescriptor = ""; changed = true; }
                changed |= ClearKeyboardMenu(menu, names);
            }

        return changed;
    }

    /// <summary>A keyboard menu's OpenInput and per-action keys, on every layout. An input without its own
    /// device falls back to the menu's device.</summary>
    private static bool ClearKeyboardMenu(MenuDefinitionEntry m, NamesButton names)
    {
        string On(string device) => string.IsNullOrEmpty(device) ? m.DeviceGuid : device;
        // An input counts when either its main key or its And key names the button. Clearing it
        // then drops both halves.
        bool Names(KeyboardInput input) => !input.IsEmpty
            && (names(On(input.DeviceGuid), input.Descriptor)
                || (input.HasAnd && names(On(input.AndDeviceGuid), input.AndDescriptor)));

        // Only keyboard menus carry these inputs. Other kinds report no change.
        if (m.Kind != MenuKind.Keyboard) return false;
        bool changed = false;

        if (Names(KeyboardMenuDefaults.OpenInput(m)))
        {
            KeyboardMenuDefaults.SetOpenInput(m, KeyboardInput.None);
            changed = true;
        }

        // Every layout is swept, not just one. The binding each layout resolves to is tested and
        // replaced with None when it names the button.
        foreach (KeyboardLayout layout in Enum.GetValues(typeof(KeyboardLayout)))
            foreach (var action in KeyboardMenuDefaults.Actions(layout))
                if (Names(KeyboardMenuDefaults.Effective(m, layout, action)))
                {
                    KeyboardMenuDefaults.Set(m, layout, action, KeyboardInput.None);
                    changed = true;
                }

        return changed;
    }

    /// <summary>Clears the parts of a shared source that name the button — its engage gate, and for
    /// parameterised or invert-on-hold sources its descriptor and parameter rows. Returns whether the
    /// source itself must leave the MappingSet: a plain source whose descriptor names the button, a
    /// parameterised one whose named up/down rows left both rows empty, or an invert-on-hold one whose
    /// modifier was named.</summary>
    private static bool ClearSource(MappingSource? s, NamesButton names, ref bool changed)
    {
        if (s is null) return false;
        // The engage gate is blanked for every kind of source and always keyed by the source's own
        // device.
        if (names(s.DeviceGuid, s.GateDescriptor)) { s.GateDescriptor = ""; changed = true; }
        bool parameterised = s.Kind is "Incremental" or "Ramped";
        bool invertOnHold = s.Kind == "InvertOnHold";
        // A plain source is never edited. A true result drops it whole.
        if (!parameterised && !invertOnHold)
            return names(s.DeviceGuid, s.Descriptor);

        // The descriptor may carry its own device id, and falls back to the source's device when
        // it has none.
        if (names(s.DescriptorDeviceGuid ?? s.DeviceGuid, s.Descriptor))
        { s.Descriptor = ""; changed = true; }
        bool upNamed = names(SourceKindRuntime.KeyDevice(s.ParamUpDeviceGuid, s), s.ParamUp);
        bool downNamed = names(SourceKindRuntime.KeyDevice(s.ParamDownDeviceGuid, s), s.ParamDown);
        bool modifierNamed = names(SourceKindRuntime.KeyDevice(s.ParamModifierDeviceGuid, s), s.ParamModifier);
        if (upNamed) { s.ParamUp = ""; changed = true; }
        if (downNamed) { s.ParamDown = ""; changed = true; }
        if (modifierNamed) { s.ParamModifier = ""; changed = true; }

        // For example, with up named and down still "X", up is blanked and the source stays. With
        // up named and down already empty, both rows are empty and it is removed. Rows that were
        // empty before the sweep do not remove it.
        if (parameterised)
            return (upNamed || downNamed) && string.IsNullOrEmpty(s.ParamUp) && string.IsNullOrEmpty(s.ParamDown);
        // For invert-on-hold, a named descriptor is only blanked. The source leaves only when its
        // modifier was named.
        return modifierNamed;
    }

    /// <summary>
    /// A pad setting with every string binding naming the gone button blanked, or null when there is
    /// nothing to free.
    /// </summary>
    internal static PadSetting? WithoutButton(PadSetting? ps, string device, NamesButton names)
    {
        if (ps is null) return null;
        // Pending map rows are flushed first so the clone carries them.
        ps.FlushRawMappings();

        // Edits go to a deep clone, so the caller's setting is untouched whenever null is
        // returned.
        var cleaned = ps.CloneDeep();
        bool changed = false;

        // Every public read/write string property is tested against the setting's device, so a
        // newly added string property is swept without changes here.
        foreach (var property in s_padSettingText)
        {
            // A gate that carries its own device id is swept below against that device instead.
            if (NamesItsOwnController(cleaned, property.Name)) continue;
            if (names(device, (string?)property.GetValue(cleaned)))
            {
                property.SetValue(cleaned, "");
                changed = true;
            }
        }

        // Gates keyed by their own device id.
        if (names(cleaned.GyroAimEngageDeviceGuid, cleaned.GyroAimEngageButton))
        { cleaned.GyroAimEngageButton = ""; changed = true; }
        // A gate whose own device id is empty was already tested against the setting's device in
        // the loop above.
        if (names(cleaned.LeftTriggerRouteActivatorDeviceGuid, cleaned.LeftTriggerRouteActivator))
        { cleaned.LeftTriggerRouteActivator = ""; changed = true; }
        if (names(cleaned.RightTriggerRouteActivatorDeviceGuid, cleaned.RightTriggerRouteActivator))
        { cleaned.RightTriggerRouteActivator = ""; changed = true; }
        // Nested gesture settings are not reached by the reflected property pass, so their engage
        // buttons are checked here.
        if (cleaned.MouseGestureSettings is not null)
            foreach (var g in cleaned.MouseGestureSettings)
                if (g?.Settings is not null && names(g.Settings.CustomEngageDeviceGuid, g.Settings.CustomEngageButton))
                { g.Settings.CustomEngageButton = ""; changed = true; }

        // Entry values are tested against the setting's device; entries carry no device of their
        // own.
        changed |= ClearEntries(cleaned.RawMappingEntries, cleaned.SetRawMapping, device, names);
        changed |= ClearEntries(cleaned.MidiMappingEntries, cleaned.SetMidiMapping, device, names);
        changed |= ClearEntries(cleaned.KbmMappingEntries, cleaned.SetKbmMapping, device, names);
        changed |= ClearEntries(cleaned.VrMappingEntries, cleaned.SetVrMapping, device, names);

        if (!changed) return null;
        // All four lists are flushed before UpdateChecksum, so the checksum is computed after the
        // removals are written back.
        cleaned.FlushRawMappings();
        cleaned.FlushMidiMappings();
        cleaned.FlushKbmMappings();
        cleaned.FlushVrMappings();
        cleaned.UpdateChecksum();
        return cleaned;
    }

    /// <summary>True for a string property whose gate carries its own device id — swept against that
    /// device rather than the setting's.</summary>
    private static bool NamesItsOwnController(PadSetting ps, string property) => property switch
    {
        nameof(PadSetting.GyroAimEngageButton) => !string.IsNullOrEmpty(ps.GyroAimEngageDeviceGuid),
        nameof(PadSetting.LeftTriggerRouteActivator) => !string.IsNullOrEmpty(ps.LeftTriggerRouteActivatorDeviceGuid),
        nameof(PadSetting.RightTriggerRouteActivator) => !string.IsNullOrEmpty(ps.RightTriggerRouteActivatorDeviceGuid),
        _ => false,
    };

    /// <summary>One profile snapshot's every binding of a device button — MappingSet bindings, pad
    /// settings, macro triggers and variables, and the audio mirror engage button. Profile pad settings
    /// are checksum-deduped, so each rewritten setting is appended once and its entries repointed.</summary>
    private static void ClearProfile(ProfileData? profile, NamesButton names)
    {
        if (profile is null) return;

        if (profile.SlotMappingSets is not null)
            foreach (var ms in profile.SlotMappingSets)
                ClearSet(ms, names);

        // The original settings stay in PadSettings. Cleaned copies are appended and only the
        // affected entries are repointed.
        if (profile.Entries is not null && profile.PadSettings is not null)
        {
            var changed = new List<PadSetting>();
            foreach (var entry in profile.Entries)
            {
                if (entry is null) continue;
                // An entry whose checksum finds no setting gets null here and is skipped by
                // WithoutButton.
                var setting = profile.PadSettings.FirstOrDefault(p => p is not null
                    && p.PadSettingChecksum == entry.PadSettingChecksum);
                // Each entry is cleaned against its own device id, so two entries sharing one
                // setting can produce different cleaned copies.
                var cleared = WithoutButton(setting, entry.InstanceGuid.ToString(), names);
                if (cleared is null) continue;
                entry.PadSettingChecksum = cleared.PadSettingChecksum;
                // Entries whose cleaned copies share a checksum share one appended setting. Two
                // identical results add one setting, not two.
                if (!changed.Any(p => p.PadSettingChecksum == cleared.PadSettingChecksum))
                    changed.Add(cleared);
            }
            if (changed.Count > 0)
                profile.PadSettings = profile.PadSettings.Concat(changed).ToArray();
        }

        if (profile.Macros is not null)
        {
            foreach (var macro in profile.Macros)
            {
                if (macro is null) continue;
                if (!string.IsNullOrEmpty(macro.TriggerInputs))
                {
                    // Specs are pipe-separated. A spec that fails to parse is kept.
                    var specs = macro.TriggerInputs.Split('|');
                    var kept = specs.Where(spec
                        => MacroItem.TriggerInputEntry.Parse(spec) is not { } e || !EntryNames(e, names)).ToArray();
                    if (kept.Length != specs.Length)
                    {
                        macro.TriggerInputs = string.Join("|", kept);
                        // TriggerRawButtons and TriggerPovs are nulled whenever a spec is removed,
                        // never left beside a shorter TriggerInputs.
                        macro.TriggerRawButtons = null;
                        macro.TriggerPovs = null;
                    }
                }
                if (!string.IsNullOrEmpty(macro.TriggerExpressionVariables))
                {
                    // Named variables become empty strings rather than being removed, so positions
                    // hold: "a|b|c" with b named becomes "a||c".
                    macro.TriggerExpressionVariables = string.Join("|",
                        macro.TriggerExpressionVariables.Split('|').Select(spec =>
                        {
                            var v = new MacroExpressionVariable();
                            if (!string.IsNullOrEmpty(spec)) v.Spec = spec;
                            return VariableNames(v, names) ? "" : spec;
                        }));
                }
            }
        }

        if (profile.DeviceSlotConfigs is not null)
            foreach (var cfg in profile.DeviceSlotConfigs)
                if (cfg is not null && names(cfg.AudioMirrorEngageDeviceGuid, cfg.AudioMirrorEngageButton))
                    cfg.AudioMirrorEngageButton = "";
    }

    /// <summary>One pad's live surfaces — the view model's device-keyed gates, the per-device audio
    /// mirror engage buttons, and macro triggers and variables.</summary>
    private static void ClearPadView(PadViewModel pad, NamesButton names)
    {
        // Live gates are tested only against their own device ids. Unlike WithoutButton, there is
        // no fallback to the pad's device.
        if (names(pad.GyroAimEngageDeviceGuid, pad.GyroAimEngageButton))
            pad.GyroAimEngageButton = "";
        if (names(pad.LeftTriggerRouteActivatorDeviceGuid, pad.LeftTriggerRouteActivator))
            pad.LeftTriggerRouteActivator = "";
        if (names(pad.RightTriggerRouteActivatorDeviceGuid, pad.RightTriggerRouteActivator))
            pad.RightTriggerRouteActivator = "";
        if (names(pad.MouseGestureCustomEngageDeviceGuid, pad.MouseGestureCustomEngageButton))
            pad.MouseGestureCustomEngageButton = "";
        if (pad.PerDeviceSlotConfigs is not null)
            foreach (var cfg in pad.PerDeviceSlotConfigs.Values)
                if (cfg is not null && names(cfg.AudioMirrorEngageDeviceGuid, cfg.AudioMirrorEngageButton))
                    cfg.AudioMirrorEngageButton = "";

        if (pad.Macros is null) return;
        foreach (var macro in pad.Macros)
        {
            if (macro is null) continue;
            var entries = macro.GetTriggerInputEntries();
            var kept = entries.Where(e => e is null || !EntryNames(e, names)).ToList();
            // The setter runs only when an entry was actually removed.
            if (kept.Count != entries.Count) macro.SetTriggerInputEntries(kept);
            if (macro.TriggerExpressionVariables is not null)
                foreach (var v in macro.TriggerExpressionVariables)
                    if (v is not null && VariableNames(v, names)) v.RawButton = -1;
        }
    }

    /// <summary>True when a trigger entry names the vanished button: by raw index when it has one, else
    /// by its persisted descriptor.</summary>
    private static bool EntryNames(MacroItem.TriggerInputEntry e, NamesButton names)
        => (e.RawButton >= 0 && names(e.DeviceGuid.ToString(), $"Button {e.RawButton}"))
           || names(e.DeviceGuid.ToString(), e.SourceDescriptor);

    /// <summary>
    /// Only variables with a raw button index of 0 or more can match.
    /// </summary>
    private static bool VariableNames(MacroExpressionVariable v, NamesButton names)
        => v.RawButton >= 0 && names(v.DeviceGuid.ToString(), $"Button {v.RawButton}");

    /// <summary>
    /// The device's extra-mapping entry lists: an entry naming the button is removed through its setter.
    /// </summary>
    private static bool ClearEntries(RawMappingEntry[]? entries, Action<string, string?> set, string device,
        NamesButton names)
    {
        if (entries is null) return false;
        bool changed = false;
        // A match is removed by setting its key to null, not by editing the array.
        foreach (var entry in entries)
            if (entry is not null && names(device, entry.Value))
            {
                set(entry.Key, null);
                changed = true;
            }
        return changed;
    }

    /// <summary>The PadSetting's public read/write string properties, reflected once.</summary>
    private static readonly PropertyInfo[] s_padSettingText = typeof(PadSetting)
        .GetProperties(BindingFlags.Public | BindingFlags.Instance)
        .Where(p => p.PropertyType == typeof(string) && p.CanRead && p.CanWrite)
        .ToArray();

    /// <summary>Whether a binding on the given device with the given descriptor names the freed button.</summary>
    internal delegate bool NamesButton(string? deviceGuid, string? descriptor);
}
