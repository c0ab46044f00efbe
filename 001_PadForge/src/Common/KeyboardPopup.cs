using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using UIElement = System.Windows.UIElement;

namespace PadForge.Common;

/// <summary>
/// Makes a popup reachable and closeable without a mouse.
/// </summary>
/// <remarks>
/// Tab and arrow navigation are kept inside the popup's content, Escape closes
/// the popup, and when the popup was opened from the keyboard focus moves into
/// it on open and back to the opener on close.
/// </remarks>
internal static class KeyboardPopup
{
    /// <summary>
    /// Whether the most recent input came from the keyboard.
    /// </summary>
    /// <remarks>
    /// False when no input has been seen yet, so the default is mouse behaviour.
    /// </remarks>
    internal static bool FromKeyboard =>
        InputManager.Current.MostRecentInputDevice is KeyboardDevice;

    /// <summary>
    /// Each call adds new handlers and none are removed, so wiring the same popup twice doubles
    /// them.
    /// </summary>
    internal static void Wire(Popup popup, UIElement opener, FrameworkElement content)
    {
        // Evaluated before the popup opens, so it describes how the opener was
        // reached, not how this popup will be used.
        bool fromKeyboard = FromKeyboard;

        // Confinement always; focus motion only from the keyboard.
        KeyboardNavigation.SetTabNavigation(content, KeyboardNavigationMode.Cycle);
        // Cycle wraps at the ends: Tab or an arrow past the last element returns to the first
        // instead of leaving the content.
        KeyboardNavigation.SetDirectionalNavigation(content, KeyboardNavigationMode.Cycle);

        // Escape closes the popup, handled on the content only.
        content.PreviewKeyDown += (s, e) =>
        {
            if (e.Key == Key.Escape)
            {
                popup.IsOpen = false;
                // Marking it handled ends the tunnelling event and stops the bubbling KeyDown, so
                // nothing else also acts on this Escape.
                e.Handled = true;
            }
        };

        if (!fromKeyboard)
            return;

        // Focus the popup's first element once it has opened.
        popup.Opened += (s, e) => content.Dispatcher.BeginInvoke(DispatcherPriority.Input, () =>
            content.MoveFocus(new TraversalRequest(FocusNavigationDirection.First)));

        popup.Closed += (s, e) =>
        {
            // Nothing to return focus to.
            if (!opener.IsVisible)
                return;
            // Only when focus was in the popup or nowhere; focus that has
            // moved on to something else stays where it is.
            if (Keyboard.FocusedElement is DependencyObject focused && !TreeWalk.IsWithin(content, focused))
                return;
            // Focus fails when the opener is not focusable; then the first focusable element
            // inside it takes focus.
            if (!opener.Focus())
                opener.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        };
    }
}
