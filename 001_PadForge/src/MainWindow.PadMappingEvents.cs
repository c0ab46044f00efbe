using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using HIDMaestro;
using PadForge.Common;
using PadForge.Resources.Strings;
using PadForge.Services;
using PadForge.ViewModels;
using Wpf.Ui.Controls;

namespace PadForge;

public partial class MainWindow : FluentWindow
{
    /// <summary>
    /// Only names listed here trigger the gesture sync and input refresh. A gesture property
    /// missing from this set is not saved by OnPadPropertyChanged.
    /// </summary>
    private static readonly HashSet<string> TouchpadGestureProperties = new()
    {
        "TouchpadGesturesEnabled", "TouchpadRadialZoneCount", "TouchpadTapTimeWindowMs",
        "TouchpadEnableLongPress", "TouchpadGestureMode", "TouchpadCooldownMs",
        "TouchpadEnableTaps", "TouchpadEnableFourWaySwipes", "TouchpadEnableShapeGestures",
        "TouchpadSwipeHapticsEnabled", "TouchpadEnableEightWaySwipes", "TouchpadRadialCenterDeadzone",
        "TouchpadEnableJoystickOutput", "TouchpadPointerRegionCenterX", "TouchpadPointerRegionCenterY",
        "TouchpadSwipeDistanceThreshold", "TouchpadRotateThresholdDegrees", "TouchpadSwipeTimeWindowMs",
        "TouchpadEnableRadialZones", "TouchpadEnablePinchSpread", "TouchpadJoystickMaxRadius",
        "TouchpadMouseSensitivityX", "TouchpadMouseSensitivityY", "TouchpadEnableTouchSpots",
        "TouchpadJoystickDPadMode", "TouchpadMultiTapGapMs", "TouchpadLongPressTimeWindowMs",
        "TouchpadEnableTwoFingerSwipes", "TouchpadGestureMatchThreshold", "TouchpadJoystickInnerDeadzone",
        "TouchpadSwipeHapticsIntensity", "TouchpadEnableRotate", "TouchpadMouseInvertX",
        "TouchpadMouseInvertY", "TouchpadTapMaxMotion", "TouchpadEnableThreeFingerGestures",
        "TouchpadEnableFourFingerGestures", "TouchpadEnableFiveFingerGestures",
        "TouchpadJoystickDPadActivationThreshold", "TouchpadLongPressMaxMotion",
        "TouchpadPointerRegionSizeX", "TouchpadPointerRegionSizeY",
        "TouchpadTwoFingerSwipeAngularTolerance", "TouchpadPinchThreshold",
    };

