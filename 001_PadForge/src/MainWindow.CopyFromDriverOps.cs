using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using Wpf.Ui.Appearance;
using Strings = PadForge.Resources.Strings.Strings;
using Wpf.Ui.Controls;
using Button = Wpf.Ui.Controls.Button;
using Window = System.Windows.Window;
using MenuItem = Wpf.Ui.Controls.MenuItem;
using PadForge.Common;
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Services;
using PadForge.ViewModels;
using PadForge.Views;
using PadForge.Views.Editors;
using PadForge.Resources;
using Microsoft.Win32;
using HIDMaestro;

namespace PadForge;

public partial class MainWindow : FluentWindow
{
    /// <summary>
    /// Display label for a virtual controller type. Unknown types fall back
    /// to the enum's own name.
    /// </summary>
    private static string ControllerTypeDisplayName(VirtualControllerType t) => t switch
    {
        VirtualControllerType.Xbox => Strings.Instance.ControllerType_Xbox,
        VirtualControllerType.PlayStation => Strings.Instance.ControllerType_PlayStation,
        VirtualControllerType.Nintendo => Strings.Instance.ControllerType_Nintendo,
        VirtualControllerType.Extended => Strings.Instance.ControllerType_Extended,
        VirtualControllerType.KeyboardMouse => Strings.Instance.ControllerType_KeyboardMouse,
        VirtualControllerType.MIDI => Strings.Instance.ControllerType_MIDI,
        VirtualControllerType.VR => Strings.Instance.ControllerType_VR,
        _ => t.ToString()
    };

    /// <summary>
    /// Applies a Macros clipboard payload (as produced by <see cref="SettingsService.TryParseMacroClipboard"/>)
    /// onto <paramref name="padVm"/>'s macro list. Clears first; the caller is
    /// responsible for validating clipboard text before calling.
    /// </summary>
    internal static void ApplySlotMacrosFromClipboard(PadViewModel padVm, string json)
    {
        if (padVm == null || string.IsNullOrEmpty(json)) return;
        var envelope = SettingsService.TryParseMacroClipboard(json);
        // Parsing happens before the Clear, so an unparseable payload leaves the existing macros
        // untouched.
        if (envelope == null) return;

        // Stop any sounds still playing for the old macros before the list
        // is replaced.
        SoundMacroService.StopSlot(padVm.PadIndex);

        // Unlike Copy From, this replaces the list. PairIds are kept as parsed because no local
        // macro remains to collide with them.
        padVm.Macros.Clear();
        foreach (var data in envelope.Macros)
        {
            // Null entries in the payload are skipped instead of failing the paste.
            if (data == null) continue;
            var m = SettingsService.LoadMacroFromData(
                data, padVm.OutputType, padVm.ExtendedConfig?.ButtonCount, padVm.ProfileId);
            m.PadIndex = padVm.PadIndex;
            // A macro gated on a layer the destination doesn't declare would
            // be unreachable; clear the gate.
            if (!DestinationDeclaresLayer(padVm, m.LayerMask))
                m.LayerMask = "";
            padVm.Macros.Add(m);
        }
        // Selects the last pasted macro. A payload with no macros leaves the list empty and
        // nothing selected.
        padVm.SelectedMacro = padVm.Macros.Count > 0 ? padVm.Macros[^1] : null;
    }

