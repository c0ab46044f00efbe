using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Resources.Strings;

namespace PadForge.Services;

// The Settings page's battery notifications: the slot devices' charge, read as the lighting's
// Battery mode reads it, told through the tray.
public sealed partial class InputService
{
    /// <summary>Shows a notification (title, text) from the tray; the main window sets it.</summary>
    public Action<string, string>? ShowNotification { get; set; }

    /// <summary>How long a notified pad rumbles.</summary>
    private const uint BatteryRumbleMs = 500;

    // Each device's last charge read and when its low notice was last shown (null while it is not low).
    private readonly Dictionary<Guid, (int Percent, DateTime? LowShownUtc)> _batteries = new();

    /// <summary>
    /// While battery notifications are on: a slot device whose charge falls to the threshold is
    /// notified, again each repeat period while it stays there (once with no period), and one whose
    /// charge rises to full when that is asked; each notice rumbles the pad when that is asked.
    /// </summary>
    internal void StepBatteryNotifications(DateTime nowUtc)
    {
        var settings = _viewModel.Settings;
        if (_engine is not { } engine || !settings.BatteryNotifyEnabled) { _batteries.Clear(); return; }
        foreach (var (device, percent) in SlotBatteries(engine))
        {
            bool seen = _batteries.TryGetValue(device.InstanceGuid, out var last);
            DateTime? lowShown = percent <= settings.BatteryNotifyThreshold ? last.LowShownUtc : null;
            if (percent <= settings.BatteryNotifyThreshold && (lowShown is not { } shown
                || settings.BatteryNotifyRepeatMinutes > 0 && nowUtc - shown >= TimeSpan.FromMinutes(settings.BatteryNotifyRepeatMinutes)))
            {
                NotifyBattery(device, percent, low: true);
                lowShown = nowUtc;
            }
            else if (settings.BatteryNotifyFull && percent >= 100 && seen && last.Percent < 100)
                NotifyBattery(device, percent, low: false);
            _batteries[device.InstanceGuid] = (percent, lowShown);
        }
    }

    /// <summary>The Settings page's test: the low notice of the first slot device that reads a charge, else of none at the threshold.</summary>
    public void TestBatteryNotification()
    {
        var (device, percent) = _engine is { } engine ? SlotBatteries(engine).FirstOrDefault() : default;
        NotifyBattery(device, device is null ? _viewModel.Settings.BatteryNotifyThreshold : percent, low: true);
    }

    /// <summary>The devices on created slots whose charge reads, each once.</summary>
    private List<(ISdlInputDevice Device, int Percent)> SlotBatteries(InputManager engine)
    {
        List<UserSetting> settings;
        lock (SettingsManager.UserSettings.SyncRoot)
            settings = SettingsManager.UserSettings.Items.Where(SettingsManager.OnCreatedSlot).ToList();
        var found = new List<(ISdlInputDevice Device, int Percent)>();
        foreach (var u in settings)
            if (engine.Discovery.Find(u.InstanceGuid) is { } device && !found.Any(f => f.Device == device)
                && UserEffectsDispatcher.SlotBatteryPercentProvider?.Invoke(u.MapTo, u.InstanceGuid) is int percent)
                found.Add((device, percent));
        return found;
    }

    private void NotifyBattery(ISdlInputDevice? device, int percent, bool low)
    {
        var s = Strings.Instance;
        ShowNotification?.Invoke(low ? s.Battery_LowTitle : s.Battery_FullTitle, string.Format(CultureInfo.CurrentCulture,
            low ? s.Battery_LowText_Format : s.Battery_FullText_Format, device?.Name ?? s.Common_PadForge, percent));
        if (_viewModel.Settings.BatteryNotifyVibrate)
            device?.SetRumble(ushort.MaxValue, ushort.MaxValue, BatteryRumbleMs);
    }
}
