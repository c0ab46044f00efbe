// Stands in for the WPF-UI control library: an entry of the navigation pane.
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Wpf.Ui.Controls;

/// <summary>
/// An entry of a <see cref="NavigationView"/>'s pane: <see cref="Icon"/> in a 40-wide column, then the
/// content. Clicking it selects it in its navigation view; <see cref="IsActive"/> shows it as the
/// current entry. Its template takes the brushes NavigationViewItemBackground(…PointerOver, …Pressed,
/// …Selected, …Disabled) and NavigationViewSelectionIndicatorForeground as dynamic resources, so the
/// item's own resources can override them.
/// </summary>
public class NavigationViewItem : ButtonBase
{
    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
        nameof(Icon), typeof(IconElement), typeof(NavigationViewItem), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
        nameof(IsActive), typeof(bool), typeof(NavigationViewItem), new FrameworkPropertyMetadata(false));

    static NavigationViewItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationViewItem), new FrameworkPropertyMetadata(typeof(NavigationViewItem)));
    }

    public IconElement? Icon
    {
        get => (IconElement?)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    /// <summary>Whether the item is shown as the current entry of the pane.</summary>
    public bool IsActive
    {
        get => (bool)GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }
}
