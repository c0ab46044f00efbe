using System;
using System.Windows.Automation.Peers;

namespace PadForge.Controls;

/// <summary>
/// Decorative image withheld from the accessibility tree: screen readers neither
/// announce it nor stop on it. Applies the base Image style on initialization.
/// </summary>
public sealed class DecorativeImage : System.Windows.Controls.Image
{
    protected override void OnInitialized(EventArgs e)
    {
        BaseStyle.Take(this, typeof(System.Windows.Controls.Image));
        base.OnInitialized(e);
    }

    /// <summary>
    /// Replaces the standard Image peer so the image drops out of the control and content views.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer() => new QuietPeer(this);

    // Decorative images leave the tree outright, as QuietNavigationSeparator.
    private sealed class QuietPeer(DecorativeImage owner) : ImageAutomationPeer(owner)
    {
        /// <summary>
        /// Still an ImageAutomationPeer: only these two answers differ from a plain image.
        /// </summary>
        protected override bool IsControlElementCore() => false;

        protected override bool IsContentElementCore() => false;
    }
}