    /// <summary>
    /// Context-menu <c>Copy From…</c> for macros.
    /// Pulls the chosen source slot's macros into the selected pad's macro
    /// list, APPENDING after its existing macros. Source macros are rebuilt
    /// for the destination pad and their PairId is remapped to a fresh
    /// non-colliding range.
    /// </summary>
    private void OnCopyMacroFrom(PadViewModel padVm)
    {
        var entries = new List<CopyFromDialog.DeviceEntry>();
        for (int i = 0; i < _viewModel.Pads.Count; i++)
        {
            // Only other slots that hold at least one macro are offered.
            if (i == padVm.PadIndex) continue;
            var p = _viewModel.Pads[i];
            if (p.Macros.Count == 0) continue;
            // Uses the selected device, else the first mapped one. With neither, the GUID is Empty
            // and the slot label is blank.
            var guid = (p.SelectedMappedDevice ?? p.MappedDevices.FirstOrDefault())
                       ?.InstanceGuid ?? System.Guid.Empty;
            entries.Add(new CopyFromDialog.DeviceEntry
            {
                Name = FormatVcSlotName(i, p.OutputType),
                SlotLabel = guid != System.Guid.Empty ? guid.ToString("D") : string.Empty,
                LayoutLabel = string.Empty,
                InstanceGuid = guid,
                SourceSlot = i,
            });
        }

        if (entries.Count == 0)
        {
            _viewModel.SetStatus(Strings.Instance.Status_MacroNoSource, isError: true);
            return;
        }

        var dlg = new CopyFromDialog(entries) { Owner = this };
        if (dlg.ShowDialog() != true || dlg.SelectedEntry == null) return;

        var chosen = dlg.SelectedEntry;
        // The chosen index is range-checked again. An out-of-range index ends the copy without
        // changes.
        var sourceVm = chosen.SourceSlot is >= 0 && chosen.SourceSlot < _viewModel.Pads.Count
            ? _viewModel.Pads[chosen.SourceSlot] : null;
        if (sourceVm == null) return;

        // Offset source PairIds past this pad's existing ones so a copied
        // paired macro doesn't collide with a local one.
        int baseId = 0;
        foreach (var om in padVm.Macros)
            if (om != null && om.PairId > baseId) baseId = om.PairId;
        // Start above the highest local PairId so remapped ids can't collide. Example: local
        // PairIds 0, 3 and 5 give a base of 5; source PairIds 2, 2 and 7 become 6, 6 and 7, so
        // both halves of a pair still share one id.
        var idMap = new Dictionary<int, int>();   // src PairId → new PairId

        // Rebuild each macro through its data form for the destination pad,
        // the same way the clipboard paste does.
        MacroItem? lastAdded = null;
        // Enumerates a snapshot of the source list, not the live collection.
        foreach (var src in sourceVm.Macros.ToList())
        {
            var data = SettingsService.BuildMacroDataForMacro(src, padVm.PadIndex);
            var m = SettingsService.LoadMacroFromData(
                data, padVm.OutputType, padVm.ExtendedConfig?.ButtonCount, padVm.ProfileId);
            m.PadIndex = padVm.PadIndex;

            // A PairId of 0 is never remapped.
            if (m.PairId != 0)
            {
                if (!idMap.TryGetValue(m.PairId, out int newId))
                    idMap[m.PairId] = newId = ++baseId;
                m.PairId = newId;
            }

            // Same layer guard as the clipboard paste path.
            if (!DestinationDeclaresLayer(padVm, m.LayerMask))
                m.LayerMask = "";

            padVm.Macros.Add(m);
            lastAdded = m;
        }

        // The selection only moves when at least one macro was copied.
        if (lastAdded != null) padVm.SelectedMacro = lastAdded;
        _settingsService!.MarkDirty();
        _viewModel.StatusText = Strings.Instance.Status_MacroCopiedFrom;
    }

