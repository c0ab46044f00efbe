// Stands in for the WPF-UI control library: the symbols that the app shows.
namespace Wpf.Ui.Controls;

/// <summary>Named symbols for <see cref="SymbolIcon"/>; the number is the size the symbol is drawn for.</summary>
public enum SymbolRegular
{
    Dismiss16,
    Dismiss24,
}
