using CommunityToolkit.Mvvm.ComponentModel;
namespace PadForge.ViewModels;

/// <summary>A gamepad button or DPad direction appearing as a checkbox in the macro panel.</summary>
public class GamepadButtonOption : ObservableObject
{
    private readonly MacroAction _parent;
    private string _label;

    /// <summary>The display label for this button or direction. Settable so the panel can refresh it.</summary>
    public string Label
    {
        get => _label;
        internal set => SetProperty(ref _label, value);
    }

    /// <summary>The virtual Xbox button flag value (bitmask). <c>0</c> for custom options.</summary>
    public ushort Flag { get; }

    /// <summary>The index into the macro's custom buttons for custom options, or <c>-1</c>.</summary>
    public int CustomIndex { get; }

    /// <summary>
    /// Whether this button or direction is currently checked in the macro action.
    /// </summary>
    public bool IsChecked
    {
        // A custom option reads the parent's custom-button state. A flag option tests its bit in
        // ButtonFlags.
        get => CustomIndex < 0
            ? (_parent.ButtonFlags & Flag) != 0
            : _parent.IsCustomButtonPressed(CustomIndex);
        set
        {
            if (CustomIndex >= 0)
                _parent.SetCustomButton(CustomIndex, value);
            else
            {
                if (value)
                    _parent.ButtonFlags |= Flag;
                else
                    _parent.ButtonFlags &= (ushort)~Flag;
            }

            // The state lives on the parent, not in a field here, so the change is raised on every
            // set.
            OnPropertyChanged(nameof(IsChecked));
        }
    }

    /// <summary>Creates a standard gamepad button option mapped to a bit flag.</summary>
    public GamepadButtonOption(MacroAction parent, string label, ushort flag)
    {
        _parent = parent;
        _label = label;
        Flag = flag;
        CustomIndex = -1;
    }

    /// <summary>Creates a custom checkbox backed by an index into the macro's custom buttons.</summary>
    public GamepadButtonOption(MacroAction parent, string label, int customIndex)
    {
        _parent = parent;
        _label = label;
        // Flag stays 0 because a custom option never reads or writes ButtonFlags.
        Flag = 0;
        CustomIndex = customIndex;
    }

    /// <summary>Notifies the UI that <see cref="IsChecked"/> changed outside the setter (reset).</summary>
    public void Refresh() => OnPropertyChanged(nameof(IsChecked));
}