    /// <summary>
    /// Pad properties not listed here are not marked dirty by OnPadPropertyChanged.
    /// </summary>
    private static readonly HashSet<string> PadSettingProperties = new()
    {
        "LeftDeadZoneX", "LeftDeadZoneY", "LeftMaxRangeX", "LeftMaxRangeY", "FalconGravity",
        "GyroInvertYaw", "FlickSnapMode", "FlickOnEngage", "RightDeadZoneX", "RightMaxRangeX",
        "ConstantForceX", "RightDeadZoneY", "RightMaxRangeY", "ConstantForceY", "FalconForceCap",
        "IrSensorBarPos", "GyroInvertRoll", "GyroCompassYaw", "GyroSimulation", "FlickThreshold",
        "FlickSmoothing", "LeftAntiDeadZoneX", "LeftAntiDeadZoneY", "LeftCenterOffsetX",
        "LeftCenterOffsetY", "LeftMotorStrength", "TriggerRumbleFold", "FalconBraceButton",
        "GyroAimEngageMode", "FlickCountsPer360", "FlickSnapStrength", "RightAntiDeadZoneX",
        "RightAntiDeadZoneY", "RightCenterOffsetX", "RightCenterOffsetY", "RightMotorStrength",
        "WheelRotationRange", "ImpulseOverallGain", "AudioRumbleEnabled", "Model3DAppearances",
        "GyroSmoothingAlpha", "IrSmoothingPercent", "MotionSteerInnerDz", "MotionSteerOuterDz",
        "LeftLinear", "SwapMotors", "FalconFeel", "FalconKick", "OutputType", "MotionGrip",
        "RightLinear", "FalconShake", "PointerMode", "LeftSensitivityCurveX", "LeftSensitivityCurveY",
        "AudioRumbleRightMotor", "RightTriggerRouteMode", "LeftTriggerRouteScale",
        "GyroDeadZoneDegPerSec", "GyroSmoothingWindowMs", "RightSensitivityCurveX",
        "RightSensitivityCurveY", "AudioRumbleSensitivity", "AudioRumbleLeftTrigger",
        "LeftTriggerRouteSource", "RightTriggerRouteScale", "IrSensorBarCompPercent",
        "MotionSteerOrientIndex", "LeftTriggerSensitivityCurve", "AudioRumbleTriggersCutoffHz",
        "ConstantTriggerForceEnabled", "SteeringAngleRumbleStrength", "SteeringAngleRumbleDeadzone",
        "SteeringLockLightbarEnabled", "RightTriggerSensitivityCurve", "GyroApplyTuningToPassthrough",
        "LeftTriggerDeadZone", "LeftTriggerMaxRange", "FalconPreloadButton", "ImpulseLeftStrength",
        "ImpulseSwapTriggers", "AudioRumbleCutoffHz", "GyroAimEngageButton", "GyroEngageStickSide",
        "SteeringLockPulseMs", "FlickRotationOffset", "RightTriggerDeadZone", "RightTriggerMaxRange",
        "ImpulseRightStrength", "AtVibrationToImpulse", "AudioRumbleLeftMotor", "ConstantForceEnabled",
        "LeftTriggerRouteMode", "GyroSensitivityUnits", "FlickForwardDeadzone",
        "LeftTriggerAntiDeadZone", "AudioRumbleRightTrigger", "RightTriggerRouteSource",
        "GyroAimEngageDeviceGuid", "SteeringAngleRumbleAxis", "RightTriggerAntiDeadZone",
        "ConstantTriggerForceLeft", "GyroRealWorldCalibration", "GyroEngageStickDirection",
        "SteeringAngleRumbleMotor", "ForceOverallGain", "FalconKickButton", "GyroSensitivityH",
        "GyroSensitivityV", "GyroAcceleration", "GyroTiltRangeDeg", "WheelRotationRangeEnabled",
        "ConstantTriggerForceRight", "LeftTriggerRouteActivator", "GyroEasyAimStickThreshold",
        "GyroSimulationSmoothingMs", "SteeringLockRumbleEnabled", "SteeringLockLightbarColor",
        "WheelAutoCenter", "GyroOutputCurve", "GyroTiltInnerDz", "PointerFpsSpeed", "GyroInvertPitch",
        "WheelRpmLeds", "FalconSpring", "AudioRumbleTriggersEnabled", "RightTriggerRouteActivator",
        "SteeringAngleRumbleEnabled", "SteeringLockLightbarHoldMs", "SteeringLockLightbarFadeMs",
        "AudioRumbleTriggersSensitivity", "RightTriggerRouteActivatorMode",
        "SteeringLockLightbarPaletteCsv", "LeftTriggerRouteActivatorDeviceGuid",
        "RightTriggerRouteActivatorDeviceGuid", "GyroWorldSpaceSideReductionThreshold",
        "LeftTriggerRouteActivatorMode", "GyroPlayerSpaceYawRelaxFactor",
        "SteeringLockTriggerVibEnabled", "GyroSpace", "FlickTime", "GyroTighteningThresholdDegPerSec",
        "GyroSmoothingThresholdDegPerSec", "SteeringLockATResistanceEnabled",
        "SteeringLockLightbarColorSource",
    };

