using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using Nefarius.Utilities.DeviceManagement.PnP;
using PadForge.Engine.Data;
using PadForge.Engine.Touchpads;
using PadForge.Services;
using PadForge.Views;
using Wpf.Ui.Controls;
using Strings = PadForge.Resources.Strings.Strings;

namespace PadForge;

/// <summary>
/// Driver chores at the window's start and on the Devices page: the offer to remove the old
/// virtual-controller drivers, taking a touchpad for PadForge alone, and the keyboard-map start
/// folder.
/// </summary>
public partial class MainWindow : FluentWindow
{
    /// <summary>
    /// When the old virtual-controller drivers (ViGEmBus, vJoy) are still installed, offers to
    /// remove them; PadForge drives its controllers through HIDMaestro. Declining keeps them.
    /// </summary>
    private async void MaybeOfferLegacyDriverCleanup()
    {
        bool hasViGEm = ServiceInstalled("ViGEmBus");
        bool hasExtended = ServiceInstalled("vjoy");
        if (!hasViGEm && !hasExtended) return;

        var names = new List<string>();
        if (hasViGEm) names.Add("ViGEmBus");
        if (hasExtended) names.Add("vJoy");
        var s = Strings.Instance;
        if (!ConfirmDialog.Show(this, s.LegacyCleanup_Title,
                string.Format(s.LegacyCleanup_Prompt_Format, string.Join(", ", names)), s.Common_Uninstall))
            return;

        await RunDriverOperationAsync(s.Status_RemovingLegacyDrivers, () =>
        {
            var cleanupErrors = new List<string>();
            UninstallLegacyDrivers(hasViGEm, hasExtended, cleanupErrors);
            if (cleanupErrors.Count > 0)
                throw new InvalidOperationException(string.Join(Environment.NewLine, cleanupErrors));
        }, RefreshHidHideStatus);
    }

    /// <summary>Whether Windows has a service (a driver's) under this name.</summary>
    private static bool ServiceInstalled(string name)
    {
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + name);
            return key != null;
        }
        catch (Exception ex) when (ex is System.Security.SecurityException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>
    /// The folder the keyboard-map pickers start in when the saved folder no longer resolves:
    /// the program's own folder, where its keyboard maps are kept.
    /// </summary>
    private static string ResolvedFolder() => AppContext.BaseDirectory;

    /// <summary>
    /// Takes the touchpad for PadForge alone (hidden from Windows while PadForge runs) or gives
    /// it back. A take first registers the touchpad's give-back task, which gives it back should
    /// PadForge end without doing so; the take fails when the task does not register. A taken
    /// touchpad stays marked as owing its keep-or-give-back answer, saved at once, until the user
    /// keeps it; a given-back touchpad is restarted so Windows opens it again, and its task is
    /// deleted. False when the take's task or the give-back restart did not answer.
    /// </summary>
    private async Task<bool> SetTouchpadOnlyInPadForgeAsync(UserDevice ud, bool take)
    {
        string? instanceId = await Task.Run(() =>
        {
            try { return PnPDevice.GetInstanceIdFromInterfaceId(ud.DevicePath); }
            catch { return null; }
        });
        void Log(string m) => PadForge.Engine.SdlDiagLog.WriteLine("Touchpad: " + m);
        if (take && (instanceId == null || !await Task.Run(() => GiveBackTask.RegisterTouchpad(instanceId, Log))))
            return false;

        ud.HidHideEnabled = take;
        ud.TouchpadKeepPending = take;
        _settingsService?.Save();
        _inputService?.ApplyDeviceHiding();
        if (take)
            return true;

        if (instanceId == null || !await TouchpadCapture.RestartForWindows(instanceId))
            return false;
        await Task.Run(() => GiveBackTask.Delete(instanceId, Log));
        return true;
    }
}
