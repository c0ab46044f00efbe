using System;
using System.Windows.Automation.Peers;
using Wpf.Ui.Controls;

namespace PadForge.Controls;

/// <summary>
/// Icon-font glyph used as decoration: it is kept out of the accessibility tree,
/// so screen readers announce the labelled host control instead of the glyph's
/// codepoint. Applies the base FontIcon style on initialization.
/// </summary>
public sealed class DecorativeFontIcon : FontIcon
{
    protected override void OnInitialized(EventArgs e)
    {
        // The base style is taken before base.OnInitialized runs; keep that order when adding
        // setup here.
        BaseStyle.Take(this, typeof(FontIcon));
        base.OnInitialized(e);
    }

    /// <summary>
    /// Replaces the default FontIcon peer with one that reports itself as neither a control nor
    /// content.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer() => new DecorativeIconPeer(this);
}

/// <summary>Symbol-font twin of <see cref="DecorativeFontIcon"/>.</summary>
public sealed class DecorativeSymbolIcon : SymbolIcon
{
    protected override void OnInitialized(EventArgs e)
    {
        BaseStyle.Take(this, typeof(SymbolIcon));
        base.OnInitialized(e);
    }

    /// <summary>
    /// Shares the same peer, so both icon kinds stay hidden the same way.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer() => new DecorativeIconPeer(this);
}

/// <summary>
/// Element peer that keeps an icon out of the accessibility tree outright:
/// neither a control nor content element.
/// </summary>
internal sealed class DecorativeIconPeer(System.Windows.FrameworkElement owner) : FrameworkElementAutomationPeer(owner)
{
    /// <summary>
    /// With both checks false, UI Automation clients walking the control or content view skip this
    /// element.
    /// </summary>
    protected override bool IsControlElementCore() => false;

    protected override bool IsContentElementCore() => false;

    // The icon exposes no child peers either.
    protected override System.Collections.Generic.List<AutomationPeer>? GetChildrenCore() => null;
}
