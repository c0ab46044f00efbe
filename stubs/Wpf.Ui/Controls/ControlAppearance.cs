// Stands in for the WPF-UI control library: how a button is coloured.
namespace Wpf.Ui.Controls;

/// <summary>Colouring of a <see cref="Button"/>.</summary>
public enum ControlAppearance
{
    /// <summary>Control fill with a stroke: the ordinary button.</summary>
    Secondary,

    /// <summary>Filled with the accent colour.</summary>
    Primary,

    /// <summary>No fill and no stroke until the pointer is over it.</summary>
    Transparent,
}
