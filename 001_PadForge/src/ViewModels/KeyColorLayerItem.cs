using CommunityToolkit.Mvvm.ComponentModel;

namespace PadForge.ViewModels;

/// <summary>
/// One row in the per-key color layer list. A base entry (LayerMask "Base")
/// represents the whole-key color; every other row is a modifier-chord layer.
/// </summary>
public sealed class KeyColorLayerItem : ObservableObject
{
    public string LayerMask { get; init; }
    public string LayerName { get; init; }
    public string Color { get; init; }
    /// <summary>
    /// Only the exact, case-sensitive string "Base" marks the base row; any other mask counts as a
    /// chord layer.
    /// </summary>
    public bool IsBase => LayerMask == "Base";

    private bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }
}
