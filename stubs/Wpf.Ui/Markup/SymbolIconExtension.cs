// Stands in for the WPF-UI control library: the {ui:SymbolIcon Name} markup extension.
using System.Windows.Markup;
using Wpf.Ui.Controls;

namespace Wpf.Ui.Markup;

/// <summary>Makes a new <see cref="SymbolIcon"/> showing the given symbol, e.g. <c>Icon="{ui:SymbolIcon Dismiss24}"</c>.</summary>
[MarkupExtensionReturnType(typeof(SymbolIcon))]
public class SymbolIconExtension : MarkupExtension
{
    public SymbolIconExtension()
    {
    }

    public SymbolIconExtension(SymbolRegular symbol)
    {
        Symbol = symbol;
    }

    [ConstructorArgument("symbol")]
    public SymbolRegular Symbol { get; set; }

    // Each use gets its own icon: an element can sit in one place of the visual tree only.
    public override object ProvideValue(IServiceProvider serviceProvider) => new SymbolIcon { Symbol = Symbol };
}
