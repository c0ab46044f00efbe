// Stands in for the WPF-UI control library: the handler shape of its control events.
namespace Wpf.Ui;

/// <summary>
/// Handler of an event whose sender is typed, e.g. <c>(NavigationView sender, RoutedEventArgs args)</c>.
/// </summary>
public delegate void TypedEventHandler<in TSender, in TArgs>(TSender sender, TArgs args);
