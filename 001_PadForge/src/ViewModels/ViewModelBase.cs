using PadForge.Resources.Strings;

namespace PadForge.ViewModels;

/// <summary>
/// Base class for all ViewModels. Provides INotifyPropertyChanged with
/// typed SetProperty support and a localized Title that re-resolves on culture change.
/// </summary>
public abstract class ViewModelBase : FiniteObservableObject
{
    private string _title = string.Empty;

    protected ViewModelBase()
    {
        // CultureChanged is reached through the type, so it holds each view model from
        // construction on and calls its override on every language switch.
        Strings.CultureChanged += OnCultureChanged;
    }

    /// <summary>Display title of the view model.</summary>
    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    /// <summary>
    /// Override to re-resolve localized strings (column headers, button labels, ComboBox
    /// items) when the user switches language at runtime. Default does nothing.
    /// </summary>
    protected virtual void OnCultureChanged()
    {
    }
}
