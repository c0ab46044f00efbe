using System;
using System.Collections.Generic;
using PadForge.Engine;
using PadForge.ViewModels;

namespace PadForge.Common.Input;

// The Bluetooth DualShock 4s' audio sessions.
public sealed partial class InputManager
{
    private readonly Dictionary<Guid, (Ds4AudioSession Session, AudioOutputPath Path, int Volume)> _ds4Audio = new();

    /// <summary>Opens the HID channel of a pad's audio; by default the device interface itself.</summary>
    internal Func<string, IHidReportChannel?> OpenDs4Audio { get; set; } = path =>
    {
        try { return HidReportChannel.Open(path); }
        catch (Exception) { return null; }
    };

    /// <summary>Raised on a session's thread with a DualShock 4 row and its microphone's 48 kHz mono PCM.</summary>
    internal event Action<Guid, short[]>? Ds4MicAudio;

    /// <summary>
    /// Each Bluetooth DualShock 4 row mapped to a created slot whose settings
    /// (the settings' DeviceSlotConfigs) name it gets an audio session with their
    /// output path and headphone volume, made again when they change; the session of a row gone or
    /// no longer set is closed.
    /// </summary>
    internal void SweepDs4Audio()
    {
        var wanted = new Dictionary<Guid, (AudioOutputPath, int)>();
        var configs = SettingsManager.Settings?.DeviceSlotConfigs;
        if (configs != null)
            foreach (var device in _discovery.Devices)
            {
                if (device is not SdlDeviceWrapper sdl || sdl.VendorId != 0x054C || sdl.ProductId is not (0x05C4 or 0x09CC)
                    || !PlayStationEffectWriter.IsBluetoothPath(sdl.DevicePath))
                    continue;
                foreach (var (slotDevice, _) in SlotDevicesOf(sdl.InstanceGuid))
                    if (Array.Find(configs, c => c != null && c.SlotIndex == slotDevice && c.DeviceGuid == sdl.InstanceGuid) is { } cfg)
                    {
                        wanted[sdl.InstanceGuid] = (cfg.AudioOutputPath, cfg.HeadphoneVolume);
                        break;
                    }
            }
        foreach (var (guid, open) in new List<KeyValuePair<Guid, (Ds4AudioSession Session, AudioOutputPath Path, int Volume)>>(_ds4Audio))
            if (!wanted.TryGetValue(guid, out var w) || w != (open.Path, open.Volume))
            {
                _ds4Audio.Remove(guid);
                open.Session.Dispose();
            }
        foreach (var (guid, (path, volume)) in wanted)
        {
            if (_ds4Audio.ContainsKey(guid) || _discovery.Find(guid) is not { } device || OpenDs4Audio(device.DevicePath) is not { } channel)
                continue;
            var session = new Ds4AudioSession(channel, path, volume, pcm => Ds4MicAudio?.Invoke(guid, pcm.ToArray()));
            _ds4Audio[guid] = (session, path, volume);
            session.Start();
        }
    }

    /// <summary>The created slots a device is mapped to.</summary>
    private List<(int Slot, Guid Device)> SlotDevicesOf(Guid device)
    {
        var slots = new List<(int, Guid)>();
        lock (SettingsManager.UserSettings.SyncRoot)
            foreach (var us in SettingsManager.UserSettings.Items)
                if (SettingsManager.OnCreatedSlot(us) && us.InstanceGuid == device)
                    slots.Add((us.MapTo, device));
        return slots;
    }

    private void CloseDs4Audio()
    {
        foreach (var open in _ds4Audio.Values) open.Session.Dispose();
        _ds4Audio.Clear();
    }
}