    private void OnCopyFrom(PadViewModel padVm)
    {
        // Save current editor state to CurrentSetting so it appears in the list.
        _inputService!.FlushAllPadViewModels();

        var entries = new List<CopyFromDialog.DeviceEntry>();
        var entriesBySlot = new Dictionary<int, Guid>();
        void AddEntry(List<CopyFromDialog.DeviceEntry> list, UserSetting us, PadSetting ps)
        {
            // The entry reports the class of the slot the row is mapped to;
            // unmapped rows default to Xbox.
            var outputType = VirtualControllerType.Xbox;
            bool isExtended = false;
            // A MapTo past the end of the pad list keeps the Xbox default but is still named as a
            // slot below.
            if (us.MapTo >= 0 && us.MapTo < _viewModel.Pads.Count)
            {
                outputType = _viewModel.Pads[us.MapTo].OutputType;
                // Nintendo counts as an extended layout, matching targetIsExtendedForClass below.
                isExtended = outputType == VirtualControllerType.Extended
                          || outputType == VirtualControllerType.Nintendo;
            }

            string slotName;
            if (us.MapTo >= 0)
            {
                slotName = FormatVcSlotName(us.MapTo, outputType);
            }
            else
            {
                // Plain rows are named by instance name, then product name, then the GUID text.
                // Each fallback is used only when the previous one is null or empty.
                var uDevice = SettingsManager.FindDeviceByInstanceGuid(us.InstanceGuid);
                slotName = uDevice?.InstanceName;
                if (string.IsNullOrEmpty(slotName)) slotName = uDevice?.ProductName;
                if (string.IsNullOrEmpty(slotName)) slotName = us.InstanceGuid.ToString();
            }
            list.Add(new CopyFromDialog.DeviceEntry
            {
                Name = slotName,
                SlotLabel = us.InstanceGuid != Guid.Empty
                    ? us.InstanceGuid.ToString("D")
                    : string.Empty,
                LayoutLabel = string.Empty,
                InstanceGuid = us.InstanceGuid,
                PadSetting = ps,
                OutputType = outputType,
                IsExtended = isExtended,
                SourceSlot = us.MapTo,
            });
        }

        var userSettings = SettingsManager.UserSettings?.Items;
        if (userSettings != null)
        {
            List<UserSetting> userSettingsSnapshot;
            // Rows are copied under the settings lock. The rest of the scan, including the donor
            // lookup, works on that copy.
            lock (SettingsManager.UserSettings.SyncRoot)
            {
                userSettingsSnapshot = userSettings.ToList();
            }

            foreach (var us in userSettingsSnapshot)
            {
                if (us.MapTo == padVm.PadIndex) continue;  // skip current slot
                var ps = us.GetPadSetting();
                if (ps == null) continue;
                // Map-To slots are listed once per slot. Rows without any
                // mapping are skipped.
                bool donorHasSources = us.MapTo >= 0
                    && InputService.SlotHasAnyMapping(us.MapTo);
                if (!donorHasSources && !ps.HasAnyMapping)
                    continue;
                // Slot entries prefer the slot's selected device row; plain
                // rows (MapTo < 0) keep their own identity and settings.
                if (us.MapTo >= 0)
                {
                    // Only the first row seen for a slot creates its entry. Every later row of
                    // that slot falls through to the continue below.
                    if (!entriesBySlot.ContainsKey(us.MapTo))
                    {
                        Guid donor = Guid.Empty;
                        if (us.MapTo < _viewModel.Pads.Count)
                            donor = _viewModel.Pads[us.MapTo]
                                        .SelectedMappedDevice?.InstanceGuid ?? Guid.Empty;
                        // When the slot's selected device is a different row, that row stands in
                        // for the slot if it or the slot has any mapping. Otherwise the current
                        // row is used.
                        if (donor != Guid.Empty && donor != us.InstanceGuid)
                        {
                            var donorUs = userSettingsSnapshot.FirstOrDefault(u =>
                                u is not null && u.MapTo == us.MapTo && u.InstanceGuid == donor);
                            var donorPs = donorUs?.GetPadSetting();
                            if (donorPs != null
                                && (donorHasSources || donorPs.HasAnyMapping))
                            {
                                AddEntry(entries, donorUs!, donorPs);
                                entriesBySlot[us.MapTo] = donor;
                                continue;
                            }
                        }
                        AddEntry(entries, us, ps);
                        entriesBySlot[us.MapTo] = us.InstanceGuid;
                    }
                    continue;
                }
                // Rows with no slot are each listed on their own, with no per-slot deduplication.
                AddEntry(entries, us, ps);
            }
        }

        // Active mapped slots with no UserSetting row don't appear in the
        // enumeration above, so add entries for them too.
        foreach (int vcSlot in SlotAppearancePersistence.UnlistedCopySlots(
                     _viewModel.Pads, padVm.PadIndex, entriesBySlot.Keys))
        {
            var srcPad = _viewModel.Pads[vcSlot];
            var us = new UserSetting
            {
                MapTo = vcSlot,
                InstanceGuid = srcPad.SelectedMappedDevice?.InstanceGuid ?? Guid.Empty,
            };
            var ps = SlotAppearancePersistence.CreateClipboardSetting(
                srcPad, _inputService!.GetCurrentPadSetting(vcSlot));
            AddEntry(entries, us, ps);
        }

        if (entries.Count == 0)
        {
            _viewModel.SetStatus(Strings.Instance.Status_NoOtherDevices, isError: true);
            return;
        }

        var dlg = new CopyFromDialog(entries) { Owner = this };
        if (dlg.ShowDialog() != true || dlg.SelectedEntry == null) return;

        var srcEntry = dlg.SelectedEntry;
        bool targetIsExtendedForClass = padVm.OutputType == VirtualControllerType.Extended
                                     || padVm.OutputType == VirtualControllerType.Nintendo;

        bool hasDonorSlot = srcEntry.SourceSlot >= 0
                            && srcEntry.SourceSlot != padVm.PadIndex;

        // A donor slot whose layout copies whole replaces this slot's mapping
        // set; any other donor slot is translated into this slot's layout.
        var moveLayout = InputService.SlotLayoutOf(padVm);
        // A plain row, or a slot index outside the pad list, gets a layout built only from the
        // entry's output type and extended flag.
        var donorLayout = hasDonorSlot && srcEntry.SourceSlot < _viewModel.Pads.Count
            ? InputService.SlotLayoutOf(_viewModel.Pads[srcEntry.SourceSlot])
            : new InputService.SlotLayout(
                srcEntry.OutputType, srcEntry.IsExtended, default, null, null);
        // A whole copy needs a real donor slot; a plain device row never takes this branch.
        bool sameType = hasDonorSlot && InputService.CopiesWhole(donorLayout, moveLayout);

        if (sameType)
        {
            InputService.ReplaceSlotMappingSet(
                padVm.PadIndex, srcEntry.SourceSlot,
                InputService.WireMoveOf(donorLayout, moveLayout));
            // The mapping set was just copied slot-wide, so the entry's device-scoped rows are
            // cleared.
            srcEntry.PadSetting.DeviceScopedMultiSourceRows = null;
        }
        else if (hasDonorSlot && srcEntry.SourceSlot < _viewModel.Pads.Count)
        {
            InputService.TranslateSlotMappingSet(
                padVm.PadIndex, srcEntry.SourceSlot, donorLayout, moveLayout);
            // Same as above: the translation already carried the slot's mapping set.
            srcEntry.PadSetting.DeviceScopedMultiSourceRows = null;
        }
        else if (srcEntry.SourceSlot >= 0)
        {
            // Otherwise carry the device-scoped rows the donor device holds
            // on its slot.
            srcEntry.PadSetting.DeviceScopedMultiSourceRows =
                InputService.ExtractDeviceScopedRowsForSlot(
                    srcEntry.SourceSlot, srcEntry.InstanceGuid);
        }

        // The copy targets the donor's device only when this slot already
        // carries a row for it.
        Guid? copyTargetDeviceOverride = null;
        bool targetRowExists = false;
        // Checked under the same lock used for the listing scan.
        if (SettingsManager.UserSettings?.Items != null)
        {
            lock (SettingsManager.UserSettings.SyncRoot)
            {
                targetRowExists = SettingsManager.UserSettings.Items.Any(u => u is not null
                    && u.InstanceGuid == srcEntry.InstanceGuid
                    && u.MapTo == padVm.PadIndex);
            }
        }
        // Without an existing row for that device on this slot, the override stays null.
        if (targetRowExists)
            copyTargetDeviceOverride = srcEntry.InstanceGuid;

        ApplyCopyFromSettings(
            _inputService, _settingsService!, padVm, srcEntry,
            padVm.OutputType, targetIsExtendedForClass,
            copyTargetDeviceOverride,
            hasDonorSlot ? donorLayout : default(InputService.SlotLayout?));

        // Rebuild layer tabs from the slot's current mapping set, then reload
        // the per-slot panels.
        var mappingSets = SettingsManager.SlotMappingSets;
        // A missing mapping-set array or an out-of-range index passes null to RebuildLayerTabs.
        var copiedMset = mappingSets != null && padVm.PadIndex >= 0 && padVm.PadIndex < mappingSets.Length
            ? mappingSets[padVm.PadIndex] : null;
        padVm.RebuildLayerTabs(copiedMset?.ShiftActivators);
        padVm.ReloadMenus();
        InputService.RefreshMappingsToViewModel(padVm);
        padVm.ReloadRumbleAudio();
        padVm.ReloadSocd();
        padVm.ReloadKeepAwake();

        _settingsService!.MarkDirty();
        _viewModel.StatusText = Strings.Instance.Status_SettingsCopiedFromDevice;
    }

