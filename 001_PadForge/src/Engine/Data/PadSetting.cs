using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace PadForge.Engine.Data;

/// <summary>
/// The settings of one device on one slot: its legacy per-target mapping descriptors, its extra
/// mapping lists (kept as JSON blobs), and its stick, trigger, force-feedback, gyro and wheel
/// tuning. Values are strings, as the pad page edits them; an empty or null value keeps the
/// default. Settings with the same content share one stored copy, found by
/// <see cref="PadSettingChecksum"/>.
/// </summary>
public class PadSetting
{
    /// <summary>
    /// The legacy per-target descriptor properties, in display order. A "Neg" name holds the
    /// negative direction of the axis before it.
    /// </summary>
    public static readonly string[] MappingTargets =
    {
        nameof(ButtonA), nameof(ButtonB), nameof(ButtonX), nameof(ButtonY),
        nameof(ButtonBack), nameof(ButtonStart), nameof(ButtonGuide), nameof(ButtonShare),
        nameof(LeftShoulder), nameof(RightShoulder), nameof(LeftThumbButton), nameof(RightThumbButton),
        nameof(DPadUp), nameof(DPadDown), nameof(DPadLeft), nameof(DPadRight),
        nameof(LeftTrigger), nameof(RightTrigger),
        nameof(LeftThumbAxisX), nameof(LeftThumbAxisXNeg), nameof(LeftThumbAxisY), nameof(LeftThumbAxisYNeg),
        nameof(RightThumbAxisX), nameof(RightThumbAxisXNeg), nameof(RightThumbAxisY), nameof(RightThumbAxisYNeg),
    };

    /// <summary>
    /// Identifies the content: two settings with the same values have the same checksum.
    /// Recomputed by <see cref="UpdateChecksum"/>; user settings and profile entries point at
    /// their setting by it.
    /// </summary>
    [JsonIgnore]
    public Guid PadSettingChecksum { get; set; }

    // ----- Legacy per-target mapping descriptors -----
    // A descriptor may carry the prefixes "I" (inverted) and "H" (half axis), e.g. "IHAxis 1".

    public string? ButtonA { get; set; }
    public string? ButtonB { get; set; }
    public string? ButtonX { get; set; }
    public string? ButtonY { get; set; }
    public string? ButtonBack { get; set; }
    public string? ButtonStart { get; set; }
    public string? ButtonGuide { get; set; }
    public string? ButtonShare { get; set; }
    public string? LeftShoulder { get; set; }
    public string? RightShoulder { get; set; }
    public string? LeftThumbButton { get; set; }
    public string? RightThumbButton { get; set; }
    public string? DPadUp { get; set; }
    public string? DPadDown { get; set; }
    public string? DPadLeft { get; set; }
    public string? DPadRight { get; set; }
    public string? LeftTrigger { get; set; }
    public string? RightTrigger { get; set; }
    public string? LeftThumbAxisX { get; set; }
    public string? LeftThumbAxisXNeg { get; set; }
    public string? LeftThumbAxisY { get; set; }
    public string? LeftThumbAxisYNeg { get; set; }
    public string? RightThumbAxisX { get; set; }
    public string? RightThumbAxisXNeg { get; set; }
    public string? RightThumbAxisY { get; set; }
    public string? RightThumbAxisYNeg { get; set; }

    /// <summary>Per-target dead zones of the legacy descriptors, as a JSON object target → value.</summary>
    public string? MappingDeadZonesJson { get; set; }
    /// <summary>Legacy targets read bidirectionally, as a JSON object target → "1".</summary>
    public string? MappingBidirectionalJson { get; set; }

    // ----- Engage gates that carry their own device -----

    public string? GyroAimEngageButton { get; set; }
    public string? GyroAimEngageDeviceGuid { get; set; }
    public string? LeftTriggerRouteActivator { get; set; }
    public string? LeftTriggerRouteActivatorDeviceGuid { get; set; }
    public string? RightTriggerRouteActivator { get; set; }
    public string? RightTriggerRouteActivatorDeviceGuid { get; set; }

    // ----- Force feedback, Falcon and wheel -----

