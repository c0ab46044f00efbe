// Stands in for the WPF-UI control library: the control styles that the application merges.
using System.Windows;

namespace Wpf.Ui.Markup;

/// <summary>
/// The default styles of the controls (Themes/Controls.xaml of this assembly), keyed by control type,
/// so that they can be found from the application resources as well as from the theme.
/// </summary>
public class ControlsDictionary : ResourceDictionary
{
    public ControlsDictionary()
    {
        Source = new Uri("pack://application:,,,/Wpf.Ui;component/Themes/Controls.xaml", UriKind.Absolute);
    }
}