    internal static void ApplyCopyFromSettings(
        InputService input, SettingsService settings, PadViewModel padVm,
        CopyFromDialog.DeviceEntry srcEntry, VirtualControllerType targetOutputType,
        bool targetIsExtended, Guid? targetDeviceOverride = null,
        InputService.SlotLayout? copiedFrom = null)
    {
        // The pad setting is applied first, translated from the donor's output type and extended
        // flag to the target's. Per-device settings and slot configs follow.
        input.ApplyPadSettingToCurrentDeviceTranslated(
            padVm.PadIndex, srcEntry.PadSetting, srcEntry.OutputType,
            srcEntry.IsExtended, targetOutputType, targetIsExtended,
            targetDeviceOverride, copiedFrom);

        // Copy another source slot's per-device settings (profile, game
        // filter, curves, etc.) into this slot.
        if (srcEntry.SourceSlot >= 0 && srcEntry.SourceSlot != padVm.PadIndex)
        {
            // Only reached for a different source slot. A null or empty snapshot applies nothing.
            var snapshot = InputService.BuildPerDeviceSettingsSnapshot(
                srcEntry.SourceSlot, srcEntry.OutputType, srcEntry.IsExtended);
            if (snapshot != null && snapshot.Length > 0)
                input.ApplyPerDeviceSettingsToSlot(
                    padVm.PadIndex, snapshot,
                    srcEntry.OutputType, srcEntry.IsExtended,
                    targetOutputType, targetIsExtended,
                    copiedFrom);
        }

        // Slot configs follow a slot donor; a plain device row applies its
        // own legacy settings instead.
        if (srcEntry.SourceSlot >= 0)
            settings.CopySlotConfigsAcrossSlots(srcEntry.SourceSlot, padVm.PadIndex);
        else
            SlotAppearancePersistence.ApplyLegacyDeviceSetting(padVm, srcEntry.PadSetting);
    }