    /// <summary>Overall force in percent, 0..100.</summary>
    public string? ForceOverall { get; set; }
    /// <summary>"0" keeps the wheel's own rotation range; anything else sends <see cref="WheelRotationRange"/>.</summary>
    public string? RotationRangeEnabled { get; set; }
    public string? FalconFeel { get; set; }
    public string? FalconSpring { get; set; }
    public string? FalconKick { get; set; }
    public string? FalconKickButton { get; set; }
    public string? FalconShake { get; set; }
    public string? FalconBraceButton { get; set; }
    public string? FalconPreloadButton { get; set; }
    public string? FalconGravity { get; set; }
    public string? FalconForceCap { get; set; }

    // ----- Sticks, triggers, rumble, gyro, pointer, steering -----

    public string? AtVibrationToImpulse { get; set; }
    public string? AudioRumbleCutoffHz { get; set; }
    public string? AudioRumbleEnabled { get; set; }
    public string? AudioRumbleLeftMotor { get; set; }
    public string? AudioRumbleLeftTrigger { get; set; }
    public string? AudioRumbleRightMotor { get; set; }
    public string? AudioRumbleRightTrigger { get; set; }
    public string? AudioRumbleSensitivity { get; set; }
    public string? AudioRumbleTriggersCutoffHz { get; set; }
    public string? AudioRumbleTriggersEnabled { get; set; }
    public string? AudioRumbleTriggersSensitivity { get; set; }
    public string? ConstantForceEnabled { get; set; }
    public string? ConstantForceX { get; set; }
    public string? ConstantForceY { get; set; }
    public string? ConstantTriggerForceEnabled { get; set; }
    public string? ConstantTriggerForceLeft { get; set; }
    public string? ConstantTriggerForceRight { get; set; }
    public string? FlickCountsPer360 { get; set; }
    public string? FlickForwardDeadzone { get; set; }
    public string? FlickOnEngage { get; set; }
    public string? FlickRotationOffset { get; set; }
    public string? FlickSmoothing { get; set; }
    public string? FlickSnapMode { get; set; }
    public string? FlickSnapStrength { get; set; }
    public string? FlickThreshold { get; set; }
    public string? FlickTime { get; set; }
    public string? GyroAcceleration { get; set; }
    public string? GyroAimEngageMode { get; set; }
    public string? GyroApplyTuningToPassthrough { get; set; }
    public string? GyroCompassYaw { get; set; }
    public string? GyroDeadZoneDegPerSec { get; set; }
    public string? GyroEasyAimStickThreshold { get; set; }
    public string? GyroEngageStickDirection { get; set; }
    public string? GyroEngageStickSide { get; set; }
    public string? GyroInvertPitch { get; set; }
    public string? GyroInvertRoll { get; set; }
    public string? GyroInvertYaw { get; set; }
    public string? GyroOutputCurve { get; set; }
    public string? GyroPlayerSpaceYawRelaxFactor { get; set; }
    public string? GyroRealWorldCalibration { get; set; }
    public string? GyroSensitivityH { get; set; }
    public string? GyroSensitivityUnits { get; set; }
    public string? GyroSensitivityV { get; set; }
    public string? GyroSimulation { get; set; }
    public string? GyroSimulationSmoothingMs { get; set; }
    public string? GyroSmoothingAlpha { get; set; }
    public string? GyroSmoothingThresholdDegPerSec { get; set; }
    public string? GyroSmoothingWindowMs { get; set; }
    public string? GyroSpace { get; set; }
    public string? GyroTighteningThresholdDegPerSec { get; set; }
    public string? GyroTiltInnerDz { get; set; }
    public string? GyroTiltRangeDeg { get; set; }
    public string? GyroWorldSpaceSideReductionThreshold { get; set; }
    public string? ImpulseLeftStrength { get; set; }
    public string? ImpulseOverallGain { get; set; }
    public string? ImpulseRightStrength { get; set; }
    public string? ImpulseSwapTriggers { get; set; }
    public string? IrSensorBarCompPercent { get; set; }
    public string? IrSensorBarPos { get; set; }
    public string? IrSmoothingPercent { get; set; }
    public string? LeftAntiDeadZoneX { get; set; }
    public string? LeftAntiDeadZoneY { get; set; }
    public string? LeftCenterOffsetX { get; set; }
    public string? LeftCenterOffsetY { get; set; }
    public string? LeftDeadZoneX { get; set; }
    public string? LeftDeadZoneY { get; set; }
    public string? LeftLinear { get; set; }
    public string? LeftMaxRangeX { get; set; }
    public string? LeftMaxRangeY { get; set; }
    public string? LeftMotorStrength { get; set; }
    public string? LeftSensitivityCurveX { get; set; }
    public string? LeftSensitivityCurveY { get; set; }
    public string? LeftTriggerAntiDeadZone { get; set; }
    public string? LeftTriggerDeadZone { get; set; }
    public string? LeftTriggerMaxRange { get; set; }
    public string? LeftTriggerRouteActivatorMode { get; set; }
    public string? LeftTriggerRouteMode { get; set; }
    public string? LeftTriggerRouteScale { get; set; }
    public string? LeftTriggerRouteSource { get; set; }
    public string? LeftTriggerSensitivityCurve { get; set; }
    public string? MotionGrip { get; set; }
    public string? MotionSteerInnerDz { get; set; }
    public string? MotionSteerOrientIndex { get; set; }
    public string? MotionSteerOuterDz { get; set; }
    public string? PointerFpsSpeed { get; set; }
    public string? PointerMode { get; set; }
    public string? RightAntiDeadZoneX { get; set; }
    public string? RightAntiDeadZoneY { get; set; }
    public string? RightCenterOffsetX { get; set; }
    public string? RightCenterOffsetY { get; set; }
    public string? RightDeadZoneX { get; set; }
    public string? RightDeadZoneY { get; set; }
    public string? RightLinear { get; set; }
    public string? RightMaxRangeX { get; set; }
    public string? RightMaxRangeY { get; set; }
    public string? RightMotorStrength { get; set; }
    public string? RightSensitivityCurveX { get; set; }
    public string? RightSensitivityCurveY { get; set; }
    public string? RightTriggerAntiDeadZone { get; set; }
    public string? RightTriggerDeadZone { get; set; }
    public string? RightTriggerMaxRange { get; set; }
    public string? RightTriggerRouteActivatorMode { get; set; }
    public string? RightTriggerRouteMode { get; set; }
    public string? RightTriggerRouteScale { get; set; }
    public string? RightTriggerRouteSource { get; set; }
    public string? RightTriggerSensitivityCurve { get; set; }
    public string? SteeringAngleRumbleAxis { get; set; }
    public string? SteeringAngleRumbleDeadzone { get; set; }
    public string? SteeringAngleRumbleEnabled { get; set; }
    public string? SteeringAngleRumbleMotor { get; set; }
    public string? SteeringAngleRumbleStrength { get; set; }
    public string? SteeringLockATResistanceEnabled { get; set; }
    public string? SteeringLockLightbarColor { get; set; }
    public string? SteeringLockLightbarColorSource { get; set; }
    public string? SteeringLockLightbarEnabled { get; set; }
    public string? SteeringLockLightbarFadeMs { get; set; }
    public string? SteeringLockLightbarHoldMs { get; set; }
    public string? SteeringLockLightbarPaletteCsv { get; set; }
    public string? SteeringLockPulseMs { get; set; }
    public string? SteeringLockRumbleEnabled { get; set; }
    public string? SteeringLockTriggerVibEnabled { get; set; }
    public string? SwapMotors { get; set; }
    public string? TriggerRumbleFold { get; set; }
    public string? WheelAutoCenter { get; set; }
    public string? WheelRotationRange { get; set; }
    public string? WheelRpmLeds { get; set; }

