using System;
using System.Collections.Generic;
using PadForge.Engine;
using PadForge.Engine.Data;

namespace PadForge.Common.Input;

// Audio rumble: the motors and the trigger motors of a slot's devices rumble with the bass the
// computer plays (AudioBassDetector).
public sealed partial class InputManager
{
    /// <summary>The audio rumble sensitivity when the setting names none, the audio lightbar's own.</summary>
    public const double DefaultAudioRumbleSensitivity = 4;

    /// <summary>Per device: the audio rumble levels of its motors and its trigger motors, as the last poll found.</summary>
    private readonly Dictionary<Guid, (ushort Motors, ushort Triggers)> _audioRumble = new();

    /// <summary>Whether some device of a created slot has audio rumble or audio trigger rumble on, as the last poll found.</summary>
    public bool AudioRumbleWanted { get; private set; }

    /// <summary>Raised when <see cref="AudioRumbleWanted"/> changed: the bass detector starts or stops with it.</summary>
    public event Action? AudioRumbleWantedChanged;

    /// <summary>
    /// An audio rumble level: while <paramref name="enabled"/> is on, the bass heard below the
    /// cutoff (in Hz; <see cref="AudioBassDetector.CutoffHz"/> when unset) times the sensitivity
    /// (<see cref="DefaultAudioRumbleSensitivity"/> when unset), as a motor level.
    /// </summary>
    private static ushort AudioRumbleLevel(string? enabled, string? sensitivity, string? cutoffHz)
    {
        if (!On(enabled)) return 0;
        double cutoff = Percent(cutoffHz, 0) is > 0 and var hz ? hz : AudioBassDetector.CutoffHz;
        return (ushort)Math.Clamp(AudioBassDetector.LevelAt(cutoff) * Percent(sensitivity, DefaultAudioRumbleSensitivity) * 65535, 0, 65535);
    }

    /// <summary>
    /// Each poll: each device's audio rumble levels (AudioRumbleEnabled, AudioRumbleSensitivity,
    /// AudioRumbleCutoffHz; the trigger motors' AudioRumbleTriggers*); the slot's rumble goes out
    /// again when one of them changed. Returns whether one of the devices has audio rumble on.
    /// </summary>
    private bool UpdateAudioRumble(int slot, List<(ISdlInputDevice Device, PadSetting? Setting)> slotDevices)
    {
        bool changed = false, wanted = false;
        foreach (var (device, s) in slotDevices)
        {
            wanted |= On(s?.AudioRumbleEnabled) || On(s?.AudioRumbleTriggersEnabled);
            var levels = (AudioRumbleLevel(s?.AudioRumbleEnabled, s?.AudioRumbleSensitivity, s?.AudioRumbleCutoffHz),
                AudioRumbleLevel(s?.AudioRumbleTriggersEnabled, s?.AudioRumbleTriggersSensitivity, s?.AudioRumbleTriggersCutoffHz));
            lock (_triggerLock)
            {
                changed |= _audioRumble.GetValueOrDefault(device.InstanceGuid) != levels;
                _audioRumble[device.InstanceGuid] = levels;
            }
        }
        if (changed) SendRumbleToSlot(slot, _slots[slot].RumbleLow, _slots[slot].RumbleHigh);
        return wanted;
    }

    /// <summary>
    /// The audio rumble laid over what a device's motors get: each motor its setting chooses
    /// (AudioRumbleLeftMotor, AudioRumbleRightMotor; for the trigger motors AudioRumbleLeftTrigger,
    /// AudioRumbleRightTrigger) takes the stronger of its level and the audio level.
    /// </summary>
    private (ushort Left, ushort Right) WithAudioRumble(ISdlInputDevice device, string? leftChosen, string? rightChosen, bool triggers, ushort left, ushort right)
    {
        ushort audio;
        lock (_triggerLock)
        {
            var levels = _audioRumble.GetValueOrDefault(device.InstanceGuid);
            audio = triggers ? levels.Triggers : levels.Motors;
        }
        return (On(leftChosen) ? Math.Max(left, audio) : left, On(rightChosen) ? Math.Max(right, audio) : right);
    }
}