    /// <summary>
    /// Attaches events to a MappingSourceItem (recording + param recording + persistence).
    /// </summary>
    private void WireMappingSourceItemEvents(
        MappingItem mapping, MappingSourceItem msi, PadViewModel capturedPad)
    {
        msi.StartRecordingRequested += (s, e) =>
        {
            // All of these count only when HasNegDirection is set. The label check is an ordinal
            // suffix match, so "Left Stick Y" matches but "LY" does not.
            bool isVirtualAxisY = mapping.HasNegDirection &&
                (mapping.TargetSettingName.Contains("AxisY") || mapping.TargetLabel.EndsWith(" Y", StringComparison.Ordinal) ||
                 mapping.TargetSettingName == "MotionPitch");
            _recorderService.StartRecordingExtraSource(mapping, msi, capturedPad.PadIndex, false, isVirtualAxisY);
        };
        msi.StopRecordingRequested += (s, e) => _recorderService.CancelRecording();
        msi.StartParamRecordingRequested += (s, e) =>
        {
            // Any target value not listed maps to ParamTarget.None.
            RecorderService.ParamTarget target = e.Target switch
            {
                MappingSourceItem.ParamRecordTarget.Up       => RecorderService.ParamTarget.Up,
                MappingSourceItem.ParamRecordTarget.Down     => RecorderService.ParamTarget.Down,
                MappingSourceItem.ParamRecordTarget.Modifier => RecorderService.ParamTarget.Modifier,
                _                                            => RecorderService.ParamTarget.None,
            };
            _recorderService.StartRecordingExtraSourceParam(mapping, msi, capturedPad.PadIndex, target);
        };
        msi.PropertyChanged += (s, e) =>
        {
            // C# binds the whole `is … or …` pattern before `&&`, so both stale/suppress guards
            // apply to every listed name. Only edits that change which input feeds the source keep
            // the authored row and reach the engine at once (a Kind change made without a
            // recording too); tuning values below only mark dirty.
            if (e.PropertyName is nameof(MappingSourceItem.DeviceGuid) or nameof(MappingSourceItem.Descriptor)
                or nameof(MappingSourceItem.Kind)
                or nameof(MappingSourceItem.ParamUp) or nameof(MappingSourceItem.ParamDown)
                or nameof(MappingSourceItem.ParamModifier)
                or nameof(MappingSourceItem.ParamUpDeviceGuid) or nameof(MappingSourceItem.ParamDownDeviceGuid)
                or nameof(MappingSourceItem.ParamModifierDeviceGuid)
                && !InputService.SuppressMappingEditPush
                && !InputService.VmMappingsStale)
                _settingsService.PushEditedSources(capturedPad, mapping);
            // This list overlaps the one above (Kind, ParamUp, ParamDown, ParamModifier and the
            // device guids), so those edits both keep the row and mark dirty. DescriptorDeviceGuid
            // only marks dirty.
            if (e.PropertyName is nameof(MappingSourceItem.DeviceGuid) or nameof(MappingSourceItem.Descriptor)
                or nameof(MappingSourceItem.DescriptorDeviceGuid)
                or nameof(MappingSourceItem.Invert) or nameof(MappingSourceItem.HalfAxis)
                or nameof(MappingSourceItem.DeadZone) or nameof(MappingSourceItem.Sensitivity)
                or nameof(MappingSourceItem.ParamMin) or nameof(MappingSourceItem.ParamMax)
                or nameof(MappingSourceItem.InvertOutput)
                or nameof(MappingSourceItem.Bidirectional) or nameof(MappingSourceItem.ParamAccel)
                or nameof(MappingSourceItem.IrPointerSensitivity)
                or nameof(MappingSourceItem.GyroSensitivity)
                or nameof(MappingSourceItem.MouseCursorSensitivity)
                or nameof(MappingSourceItem.Kind)
                or nameof(MappingSourceItem.ParamUp) or nameof(MappingSourceItem.ParamDown)
                or nameof(MappingSourceItem.ParamRate) or nameof(MappingSourceItem.ParamReverseMultiplier)
                or nameof(MappingSourceItem.ParamReleaseTime) or nameof(MappingSourceItem.ParamSticky)
                or nameof(MappingSourceItem.ParamRapidTriggerDistance)
                or nameof(MappingSourceItem.ParamAttackTime) or nameof(MappingSourceItem.ParamAutocenter)
                or nameof(MappingSourceItem.ParamModifier)
                or nameof(MappingSourceItem.ParamUpDeviceGuid) or nameof(MappingSourceItem.ParamDownDeviceGuid)
                or nameof(MappingSourceItem.ParamModifierDeviceGuid))
            {
                _settingsService.MarkDirty();
            }
        };
    }

