using System;
using System.Windows.Automation.Peers;
using Wpf.Ui.Controls;

namespace PadForge.Controls;

/// <summary>
/// The navigation pane section rule, kept out of the accessibility tree so
/// screen readers don't announce an unnamed "Separator" between sections.
/// Applies the base NavigationViewItemSeparator style on initialization.
/// </summary>
public sealed class QuietNavigationSeparator : NavigationViewItemSeparator
{
    protected override void OnInitialized(EventArgs e)
    {
        BaseStyle.Take(this, typeof(NavigationViewItemSeparator));
        base.OnInitialized(e);
    }

    /// <summary>
    /// Replaces the default separator peer, which would surface as an unnamed Separator element.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer() => new QuietPeer(this);

    private sealed class QuietPeer(QuietNavigationSeparator owner) : SeparatorAutomationPeer(owner)
    {
        /// <summary>
        /// False for both views removes it from the tree; the other separator peer answers stay
        /// unchanged.
        /// </summary>
        protected override bool IsControlElementCore() => false;

        protected override bool IsContentElementCore() => false;
    }
}
