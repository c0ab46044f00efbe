// Stands in for the WPF-UI control library: the rule between sections of the navigation pane.
using System.Windows;
using System.Windows.Controls;

namespace Wpf.Ui.Controls;

/// <summary>A horizontal rule between groups of <see cref="NavigationViewItem"/>s.</summary>
public class NavigationViewItemSeparator : Separator
{
    static NavigationViewItemSeparator()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationViewItemSeparator), new FrameworkPropertyMetadata(typeof(NavigationViewItemSeparator)));
    }
}
