/*
 * Holds one telemetry field's settings as bindable properties and normalizes input in the setters:
 * null strings become empty, Offset is clamped, and infinite Scale, Min or Max values are dropped.
 * From copies a model field in, taking the kind from its owning format. ToModel writes a new model
 * field back out with Name and Key trimmed. Kind drives IsBinary and IsJson, and Target drives
 * IsVariable; each setter raises those derived properties only when SetProperty reports that the
 * stored value changed.
 */
using System;
using PadForge.Common.Input.Telemetry;

namespace PadForge.ViewModels;

/// <summary>Editable, UI-bound snapshot of one custom telemetry output mapping.</summary>
public sealed class TelemetryFieldEdit : FiniteObservableObject
{
    private CustomTelemetryTarget _target;
    private string _name = string.Empty;
    private CustomTelemetryKind _kind;
    private int _offset;
    private CustomTelemetryType _type = CustomTelemetryType.F32;
    private string _key = string.Empty;
    private double _scale = 1;
    private double _min;
    private double _max = 1;

    public CustomTelemetryTarget Target
    {
        get => _target;
        set
        {
            if (SetProperty(ref _target, value))
                OnPropertyChanged(nameof(IsVariable));
        }
    }

    public bool IsVariable => _target == CustomTelemetryTarget.Variable;

    public CustomTelemetryKind Kind
    {
        get => _kind;
        set
        {
            if (!SetProperty(ref _kind, value))
                return;

            OnPropertyChanged(nameof(IsBinary));
            OnPropertyChanged(nameof(IsJson));
        }
    }

    public bool IsBinary => _kind == CustomTelemetryKind.Binary;

    public bool IsJson => _kind == CustomTelemetryKind.Json;

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value ?? string.Empty);
    }

    public int Axis { get; set; } = -1;

    public int Offset
    {
        get => _offset;
        // Out-of-range values are clamped rather than rejected, so -5 is stored as 0 and 70000 as
        // 65506.
        set => SetProperty(ref _offset, Math.Clamp(value, 0, 65506));
    }

    public CustomTelemetryType Type
    {
        get => _type;
        set => SetProperty(ref _type, value);
    }

    public string Key
    {
        get => _key;
        set => SetProperty(ref _key, value ?? string.Empty);
    }

    public double Scale
    {
        get => _scale;
        set
        {
            // An infinite value is ignored, so the previous value stays and no change is raised.
            // Min and Max below follow the same rule.
            if (!double.IsInfinity(value)) SetProperty(ref _scale, value);
        }
    }

    public double Min
    {
        get => _min;
        set
        {
            if (!double.IsInfinity(value)) SetProperty(ref _min, value);
        }
    }

    public double Max
    {
        get => _max;
        set
        {
            if (!double.IsInfinity(value)) SetProperty(ref _max, value);
        }
    }

    /// <summary>
    /// Every assignment goes through the setters above, so a model field's offset, strings and
    /// infinite numbers are normalized on the way in. Kind comes from the caller's format kind, not
    /// from the field.
    /// </summary>
    public static TelemetryFieldEdit From(CustomTelemetryField field, CustomTelemetryKind kind) =>
        new()
        {
            Target = field.Target,
            Kind = kind,
            Name = field.Name,
            Axis = field.Axis,
            Offset = field.Offset,
            Type = field.Type,
            Key = field.Key,
            Scale = field.Scale,
            Min = field.Min,
            Max = field.Max,
        };

    /// <summary>
    /// Kind is not written out; the owning format's ToModel stores it. Trimming happens only here,
    /// so the edit can hold surrounding spaces while the user types.
    /// </summary>
    public CustomTelemetryField ToModel() =>
        new()
        {
            Target = Target,
            Name = Name.Trim(),
            Axis = Axis,
            Offset = Offset,
            Type = Type,
            Key = Key.Trim(),
            Scale = Scale,
            Min = Min,
            Max = Max,
        };
}
