using System;
using System.Windows;

namespace PadForge.Controls;

/// <summary>
/// Lets a control subclass wear the style of the control it derives from. WPF looks up a
/// control's implicit style by its own type, so a subclass such as <see cref="SegmentButton"/>
/// would otherwise find none and render unstyled.
/// </summary>
internal static class BaseStyle
{
    /// <summary>
    /// Points <paramref name="element"/>'s Style at the implicit style keyed by
    /// <paramref name="baseType"/>, unless a style was set on the element itself. The reference is
    /// dynamic, so a theme switch that replaces the base style restyles the element too.
    /// </summary>
    internal static void Take(FrameworkElement element, Type baseType)
    {
        if (element.ReadLocalValue(FrameworkElement.StyleProperty) != DependencyProperty.UnsetValue) return;
        element.SetResourceReference(FrameworkElement.StyleProperty, baseType);
    }
}
