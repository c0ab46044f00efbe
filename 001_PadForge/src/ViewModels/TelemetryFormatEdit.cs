/*
 * Holds one custom telemetry format as a bindable edit copy, with its fields in an observable
 * collection. From builds the copy from a model format, and ToModel builds a fresh model with
 * names and keys trimmed. Copy chains the two to produce an independent duplicate. Changing Kind
 * pushes the new kind into every field edit so their binary and JSON flags match the format.
 * Problem checks the edit in a fixed order and returns the first localized error message, or null
 * when nothing is wrong.
 */
using System;
using System.Collections.ObjectModel;
using PadForge.Common.Input.Telemetry;
using PadForge.Resources.Strings;

namespace PadForge.ViewModels;

/// <summary>Editable snapshot of one custom telemetry format.</summary>
public sealed class TelemetryFormatEdit : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
{
    private string _name = string.Empty;
    private CustomTelemetryKind _kind;
    private int _length;
    private string _key = string.Empty;
    private bool _bigEndian;
    private bool _useGearValues;
    private int _gearReverse = -1;
    private int _gearNeutral;

    /// <summary>Gets the editable copies of the format's fields.</summary>
    public ObservableCollection<TelemetryFieldEdit> Fields { get; } = [];

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value ?? string.Empty);
    }

    public CustomTelemetryKind Kind
    {
        get => _kind;
        set
        {
            // Returning early on an unchanged value avoids re-raising the flags and rewriting
            // every field.
            if (!SetProperty(ref _kind, value))
                return;

            OnPropertyChanged(nameof(IsBinary));
            OnPropertyChanged(nameof(IsJson));
            // Fields added later are not updated here; From passes the kind to each field itself.
            foreach (TelemetryFieldEdit edit in Fields)
                edit.Kind = value;
        }
    }

    public bool IsBinary => _kind == CustomTelemetryKind.Binary;

    public bool IsJson => _kind == CustomTelemetryKind.Json;

    public int Length
    {
        get => _length;
        // Clamped, so 70000 becomes 65507 and -1 becomes 0. Zero turns off the offset check in
        // Problem.
        set => SetProperty(ref _length, Math.Clamp(value, 0, 65507));
    }

    public string Key
    {
        get => _key;
        set => SetProperty(ref _key, value ?? string.Empty);
    }

    public bool BigEndian
    {
        get => _bigEndian;
        set => SetProperty(ref _bigEndian, value);
    }

    public bool UseGearValues
    {
        get => _useGearValues;
        set => SetProperty(ref _useGearValues, value);
    }

    public int GearReverse
    {
        get => _gearReverse;
        set => SetProperty(ref _gearReverse, value);
    }

    public int GearNeutral
    {
        get => _gearNeutral;
        set => SetProperty(ref _gearNeutral, value);
    }

    public static TelemetryFormatEdit From(CustomTelemetryFormat format)
    {
        // Kind is set while Fields is still empty, so the propagation loop in its setter does
        // nothing here.
        var edit = new TelemetryFormatEdit
        {
            Name = format.Name,
            Kind = format.Kind,
            Length = format.Length,
            Key = format.Key,
            BigEndian = format.BigEndian,
            UseGearValues = format.UseGearValues,
            GearReverse = format.GearReverse,
            GearNeutral = format.GearNeutral,
        };
        foreach (CustomTelemetryField field in format.Fields)
        {
            // Null entries in the model list are skipped rather than copied.
            if (field != null)
                edit.Fields.Add(TelemetryFieldEdit.From(field, format.Kind));
        }
        return edit;
    }

    public CustomTelemetryFormat ToModel()
    {
        var format = new CustomTelemetryFormat
        {
            Name = Name.Trim(),
            Kind = Kind,
            Length = Length,
            Key = Key.Trim(),
            BigEndian = BigEndian,
            UseGearValues = UseGearValues,
            GearReverse = GearReverse,
            GearNeutral = GearNeutral,
        };
        foreach (TelemetryFieldEdit field in Fields)
            format.Fields.Add(field.ToModel());
        return format;
    }

    public TelemetryFormatEdit Copy(string name)
    {
        // Round-tripping through the model gives a copy that shares no field edits with this one.
        // Names and keys come back trimmed, but the new name is stored exactly as given.
        TelemetryFormatEdit copy = From(ToModel());
        copy.Name = name;
        return copy;
    }

    /// <summary>
    /// position appears only in the name error, because an invalid name cannot identify the format;
    /// later messages use the trimmed name. Checks stop at the first failure, in field order.
    /// </summary>
    internal string? Problem(int position)
    {
        Strings strings = Strings.Instance;
        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
        string name = Name.Trim();
        if (!CustomTelemetryFormat.IsValidName(name))
        {
            return string.Format(
                culture,
                strings.Telemetry_Formats_ErrorName_Format,
                position);
        }

        foreach (TelemetryFieldEdit field in Fields)
        {
            if (field.Target == CustomTelemetryTarget.Variable && !CustomTelemetryFormat.IsValidName(field.Name.Trim()))
                return string.Format(culture, strings.Telemetry_Formats_ErrorVariable_Format, name);

            // Blank or whitespace-only keys fail for JSON formats, while binary formats ignore
            // Key.
            if (IsJson && string.IsNullOrWhiteSpace(field.Key))
                return string.Format(culture, strings.Telemetry_Formats_ErrorKey_Format, name);

            // Applies only to binary formats with a nonzero Length. With Length 8, a field at
            // Offset 6 whose type has size 4 ends at 10 and fails.
            if (!IsJson && Length > 0 &&
                field.Offset + CustomTelemetryField.SizeOf(field.Type) > Length)
            {
                return string.Format(culture, strings.Telemetry_Formats_ErrorOffset_Format, name, Length);
            }
        }
        return null;
    }
}
