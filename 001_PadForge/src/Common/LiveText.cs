using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace PadForge.Common;

/// <summary>
/// Announces a label when its text changes.
/// </summary>
/// <remarks>
/// Turned on per <see cref="TextBlock"/>. The line is marked as a polite live
/// region and raises a live-region change whenever its text changes while its
/// window is active and an automation client is listening.
/// </remarks>
public static class LiveText
{
    public static readonly DependencyProperty PoliteProperty = DependencyProperty.RegisterAttached("Polite", typeof(bool), typeof(LiveText), new PropertyMetadata(false, OnPoliteChanged));

    public static bool GetPolite(DependencyObject d) => (bool)d.GetValue(PoliteProperty);

    public static void SetPolite(DependencyObject d, bool value) => d.SetValue(PoliteProperty, value);

    /// <summary>
    /// What <see cref="ShownProperty"/> holds before anything is bound to it.
    /// </summary>
    /// <remarks>
    /// Not null, because null is a value a binding can deliver. Clearing the
    /// binding restores this same sentinel, so an unbind is never announced.
    /// </remarks>
    private static readonly object Unbound = new();

    // Private on purpose: the binding that feeds this is installed and torn down by OnPoliteChanged, so a second binding
    // aimed at it would be silently overwritten. Nothing outside sets it.
    private static readonly DependencyProperty ShownProperty = DependencyProperty.RegisterAttached("Shown", typeof(object), typeof(LiveText), new PropertyMetadata(Unbound, OnShownChanged));

    private static void OnPoliteChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only TextBlocks take part; on anything else the property has no effect.
        if (d is not TextBlock line)
            return;
        if ((bool)e.NewValue)
        {
            AutomationProperties.SetLiveSetting(line, AutomationLiveSetting.Polite);
            // Binding Shown to the line's own Text gives a change callback for every new Text
            // value.
            BindingOperations.SetBinding(line, ShownProperty, new Binding(nameof(TextBlock.Text)) { Source = line, Mode = BindingMode.OneWay });
        }
        else
        {
            BindingOperations.ClearBinding(line, ShownProperty);
            line.ClearValue(AutomationProperties.LiveSettingProperty);
        }
    }

    private static void OnShownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Installing and clearing the binding are not changes of text.
        if (e.OldValue == Unbound || e.NewValue == Unbound || d is not TextBlock line)
            return;
        // Property changes fire only for a different value, so repeating the same text is not
        // announced. Each change queues its own call at Background priority, which reads the text
        // current when it runs.
        line.Dispatcher.BeginInvoke(DispatcherPriority.Background, () => Announce(line));
    }

    /// <summary>
    /// Raises a live-region change on the line, if anyone can hear it.
    /// </summary>
    /// <remarks>
    /// Only for visible, non-empty text in the active window, and only when an
    /// automation client listens for live-region changes.
    /// </remarks>
    internal static void Announce(TextBlock line)
    {
        if (string.IsNullOrEmpty(line.Text) || !line.IsVisible)
            return;

        // Text changing in a window that is not active, or in an element with no window, is never
        // announced.
        if (Window.GetWindow(line) is not { } window || !window.IsActive)
            return;
        if (!AutomationPeer.ListenerExists(AutomationEvents.LiveRegionChanged))
            return;

        UIElementAutomationPeer.CreatePeerForElement(line)?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
    }
}