    /// <summary>
    /// Attaches all event handlers to a MappingItem after construction.
    /// </summary>
    private void WireMappingItemEvents(MappingItem item, PadViewModel capturedPad)
    {
        // Source edits keep the per-slot authored row; every persisted property marks
        // settings dirty, and combine/motion/trim edits are pushed into the slot sets.
        item.PropertyChanged += (s, e) =>
        {
            // The pattern binds before `&&`, so the suppress and stale guards cover all three
            // names. Only a change of source descriptor or primary device keeps the per-slot
            // authored row.
            if (e.PropertyName is nameof(MappingItem.SourceDescriptor)
                or nameof(MappingItem.NegSourceDescriptor)
                or nameof(MappingItem.PrimarySourceDeviceGuid)
                && !InputService.SuppressMappingEditPush
                && !InputService.VmMappingsStale)
                DeviceService.KeepAuthoredRow(
                    capturedPad.PadIndex, capturedPad.ActiveLayerMask,
                    item.TargetSettingName, item.NegSettingName);
            if (e.PropertyName is nameof(MappingItem.SourceDescriptor)
                or nameof(MappingItem.NegSourceDescriptor)
                or nameof(MappingItem.IsInverted)
                or nameof(MappingItem.IsHalfAxis)
                or nameof(MappingItem.ParamAccel)
                or nameof(MappingItem.IsBidirectional)
                or nameof(MappingItem.MappingDeadZone)
                or nameof(MappingItem.GyroSensitivity)
                or nameof(MappingItem.MouseCursorSensitivity)
                or nameof(MappingItem.IrPointerSensitivity)
                or nameof(MappingItem.Sensitivity)
                or nameof(MappingItem.CombineMode)
                or nameof(MappingItem.MotionSpeed)
                or nameof(MappingItem.MotionAngle)
                or nameof(MappingItem.PrimarySourceDeviceGuid)
                or nameof(MappingItem.CombineExpression)
                or nameof(MappingItem.NoInherit)
                or nameof(MappingItem.TrimDeadzone)
                or nameof(MappingItem.InvertOutput)
                or nameof(MappingItem.TrimRate)
                or nameof(MappingItem.TrimResetOnRelease)
                or nameof(MappingItem.MotionResponse)
                or nameof(MappingItem.MotionMinSpeed)
                or nameof(MappingItem.MotionDeadzone))
            {
                _settingsService.MarkDirty();
                // Here `!SuppressMappingEditPush` is tested first and the pattern second. A
                // suppressed edit is still marked dirty above, but only read-flag, dead zone,
                // combine, motion, trim and inherit edits are pushed into the slot sets.
                if (!InputService.SuppressMappingEditPush
                    && e.PropertyName is nameof(MappingItem.IsInverted)
                        or nameof(MappingItem.IsHalfAxis)
                        or nameof(MappingItem.MappingDeadZone)
                        or nameof(MappingItem.CombineMode)
                        or nameof(MappingItem.MotionSpeed)
                        or nameof(MappingItem.MotionAngle)
                        or nameof(MappingItem.CombineExpression)
                        or nameof(MappingItem.NoInherit)
                        or nameof(MappingItem.TrimDeadzone)
                        or nameof(MappingItem.TrimRate)
                        or nameof(MappingItem.TrimResetOnRelease)
                        or nameof(MappingItem.MotionResponse)
                        or nameof(MappingItem.MotionMinSpeed)
                        or nameof(MappingItem.MotionDeadzone))
                    _settingsService.PushUiExtraSourcesIntoSlotMappingSets();
            }
        };

        // Wire up MappingSourceItem events for extra sources
        item.AdditionalSources.CollectionChanged += (s, e) =>
        {
            // Removals and resets carry a null NewItems, so only added sources get handlers. The
            // authored-row keep and MarkDirty below still run for every kind of change.
            if (e.NewItems != null)
                foreach (MappingSourceItem newMsi in e.NewItems)
                    WireMappingSourceItemEvents(item, newMsi, capturedPad);
            // Keep the per-slot authored row, the engine (a removed source stops at once) and the
            // saved settings in step with the source list.
            if (!InputService.SuppressMappingEditPush
                && !InputService.VmMappingsStale)
                _settingsService.PushEditedSources(capturedPad, item);
            // This runs even while SuppressMappingEditPush or VmMappingsStale is set.
            _settingsService.MarkDirty();
        };
        // Refresh per-slot auth when any source changes; mark dirty only if the row was kept.
        item.AllSourcesChanged += (s, e) =>
        {
            // `&&` short-circuits, so KeepAuthoredRow is not called while suppressed or stale.
            // MarkDirty depends on its result, unlike the CollectionChanged handler, which marks
            // dirty for every change.
            if (!InputService.SuppressMappingEditPush
                && !InputService.VmMappingsStale
                && DeviceService.KeepAuthoredRow(
                    capturedPad.PadIndex, capturedPad.ActiveLayerMask,
                    item.TargetSettingName, item.NegSettingName))
                _settingsService.MarkDirty();
        };
    }