    /// <summary>Mouse gesture settings per layer.</summary>
    [XmlArray("MouseGestureSettings"), XmlArrayItem("Layer")]
    public MouseGestureLayerSettings[]? MouseGestureSettings { get; set; }

    // ----- Extra mapping lists, stored as JSON objects key → descriptor -----

    public string? RawMappingsJson { get => _raw.Json; set => _raw.Json = value; }
    public string? MidiMappingsJson { get => _midi.Json; set => _midi.Json = value; }
    public string? KbmMappingsJson { get => _kbm.Json; set => _kbm.Json = value; }
    public string? VrMappingsJson { get => _vr.Json; set => _vr.Json = value; }

    /// <summary>Raw-output rows, including edits not flushed yet.</summary>
    [XmlIgnore, JsonIgnore] public RawMappingEntry[] RawMappingEntries => _raw.Entries;
    [XmlIgnore, JsonIgnore] public RawMappingEntry[] MidiMappingEntries => _midi.Entries;
    [XmlIgnore, JsonIgnore] public RawMappingEntry[] KbmMappingEntries => _kbm.Entries;
    [XmlIgnore, JsonIgnore] public RawMappingEntry[] VrMappingEntries => _vr.Entries;

    /// <summary>Binds a raw-output row; a null or empty value removes it. Kept pending until <see cref="FlushRawMappings"/>.</summary>
    public void SetRawMapping(string key, string? value) => _raw.Set(key, value);
    public void SetMidiMapping(string key, string? value) => _midi.Set(key, value);
    public void SetKbmMapping(string key, string? value) => _kbm.Set(key, value);
    public void SetVrMapping(string key, string? value) => _vr.Set(key, value);

