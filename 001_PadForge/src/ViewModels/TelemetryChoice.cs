/*
 * Supplies the fixed option lists for the telemetry mapping dropdowns. Each TelemetryChoice pairs
 * an enum value with a delegate that produces its label, so Display is read fresh from
 * Strings.Instance every time it is asked for. TelemetryChoices builds the three lists once. Its
 * static constructor subscribes to Strings.Instance, so any string change raises PropertyChanged
 * for Display on every kind and target choice, and bound views read the new text. Type choices use
 * fixed literals and are not re-raised.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using PadForge.Common.Input.Telemetry;
using PadForge.Resources.Strings;

namespace PadForge.ViewModels;

/// <summary>One selectable telemetry control value with localized display text.</summary>
public sealed class TelemetryChoice<T> : INotifyPropertyChanged
{
    /// <summary>
    /// Called on every Display read rather than cached, so the text always follows the current
    /// Strings values.
    /// </summary>
    private readonly Func<string> _display;

    public TelemetryChoice(T value, Func<string> display)
    {
        Value = value;
        _display = display;
    }

    public T Value { get; }

    public string Display => _display();

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raises the change for Display alone, since Value never changes after construction.
    /// </summary>
    internal void RaiseDisplayChanged() =>
        PropertyChanged?.Invoke(
            this,
            new PropertyChangedEventArgs(nameof(Display)));

    /// <summary>
    /// Returns the localized label, so anything that formats a choice as text shows the current
    /// wording rather than the type name.
    /// </summary>
    public override string ToString() => Display;
}

/// <summary>Stable source collections for telemetry-mapping dropdowns.</summary>
public static class TelemetryChoices
{
    // The lists live for the whole process, so this handler is kept for good and re-raises Display
    // on every choice when the strings change.
    static TelemetryChoices() => Strings.Instance.PropertyChanged += delegate
    {
        // Static field initializers run before this constructor body, so Kinds and Targets are
        // already filled when the handler is attached. The handler ignores which string property
        // changed and refreshes every choice.
        foreach (var choice in Kinds) choice.RaiseDisplayChanged();
        foreach (var choice in Targets) choice.RaiseDisplayChanged();
    };

    public static IReadOnlyList<TelemetryChoice<CustomTelemetryKind>> Kinds { get; } =
    [
        new(CustomTelemetryKind.Binary, () => Strings.Instance.Telemetry_Formats_KindBinary),
        new(CustomTelemetryKind.Json, () => Strings.Instance.Telemetry_Formats_KindJson),
    ];

    public static IReadOnlyList<TelemetryChoice<CustomTelemetryTarget>> Targets { get; } =
    [
        new(CustomTelemetryTarget.Variable, () => Strings.Instance.Telemetry_Target_Variable),
        new(CustomTelemetryTarget.Speed, () => Strings.Instance.Telemetry_Target_Speed),
        new(CustomTelemetryTarget.Rpm, () => Strings.Instance.Telemetry_Target_Rpm),
        new(CustomTelemetryTarget.MaxRpm, () => Strings.Instance.Telemetry_Target_MaxRpm),
        new(CustomTelemetryTarget.Gear, () => Strings.Instance.Telemetry_Target_Gear),
        new(CustomTelemetryTarget.Throttle, () => Strings.Instance.Telemetry_Target_Throttle),
        new(CustomTelemetryTarget.Brake, () => Strings.Instance.Telemetry_Target_Brake),
        new(CustomTelemetryTarget.Clutch, () => Strings.Instance.Telemetry_Target_Clutch),
        new(CustomTelemetryTarget.Handbrake, () => Strings.Instance.Telemetry_Target_Handbrake),
        new(CustomTelemetryTarget.Steering, () => Strings.Instance.Telemetry_Target_Steering),
        new(CustomTelemetryTarget.Driving, () => Strings.Instance.Telemetry_Target_Driving),
    ];

    public static IReadOnlyList<TelemetryChoice<CustomTelemetryType>> Types { get; } =
    [
        new(CustomTelemetryType.U8, () => "u8"),
        new(CustomTelemetryType.S8, () => "s8"),
        new(CustomTelemetryType.U16, () => "u16"),
        new(CustomTelemetryType.S16, () => "s16"),
        new(CustomTelemetryType.U32, () => "u32"),
        new(CustomTelemetryType.S32, () => "s32"),
        new(CustomTelemetryType.F32, () => "f32"),
        new(CustomTelemetryType.F64, () => "f64"),
    ];
}