    /// <summary>
    /// Records the next input for a keyboard row. Presses are applied through the press
    /// path and analog inputs through the axis path; while MAP: ALL is active, finishing a
    /// row moves on to the next one, and the last row ends the sweep.
    /// </summary>
    private void RecordKeyboardRow(PadViewModel pad, MenuEditorItem menu, KeyboardInputRow row, bool followSweep = false, bool isMapAll = false)
    {
        if (isMapAll) menu.KeyboardMapAllActive = true;
        // This is shared by all three recorder callbacks. `applied` decides only whether settings
        // are marked dirty; the sweep advances whether or not the input was applied.
        void OnRecorded(bool applied)
        {
            // This must be cleared before the recursive call below, which sets it to the next row.
            menu.RecordingKeyboardRow = null;
            if (applied)
                _settingsService.MarkDirty();
            if (!menu.KeyboardMapAllActive)
                return;

            // IndexOf gives -1 when the row has left the list, so next is 0 and the sweep ends.
            // With 5 rows, finishing index 4 gives next = 5 = Count, which also ends it.
            int next = menu.KeyboardControlRows.IndexOf(row) + 1;
            if (next > 0 && next < menu.KeyboardControlRows.Count)
                RecordKeyboardRow(pad, menu, menu.KeyboardControlRows[next], true);
            else
            {
                menu.KeyboardMapAllActive = false;
                _viewModel.SetStatus(Strings.Instance.Menu_Keyboard_MapAll_Done, false);
            }
        }

        // This is set before recording starts, so the row is marked as recording while the
        // recorder waits.
        menu.RecordingKeyboardRow = row;
        // The callbacks are, in order: a plain completion, the axis path (device guid and
        // descriptor) and the press path. Each one ends in OnRecorded.
        _recorderService.StartRecordingKeyboardRow(
            pad.PadIndex,
            OnRecorded,
            (guid, descriptor) => OnRecorded(menu.TryApplyKeyboardAxis(row, descriptor, guid)),
            press => OnRecorded(menu.TryApplyKeyboardPress(row, press)));
    }

