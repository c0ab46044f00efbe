// Stands in for the WPF-UI control library: an icon named by a symbol instead of a glyph.
using System.Windows;
using System.Windows.Controls;

namespace Wpf.Ui.Controls;

/// <summary>An icon showing <see cref="Symbol"/>, drawn from the system's symbol font.</summary>
[TemplatePart(Name = GlyphPartName, Type = typeof(TextBlock))]
public class SymbolIcon : IconElement
{
    private const string GlyphPartName = "PART_Glyph";

    public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register(
        nameof(Symbol), typeof(SymbolRegular), typeof(SymbolIcon),
        new FrameworkPropertyMetadata(default(SymbolRegular), (d, _) => ((SymbolIcon)d).UpdateGlyph()));

    private TextBlock? _glyph;

    static SymbolIcon()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SymbolIcon), new FrameworkPropertyMetadata(typeof(SymbolIcon)));
    }

    public SymbolRegular Symbol
    {
        get => (SymbolRegular)GetValue(SymbolProperty);
        set => SetValue(SymbolProperty, value);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _glyph = GetTemplateChild(GlyphPartName) as TextBlock;
        UpdateGlyph();
    }

    private void UpdateGlyph()
    {
        if (_glyph != null)
            _glyph.Text = ToGlyph(Symbol);
    }

    /// <summary>The character of the system symbol font (Segoe Fluent Icons / Segoe MDL2 Assets) for a symbol.</summary>
    internal static string ToGlyph(SymbolRegular symbol) => symbol switch
    {
        SymbolRegular.Dismiss16 or SymbolRegular.Dismiss24 => "\uE711",
        _ => string.Empty,
    };
}