    /// <summary>Writes pending raw-output rows into <see cref="RawMappingsJson"/>.</summary>
    public void FlushRawMappings() => _raw.Flush();
    public void FlushMidiMappings() => _midi.Flush();
    public void FlushKbmMappings() => _kbm.Flush();
    public void FlushVrMappings() => _vr.Flush();

    private MappingBlob _raw = new(), _midi = new(), _kbm = new(), _vr = new();

    // ----- Clipboard sections: filled only on a copied setting -----

    /// <summary>The copied slot's profile id.</summary>
    public string? SlotProfileId { get; set; }
    /// <summary>Every row of the copied slot's mapping set.</summary>
    public MappingRow[]? SlotMultiSourceRows { get; set; }
    /// <summary>The rows of the copied slot that read this setting's device.</summary>
    public MappingRow[]? DeviceScopedMultiSourceRows { get; set; }
    public string? SlotDeviceConfigsJson { get; set; }
    public string? SlotExtendedConfigJson { get; set; }
    public string? SlotMidiConfigJson { get; set; }
    public string? SlotKbmConfigJson { get; set; }
    public string? SlotShiftActivatorsJson { get; set; }
    public string? SlotMenusJson { get; set; }
    public string? SlotSetExtrasJson { get; set; }
    public string? SlotMacrosJson { get; set; }
    public string? SlotPerDeviceSettingsJson { get; set; }

    /// <summary>Whether any legacy descriptor or extra mapping row is bound.</summary>
    [XmlIgnore, JsonIgnore]
    public bool HasAnyMapping =>
        MappingTargets.Any(t => !string.IsNullOrEmpty(GetTarget(t)))
        || _raw.Entries.Length > 0 || _midi.Entries.Length > 0
        || _kbm.Entries.Length > 0 || _vr.Entries.Length > 0;

    /// <summary>
    /// Clears every legacy descriptor with its dead zone and bidirectional flag, then writes the
    /// given descriptors, dead zones and flags (target name → value; empty values stay cleared).
    /// </summary>
    public void ClearMappingDescriptors(
        IReadOnlyDictionary<string, string> descriptors,
        IReadOnlyDictionary<string, string> deadZones,
        IReadOnlyDictionary<string, string> bidirectional)
    {
        foreach (var target in MappingTargets)
            SetTarget(target, "");
        foreach (var (target, value) in descriptors)
            if (MappingTargets.Contains(target) && !string.IsNullOrEmpty(value))
                SetTarget(target, value);
        MappingDeadZonesJson = MappingBlob.Write(deadZones);
        MappingBidirectionalJson = MappingBlob.Write(bidirectional);
    }

    private string? GetTarget(string name) => (string?)typeof(PadSetting).GetProperty(name)!.GetValue(this);
    private void SetTarget(string name, string value) => typeof(PadSetting).GetProperty(name)!.SetValue(this, value);

    // ----- Copies, checksum and clipboard JSON -----

    /// <summary>A copy sharing nothing with this setting, pending rows included.</summary>
    public PadSetting CloneDeep()
    {
        var copy = (PadSetting)MemberwiseClone();
        copy._raw = _raw.Clone();
        copy._midi = _midi.Clone();
        copy._kbm = _kbm.Clone();
        copy._vr = _vr.Clone();
        copy.MouseGestureSettings = MouseGestureSettings?.Select(g => g == null ? null! : new MouseGestureLayerSettings
        {
            LayerMask = g.LayerMask,
            Settings = g.Settings?.Clone()!,
        }).ToArray();
        copy.SlotMultiSourceRows = SlotMultiSourceRows?.Select(r => r?.Clone()!).ToArray();
        copy.DeviceScopedMultiSourceRows = DeviceScopedMultiSourceRows?.Select(r => r?.Clone()!).ToArray();
        return copy;
    }