    /// <summary>
    /// Waits for a pending engine stop, then runs the HIDMaestro removal, optionally
    /// including USB/IP and stopping the input engine.
    /// </summary>
    private HMUninstallReport RunHIDMaestroRemoval(Task? pendingStop, bool includeUsbip, bool stopEngine)
    {
        try
        {
            // Wait blocks the calling thread until the stop task finishes. A null task skips the
            // wait.
            pendingStop?.Wait();
        }
        catch
        {
            // a failed stop does not block the removal
        }
        // The engine stop is handed over only when stopEngine is true; otherwise null is passed.
        return HIDMaestroRemoval.Run(includeUsbip, stopEngine ? new Action(_inputService.Stop) : null);
    }

    /// <summary>
    /// Adds the events of mappings newly added to a pad.
    /// </summary>
    private void OnPadMappingsChanged(PadViewModel capturedPad, NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems != null)
            foreach (MappingItem newItem in e.NewItems)
                WireMappingItemEvents(newItem, capturedPad);
    }

    /// <summary>
    /// Handles a pad's setting changes: marks settings dirty, pushes gesture settings to
    /// the active device and refreshes its inputs, and re-centers motion on a grip change.
    /// </summary>
    private void OnPadPropertyChanged(PadViewModel capturedPad, object? s, PropertyChangedEventArgs e)
    {
        string? name = e.PropertyName;
        // Gesture names return early, so they never reach the pad-setting or MotionGrip checks
        // below. HashSet<string> uses ordinal, case-sensitive matching by default, so names must
        // match exactly.
        if (name != null && TouchpadGestureProperties.Contains(name))
        {
            _settingsService.MarkDirty();
            // The sync uses the sender rather than capturedPad. If the sender is not a
            // PadViewModel, only the dirty mark happens.
            if (s is PadViewModel pad)
            {
                pad.SyncTouchpadGestureSettingsToActiveDevice();
                _inputService?.RefreshAvailableInputsForSlot(pad);
            }
            return;
        }

        // Mouse gesture names are matched inline. Like the touchpad branch, they sync from the
        // sender and return early.
        if (name is "MouseGesturesEnabled" or "MouseGestureButtons" or "MouseGestureCustomEngageButton"
            or "MouseGestureCustomEngageDeviceGuid" or "MouseGestureFlickThreshold" or "MouseGestureCooldownMs")
        {
            _settingsService.MarkDirty();
            if (s is PadViewModel pad)
            {
                pad.SyncMouseGestureSettingsToActiveDevice();
                _inputService?.RefreshAvailableInputsForSlot(pad);
            }
            return;
        }

        // This is not an early return. MotionGrip is in the set, so a grip change is marked dirty
        // and then goes on to the recentre check.
        if (name != null && PadSettingProperties.Contains(name))
            _settingsService.MarkDirty();

        // Recentring needs both the name match and ShouldRecenterOnGripChange, and it is skipped
        // while _inputService is null.
        if (name == "MotionGrip" && InputService.ShouldRecenterOnGripChange(capturedPad))
            _inputService?.RecenterMotionForSelectedDevice(capturedPad);
    }

    private void RefreshPadInputs(PadViewModel capturedPad)
        => _inputService?.RefreshAvailableInputsForSlot(capturedPad);

    /// <summary>
    /// Removes the ViGEmBus and vJoy drivers when present, collecting failure descriptions.
    /// </summary>
    private static void UninstallLegacyDrivers(bool hasViGEm, bool hasExtended, List<string> cleanupErrors)
    {
        // Each driver has its own try block, so a ViGEmBus failure does not stop the vJoy removal.
        // Failures are collected in cleanupErrors rather than thrown, so the list must not be
        // null.
        if (hasViGEm)
        {
            try
            {
                DriverInstaller.UninstallViGEmBus();
            }
            catch (Exception ex)
            {
                cleanupErrors.Add(DescribeDriverFailure(ex));
            }
        }
        if (hasExtended)
        {
            try
            {
                DriverInstaller.UninstallVJoy();
            }
            catch (Exception ex)
            {
                cleanupErrors.Add(DescribeDriverFailure(ex));
            }
        }
    }

    /// <summary>
    /// Opens the keyboard-screen configuration for the selected device.
    /// </summary>
    private void OnConfigureScreenClick(object? sender, EventArgs e)
    {
        DeviceRowViewModel? selected = _viewModel.Devices.SelectedDevice;
        // With no device selected, the click does nothing.
        if (selected == null) return;
        ConfigureKeyboardScreen(selected.InstanceGuid);
    }

    private void OnConfigureScreenOverlay(object? sender, ScreenOverlayItem item)
        => ConfigureScreenOverlay(item);

    /// <summary>
    /// Lets the user pick a Strike7 library file and stores its path in the settings.
    /// </summary>
    private void PickStrike7Library(SettingsViewModel settings)
    {
        var dlg = new Microsoft.Win32.OpenFileDialog
        {
            Filter = Strings.Instance.KeyboardScreens_Strike7LibraryFilter,
        };
        // ShowDialog returns bool?; both false and null count as cancelled, and nothing is stored.
        if (dlg.ShowDialog(this) != true)
            return;

        // The stored value is whatever MakeStoredPath returns, while the status line shows only
        // the picked file name.
        settings.Strike7LibraryPath = IconPackageManager.MakeStoredPath(dlg.FileName);
        _settingsService.MarkDirty();
        _viewModel.SetStatus(
            string.Format(CultureInfo.CurrentCulture, Strings.Instance.Status_Strike7LibraryPicked_Format,
                          Path.GetFileName(dlg.FileName)), false);
    }

    /// <summary>
    /// Downloads and installs the Strike7 library as a driver operation.
    /// </summary>
    private async Task DownloadStrike7LibraryAsync(SettingsViewModel settings)
    {
        // The driver operation has no completion work, and MarkDirty is passed in for the service
        // to call.
        await KeyboardScreenService.DownloadStrike7Library(
            operation => RunDriverOperationAsync(
                Strings.Instance.Status_DownloadingStrike7, operation, () => { }),
            () => DriverInstaller.InstallStrike7Library(
                KeyboardScreenService.DownloadedStrike7Library,
                "86808D4FCE73E05D06CE01A1269D8FD711F45B8A31A6BE0AF648DCF8F1E9194C"),
            settings,
            _settingsService.MarkDirty);
    }

    /// <summary>
    /// Nothing runs after the install completes.
    /// </summary>
    private async Task InstallVcRuntimeAsync()
        => await RunDriverOperationAsync(Strings.Instance.Status_InstallingVc2008,
                                         DriverInstaller.InstallVc2008Runtime, () => { });

    /// <summary>
    /// Keeps a controller's navigation entry in step with its view model.
    /// </summary>
    private void OnControllerNavItemPropertyChanged(
        NavigationViewItem capturedMenuItem, NavControllerItemViewModel capturedNavItem, PropertyChangedEventArgs e)
    {
        // Only these view-model properties affect the navigation entry; all other changes are
        // ignored.
        if (e.PropertyName is "InstanceLabel" or "IconKey" or "IsEnabled" or "SlotNumber" or "PresetName"
            or "ConnectedDeviceCount" or "IsInitializing" or "IsCreateFailed" or "MappedDeviceCount"
            or "IsVirtualControllerConnected")
        {
            UpdateControllerNavItemContent(capturedMenuItem, capturedNavItem);
            // In the expanded pane only the content is refreshed. The compact card icon is
            // re-rendered and its selection re-synced only while the pane is collapsed.
            if (!NavView.IsPaneOpen)
            {
                capturedMenuItem.Icon = RenderCompactCardIcon(capturedNavItem);
                SyncCollapsedIconSelection(capturedMenuItem);
            }
        }
    }
}
