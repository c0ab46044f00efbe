/*
 * Turns a user-authored format into a decoder for raw telemetry datagrams. The constructor copies
 * the format and matches each Variable-target field to a position in the supplied variable list
 * once, so decoding does no name lookups. TryRead picks the JSON or binary path by Kind. Each path
 * turns matched fields into doubles and hands them to Apply, which scales each one and writes its
 * target member of the shared TelemetryFrame. A successful read also marks the frame with this
 * format's name.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Text.Json;

namespace PadForge.Common.Input.Telemetry;

/// <summary>
/// An installed format resolved against the installed variables, ready to
/// decode datagrams.
/// </summary>
internal sealed class CompiledTelemetryFormat
{
    private readonly CustomTelemetryFormat _format;
    /// <summary>
    /// Parallel to Fields: entry i holds the position in the constructor's variables list for field
    /// i, or -1 when the field is not a Variable target or no name matched.
    /// </summary>
    private readonly int[] _variableIndex;

    public string Name => _format.Name;

    /// <summary>
    /// A JSON format can be recognised only by its required Key path, and a binary one only by its
    /// fixed Length. Without these, any object or any packet size would match, so TryRead refuses
    /// such formats unless pinned.
    /// </summary>
    public bool Detectable => _format.Kind == CustomTelemetryKind.Json
        ? !string.IsNullOrEmpty(_format.Key)
        : _format.Length > 0;

    public CompiledTelemetryFormat(CustomTelemetryFormat format,
        IReadOnlyList<TelemetryVariable> variables)
    {
        _format = format.Clone();
        _variableIndex = new int[_format.Fields.Count];
        for (int i = 0; i < _variableIndex.Length; i++)
        {
            _variableIndex[i] = -1;
            var field = _format.Fields[i];
            if (field.Target != CustomTelemetryTarget.Variable) continue;
            for (int v = 0, n = variables.Count; v < n; v++)
            {
                // Matching ignores case and trims only the field's name; the first matching
                // variable wins, so a later duplicate name is never used.
                if (!string.Equals(variables[v].Name, field.Name?.Trim(), StringComparison.OrdinalIgnoreCase)) continue;
                _variableIndex[i] = v;
                break;
            }
        }
    }

    /// <summary>
    /// Decodes one datagram into the frame. A format that cannot be detected
    /// reads only when pinned.
    /// </summary>
    public bool TryRead(ReadOnlySpan<byte> p, TelemetryFrame f, bool pinned)
    {
        if (!pinned && !Detectable) return false;
        bool ok = _format.Kind == CustomTelemetryKind.Json ? TryReadJson(p, f) : TryReadBinary(p, f);
        if (!ok) return false;

        f.Source = TelemetrySource.Custom;
        f.CustomName = _format.Name;
        return true;
    }

    private bool TryReadBinary(ReadOnlySpan<byte> p, TelemetryFrame f)
    {
        // With Length 0 any size is accepted, and the method returns true even when no field fits
        // inside the packet.
        if (_format.Length > 0 && p.Length != _format.Length) return false;

        var fields = _format.Fields;
        for (int i = 0; i < fields.Count; i++)
        {
            var field = fields[i];
            if (field is null) continue;
            int size = CustomTelemetryField.SizeOf(field.Type);
            // Skips fields that would run past the end: an F32 (4 bytes) at offset 60 in a 62-byte
            // packet fails because 60 > 62 - 4 = 58.
            if (field.Offset < 0 || field.Offset > p.Length - size) continue;
            double raw = ReadBinary(p.Slice(field.Offset, size), field.Type, _format.BigEndian);
            Apply(field, i, raw, f);
        }
        return true;
    }

    private bool TryReadJson(ReadOnlySpan<byte> p, TelemetryFrame f)
    {
        if (!TelemetryDecoders.StartsWithObject(p)) return false;
        JsonDocument doc;
        try { doc = JsonDocument.Parse(p.ToArray()); }
        catch (JsonException) { return false; }

        using (doc)
        {
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object) return false;
            // When Key is set, its path must resolve; this is what lets unpinned detection tell
            // this format's JSON apart from other JSON.
            if (!string.IsNullOrEmpty(_format.Key) && !TryFind(root, _format.Key, out _)) return false;

            var fields = _format.Fields;
            for (int i = 0; i < fields.Count; i++)
            {
                var field = fields[i];
                if (field is null || string.IsNullOrEmpty(field.Key)) continue;
                if (!TryFind(root, field.Key, out var element) || !TryNumber(element, out double raw)) continue;
                Apply(field, i, raw, f);
            }
        }
        return true;
    }

    private void Apply(CustomTelemetryField field, int index, double raw, TelemetryFrame f)
    {
        // Non-finite input, or a product that overflows such as 1e308 * 10, is dropped so NaN or
        // infinity never reaches the frame.
        if (!double.IsFinite(raw)) return;
        double value = raw * field.Scale;
        if (!double.IsFinite(value)) return;

        switch (field.Target)
        {
            // Scale is expected to produce km/h, which this converts to m/s: raw 100 with Scale 1
            // gives 100 / 3.6 ≈ 27.78.
            case CustomTelemetryTarget.Speed: f.SpeedMs = (float)(value / 3.6); break;
            case CustomTelemetryTarget.Rpm: f.Rpm = (float)value; break;
            case CustomTelemetryTarget.MaxRpm: f.MaxRpm = (float)value; break;
            case CustomTelemetryTarget.Gear: f.Gear = Gear(value); break;
            case CustomTelemetryTarget.Throttle: f.Throttle = (float)value; break;
            case CustomTelemetryTarget.Brake: f.Brake = (float)value; break;
            case CustomTelemetryTarget.Clutch: f.Clutch = (float)value; break;
            case CustomTelemetryTarget.Handbrake: f.Handbrake = (float)value; break;
            case CustomTelemetryTarget.Steering: f.Steering = (float)value; break;
            case CustomTelemetryTarget.Driving:
                f.Driving = value != 0;
                f.DrivingReported = true;
                break;
            default:
                // Variable targets, and any target not listed above, land in the slot resolved in
                // the constructor; unresolved fields (-1) and slots beyond the frame's array are
                // ignored.
                int slot = _variableIndex[index];
                if (slot >= 0 && slot < f.Variables.Length) f.Variables[slot] = (float)value;
                break;
        }
    }

    private int Gear(double v)
    {
        // Rounds to nearest, so 2.6 reads as gear 3. With UseGearValues set and GearNeutral 1, raw
        // 1 reads 0; reverse is checked first, so if both settings share a value it reads -1.
        int n = (int)Math.Round(v);
        if (_format.UseGearValues)
        {
            if (n == _format.GearReverse) return -1;
            if (n == _format.GearNeutral) return 0;
            // Unmapped negatives read as reverse.
            return n < 0 ? -1 : n;
        }
        return n < 0 ? -1 : n;
    }

    internal static double ReadBinary(ReadOnlySpan<byte> b, CustomTelemetryType type, bool bigEndian) => type switch
    {
        CustomTelemetryType.U8 => b[0],
        CustomTelemetryType.S8 => (sbyte)b[0],
        CustomTelemetryType.U16 => bigEndian ? BinaryPrimitives.ReadUInt16BigEndian(b) : BinaryPrimitives.ReadUInt16LittleEndian(b),
        CustomTelemetryType.S16 => bigEndian ? BinaryPrimitives.ReadInt16BigEndian(b) : BinaryPrimitives.ReadInt16LittleEndian(b),
        CustomTelemetryType.U32 => bigEndian ? BinaryPrimitives.ReadUInt32BigEndian(b) : BinaryPrimitives.ReadUInt32LittleEndian(b),
        CustomTelemetryType.S32 => bigEndian ? BinaryPrimitives.ReadInt32BigEndian(b) : BinaryPrimitives.ReadInt32LittleEndian(b),
        CustomTelemetryType.F32 => bigEndian ? BinaryPrimitives.ReadSingleBigEndian(b) : BinaryPrimitives.ReadSingleLittleEndian(b),
        _ => bigEndian ? BinaryPrimitives.ReadDoubleBigEndian(b) : BinaryPrimitives.ReadDoubleLittleEndian(b),
    };

    internal static bool TryFind(JsonElement root, string key, out JsonElement element)
    {
        element = root;
        // Walks a dotted path through nested objects, e.g. "car.engine.rpm"; each segment is
        // trimmed, and arrays are not indexed.
        foreach (var part in key.Split('.'))
        {
            if (element.ValueKind != JsonValueKind.Object ||
                !element.TryGetProperty(part.Trim(), out element)) return false;
        }
        return true;
    }

    internal static bool TryNumber(JsonElement element, out double value)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Number:
                value = element.GetDouble();
                return true;
            case JsonValueKind.True:
                value = 1.0;
                return true;
            case JsonValueKind.False:
                value = 0.0;
                return true;
            // Numeric strings such as "3.5" parse with invariant culture, so "3,5" is rejected.
            case JsonValueKind.String:
                return double.TryParse(element.GetString(), NumberStyles.Float,
                    CultureInfo.InvariantCulture, out value);
            default:
                value = 0.0;
                return false;
        }
    }
}