    /// <summary>
    /// Runs a driver operation on a worker thread with the overlay shown,
    /// reports the outcome in the status bar, then refreshes the status.
    /// </summary>
    private async Task RunDriverOperationAsync(
        string statusMessage, Action operation, Action refreshStatus)
    {
        _viewModel.SetStatus(statusMessage, isBusy: true);
        DriverOverlayText.Text = statusMessage;
        DriverOverlay.Visibility = Visibility.Visible;
        try
        {
            // The operation runs on a thread-pool thread so the UI can keep drawing the overlay.
            // The await resumes on the dispatcher, so the status writes after it happen on the UI
            // thread.
            await Task.Run(operation);
            _viewModel.StatusText = Strings.Instance.Common_Ready;
        }
        catch (Win32Exception ex) when (ex.NativeErrorCode == 1223)
        {
            // 1223 is the Win32 ERROR_CANCELLED code. Like an installer's user-cancel flag, it is
            // reported as a cancel rather than a failure and is not logged.
            _viewModel.StatusText = Strings.Instance.Status_OperationCanceled;
        }
        catch (InstallerFailedException ex) when (ex.UserCanceled)
        {
            _viewModel.StatusText = Strings.Instance.Status_OperationCanceled;
        }
        catch (Exception ex)
        {
            LogDriverFailure(ex);
            _viewModel.SetStatus(
                string.Format(Strings.Instance.Status_DriverOperationFailed_Format,
                              DescribeDriverFailure(ex)),
                isError: true);
        }
        finally
        {
            DriverOverlay.Visibility = Visibility.Collapsed;
        }

        // This runs after every outcome (success, cancel or failure) because each catch swallows
        // its exception. An exception thrown here reaches the caller with the overlay already
        // hidden.
        refreshStatus();
    }

