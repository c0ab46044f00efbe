using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PadForge.Engine.Menus;
using PadForge.Resources.Strings;

namespace PadForge.ViewModels
{
    /// <summary>One value a settable list offers.</summary>
    public sealed class MenuStringOption
    {
        /// <summary>What is stored.</summary>
        public string Value { get; init; } = "";

        /// <summary>What is shown and spoken.</summary>
        public string Label { get; init; } = "";

        public override string ToString() => Label;

        // Compared by value and label, so a freshly built list still matches the selection.
        public override bool Equals(object obj) =>
            obj is MenuStringOption other
            && string.Equals(other.Value, Value, System.StringComparison.Ordinal)
            && string.Equals(other.Label, Label, System.StringComparison.Ordinal);

        /// <summary>
        /// Hashes Value alone, which agrees with Equals: options that are equal share a Value.
        /// </summary>
        public override int GetHashCode() => Value.GetHashCode();
    }

    /// <summary>
    /// One menu slot a keyboard can claim, identified by its pad number.
    /// </summary>
    public readonly record struct KbmSlotChoice(int PadIndex, string Label);

    /// <summary>
    /// One pick in a control's key list, shown under the name of the device it came from.
    /// </summary>
    public sealed class KeyboardChoice
    {
        /// <summary>The binding descriptor. Empty for nothing.</summary>
        public string Key { get; init; } = "";

        /// <summary>What is shown: "W", "Up".</summary>
        public string DisplayName { get; init; } = "";

        /// <summary>The name of the device the key belongs to.</summary>
        public string DeviceLabel { get; init; } = "";

        /// <summary>The input this pick binds.</summary>
        public KeyboardInput Input { get; init; }

        public override string ToString() => DisplayName;
    }

    /// <summary>
    /// One control's row in the keyboard menu editor: which control, and what is bound to it now.
    /// </summary>
    public sealed class KeyboardInputRow : ObservableObject
    {
        private readonly MenuEditorItem _owner;

        public KeyboardInputRow(MenuEditorItem owner, KeyboardControlAction? action, KeyboardLayout layout, string label)
        {
            _owner = owner;
            Action = action;
            Layout = layout;
            Label = label;
        }

        /// <summary>The control, or nothing for the row of the input that opens the menu.</summary>
        public KeyboardControlAction? Action { get; }

        public KeyboardLayout Layout { get; }

        /// <summary>The control name.</summary>
        public string Label { get; }

        /// <summary>Whether this row holds the input that opens the menu.</summary>
        public bool IsOpensWith => Action == null;

        /// <summary>
        /// Whether this control records an axis rather than a button.
        /// </summary>
        public bool RecordsAnAxis
            => Action is { } recorded && KeyboardMenuDefaults.IsPointerAxis(recorded);

        /// <summary>
        /// Whether a recorded reading is one of this control's kind.
        /// </summary>
        internal bool Accepts(string descriptor)
        {
            if (string.IsNullOrWhiteSpace(descriptor)) return false;
            // An axis control accepts only position readings, and the remaining checks do not
            // apply to it.
            if (RecordsAnAxis) return MenuEditorItem.IsPositionDescriptor(descriptor);

            // A reading that presses nothing is not a binding, except on a steering control.
            if (!(Action is { } on && KeyboardMenuDefaults.IsSteer(on))
                && MappingItem.ButtonReadPressesNothing(descriptor))
                return false;
            // The input that opens the menu takes anything; other controls refuse slot events
            // and menu inputs.
            if (IsOpensWith) return true;
            // Ordinal and after leading spaces, so only a reading that begins exactly with "Menu "
            // is refused.
            return !MenuEditorItem.IsSlotEvent(descriptor)
                && !descriptor.TrimStart().StartsWith("Menu ", System.StringComparison.Ordinal);
        }

        // The action is part of it: two rows can show the same binding.
        public string AutomationId => "MenuKeyboard_" + (Action?.ToString() ?? "OpensWith");

        /// <summary>What the keyboard produces: the stored choice, or the default.</summary>
        public KeyboardInput Input => Action is { } action
            ? KeyboardMenuDefaults.Effective(_owner.Entry, Layout, action)
            : KeyboardMenuDefaults.OpenInput(_owner.Entry);

        /// <summary>The system default. Nothing, where there is none.</summary>
        public KeyboardInput Default => Action is { } action
            ? KeyboardMenuDefaults.DefaultInput(Layout, action)
            : KeyboardInput.None;

        /// <summary>
        /// The owner supplies the view on every read; Refresh raises it after the list changes.
        /// </summary>
        public ICollectionView ChoicesView => _owner.KeyboardChoicesView(this);

        /// <summary>
        /// The key of what is bound. Setting it binds the matching choice, keeping the
        /// current threshold.
        /// </summary>
        public string SelectedKey
        {
            get => MenuEditorItem.KeyOf(Input);
            set
            {
                // While the owner is raising the key list, the list control can write back a null
                // or stale key; such writes are ignored here so they never rebind the control.
                if (_owner.RaisingKeyboardChoices || value == null) return;
                // Picking the key already bound does nothing, so no write reaches the owner.
                if (value == MenuEditorItem.KeyOf(Input)) return;
                // Only a key present in the row's own list is bound; an unknown key, or a source
                // that is not a list of KeyboardChoice, leaves the binding unchanged.
                if (ChoicesView.SourceCollection
                    is IEnumerable<KeyboardChoice> choices)
                    foreach (var choice in choices)
                    {
                        if (choice.Key == value)
                        {
                            var picked = choice.Input;
                            // The new key inherits the threshold of the current binding, so
                            // changing the key never resets the slider.
                            picked.Threshold = Input.Threshold;
                            _owner.SetKeyboardInput(this, picked);
                            return;
                        }
                    }
            }
        }

