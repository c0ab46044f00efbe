using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;

namespace PadForge.ViewModels;

/// <summary>
/// Observable base that refuses non-finite doubles. A NaN or infinite value handed to
/// <see cref="SetProperty(ref double, double, string)"/> leaves the field as it was and raises no
/// change, so a bound slider or text box can never push such a value into a setting.
/// </summary>
public abstract class FiniteObservableObject : ObservableObject
{
    /// <summary>
    /// Sets a double property. A non-finite value is refused: the field keeps its value and
    /// false is returned.
    /// </summary>
    protected bool SetProperty(ref double field, double newValue, [CallerMemberName] string? propertyName = null)
    {
        if (!double.IsFinite(newValue))
            return false;

        return base.SetProperty(ref field, newValue, propertyName);
    }

}
