using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace PadForge.Common;

/// <summary>
/// Puts a window's initial keyboard focus on its first interactive element.
/// </summary>
/// <remarks>
/// Set on a window's root content element. It acts only when the most recent
/// input came from the keyboard, so mouse-only use is left as it is, and it
/// leaves focus alone when something inside the window already holds it.
/// </remarks>
public static class InitialFocus
{
    /// <summary>
    /// Only a true value on a FrameworkElement subscribes to Loaded; false, or any other element
    /// type, does nothing.
    /// </summary>
    public static readonly DependencyProperty FirstProperty = DependencyProperty.RegisterAttached("First", typeof(bool), typeof(InitialFocus), new PropertyMetadata(false, OnFirstChanged));

    public static bool GetFirst(DependencyObject d) => (bool)d.GetValue(FirstProperty);

    public static void SetFirst(DependencyObject d, bool value) => d.SetValue(FirstProperty, value);

    private static void OnFirstChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is FrameworkElement fe && (bool)e.NewValue)
            fe.Loaded += OnLoaded;
    }

    private static void OnLoaded(object sender, RoutedEventArgs e)
    {
        var content = (FrameworkElement)sender;
        // Unsubscribed at once, so focus is moved on the first Loaded only and never again on a
        // later one.
        content.Loaded -= OnLoaded;

        if (!KeyboardPopup.FromKeyboard)
            return;

        // Deferred so the window's content exists and is laid out before
        // focus is moved into it.
        content.Dispatcher.BeginInvoke(DispatcherPriority.Input, () =>
        {
            var window = Window.GetWindow(content);
            if (window is null)
                return;

            // Focus already inside the window was placed there on purpose;
            // leave it where it is.
            if (FocusIsInside(window, Keyboard.FocusedElement))
                return;

            content.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        });
    }

    /// <summary>
    /// Null focus, or focus on the window itself, counts as not inside, so a window focused with
    /// nothing in it still gets its first element focused.
    /// </summary>
    internal static bool FocusIsInside(Window window, IInputElement? focused) =>
        focused is DependencyObject element && element != window && TreeWalk.IsWithin(window, element);
}
