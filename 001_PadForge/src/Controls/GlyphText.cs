using System;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace PadForge.Controls;

/// <summary>
/// A text block showing an icon-font glyph that is decorative or named by
/// adjacent text. Withdraws from the accessibility tree so screen readers don't
/// read the glyph's codepoint. Applies the base TextBlock style on initialization.
/// </summary>
public sealed class GlyphText : TextBlock
{
    protected override void OnInitialized(EventArgs e)
    {
        BaseStyle.Take(this, typeof(TextBlock));
        base.OnInitialized(e);
    }

    /// <summary>
    /// Without this peer a screen reader would read the glyph character aloud as text.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer() => new QuietPeer(this);

    private sealed class QuietPeer(GlyphText owner) : TextBlockAutomationPeer(owner)
    {
        /// <summary>
        /// Both false: the text block leaves the control and content views but otherwise answers
        /// like a TextBlock.
        /// </summary>
        protected override bool IsControlElementCore() => false;

        protected override bool IsContentElementCore() => false;
    }
}
