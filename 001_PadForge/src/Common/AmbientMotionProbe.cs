using System.ComponentModel;

namespace PadForge.Common;

/// <summary>
/// Reports whether the application is active and whether its window is minimized, so that
/// animations can pause while nothing is shown.
/// </summary>
public sealed class AmbientMotionProbe : INotifyPropertyChanged
{
    public static AmbientMotionProbe Instance { get; } = new();

    /// <summary>Whether nothing can be rendered: the window is minimized or not visible.</summary>
    public static bool ComputeCannotRender(bool minimized, bool visible) => minimized || !visible;

    /// <summary>
    /// Starts true, so animations run until the app is reported inactive.
    /// </summary>
    private bool _isAppActive = true;
    /// <summary>
    /// Raises no PropertyChanged, so readers must fetch the value themselves.
    /// </summary>
    public bool IsWindowMinimized { get; set; }

    public bool IsAppActive
    {
        get => _isAppActive;
        set
        {
            // Setting the same value raises nothing.
            if (_isAppActive == value) return;
            _isAppActive = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAppActive)));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}
