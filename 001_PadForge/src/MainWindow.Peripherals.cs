using PadForge.Common.Input.Peripherals;
using Wpf.Ui.Controls;

namespace PadForge;

/// <summary>
/// The peripheral lighting backends: started with the window, rescanned when a device arrives or
/// leaves, and stopped at exit so every claimed device gets its lighting back.
/// </summary>
public partial class MainWindow : FluentWindow
{
    private PeripheralExecutor? _peripherals;

    /// <summary>Makes and starts the direct backends (<see cref="DirectBackends.Create"/>) and hands them to the engine, which lists their units as rows.</summary>
    private void StartPeripherals()
    {
        _peripherals = new PeripheralExecutor();
        _peripherals.Start();
        if (_inputService != null) _inputService.Peripherals = _peripherals;
        // The keys learnt on the key-light map and the devices' own lighting kept for their
        // hand-back are saved with the settings.
        LearnedKeyMaps.Changed += (_, _) => _settingsService?.MarkDirty();
        KeyboardProfileBackups.Changed += (_, _) => _settingsService?.MarkDirty();
    }
}
