using System.Collections.Generic;
using System.Collections.ObjectModel;
using PadForge.Common.Input;
using PadForge.Common.Input.WinUsbKeyboards;

namespace PadForge.ViewModels;

// The settings the main window keeps up to date and reads back: the MIDI API in use, the
// keyboards and mice handed over to the USB driver, and the serial-port controllers.
public partial class SettingsViewModel
{
    private MidiApiKind _activeMidiApi;

    /// <summary>The MIDI API the program talks to now, as the last probe found it.</summary>
    internal MidiApiKind ActiveMidiApi
    {
        get => _activeMidiApi;
        set => SetProperty(ref _activeMidiApi, value);
    }

    /// <summary>The keyboards and mice handed over to the USB driver, one entry a device node.</summary>
    public List<KeyboardTakeoverEntry> KeyboardTakeovers { get; } = new();

    /// <summary>The serial-port controllers the user added, opened as pads.</summary>
    public ObservableCollection<SerialControllerEntry> SerialControllers { get; } = new();

    /// <summary>Raised when the serial-port controller list was edited.</summary>
    public event EventHandler? SerialControllersChanged;

    /// <summary>Tells the main window the serial-port controller list was edited.</summary>
    public void RaiseSerialControllersChanged() => SerialControllersChanged?.Invoke(this, EventArgs.Empty);
}