    /// <summary>
    /// Turns a driver operation failure into user-facing text.
    /// Other failures fall through to their own message.
    /// </summary>
    internal static string DescribeDriverFailure(Exception ex) => ex switch
    {
        InstallerFailedException { NotTracked: true }
            => Strings.Instance.Status_InstallerNotTracked,
        InstallerFailedException { TimedOut: true }
            => Strings.Instance.Status_InstallerTimedOut,
        InstallerFailedException { ExitCode: var code }
            => string.Format(Strings.Instance.Status_InstallerExitCode_Format, code),
        DriverCheckException check => DescribeDriverCheck(check),
        HidHideSetupException hide => hide.Failure == HidHideSetupFailure.DriverDidNotStart
            ? Strings.Instance.Status_HidHideDriverDidNotStart
            : Strings.Instance.Status_HidHideFilterStillListed,
        _ => ex.Message,
    };

    /// <summary>
    /// Wording for a failed pre-driver check.
    /// </summary>
    internal static string DescribeDriverCheck(DriverCheckException check) => check.Failure switch
    {
        DriverCheckFailure.VcRedistUnsigned => Strings.Instance.Status_VcRedistUnsigned,
        DriverCheckFailure.MidiRuntimeHashMismatch => Strings.Instance.Status_MidiRuntimeHashMismatch,
        DriverCheckFailure.NoMidiRuntime => Strings.Instance.Status_NoMidiRuntimeToRemove,
        DriverCheckFailure.VcRuntimeHeld => Strings.Instance.Status_VcRuntimeHeld,
        DriverCheckFailure.VcRuntimeStillOld => string.Format(
            Strings.Instance.Status_VcRuntimeStillOld_Format, check.Detail),
        DriverCheckFailure.VcRedistStillRunning => Strings.Instance.Status_VcRedistStillRunning,
        DriverCheckFailure.MidiReleaseTimedOut => Strings.Instance.Status_MidiReleaseTimedOut,
        DriverCheckFailure.MidiReleaseTimedOutOnDriver => Strings.Instance.Status_MidiReleaseTimedOutDriver,
        DriverCheckFailure.NoOwnedSteamVr => Strings.Instance.Status_NoOwnedSteamVRToRemove,
        DriverCheckFailure.SteamVrRunning => Strings.Instance.Status_SteamVRRunningCloseFirst,
        DriverCheckFailure.SteamVrFolderIsDriveRoot => string.Format(
            Strings.Instance.Status_SteamVRFolderIsDriveRoot_Format, check.Detail),
        DriverCheckFailure.SteamVrNotRemoved => string.Format(
            Strings.Instance.Status_SteamVRNotRemoved_Format, check.Detail),
        DriverCheckFailure.SteamVrLocationNotFull => Strings.Instance.Status_SteamVRLocationNotFull,
        DriverCheckFailure.SteamVrLocationIsDriveRoot => Strings.Instance.Status_SteamVRLocationIsDriveRoot,
        DriverCheckFailure.SteamCmdTimedOut => Strings.Instance.Status_SteamCmdTimedOut,
        DriverCheckFailure.SteamVrDidNotLand => string.Format(
            Strings.Instance.Status_SteamVRDidNotLand_Format, check.Detail, check.Output),
        DriverCheckFailure.Strike7SdkHashMismatch => Strings.Instance.Status_Strike7SdkHashMismatch,
        DriverCheckFailure.Vc2008RuntimeMissing => Strings.Instance.Status_Vc2008RuntimeMissing,
        DriverCheckFailure.FalconDriverPackageMissing => string.Format(
            Strings.Instance.Status_FalconDriverPackageMissing_Format, check.Detail),
        DriverCheckFailure.FalconNotPluggedIn => Strings.Instance.Status_FalconNotPluggedIn,
        DriverCheckFailure.FalconOnAnotherDriver => string.Format(
            Strings.Instance.Status_FalconOnAnotherDriver_Format, check.Detail),
        DriverCheckFailure.FalconDriverDeclined => Strings.Instance.Status_FalconDriverDeclined,
        DriverCheckFailure.FalconDriverNotBound => Strings.Instance.Status_FalconDriverNotBound,
        _ => check.Message,
    };

