namespace PadForge.Common.Input;

using Peripherals;

/// <summary>
/// One colouring target on a RAW keyboard: a key, a colouring group, or — written <c>all</c> — the whole board. A macro's colour
/// applies to every target it lists.
/// </summary>
/// <param name="Usage">The key's HID usage, or <c>0</c> when this target is a group or all-keys.</param>
/// <param name="Group">The colouring-group name, or <c>"all"</c> for every key.</param>
internal readonly record struct KeyColorTarget(ushort Usage, string Group)
{
    /// <summary>The all-keys target.</summary>
    public static readonly KeyColorTarget All = new(0, AllToken);

    /// <summary>
    /// IsAll compares Group with this token. Key targets carry a null Group, so they never test as
    /// all-keys.
    /// </summary>
    public const string AllToken = "all";

    /// <summary>True for a target whose <see cref="Usage"/> is a real key.</summary>
    public bool IsKey => Usage != 0;

    /// <summary>True for the all-keys target (<see cref="AllToken"/>).</summary>
    public bool IsAll => Group == AllToken;

    /// <summary>
    /// Splits the comma-separated target list <see cref="Format"/> produces into
    /// targets, validating each: a <c>k</c>+usage token for a key, a <c>g</c>+group token for a group, or the bare
    /// <see cref="AllToken"/> for all keys. Tokens it does not recognise are skipped.
    /// Duplicates are dropped, order preserved.
    /// </summary>
    public static KeyColorTarget[] Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return [];

        var targets = new List<KeyColorTarget>();
        foreach (var raw in text.Split(','))
        {
            var token = raw.Trim();
            KeyColorTarget target;
            if (token == AllToken)
            {
                target = All;
            }
            else if (token.Length > 1 && token[0] == 'k'
                     && ushort.TryParse(token.AsSpan(1), System.Globalization.NumberStyles.AllowHexSpecifier,
                         System.Globalization.CultureInfo.InvariantCulture, out ushort usage) && usage != 0)
            {
                // The group is null for a key target. Format tests IsKey first, so that null never
                // reaches LightGroups.
                target = new KeyColorTarget(usage, null!);
            }
            else if (token.Length > 1 && token[0] == 'g' && LightGroups.IsValid(token[1..]))
            {
                target = new KeyColorTarget(0, token[1..]);
            }
            else
            {
                continue;
            }

            // Only the first occurrence of a target is kept, and the input order is preserved.
            if (!targets.Contains(target)) targets.Add(target);
        }
        return [.. targets];
    }

    /// <summary>Targets → the persisted comma-separated form <see cref="Parse"/> reads back.</summary>
    public static string Format(IEnumerable<KeyColorTarget> targets)
    {
        var sb = new System.Text.StringBuilder();
        var seen = new HashSet<KeyColorTarget>();
        // A null sequence formats as an empty string.
        foreach (var t in targets ?? [])
        {
            if (!seen.Add(t)) continue;
            var token = t.IsAll
                ? AllToken
                : t.IsKey
                    ? "k" + t.Usage.ToString("X2", System.Globalization.CultureInfo.InvariantCulture)
                    : LightGroups.IsValid(t.Group) ? "g" + t.Group : null;
            if (token is null) continue;
            if (sb.Length > 0) sb.Append(',');
            sb.Append(token);
        }
        return sb.ToString();
    }
}
