using System;
using System.Collections.Specialized;
using PadForge.Common.Input;
using PadForge.Services;
using PadForge.ViewModels;
using Wpf.Ui.Controls;

namespace PadForge;

/// <summary>
/// Recording helpers: the device a capture came from, the live mapping sets after a capture,
/// and the macros' trigger recorders.
/// </summary>
public partial class MainWindow : FluentWindow
{
    /// <summary>
    /// The device a capture on <paramref name="mapping"/> came from: the device the recorder
    /// stamped on the mapping, else the slot's selected device, which then becomes the
    /// mapping's source device. Guid.Empty when neither is known.
    /// </summary>
    private static Guid UpdateLaunchedDevice(MappingItem mapping, Guid targetGuid)
    {
        if (Guid.TryParse(mapping.PrimarySourceDeviceGuid, out var recorded) && recorded != Guid.Empty)
            return recorded;
        if (targetGuid == Guid.Empty)
            return Guid.Empty;
        mapping.PrimarySourceDeviceGuid = targetGuid.ToString();
        mapping.PrimarySourceDeviceLabel = SettingsManager.FindDeviceByInstanceGuid(targetGuid)?.ResolvedName;
        return targetGuid;
    }

    /// <summary>
    /// After a capture changed a row's sources, pushes the rows' extra sources into the live slot
    /// mapping sets, so the engine reads the new sources at once.
    /// </summary>
    private void RecomputeHasExtras()
    {
        _settingsService?.PushUiExtraSourcesIntoSlotMappingSets();
    }

    /// <summary>Whether the descriptor (after its legacy read flags) names an axis: "Axis N".</summary>
    internal static bool DescriptorIsAnalogAxis(string? descriptor)
    {
        if (string.IsNullOrEmpty(descriptor)) return false;
        return SettingsService.StripSourcePrefix(descriptor).StartsWith("Axis ", StringComparison.Ordinal);
    }

    /// <summary>
    /// Wires the Record toggle of each of the macro's trigger variables (and of those added
    /// later) to the recorder: the next press on any of the slot's devices binds the variable.
    /// </summary>
    private void WireMacroRecording(MacroItem macro, int padIndex)
    {
        foreach (var variable in macro.TriggerExpressionVariables)
            WireTriggerVariableRecording(variable, padIndex);
        if (macro.TriggerExpressionVariables is INotifyCollectionChanged variables)
        {
            variables.CollectionChanged += (_, e) =>
            {
                if (e.NewItems != null)
                    foreach (MacroExpressionVariable added in e.NewItems)
                        WireTriggerVariableRecording(added, padIndex);
            };
        }
    }

    private void WireTriggerVariableRecording(MacroExpressionVariable variable, int padIndex)
    {
        variable.RecordRequested += (_, _) =>
        {
            // The toggle has already flipped IsRecording: off means cancel.
            if (!variable.IsRecording)
            {
                _recorderService?.CancelRecording();
                variable.LiveText = "";
                return;
            }
            _recorderService!.StartRecordingFreeform(padIndex, (deviceGuid, descriptor) =>
            {
                ApplyRecordedTrigger(variable, deviceGuid, descriptor);
                variable.IsRecording = false;
                variable.LiveText = "";
                _settingsService?.MarkDirty();
            });
            // A recorder that did not start leaves the toggle off again.
            if (!_recorderService.IsRecording)
                variable.IsRecording = false;
        };
    }

    /// <summary>
    /// Binds a trigger variable to a captured input: "Button N" sets its button, "POV N Dir" its
    /// hat direction (pressed), on the device it came from.
    /// </summary>
    private static void ApplyRecordedTrigger(MacroExpressionVariable variable, string? deviceGuid, string? descriptor)
    {
        var (raw, pov) = MacroItem.RecordedButton(descriptor);
        if (raw < 0 && pov == null) return;
        variable.RawButton = raw;
        variable.Pov = pov;
        if (Guid.TryParse(deviceGuid, out var device))
            variable.DeviceGuid = device;
    }

    /// <summary>Marks the settings dirty whenever a macro changes.</summary>
    private void WireMacroDirty(MacroItem macro)
    {
        macro.PropertyChanged += (_, _) => _settingsService?.MarkDirty();
    }
}