    internal static void LogDriverFailure(Exception ex)
    {
        // Only the exception type name and message are written.
        SdlDiagLog.WriteLine($"DRIVER operation failed: {ex.GetType().Name}: {ex.Message}");
    }

    /// <summary>
    /// Reflects the engine shutdown in the UI before the driver work starts.
    /// </summary>
    private void ShowEngineStopping()
    {
        _viewModel.IsEngineRunning = false;
        _viewModel.Dashboard.EngineStateKey = "Stopping";
        _viewModel.Dashboard.EngineStatus = Strings.Instance.Common_Stopping;
        _viewModel.SetStatus(Strings.Instance.Status_StoppingEngine, isBusy: true);
        // Commands are refreshed last, after IsEngineRunning is already false.
        _viewModel.RefreshCommands();
    }

    private async Task UninstallHIDMaestroAsync()
    {
        // The confirm dialog also returns whether the USB/IP part should be
        // removed too.
        if (!UninstallHIDMaestroDialog.Confirm(this, usbip => Task.Run(() => Services.HIDMaestroRemoval.Preview(usbip)),
                out bool includeUsbip))
            return;

        bool stopEngine = _viewModel.IsEngineRunning;
        if (stopEngine)
            ShowEngineStopping();
        // Captured before the worker starts, so the worker waits on this task even if the field
        // changes later. It is null when no stop is pending.
        var pendingStop = _engineStopTask;

        HMUninstallReport? report = null;
        await RunDriverOperationAsync(Strings.Instance.Status_RemovingHIDMaestro, () =>
        {
            // Waits off the UI thread for the captured engine stop to finish before the removal
            // starts. Exceptions from the stop are dropped so a failed stop doesn't prevent the
            // removal.
            try { pendingStop?.Wait(); } catch { }
            report = Services.HIDMaestroRemoval.Run(includeUsbip, stopEngine ? _inputService!.Stop : null);
        }, RefreshHIDMaestroStatus);

        // Runs whatever the outcome, but only when the engine was stopped for this removal.
        if (stopEngine)
        {
            _viewModel.ShowEngineState();
            RebuildControllerSection();
        }

        // Stays null when no report was produced, for example when the worker threw first. The
        // status bar then already shows the failure or cancel text.
        if (report == null) return;

        Services.HIDMaestroRemoval.Log(report);
        string result = Services.HIDMaestroRemoval.StatusLine(report);
        // Replaces the Ready text set by RunDriverOperationAsync with the removal outcome.
        _viewModel.SetStatus(result, sticky: true);
        // A failed verify is shown in the report dialog.
        if (report.Status == HMUninstallStatus.VerifyFailed)
            UninstallHIDMaestroDialog.ShowReport(this, report, result);
    }

