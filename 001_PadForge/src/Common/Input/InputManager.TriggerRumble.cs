using System;
using System.Collections.Generic;
using PadForge.Engine;
using PadForge.Engine.Data;

namespace PadForge.Common.Input;

// The trigger motors: the game's trigger rumble, trigger routing and the impulse settings.
public sealed partial class InputManager
{
    /// <summary>The trigger motors' levels the game last wrote to each slot's virtual controller.</summary>
    private readonly (ushort Left, ushort Right)[] _gameTriggerRumble = new (ushort, ushort)[SettingsManager.MaxSlots];

    private readonly object _triggerLock = new();
    /// <summary>Per device: whether its left and right trigger routes work, as the last poll found.</summary>
    private readonly Dictionary<Guid, (bool Left, bool Right)> _routesOn = new();
    /// <summary>Per device: the trigger motor levels it was last sent.</summary>
    private readonly Dictionary<Guid, (ushort Left, ushort Right)> _sentTriggers = new();

    /// <summary>Keeps the game's trigger rumble; the motor rumble of the same report, raised next, sends both.</summary>
    private void OnControllerTriggerRumble(HMaestroVirtualController controller, ushort left, ushort right) =>
        _gameTriggerRumble[controller.PadIndex] = (left, right);

    /// <summary>
    /// A trigger route works while its mode is "Duplicate" or "Redirect" and, when it has an
    /// activator and its activator mode is not "AlwaysOn", while the activator is held.
    /// </summary>
    private bool RouteWorks(string? mode, string? activator, string? activatorDevice, string? activatorMode) =>
        mode is "Duplicate" or "Redirect"
        && (string.IsNullOrEmpty(activator) || activatorMode == "AlwaysOn" || InputPressed(activator, activatorDevice));

    /// <summary>Each poll: the slot's rumble goes out again when one of its devices' trigger routes began or stopped working.</summary>
    private void UpdateTriggerRoutes(int slot, List<(ISdlInputDevice Device, PadSetting? Setting)> slotDevices)
    {
        bool changed = false;
        foreach (var (device, s) in slotDevices)
        {
            var on = (RouteWorks(s?.LeftTriggerRouteMode, s?.LeftTriggerRouteActivator, s?.LeftTriggerRouteActivatorDeviceGuid, s?.LeftTriggerRouteActivatorMode),
                RouteWorks(s?.RightTriggerRouteMode, s?.RightTriggerRouteActivator, s?.RightTriggerRouteActivatorDeviceGuid, s?.RightTriggerRouteActivatorMode));
            lock (_triggerLock)
            {
                changed |= _routesOn.GetValueOrDefault(device.InstanceGuid) != on;
                _routesOn[device.InstanceGuid] = on;
            }
        }
        if (changed) SendRumbleToSlot(slot, _slots[slot].RumbleLow, _slots[slot].RumbleHigh);
    }

    /// <summary>
    /// The trigger motors of one of the slot's devices, for the game's motor levels
    /// (<paramref name="low"/>, <paramref name="high"/>): the game's trigger rumble (ImpulseSwapTriggers
    /// "1" swaps it) and, on each side whose route works, its source among the game's motors
    /// (MainLeft, MainRight, MaxOfBoth, SumOfBoth; None gives nothing) times its Scale in percent,
    /// the stronger of the two. A "Redirect" route takes its source's motors off the main motors. The
    /// trigger levels are scaled by ImpulseOverallGain and ImpulseLeftStrength/ImpulseRightStrength
    /// (percent), take the stronger of that and the device's audio trigger rumble, and are sent when they changed. TriggerRumbleFold "1" folds the game's trigger rumble
    /// into the main motors, the stronger on each side.
    /// </summary>
    private void SendTriggerMotors(int slot, ISdlInputDevice device, PadSetting? s, ref ushort low, ref ushort high)
    {
        var (gameLeft, gameRight) = _gameTriggerRumble[slot];
        double left = gameLeft, right = gameRight;
        if (s?.ImpulseSwapTriggers == "1") (left, right) = (right, left);
        (bool Left, bool Right) on;
        lock (_triggerLock) on = _routesOn.GetValueOrDefault(device.InstanceGuid);
        double mainLow = low, mainHigh = high;
        bool clearLow = false, clearHigh = false;
        void Route(bool works, string? mode, string? source, string? scale, ref double motor)
        {
            if (!works) return;
            double v = source switch
            {
                "MainLeft" => mainLow,
                "MainRight" => mainHigh,
                "MaxOfBoth" => Math.Max(mainLow, mainHigh),
                "SumOfBoth" => mainLow + mainHigh,
                _ => 0,
            };
            motor = Math.Max(motor, v * Percent(scale, 100) / 100);
            if (mode != "Redirect") return;
            clearLow |= source is "MainLeft" or "MaxOfBoth" or "SumOfBoth";
            clearHigh |= source is "MainRight" or "MaxOfBoth" or "SumOfBoth";
        }
        Route(on.Left, s?.LeftTriggerRouteMode, s?.LeftTriggerRouteSource, s?.LeftTriggerRouteScale, ref left);
        Route(on.Right, s?.RightTriggerRouteMode, s?.RightTriggerRouteSource, s?.RightTriggerRouteScale, ref right);
        if (clearLow) low = 0;
        if (clearHigh) high = 0;
        if (s?.TriggerRumbleFold == "1")
            (low, high) = (Math.Max(low, gameLeft), Math.Max(high, gameRight));

        double gain = Percent(s?.ImpulseOverallGain, 100) / 100;
        var levels = ((ushort)Math.Clamp(left * gain * Percent(s?.ImpulseLeftStrength, 100) / 100, 0, 65535),
            (ushort)Math.Clamp(right * gain * Percent(s?.ImpulseRightStrength, 100) / 100, 0, 65535));
        levels = WithAudioRumble(device, s?.AudioRumbleLeftTrigger, s?.AudioRumbleRightTrigger, true, levels.Item1, levels.Item2);
        lock (_triggerLock)
        {
            if (_sentTriggers.GetValueOrDefault(device.InstanceGuid) == levels) return;
            _sentTriggers[device.InstanceGuid] = levels;
        }
        (device as SdlDeviceWrapper)?.SetRumbleTriggers(levels.Item1, levels.Item2);
    }
}
