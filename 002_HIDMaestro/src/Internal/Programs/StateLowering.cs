/*
 * Turns a codec's JSON list of report fields into a ProgramSpec that writes a fixed-size state
 * block, or returns null with a reason when a field cannot be lowered. Each field is checked
 * against the keys its type allows. It then claims the bytes or bits it occupies, so that no two
 * fields write the same bit, and adds one or more ops for them. Rolling counters and some
 * timestamps also add a StateFeed, and their CounterOp carries that feed's index. Constant bytes
 * (the report id and plain uint8 initials) go into a template that becomes a leading ConstOp when
 * any of its bytes is nonzero. CodecReports picks the field list, block size and report id out of
 * a descriptor root so they can be passed to Lower.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text.Json;

namespace HIDMaestro.Internal.Programs;

/// <summary>
/// Lowers a codec's report fields into a program that writes the state block, and the feeds that
/// program reads. A report whose fields cannot be lowered exactly is declined with a reason.
/// </summary>
internal static class StateLowering
{
    // A dpad flag maps to its resolved counterpart; every other flag passes through.
    private static GpFlag Resolved(GpFlag f) => f switch
    {
        GpFlag.DpadUp => GpFlag.DpadUpResolved,
        GpFlag.DpadDown => GpFlag.DpadDownResolved,
        GpFlag.DpadLeft => GpFlag.DpadLeftResolved,
        GpFlag.DpadRight => GpFlag.DpadRightResolved,
        _ => f,
    };

    // Every button name the codec's button enum holds, with its value, so the program can never read
    // a name that names nothing, or names the wrong value of one that does exist.
    public static readonly IReadOnlyDictionary<string, uint> ButtonNames = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase)
    {
        ["None"] = 0, ["A"] = 1, ["B"] = 2, ["X"] = 4, ["Y"] = 8,
        ["LeftBumper"] = 0x10, ["RightBumper"] = 0x20, ["Back"] = 0x40, ["Start"] = 0x80,
        ["LeftStick"] = 0x100, ["RightStick"] = 0x200, ["Guide"] = 0x400, ["Touchpad"] = 0x800,
        ["Share"] = 0x1000, ["RightPaddle"] = 0x2000, ["LeftPaddle"] = 0x4000, ["Misc1"] = 0x8000,
        ["RightPaddle2"] = 0x10000, ["LeftPaddle2"] = 0x20000, ["RightTouchpad"] = 0x40000,
        ["LeftStickTouch"] = 0x80000, ["RightStickTouch"] = 0x100000, ["LeftGripTouch"] = 0x200000,
        ["RightGripTouch"] = 0x400000, ["LeftTriggerClick"] = 0x800000, ["RightTriggerClick"] = 0x1000000,
        ["LeftTouchpad"] = 0x800, ["Cross"] = 1, ["Circle"] = 2, ["Square"] = 4, ["Triangle"] = 8,
    };

    // Digital values a button mask names besides the codec's buttons, keyed by the words a codec writes for them.
    private static readonly Dictionary<string, GpFlag> s_buttonFlags = new(StringComparer.Ordinal)
    {
        ["LT_DIGITAL"] = GpFlag.TriggerLeft, ["RT_DIGITAL"] = GpFlag.TriggerRight,
        ["DPAD_UP"] = GpFlag.DpadUp, ["DPAD_DOWN"] = GpFlag.DpadDown, ["DPAD_LEFT"] = GpFlag.DpadLeft,
        ["DPAD_RIGHT"] = GpFlag.DpadRight, ["LEFTPAD_TOUCH"] = GpFlag.Touch1, ["RIGHTPAD_TOUCH"] = GpFlag.Touch2,
    };

    // Status bits a bitfield names, keyed by the words a codec writes for them.
    private static readonly Dictionary<string, GpFlag> s_bitfieldFlags = new(StringComparer.Ordinal)
    {
        ["batteryCharging"] = GpFlag.Charging, ["batteryFull"] = GpFlag.BatteryFull,
        ["micMuted"] = GpFlag.Mute, ["headphonesConnected"] = GpFlag.Headphone, ["cableConnected"] = GpFlag.CableConnected,
    };

    // The float slot named by each semantic.
    private static readonly Dictionary<string, GpFloat> s_floats = new(StringComparer.Ordinal)
    {
        ["leftStickX"] = GpFloat.LeftStickX, ["leftStickY"] = GpFloat.LeftStickY,
        ["rightStickX"] = GpFloat.RightStickX, ["rightStickY"] = GpFloat.RightStickY,
        ["leftTrigger"] = GpFloat.LeftTrigger, ["rightTrigger"] = GpFloat.RightTrigger,
        ["accelGX"] = GpFloat.AccelX, ["accelGY"] = GpFloat.AccelY, ["accelGZ"] = GpFloat.AccelZ,
        ["gyroDpsX"] = GpFloat.GyroX, ["gyroDpsY"] = GpFloat.GyroY, ["gyroDpsZ"] = GpFloat.GyroZ,
    };

    /// <summary>
    /// The raw motion value named by each semantic. It is read by an int16-le field that has no
    /// scale, negate or repeat, and by a uint10-be field.
    /// </summary>
    private static readonly Dictionary<string, GpRaw> s_raw = new(StringComparer.Ordinal)
    {
        ["gyroPitch"] = GpRaw.GyroPitch, ["gyroYaw"] = GpRaw.GyroYaw, ["gyroRoll"] = GpRaw.GyroRoll,
        ["accelX"] = GpRaw.AccelX, ["accelY"] = GpRaw.AccelY, ["accelZ"] = GpRaw.AccelZ,
    };

    /// <summary>
    /// The pressure slot named by each semantic, read by uint8-pressure fields. A semantic missing
    /// here declines the report.
    /// </summary>
    private static readonly Dictionary<string, GpPressure> s_pressure = new(StringComparer.Ordinal)
    {
        ["pressureA"] = GpPressure.A, ["pressureB"] = GpPressure.B,
        ["pressureX"] = GpPressure.X, ["pressureY"] = GpPressure.Y,
        ["pressureLeftBumper"] = GpPressure.LeftBumper, ["pressureRightBumper"] = GpPressure.RightBumper,
        ["pressureDpadUp"] = GpPressure.DpadUp, ["pressureDpadRight"] = GpPressure.DpadRight,
        ["pressureDpadDown"] = GpPressure.DpadDown, ["pressureDpadLeft"] = GpPressure.DpadLeft,
    };

    // Every key each kind reads. An object carrying another key names what the codec does not read,
    // so there is no state vector for it and the report is declined.
    private static readonly Dictionary<string, string[]> s_keys = new(StringComparer.Ordinal)
    {
        ["button-mask"] = ["byte", "type", "semantic", "buttons", "bits", "dpad", "triggerThreshold"],
        ["stick12-pair"] = ["byte", "type", "semantic", "min", "max", "invert"],
        ["uint8-axis"] = ["byte", "type", "semantic", "min", "max", "invert", "center"],
        ["uint8-trigger"] = ["byte", "type", "semantic", "min", "max", "invert"],
        ["uint16-trigger"] = ["byte", "type", "semantic", "min", "max", "invert"],
        ["int16-axis"] = ["byte", "type", "semantic", "min", "max", "invert"],
        ["int16-le"] = ["byte", "type", "semantic", "scale", "negate", "repeat"],
        ["uint8"] = ["byte", "type", "semantic", "initial"],
        ["uint8-pressure"] = ["byte", "type", "semantic"],
        ["uint10-be"] = ["byte", "type", "semantic", "center", "resolution", "sourceResolution", "invert"],
        ["uint8-level-map"] = ["byte", "type", "semantic", "levels", "chargingValue", "fullValue"],
        ["uint8-battery"] = ["byte", "type", "semantic", "bits", "fullValue"],
        ["hat-octant"] = ["byte", "type", "semantic", "bits", "neutralValue"],
        ["bitfield"] = ["byte", "type", "semantic", "bits", "buttons"],
        ["touchpad-finger"] = ["byte", "type", "semantic"],
        ["int16-pad"] = ["byte", "type", "semantic", "invert"],
        ["int16-pad-or-stick"] = ["byte", "type", "semantic", "min", "max", "invert"],
        ["uint16-pressure"] = ["byte", "type", "semantic", "min", "max"],
        ["uint8-rolling"] = ["byte", "type", "semantic", "initial", "stride"],
        ["uint32-rolling"] = ["byte", "type", "semantic", "initial", "stride"],
        ["uint16-le"] = ["byte", "type", "semantic", "divisor", "clock", "holdWhile"],
        ["uint32-le"] = ["byte", "type", "semantic", "divisor", "clock", "holdWhile"],
        ["crc32-le"] = ["byte", "bytes", "type", "scope"],
    };

    /// <summary>Lowers the report without allowing feeds.</summary>
    public static ProgramSpec? Lower(JsonElement fields, int size, out string reason) =>
        Lower(fields, size, 0, false, out _, out reason);

    /// <summary>
    /// Lowers <paramref name="fields"/> into one block of <paramref name="size"/> bytes starting at
    /// byte 0. Byte 0 of the template holds the report id; bytes no field writes keep the template's
    /// constant bytes, so the program writes the report byte for byte.
    /// </summary>
    public static ProgramSpec? Lower(
        JsonElement fields,
        int size,
        int reportId,
        bool allowFeeds,
        out StateFeed[] feeds,
        out string reason)
    {
        // Only the three exception kinds below are turned into a declined report; any other
        // exception reaches the caller.
        try
        {
            // LowerFields sets both out values on every return path, including its early declines.
            return LowerFields(fields, size, reportId, allowFeeds, out feeds, out reason);
        }
        catch (Exception exc) when (exc is InvalidOperationException or FormatException or OverflowException)
        {
            // A value of the wrong kind, or a dpad mode the codec does not name, declines rather
            // than throwing.
            feeds = [];
            // The exception's message is kept in the reason, so a bad value such as a non-integer
            // prefix byte can be traced.
            reason = "a field holds a value the lowering cannot read (" + exc.Message + ")";
            return null;
        }
    }

    /// <summary>
    /// Walks the fields in order and stops at the first one that declines. feedList is copied into
    /// feeds only at the end, so a declined report always hands back an empty feed array.
    /// </summary>
    private static ProgramSpec? LowerFields(
        JsonElement fields,
        int size,
        int reportId,
        bool allowFeeds,
        out StateFeed[] feeds,
        out string reason)
    {
        // The reason stays empty when lowering succeeds.
        reason = "";
        feeds = [];
        // A block needs at least one byte, because byte 0 holds the report id.
        if (fields.ValueKind != JsonValueKind.Array) { reason = "the fields are not a list"; return null; }
        if (size < 1) { reason = "the block has no bytes"; return null; }
        List<Op> ops = [];
        List<StateFeed> feedList = [];
        // Counter keys are the semantic plus a width suffix, so "/8" and "/32" counters with the
        // same semantic do not clash.
        HashSet<string> usedCounters = new(StringComparer.Ordinal);

        // The block's bytes, and which of them a field writes.
        byte[] template = new byte[size];
        // The cast keeps only the low eight bits of the id, so 0x1FF would become 0xFF. An id of 0
        // leaves the byte zero.
        template[0] = (byte)reportId;
        // Initial values of plain uint8 bytes, applied to the template once every field has been
        // read.
        SortedDictionary<int, byte> initial = [];
        // For each block byte, a mask of the bits some field has already claimed.
        byte[] claimed = new byte[size];
        // Claims bits of one byte and clears them in the template, so constant bits never mix with
        // written ones. For example, a template byte 0x85 claimed with mask 0x0F becomes 0x80. A
        // byte outside the block reports success without recording anything. A bit already claimed
        // returns false.
        bool Claim(int at, int bits)
        {
            if (at < 0 || at >= size) return true;
            if ((claimed[at] & bits) != 0) return false;
            claimed[at] |= (byte)bits;
            template[at] &= (byte)~bits;
            return true;
        }
        // Claims whole bytes one at a time. A failure partway leaves the earlier bytes claimed,
        // but the caller then declines the whole report anyway.
        bool ClaimBytes(int at, int n) { for (int b = 0; b < n; b++) { if (!Claim(at + b, 255)) return false; } return true; }

        // Set once a CRC field is lowered; any field after it declines the report.
        bool crcSeen = false;
        int index = 0;
        foreach (JsonElement field in fields.EnumerateArray())
        {
            // The label that prefixes every reason, such as "fields[3]".
            string where = $"fields[{index++}]";
            // The CRC must be the last field, because the codec computes it over bytes that the
            // earlier fields have written.
            if (crcSeen) { reason = $"{where} follows the CRC, which the codec computes before it"; return null; }
            if (field.ValueKind != JsonValueKind.Object) { reason = $"{where} is not an object"; return null; }

            // Keys are compared case-insensitively, so "Byte" and "byte" in one object count as
            // the same key written twice.
            Dictionary<string, JsonElement> f = new(StringComparer.OrdinalIgnoreCase);
            foreach (JsonProperty p in field.EnumerateObject())
            {
                if (f.ContainsKey(p.Name)) { reason = $"{where} writes a key twice"; return null; }
                f[p.Name] = p.Value;
            }
            // A missing or non-string type becomes the empty string. That is not a key of s_keys,
            // so the field declines.
            string type = Str(f, "type") ?? "";
            // s_keys serves both as the list of supported types and as each type's allowed keys.
            if (!s_keys.TryGetValue(type, out string[]? keys)) { reason = $"{where} is a {type}, which the codec writes"; return null; }
            foreach (string k in f.Keys)
                if (!keys.Contains(k, StringComparer.OrdinalIgnoreCase))
                { reason = $"{where} ('{type}') sets {k}, which the codec reads"; return null; }

            // invert counts as false when it is missing or is not a JSON boolean.
            string? semantic = Str(f, "semantic");
            bool invert = Bool(f, "invert") ?? false;

            // A crc32-le field without an object scope is skipped. It claims no bytes and does not
            // set crcSeen.
            if (type == "crc32-le")
            {
                // Anchored at the field's byte, or at the block's last four bytes when it names none.
                if (f.TryGetValue("scope", out JsonElement scope) && scope.ValueKind == JsonValueKind.Object)
                {
                    // bytes is a range such as "60-63". Only its first byte anchors the CRC, and a
                    // range that does not parse gives -1, which is declined below.
                    string? bytes = Str(f, "bytes");
                    // The anchor comes from the bytes range, else from byte, else from the last
                    // four bytes. For example, a 64-byte block with neither key anchors at 60.
                    int crcAt = bytes == null ? (Int(f, "byte") ?? size - 4)
                        : TryBitRange(bytes, out int b, out int _) ? b : -1;
                    Dictionary<string, JsonElement> s = new(StringComparer.OrdinalIgnoreCase);
                    foreach (JsonProperty p in scope.EnumerateObject())
                    {
                        if (s.ContainsKey(p.Name)) { reason = $"{where}.scope writes a key twice"; return null; }
                        s[p.Name] = p.Value;
                    }
                    // GetInt32 throws on a non-integer prefix entry, which Lower turns into a
                    // declined report. The byte cast keeps the low eight bits, so 417 becomes 161.
                    byte[] prefix = s.TryGetValue("prefix", out JsonElement pfx) && pfx.ValueKind == JsonValueKind.Array
                        ? pfx.EnumerateArray().Select(x => (byte)x.GetInt32()).ToArray() : [];
                    // from defaults to 0 when it is missing or not a number.
                    int from = s.TryGetValue("from", out JsonElement f0) && f0.ValueKind == JsonValueKind.Number ? f0.GetInt32() : 0;
                    // to defaults to 0 and is clamped to the last byte of the block.
                    int to = Math.Min(s.TryGetValue("to", out JsonElement t0) && t0.ValueKind == JsonValueKind.Number ? t0.GetInt32() : 0, size - 1);
                    // Because && binds tighter than ||, this declines when the CRC passes the
                    // block, when from is negative, or when a non-empty range from..to overlaps
                    // crcAt..crcAt+3. With size 64 and crcAt 60, a range of 0-59 passes but 0-60
                    // declines. The long addition keeps crcAt+4 from overflowing.
                    if (crcAt < 0 || crcAt + 4L > size || from < 0 || from <= to && crcAt <= to && from <= crcAt + 3) { reason = $"{where} covers its own bytes or passes the block"; return null; }
                    if (!ClaimBytes(crcAt, 4)) { reason = $"{where} writes bytes another field writes"; return null; }
                    ops.Add(new GpCrc32Op(prefix, from, to, crcAt));
                    crcSeen = true;
                }
                // Skips the byte-based handling below, which CRC fields do not use.
                continue;
            }

            // A field without an integer byte is skipped after its type and keys have been
            // checked, and it claims nothing.
            int? at1 = Int(f, "byte");
            if (at1 is not int at) continue;
            // A negative byte declines; the reason names only the key.
            if (at < 0) { reason = $"{where}.byte"; return null; }
            if (at >= size) { reason = $"{where}.byte {at} is past the {size}-byte block"; return null; }

            switch (type)
            {
                // Packs named buttons, digital flags and trigger thresholds into consecutive bits
                // that start at bit lo of the given byte.
                case "button-mask":
                {
                    // Without a buttons array the field is skipped before it claims any bits.
                    if (!f.TryGetValue("buttons", out JsonElement btns) || btns.ValueKind != JsonValueKind.Array) continue;
                    // Entries that are not strings become null and are skipped like "_"
                    // placeholders.
                    List<string?> names = btns.EnumerateArray().Select(x => x.ValueKind == JsonValueKind.String ? x.GetString() : null).ToList();
                    // Bits default to 0-7 of the byte. A range may reach bit 63, so it can cover
                    // up to eight bytes.
                    int lo = 0, hi = 7;
                    string? bits = Str(f, "bits");
                    if (bits != null && (!TryBitRange(bits, out lo, out hi) || lo < 0 || hi < lo || hi > 63))
                    { reason = $"{where}.bits"; return null; }
                    // bit/8 picks the byte offset and bit&7 the bit within it. For example, bits
                    // "8-15" at byte 5 claim all of byte 6. Bytes past the block pass through
                    // Claim unrecorded.
                    for (int bit = lo; bit <= hi; bit++)
                        if (!Claim(at + bit / 8, 1 << (bit & 7))) { reason = $"{where} writes bits another field writes"; return null; }
                    string? dpad = Str(f, "dpad");
                    // Only a missing dpad key or "resolved" is accepted. Any other string throws,
                    // and Lower turns that into a declined report. A non-string dpad reads as
                    // missing.
                    bool resolved = dpad switch
                    {
                        null => false,
                        "resolved" => true,
                        _ => throw new InvalidOperationException($"dpad '{dpad}'"),
                    };
                    // A max of 0 means no threshold was given, so LT_DIGITAL and RT_DIGITAL stay
                    // plain digital flags.
                    int thresholdMax = 0, thresholdAt = 0;
                    if (f.TryGetValue("triggerThreshold", out JsonElement th))
                    {
                        if (th.ValueKind != JsonValueKind.Object) { reason = $"{where}.triggerThreshold"; return null; }
                        Dictionary<string, JsonElement> t = new(StringComparer.OrdinalIgnoreCase);
                        foreach (JsonProperty p in th.EnumerateObject())
                        {
                            if (t.ContainsKey(p.Name)) { reason = $"{where}.triggerThreshold writes a key twice"; return null; }
                            t[p.Name] = p.Value;
                        }
                        // The threshold object may hold only max and at, both integers, with 1 <=
                        // at <= max <= 65535.
                        if (t.Keys.Any(key => !key.Equals("max", StringComparison.OrdinalIgnoreCase) && !key.Equals("at", StringComparison.OrdinalIgnoreCase))
                            || Int(t, "max") is not int max || Int(t, "at") is not int atValue
                            || max < 1 || max > 65535 || atValue < 1 || atValue > max)
                        { reason = $"{where}.triggerThreshold"; return null; }
                        thresholdMax = max;
                        thresholdAt = atValue;
                    }
                    // Flat pairs of a button index followed by the absolute bit position it is
                    // written to.
                    List<int> buttonBits = [];
                    List<GpFlag> flags = [];
                    List<int> flagAt = [];
                    List<GpTriggerBitOp> triggerBits = [];
                    // The k-th name drives bit lo+k of the range.
                    for (int k = 0; k < names.Count; k++)
                    {
                        string? name = names[k];
                        // Empty and "_" entries leave their bit claimed but write nothing to it,
                        // so the bit stays zero from the cleared template.
                        if (string.IsNullOrEmpty(name) || name == "_") continue;
                        int bit = lo + k;
                        // Names past the bit range, or whose byte lies past the block, are ignored
                        // rather than declined.
                        if (bit > hi || at + bit / 8 >= size) continue;
                        // Absolute bit position across the block. For example, byte 3 with bit 10
                        // gives position 34.
                        int pos = at * 8 + bit;
                        // With a threshold, LT_DIGITAL and RT_DIGITAL become threshold ops on the
                        // matching trigger float instead of digital flags.
                        if (thresholdMax > 0 && (name == "LT_DIGITAL" || name == "RT_DIGITAL"))
                            triggerBits.Add(new GpTriggerBitOp(name == "LT_DIGITAL" ? GpFloat.LeftTrigger : GpFloat.RightTrigger, thresholdMax, thresholdAt, pos));
                        else if (s_buttonFlags.TryGetValue(name, out GpFlag flag))
                        {
                            // In resolved mode each dpad flag is swapped for its resolved
                            // counterpart; the other flags pass through unchanged.
                            flags.Add(resolved ? Resolved(flag) : flag);
                            flagAt.Add(pos);
                        }
                        else if (name.Length > 1 && name[0] == '#')
                        {
                            // "#n" names a button index directly, from 0 to 31. NumberStyles.None
                            // rejects signs and spaces, so "#-1" and "# 3" decline.
                            if (!int.TryParse(name.AsSpan(1), NumberStyles.None, CultureInfo.InvariantCulture, out int button) || button >= 32)
                            { reason = $"{where}: '{name}'"; return null; }
                            buttonBits.Add(button);
                            buttonBits.Add(pos);
                        }
                        else
                        {
                            // The name is trimmed and looked up case-insensitively. Aliases share
                            // bits: Cross and A both map to bit 0, and Touchpad and LeftTouchpad
                            // share one bit.
                            if (!ButtonNames.TryGetValue(name.Trim(), out uint mask))
                            { reason = $"{where}: '{name}' is a button name the codec reads"; return null; }
                            // "None" has mask 0 and writes nothing.
                            if (mask != 0)
                            {
                                // The mask's single set bit gives the button index. For example,
                                // Guide's 0x400 gives 10.
                                buttonBits.Add(BitOperations.TrailingZeroCount(mask));
                                buttonBits.Add(pos);
                            }
                        }
                    }
                    // Each field adds at most one buttons op and one flags op, then its trigger
                    // ops, in that order.
                    if (buttonBits.Count > 0) ops.Add(new GpButtonsOp(buttonBits.ToArray()));
                    if (flags.Count > 0) ops.Add(new GpFlagsOp(flags.ToArray(), flagAt.ToArray()));
                    ops.AddRange(triggerBits);
                    break;
                }

                case "stick12-pair":
                {
                    // Any semantic other than "rightStick", including a missing one, selects the
                    // left stick.
                    bool right = semantic == "rightStick";
                    // The two 12-bit values take three bytes. A field that does not fit is skipped
                    // silently.
                    if (at + 2 >= size) continue;
                    if (!ClaimBytes(at, 3)) { reason = $"{where} writes bytes another field writes"; return null; }
                    // The range defaults to 0..4095 when min or max is missing.
                    ops.Add(new GpStick12Op(right ? GpFloat.RightStickX : GpFloat.LeftStickX, right ? GpFloat.RightStickY : GpFloat.LeftStickY,
                        Int(f, "min") ?? 0, Int(f, "max") ?? 4095, invert, at));
                    break;
                }

                case "uint8-axis":
                case "uint8-trigger":
                case "uint16-trigger":
                case "int16-axis":
                {
                    // A trigger type must name a slot whose numeric value is 4 or 5. An axis type
                    // must name a slot whose numeric value is at most 3.
                    bool trigger = type is "uint8-trigger" or "uint16-trigger";
                    GpFloat? cmd = semantic != null && s_floats.TryGetValue(semantic, out var s)
                        && (trigger ? (byte)s is >= 4 and <= 5 : (byte)s <= 3) ? s : null;
                    if (cmd is null)
                    { reason = $"{where} ('{type}') reads no slot"; return null; }
                    // Default raw ranges: 0..255 for the byte types, -32767..32767 for int16-axis,
                    // and 0..65535 for uint16-trigger.
                    var (absLo, absHi) = type switch
                    { "uint8-axis" or "uint8-trigger" => (0, 255), "int16-axis" => (-32767, 32767), _ => (0, 65535) };
                    int min = Int(f, "min") ?? absLo, max = Int(f, "max") ?? absHi;
                    if (type == "uint8-axis")
                    {
                        // An off-centre rest point re-centres the range around it.
                        int c = Int(f, "center") ?? 128;
                        // A centre other than 128 replaces any given min and max. For example,
                        // centre 140 gives min 13 and max 267.
                        if (c != 128) { min = c - 127; max = c + 127; }
                    }
                    // uint8-axis stores a clamped byte, uint8-trigger a plain byte, and both
                    // 16-bit types a word of two bytes.
                    GpStore store = type == "uint8-axis" ? GpStore.ByteClamped
                        : type == "uint8-trigger" ? GpStore.Byte : GpStore.Word;
                    int n = store == GpStore.Word ? 2 : 1;
                    // A value that would run past the block is skipped, not declined.
                    if (at + n > size) continue;
                    if (!ClaimBytes(at, n)) { reason = $"{where} writes bytes another field writes"; return null; }
                    ops.Add(new GpLinearOp(cmd.Value, min, max, invert, trigger ? 0 : .5, store, at));
                    break;
                }

                case "int16-le":
                {
                    // Without scale, negate or repeat the field is a raw motion word; with any of them
                    // it is a scaled motion float.
                    if (!f.ContainsKey("scale") && !f.ContainsKey("negate") && !f.ContainsKey("repeat"))
                    {
                        // The two bytes are claimed even when the semantic names no raw value. In
                        // that case no op is added and the bytes stay zero.
                        if (at + 2 > size) continue;
                        if (!ClaimBytes(at, 2)) { reason = $"{where} writes bytes another field writes"; return null; }
                        if (semantic != null && s_raw.TryGetValue(semantic, out GpRaw word)) ops.Add(new GpRawOp(word, at, 2));
                        break;
                    }
                    // Scaled motion needs a float slot whose numeric value is 6 or more.
                    GpFloat? raw = semantic != null && s_floats.TryGetValue(semantic, out var s) && (byte)s >= 6 ? s : null;
                    // negate or repeat without a scale declines, as does a semantic that names no
                    // motion slot.
                    if (!f.TryGetValue("scale", out JsonElement scale) || raw is not { } gyro)
                    { reason = $"{where} ('int16-le') writes a raw value in repeats, which the codec writes"; return null; }
                    // A single number sets ratio alone, and a two-element array sets ratio and
                    // ratio2. Any other shape declines.
                    double ratio = 1, ratio2 = 1;
                    if (scale.ValueKind == JsonValueKind.Number) ratio = scale.GetDouble();
                    else if (scale.ValueKind == JsonValueKind.Array && scale.GetArrayLength() == 2)
                        { var a0 = scale[0]; ratio = a0.GetDouble(); a0 = scale[1]; ratio2 = a0.GetDouble(); }
                    else { reason = $"{where}.scale"; return null; }
                    if (ratio == 0) { reason = $"{where} ('int16-le') has a scale of 0, the codec's raw value"; return null; }
                    // Defaults to one copy with no step between copies.
                    int per = 1, step = 0;
                    if (f.TryGetValue("repeat", out JsonElement rpt))
                    {
                        if (rpt.ValueKind != JsonValueKind.Array || rpt.GetArrayLength() != 2)
                        { reason = $"{where}.repeat"; return null; }
                        { var a0 = rpt[0]; per = a0.GetInt32(); a0 = rpt[1]; step = a0.GetInt32(); }
                        // More than one copy needs a step of at least 2, so the two-byte copies
                        // cannot overlap.
                        if (per > 1 && step < 2) { reason = $"{where}.repeat"; return null; }
                    }
                    // Counts the copies whose two bytes fit in the block. With at 10, step 6 and
                    // three copies, a 24-byte block fits all three (22+1 < 24), while a 23-byte
                    // block fits two. A per of 0 or less gives a count of 0, and the field is
                    // skipped.
                    int count = 0; long pos = at;
                    for (int r = 0; r < per && pos + 1 < size; r++) { count++; pos += step; }
                    if (count == 0) continue;
                    // Each copy claims its own two bytes, so a copy that lands on another field's
                    // bytes declines the report.
                    for (int r = 0; r < count; r++) if (!ClaimBytes(at + r * step, 2)) { reason = $"{where} writes bytes another field writes"; return null; }
                    ops.Add(new GpScaledOp(gyro, ratio, ratio2, Bool(f, "negate") ?? false, at, count, step));
                    break;
                }

                case "uint8":
                    if (at >= size) continue;
                    if (!ClaimBytes(at, 1)) { reason = $"{where} writes a byte another field writes"; return null; }
                    // A touchpad packet counter is written from the raw counter. Any other uint8
                    // is a constant whose initial value, default 0, is stored for the template.
                    if (semantic == "touchpadPacketCounter") ops.Add(new GpRawOp(GpRaw.TouchpadCounter, at, 1));
                    else initial[at] = (byte)(Int(f, "initial") ?? 0);
                    break;

                case "uint8-pressure":
                    // The semantic is checked before the bounds, so an unknown pressure name
                    // declines even when the byte would be skipped.
                    if (semantic == null || !s_pressure.TryGetValue(semantic, out GpPressure p0)) { reason = $"{where} names no pressure-sensitive button"; return null; }
                    if (at >= size) continue;
                    if (!ClaimBytes(at, 1)) { reason = $"{where} writes a byte another field writes"; return null; }
                    ops.Add(new GpPressureOp(p0, at));
                    break;

                case "uint10-be":
                {
                    // Both resolutions must be given as integers of at least 1.
                    int res = Int(f, "resolution") ?? 0, source = Int(f, "sourceResolution") ?? 0;
                    if (res < 1 || source < 1) { reason = $"{where} needs both resolutions"; return null; }
                    if (at + 2 > size) continue;
                    if (!ClaimBytes(at, 2)) { reason = $"{where} writes bytes another field writes"; return null; }
                    // The semantic must name a raw motion value. The bytes are already claimed at
                    // this point, but a decline discards the whole report anyway.
                    GpRaw? raw = semantic != null && s_raw.TryGetValue(semantic, out var rw) ? rw : null;
                    if (raw is not GpRaw source2) { reason = $"{where} ('uint10-be') reads no motion value"; return null; }
                    // The centre defaults to 512.
                    ops.Add(new GpTenBitOp(source2, res, source, Int(f, "center") ?? 512, invert, at));
                    break;
                }

                case "uint8-level-map":
                {
                    // At least eleven levels are required; entries after the eleventh are ignored.
                    if (!f.TryGetValue("levels", out JsonElement l) || l.ValueKind != JsonValueKind.Array || l.GetArrayLength() < 11)
                    { reason = $"{where} needs eleven levels"; return null; }
                    if (at >= size) continue;
                    if (!ClaimBytes(at, 1)) { reason = $"{where} writes a byte another field writes"; return null; }
                    // Each level is cast to a byte, keeping its low eight bits.
                    byte[] src = l.EnumerateArray().Select(x => (byte)x.GetInt32()).ToArray();
                    byte[] map = new byte[256];
                    // Inputs 0..10 map to their own level and every higher input maps to the
                    // eleventh. For example, map[7] is levels[7] and map[200] is levels[10].
                    for (int x = 0; x < 256; x++) map[x] = src[Math.Min(x, 10)];
                    // A missing fullValue or chargingValue is passed as -1. The table covers the
                    // whole byte, bits 0-7.
                    ops.Add(new GpTableOp(GpByte.Battery, map, Int(f, "fullValue") ?? -1, Int(f, "chargingValue") ?? -1, at, 0, 7, true));
                    break;
                }

                case "uint8-battery":
                {
                    // Battery bits must lie within the one byte, 0 to 7.
                    int lo = 0, hi = 7;
                    string? bits = Str(f, "bits");
                    if (bits != null && (!TryBitRange(bits, out lo, out hi) || lo < 0 || hi < lo || hi > 7))
                    { reason = $"{where}.bits"; return null; }
                    if (at >= size) continue;
                    for (int b = lo; b <= hi; b++) if (!Claim(at, 1 << b)) { reason = $"{where} writes bits another field writes"; return null; }
                    // A mask as wide as the bit range. For example, "4-6" is three bits wide,
                    // giving 7.
                    int span = (1 << (hi - lo + 1)) - 1;
                    byte[] map = new byte[256];
                    // The map keeps only the low bits that fit the range. For example, 13 & 7
                    // gives 5.
                    for (int v = 0; v < 256; v++) map[v] = (byte)(v & span);
                    int full = Int(f, "fullValue") ?? -1;
                    // fullValue is masked the same way, so 9 in a three-bit range becomes 1. A
                    // missing fullValue stays -1.
                    ops.Add(new GpTableOp(GpByte.Battery, map, full >= 0 ? full & span : -1, -1, at, lo, hi, false));
                    break;
                }

                case "hat-octant":
                {
                    // Whether bits was given is passed on as the op's last argument.
                    bool bitsGiven = Str(f, "bits") != null;
                    int lo = 0, hi = 7;
                    if (bitsGiven && (!TryBitRange(Str(f, "bits")!, out lo, out hi) || lo < 0 || hi < lo || hi > 7))
                    { reason = $"{where}.bits"; return null; }
                    if (at >= size) continue;
                    for (int b = lo; b <= hi; b++) if (!Claim(at, 1 << b)) { reason = $"{where} writes bits another field writes"; return null; }
                    // The neutral value defaults to 8.
                    int neutral = Int(f, "neutralValue") ?? 8;
                    byte[] map = new byte[256];
                    // 0 maps to the neutral value, and any other v maps to (v-1) & 0x0F. For
                    // example, 1 gives 0, 8 gives 7 and 17 gives 0.
                    for (int v = 0; v < 256; v++) map[v] = (byte)(v == 0 ? neutral : ((v - 1) & 0x0F));
                    ops.Add(new GpTableOp(GpByte.Hat, map, -1, -1, at, lo, hi, !bitsGiven));
                    break;
                }

                case "bitfield":
                {
                    // A bitfield without a buttons array claims nothing and writes nothing.
                    if (f.TryGetValue("buttons", out JsonElement btns) && btns.ValueKind == JsonValueKind.Array)
                    {
                        List<string?> names = btns.EnumerateArray().Select(x => x.ValueKind == JsonValueKind.String ? x.GetString() : null).ToList();
                        int lo = 0, hi = 7;
                        string? bits = Str(f, "bits");
                        if (bits != null && (!TryBitRange(bits, out lo, out hi) || lo < 0 || hi < lo || hi > 7))
                        { reason = $"{where}.bits"; return null; }
                        if (at >= size) continue;
                        for (int b = lo; b <= hi; b++) if (!Claim(at, 1 << b)) { reason = $"{where} writes bits another field writes"; return null; }
                        List<GpFlag> vflags = [];
                        List<int> vat = [];
                        // Only names listed in s_bitfieldFlags add a flag. Other names leave their
                        // bit claimed and zero.
                        for (int k = 0; k < names.Count && lo + k <= hi; k++)
                        {
                            if (names[k] != null && s_bitfieldFlags.TryGetValue(names[k]!, out GpFlag b))
                                { vflags.Add(b); vat.Add(at * 8 + lo + k); }
                        }
                        if (vflags.Count > 0) ops.Add(new GpFlagsOp(vflags.ToArray(), vat.ToArray()));
                    }
                    break;
                }

                case "touchpad-finger":
                    // A finger record takes four bytes and is skipped if it does not fit.
                    if (at + 4 > size) continue;
                    if (!ClaimBytes(at, 4)) { reason = $"{where} writes bytes another field writes"; return null; }
                    // "touchpadFinger1" selects finger 1; any other semantic selects finger 0.
                    ops.Add(new GpFingerOp(semantic == "touchpadFinger1" ? 1 : 0, at));
                    break;

                case "int16-pad" or "int16-pad-or-stick":
                {
                    // Maps the semantic to a pad (0 for left, 1 for right) and an axis. Any other
                    // semantic gives -1 and declines.
                    var (which, isY) = semantic switch
                    { "leftPadX" => (0, false), "leftPadY" => (0, true), "rightPadX" => (1, false), "rightPadY" => (1, true),
                      _ => (-1, false) };
                    if (which < 0) { reason = $"{where} ('{type}') names no pad coordinate"; return null; }
                    if (at + 2 > size) continue;
                    if (!ClaimBytes(at, 2)) { reason = $"{where} writes bytes another field writes"; return null; }
                    bool stick = type == "int16-pad-or-stick";
                    // min and max are read only for the stick variant and are passed as 0
                    // otherwise.
                    ops.Add(new GpPadOp(which, isY, stick, stick ? Int(f, "min") ?? -32767 : 0, stick ? Int(f, "max") ?? 32767 : 0, invert, at));
                    break;
                }

                case "uint16-pressure":
                    if (at + 2 > size) continue;
                    if (!ClaimBytes(at, 2)) { reason = $"{where} writes bytes another field writes"; return null; }
                    // "rightPadPressure" selects pad 1 and any other semantic pad 0. The range
                    // defaults to 0..65535.
                    ops.Add(new GpPadPressureOp(semantic == "rightPadPressure" ? 1 : 0, Int(f, "min") ?? 0, Int(f, "max") ?? 65535, at));
                    break;

                case "uint8-rolling" or "uint32-rolling":
                {
                    bool four = type == "uint32-rolling";
                    // Counters need feeds, so the four-argument Lower, which passes allowFeeds
                    // false, always declines them. The counter key is recorded before the bounds
                    // check, so even a skipped field still blocks a second field from using that
                    // counter.
                    if (!allowFeeds) { reason = $"{where} is a rolling counter, which keeps state between frames"; return null; }
                    // Two fields may not drive one counter.
                    if (!usedCounters.Add((semantic ?? $"_b{at}") + (four ? "/32" : "/8"))) { reason = $"{where} shares a counter with another field"; return null; }
                    if (at + (four ? 4 : 1) > size) continue;
                    if (!ClaimBytes(at, four ? 4 : 1)) { reason = $"{where} writes bytes another field writes"; return null; }
                    // The first argument is the index of the feed added on the next line. The two
                    // steps must stay in this order for that index to match.
                    ops.Add(new CounterOp(feedList.Count, at, four ? 4 : 1, 1, 0, false));
                    // The initial value is cast to a byte, and the stride defaults to 1.
                    feedList.Add(new StateFeed(four ? StateFeedKind.Rolling32 : StateFeedKind.Rolling8,
                        (byte)(Int(f, "initial") ?? 0), Int(f, "stride") ?? 1, 0));
                    break;
                }

                case "uint16-le" or "uint32-le":
                {
                    int n = type == "uint16-le" ? 2 : 4;
                    // The divisor must be at least 1 and defaults to 1.
                    int div = Int(f, "divisor") ?? 1;
                    if (div < 1) { reason = $"{where}.divisor"; return null; }
                    bool accumulate = Str(f, "clock") == "accumulate";
                    if (at + n > size) continue;
                    if (!ClaimBytes(at, n)) { reason = $"{where} writes bytes another field writes"; return null; }
                    // Only "sensorTimestamp" adds an op. Other semantics claim their bytes and
                    // leave them zero.
                    if (semantic == "sensorTimestamp")
                    {
                        // A four-byte timestamp that does not accumulate reads the raw 32-bit
                        // timestamp. Two-byte and accumulating timestamps become counters driven
                        // by a feed that carries the divisor.
                        if (n == 4 && !accumulate) ops.Add(new GpRawOp(GpRaw.Timestamp32, at, 4));
                        else
                        {
                            // Any other timestamp is a counter fed between frames.
                            if (!allowFeeds) { reason = $"{where} is a timestamp, which keeps state between frames"; return null; }
                            ops.Add(new CounterOp(feedList.Count, at, n, 1, 0, false));
                            feedList.Add(new StateFeed(accumulate ? StateFeedKind.AccumulateOver : StateFeedKind.TicksOver, 0, 0, (uint)div));
                        }
                    }
                    break;
                }
            }
        }
        // A plain byte's initial value is part of the template.
        foreach (var (at, b2) in initial) template[at] = b2;
        // The ConstOp is added only when some template byte is nonzero, so a report id of 0 with
        // no nonzero initials adds none. When added, it goes first in the op list.
        IEnumerable<Op> serialised = template.Any(x => x != 0) ? ops.Prepend(new ConstOp(0, template)) : ops;
        feeds = feedList.ToArray();
        return new ProgramSpec("stateBlock", size, 0, [], serialised.ToArray(), true);
    }

    /// <summary>
    /// The descriptor's extended report - the top-level `extendedReport` or its `ports` entry -
    /// each with the block size it lowers to and its report id (0 when none is stated).
    /// </summary>
    public static IEnumerable<(string path, JsonElement fields, int size, int reportId)> CodecReports(JsonElement root)
    {
        // Yields nothing unless the root is an object whose extendedReport is an object.
        if (root.ValueKind != JsonValueKind.Object || Get(root, "extendedReport") is not { ValueKind: JsonValueKind.Object } ext) yield break;
        // A ports object takes precedence over any top-level fields list. Ports always report id
        // 0.
        if (Get(ext, "ports") is { ValueKind: JsonValueKind.Object } ports)
        {
            // Ports share one field list, laid out every `stride` bytes; the stride sizes the block.
            if (Get(ports, "fields") is { ValueKind: JsonValueKind.Array } f
                && Get(ports, "stride") is { ValueKind: JsonValueKind.Number } sn && sn.TryGetInt32(out int stride))
                    yield return ("extendedReport.ports", f, stride, 0);
            // Once ports is present, the top-level fields are never read, even if ports lacked
            // fields or a valid stride.
            yield break;
        }
        // An empty fields list yields nothing.
        if (Get(ext, "fields") is not { ValueKind: JsonValueKind.Array } fields || fields.GetArrayLength() == 0) yield break;
        // The size must be an integer that fits in an int.
        if (Get(ext, "size") is not { ValueKind: JsonValueKind.Number } sz || !sz.TryGetInt32(out int size)) yield break;
        // The id stays 0 when reportId is missing, not a string, or empty.
        int id = 0;
        if (Get(ext, "reportId") is { ValueKind: JsonValueKind.String } rid)
        {
            string? hex = rid.GetString();
            if (hex is { Length: > 0 })
            {
                ReadOnlySpan<char> h = hex.AsSpan();
                // The "0x" prefix is optional, so "0x1A" and "1A" both give 26.
                if (h.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) h = h[2..];
                // Hex that does not parse, or does not fit a byte such as "0x100", drops the
                // report entirely rather than falling back to id 0.
                if (!byte.TryParse(h, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out byte v)) yield break;
                id = v;
            }
        }
        yield return ("extendedReport", fields, size, id);
    }

    /// <summary>
    /// Returns the first property whose name matches case-insensitively, or null when there is
    /// none.
    /// </summary>
    private static JsonElement? Get(JsonElement o, string name)
    {
        foreach (JsonProperty p in o.EnumerateObject())
            if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) return p.Value;
        return null;
    }

    /// <summary>
    /// Gives null when the key is missing or its value is not a JSON string.
    /// </summary>
    private static string? Str(Dictionary<string, JsonElement> k, string name) =>
        k.TryGetValue(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

    /// <summary>
    /// Gives null when the value is missing, not a number, fractional, or outside int range, so a
    /// value such as 3.5 reads as if the key were absent.
    /// </summary>
    private static int? Int(Dictionary<string, JsonElement> k, string name) =>
        k.TryGetValue(name, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int n) ? n : null;

    /// <summary>
    /// Gives null for any value that is not true or false.
    /// </summary>
    private static bool? Bool(Dictionary<string, JsonElement> k, string name) =>
        k.TryGetValue(name, out var v) ? v.ValueKind switch { JsonValueKind.True => true, JsonValueKind.False => false, _ => null } : null;

    /// <summary>A bit field is `"6-7"` or `"5"`.</summary>
    private static bool TryBitRange(string text, out int lo, out int hi)
    {
        // "6-7" gives 6 and 7, and "5" gives 5 for both. Text that starts with '-' fails, because
        // the part before the dash is empty. A reversed range such as "7-6" parses unchanged, and
        // the callers reject hi < lo.
        lo = hi = 0;
        string t = text.Trim();
        int d = t.IndexOf('-');
        if (d < 0) { if (!int.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out lo)) return false; hi = lo; return true; }
        return int.TryParse(t.AsSpan(0, d), NumberStyles.Integer, CultureInfo.InvariantCulture, out lo)
            && int.TryParse(t.AsSpan(d + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out hi);
    }
}
