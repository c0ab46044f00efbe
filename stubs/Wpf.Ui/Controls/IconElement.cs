// Stands in for the WPF-UI control library: the base of the icon controls.
using System.Windows;
using System.Windows.Controls;

namespace Wpf.Ui.Controls;

/// <summary>
/// Base of the icons: a control that takes no focus and is drawn in its <see cref="Control.Foreground"/>,
/// which it inherits from the control it sits in unless set.
/// </summary>
public abstract class IconElement : Control
{
    static IconElement()
    {
        FocusableProperty.OverrideMetadata(typeof(IconElement), new FrameworkPropertyMetadata(false));
        IsTabStopProperty.OverrideMetadata(typeof(IconElement), new FrameworkPropertyMetadata(false));
    }
}