    private void RefreshHIDMaestroStatus()
    {
        _viewModel.Settings.IsHIDMaestroInstalled =
            Services.HIDMaestroRemoval.IsDriverInstalled();
    }

    /// <summary>
    /// Removes the installed Bluetooth PS3 driver packages after the user
    /// confirms, and shows the report dialog when the removal failed.
    /// </summary>
    private async Task UninstallBthPS3Async()
    {
        // The confirm dialog runs the read-only package preview itself.
        if (!UninstallBthPS3Dialog.Confirm(this, () =>
                Task.Run(BthPS3Removal.Preview)))
            return;

        bool stopEngine = _viewModel.IsEngineRunning;
        if (stopEngine)
            ShowEngineStopping();
        var pendingStop = _engineStopTask;

        BthPS3Removal.Report? report = null;
        await RunDriverOperationAsync(Strings.Instance.Status_RemovingBthPS3, () =>
        {
            try { pendingStop?.Wait(); } catch { }
            // Stop is passed only when the engine was running at the start; otherwise the removal
            // gets null.
            report = BthPS3Removal.Run(stopEngine ? _inputService!.Stop : null);
        }, RefreshBthPS3Status);

        if (stopEngine)
        {
            _viewModel.ShowEngineState();
            RebuildControllerSection();
        }

        if (report == null) return;

        BthPS3Removal.Log(report);
        string result = BthPS3Removal.StatusLine(report);
        _viewModel.SetStatus(result, sticky: true);
        if (report.Status == BthPS3Removal.RemovalStatus.Failed)
            UninstallBthPS3Dialog.ShowReport(this, report, result);
    }

    private void RefreshBthPS3Status()
    {
        _viewModel.Settings.IsBthPS3Installed = Ds3DriverInstaller.IsAnyBthPs3DriverInstalled();
    }

    /// <summary>
    /// Collects the created slots, in each controller type group's slot order,
    /// for the Dashboard's active slots card, and whether any of the 16 slots
    /// is still free.
    /// </summary>
    private void RefreshDashboardActiveSlots()
    {
        var active = new List<int>();
        int totalCreated = 0;
        foreach (var type in VirtualControllerGroups.InOrder)
        {
            var order = SettingsManager.SlotOrders.GetOrderFor(type);
            for (int j = 0; j < order.Count; j++)
            {
                int padIndex = order[j];
                // Indices outside 0 to 15 are skipped so the SlotCreated lookup stays in range.
                if (padIndex < 0 || padIndex >= 16) continue;
                if (!SettingsManager.SlotCreated[padIndex]) continue;
                active.Add(padIndex);
                totalCreated++;
            }
        }

        // True while at least one of the 16 slots is free; with 16 created it is false. A pad
        // index listed under two types is added and counted each time.
        bool anyDriverInstalled = totalCreated < 16;

        _viewModel.Dashboard.RefreshActiveSlots(active, anyDriverInstalled);
    }

    private void RefreshHidHideStatus()
    {
        try
        {
            bool installed = DriverInstaller.TryGetHidHideStatus(out string? version);
            _viewModel.Settings.IsHidHideInstalled = installed;
            _viewModel.Dashboard.IsHidHideInstalled = installed;
            _viewModel.Settings.HidHideVersion = version ?? string.Empty;
        }
        catch
        {
            // Any failure reads as not installed. HidHideVersion keeps its previous value.
            _viewModel.Settings.IsHidHideInstalled = false;
            _viewModel.Dashboard.IsHidHideInstalled = false;
        }
    }
}