        /// <summary>The recording prompt while recording, otherwise what is bound.</summary>
        public string Subtitle
        {
            get
            {
                if (IsRecording)
                    return RecordsAnAxis
                        ? Strings.Instance.Menu_Keyboard_RecordingAxisPrompt
                        : Strings.Instance.Menu_Keyboard_RecordingPrompt;
                return _owner.KeyboardSubtitle(Input);
            }
        }

        public string ResetTip
            => string.Format(Strings.Instance.Menu_Keyboard_Reset_Format, Label,
                Default.IsEmpty ? Strings.Instance.Menu_NotRecorded
                                : _owner.KeyboardInputText(Default));

        /// <summary>
        /// The owner holds a single recording row, so at most one row reports recording.
        /// </summary>
        public bool IsRecording => _owner.RecordingKeyboardRow == this;
        public string RecordIcon => IsRecording ? MenuEditorItem.StopGlyph : MenuEditorItem.RecordGlyph;
        public string RecordText => IsRecording ? Strings.Instance.Common_Recording : Strings.Instance.Common_Record;

        private RelayCommand _reset;
        /// <summary>
        /// For the opens-with row the default is nothing, so reset clears that binding.
        /// </summary>
        public RelayCommand ResetInputCommand
            => _reset ??= new RelayCommand(() => _owner.SetKeyboardInput(this, Default));

        /// <summary>
        /// Whether the threshold slider is shown: only for a bound input whose reading
        /// takes a threshold, and never for a control that records an axis.
        /// </summary>
        public bool ShowsThreshold
        {
            get
            {
                var input = Input;
                if (input.IsEmpty || RecordsAnAxis) return false;
                // The second input's threshold counts only when the binding has one.
                bool and = input.HasAnd && Thresholds(input.AndDescriptor);
                // On a steering control only the second input's threshold counts.
                if (Action is { } on && KeyboardMenuDefaults.IsSteer(on)) return and;
                return and || Thresholds(input.Descriptor);
            }
        }

        private static bool Thresholds(string descriptor)
        {
            bool neg, onAxis;
            // The prefix is stripped so the threshold test sees the bare reading.
            string bare = PadForge.Engine.Common.Mapping.SourceCoercion.StripLegacyPrefix(
                (descriptor ?? "").Trim(), out neg, out onAxis);
            return MappingItem.ButtonReadThresholds(bare);
        }

        /// <summary>The bound input's threshold, in percent.</summary>
        public int ThresholdPercent
        {
            get => Input.ThresholdPercent;
            set
            {
                // Out-of-range values are pulled into 1..99: 0 becomes 1, 150 becomes 99.
                int clamped = System.Math.Clamp(value, 1, 99);
                var input = Input;
                // With nothing bound there is no threshold to set; an unchanged value skips the
                // write.
                if (input.IsEmpty || input.ThresholdPercent == clamped) return;
                input.Threshold = clamped;
                _owner.SetKeyboardInput(this, input);
            }
        }

        public string ThresholdName => string.Format(Strings.Instance.Menu_Keyboard_Threshold_Name_Format, Label);
        public string ThresholdAutomationId => AutomationId + "_Deadzone";

        private RelayCommand _resetThreshold;

        /// <summary>
        /// Back to halfway.
        /// </summary>
        public RelayCommand ResetThresholdCommand
            => _resetThreshold ??= new RelayCommand(() => ThresholdPercent = 50);

        /// <summary>
        /// Subtitle is raised too, because its text switches between the prompt and the binding.
        /// </summary>
        internal void RaiseRecording()
        {
            OnPropertyChanged(nameof(IsRecording));
            OnPropertyChanged(nameof(RecordIcon));
            OnPropertyChanged(nameof(RecordText));
            OnPropertyChanged(nameof(Subtitle));
        }

        /// <summary>
        /// The view and the selection are raised inside the flag so the selection is read against
        /// the new list, not written back into it; the finally clears the flag even if a handler
        /// throws.
        /// </summary>
        internal void Refresh()
        {
            // The selection is not written back while the key list is being raised.
            _owner.RaisingKeyboardChoices = true;
            try
            {
                OnPropertyChanged(nameof(ChoicesView));
                OnPropertyChanged(nameof(SelectedKey));
            }
            finally { _owner.RaisingKeyboardChoices = false; }
            // These are raised after the flag is cleared, as they do not feed the key list's
            // selection.
            OnPropertyChanged(nameof(Input));
            OnPropertyChanged(nameof(Subtitle));
            OnPropertyChanged(nameof(ResetTip));
            OnPropertyChanged(nameof(ShowsThreshold));
            OnPropertyChanged(nameof(ThresholdPercent));
        }
    }
}
