using CommunityToolkit.Mvvm.ComponentModel;

namespace PadForge.ViewModels;

/// <summary>One bound value the editor shows for the chosen trigger effect.
/// Reads and writes the action's own list, so the profile saves it.</summary>
public sealed class TriggerEffectParameterValue : ObservableObject
{
    /// <summary>
    /// Only the owner and an index are held. The value itself always lives in the action's list.
    /// </summary>
    private readonly MacroAction _owner;
    private readonly int _index;

    internal TriggerEffectParameterValue(MacroAction owner, int index, TriggerEffectParameter parameter)
    {
        _owner = owner;
        _index = index;
        Parameter = parameter;
    }

    public TriggerEffectParameter Parameter { get; }

    public string Label => Parameter.Label;
    public int Min => Parameter.Min;
    public int Max => Parameter.Max;

    /// <summary>The value, forced into the parameter's range when written.</summary>
    public int Value
    {
        get => _owner.TriggerEffectValue(_index);
        set
        {
            // Clamped before storing. For a Strength of 1..8, writing 12 stores 8. The change is
            // raised even when the stored value is unchanged, so the binding redraws the clamped
            // number.
            _owner.SetTriggerEffectValue(_index, Math.Clamp(value, Parameter.Min, Parameter.Max));
            OnPropertyChanged();
        }
    }

    /// <summary>The strings this answers change when the language does.</summary>
    internal void RaiseLabelChanged() => OnPropertyChanged(nameof(Label));

    /// <summary>A clamp the command made without going through this setter.</summary>
    internal void RaisePropertyChangedForValue() => OnPropertyChanged(nameof(Value));
}