    private static readonly JsonSerializerOptions s_json = new()
    {
        WriteIndented = false,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    /// <summary>
    /// Recomputes <see cref="PadSettingChecksum"/> from the stored content (pending rows are not
    /// part of it until flushed).
    /// </summary>
    public void UpdateChecksum()
    {
        var bytes = JsonSerializer.SerializeToUtf8Bytes(this, s_json);
        PadSettingChecksum = new Guid(MD5.HashData(bytes));
    }

    /// <summary>
    /// The clipboard form of a copied slot: this setting with its sections, and the copied slot's
    /// output type and whether it was a DualShock 4 bundle. Pending rows are flushed first.
    /// </summary>
    public string ToJson(VirtualControllerType outputType, bool isDsBundle)
    {
        FlushRawMappings();
        FlushMidiMappings();
        FlushKbmMappings();
        FlushVrMappings();
        var envelope = new ClipboardEnvelope
        {
            Format = ClipboardFormat,
            OutputType = outputType.ToString(),
            WantSlotWide = isDsBundle,
            PadSetting = this,
        };
        return JsonSerializer.Serialize(envelope, s_json);
    }

    /// <summary>
    /// Reads a clipboard text written by <see cref="ToJson"/>. Returns null when the text is not
    /// such a payload; the source's output type and bundle flag come back through the out
    /// parameters.
    /// </summary>
    public static PadSetting? FromJson(string? json, out VirtualControllerType outputType, out bool wantSlotWide)
    {
        outputType = default;
        wantSlotWide = false;
        if (string.IsNullOrWhiteSpace(json)) return null;
        ClipboardEnvelope? envelope;
        try
        {
            envelope = JsonSerializer.Deserialize<ClipboardEnvelope>(json, s_json);
        }
        catch (JsonException)
        {
            return null;
        }
        if (envelope?.PadSetting == null || envelope.Format != ClipboardFormat) return null;
        if (Enum.TryParse(envelope.OutputType, out VirtualControllerType parsed)) outputType = parsed;
        wantSlotWide = envelope.WantSlotWide;
        var setting = envelope.PadSetting;
        setting.UpdateChecksum();
        return setting;
    }

    private const string ClipboardFormat = "PadForge.PadSetting";

    private sealed class ClipboardEnvelope
    {
        public string? Format { get; set; }
        public string? OutputType { get; set; }
        public bool WantSlotWide { get; set; }
        public PadSetting? PadSetting { get; set; }
    }

    /// <summary>
    /// One extra mapping list: the stored JSON object and, while edits are pending, its decoded
    /// rows.
    /// </summary>
    private sealed class MappingBlob
    {
        private string? _json;
        private SortedDictionary<string, string>? _pending;

        public string? Json
        {
            get => _json;
            set { _json = value; _pending = null; }
        }

        public RawMappingEntry[] Entries =>
            (_pending ?? Read(_json)).Select(p => new RawMappingEntry(p.Key, p.Value)).ToArray();

        public void Set(string key, string? value)
        {
            if (string.IsNullOrEmpty(key)) return;
            _pending ??= Read(_json);
            if (string.IsNullOrEmpty(value)) _pending.Remove(key);
            else _pending[key] = value;
        }

        public void Flush()
        {
            if (_pending == null) return;
            _json = Write(_pending);
            _pending = null;
        }

        public MappingBlob Clone() => new()
        {
            _json = _json,
            _pending = _pending == null ? null : new SortedDictionary<string, string>(_pending, StringComparer.Ordinal),
        };

        /// <summary>A JSON object of the non-empty values, or null when there are none.</summary>
        public static string? Write(IEnumerable<KeyValuePair<string, string>> values)
        {
            var kept = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (var (key, value) in values)
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value)) kept[key] = value;
            return kept.Count == 0 ? null : JsonSerializer.Serialize(kept);
        }

        /// <summary>The rows of a stored JSON object; a missing or malformed blob has none.</summary>
        private static SortedDictionary<string, string> Read(string? json)
        {
            var rows = new SortedDictionary<string, string>(StringComparer.Ordinal);
            if (string.IsNullOrWhiteSpace(json)) return rows;
            try
            {
                var parsed = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
                if (parsed != null)
                    foreach (var (key, value) in parsed)
                        if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value)) rows[key] = value;
            }
            catch (JsonException) { }
            return rows;
        }
    }
}
