/*
 * Holds one shift layer's mask, display name, colour and active flag for a header chip, coercing
 * null assignments to defaults so bindings never read null.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace PadForge.ViewModels;

/// <summary>
/// View model for a shift layer indicator chip in the controller panel header.
/// </summary>
public partial class ShiftLayerInfo : ObservableObject
{
    private string _layerMask = "Base";
    private string _layerName = "Base";
    private string _color = "";
    [ObservableProperty] private bool _isActive;

    public string LayerMask
    {
        get => _layerMask;
        set => SetProperty(ref _layerMask, value ?? "Base");
    }

    public string LayerName
    {
        get => _layerName;
        set => SetProperty(ref _layerName, value ?? "");
    }

    public string Color
    {
        get => _color;
        set => SetProperty(ref _color, value ?? "");
    }

    /// <summary>
    /// Case-sensitive match against "Base", the same value null masks are coerced to.
    /// </summary>
    public bool IsBase => string.Equals(_layerMask, "Base", System.StringComparison.Ordinal);
}
