namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The colors a frame gives a device's keys, groups and lights, layered over whatever lies under it.
/// A frame never changes once made, which is what makes sharing it safe.
/// </summary>
internal sealed class KeyFrame : IEquatable<KeyFrame?>
{
    /// <param name="keys">By usage, in the keyboard's own usage page.</param>
    /// <param name="groups">By group name.</param>
    /// <param name="lights">By lamp address.</param>
    /// <param name="background">The color of the whole device wherever nothing else says otherwise.
    /// <c>null</c> in a frame that only fills the keys it names.</param>
    /// <param name="under">What this is drawn over, wherever it says nothing.</param>
    /// <param name="picture">A picture laid over the device's lamps by where they sit.</param>
    public KeyFrame(IReadOnlyDictionary<ushort, int>? keys, IReadOnlyDictionary<string, int>? groups,
        IReadOnlyDictionary<int, int>? lights, int? background, KeyFrame? under = null, ScreenPicture? picture = null)
    {
        // Copied, so later changes to the caller's dictionaries do not alter the frame. Empty
        // input shares one empty instance.
        Keys = Copy(keys, NoKeys);
        // Group names compare case-sensitively.
        Groups = Copy(groups, NoGroups, StringComparer.Ordinal);
        Lights = Copy(lights, NoLights);

        // Colors are masked to 24 bits the same way everywhere, so equal colors compare equal.
        Background = background is { } all ? all & _colorMask : null;

        // An empty layer underneath is the same as no layer at all.
        Under = under is { IsEmpty: false } ? under : null;

        Picture = picture;

        // Entries are hashed in sorted order, so equal contents hash equally whatever order they
        // were added in.
        var hash = new HashCode();
        foreach (var pair in Keys.OrderBy(p => p.Key))
        {
            hash.Add(pair.Key);
            hash.Add(pair.Value);
        }

        foreach (var pair in Groups.OrderBy(p => p.Key, StringComparer.Ordinal))
        {
            hash.Add(pair.Key);
            hash.Add(pair.Value);
        }

        foreach (var pair in Lights.OrderBy(p => p.Key))
        {
            hash.Add(pair.Key);
            hash.Add(pair.Value);
        }

        hash.Add(Background);
        // Under's hash already covers its own layers, so this hash covers the whole chain.
        hash.Add(Under?.GetHashCode() ?? 0);
        hash.Add(Picture?.GetHashCode() ?? 0);
        _hash = hash.ToHashCode();
    }

    /// <summary>The 24 bits of a color.</summary>
    private const int _colorMask = 0xFFFFFF;

    private readonly int _hash;
    /// <summary>
    /// Built on first use, then reused.
    /// </summary>
    private KeyFrame? _withoutLights;

    /// <summary>Copies <paramref name="source"/> with every color masked, or returns
    /// <paramref name="none"/> when it is empty.</summary>
    private static IReadOnlyDictionary<TKey, int> Copy<TKey>(IReadOnlyDictionary<TKey, int>? source,
        IReadOnlyDictionary<TKey, int> none, IEqualityComparer<TKey>? comparer = null)
        where TKey : notnull
    {
        if (source == null || source.Count == 0)
        {
            return none;
        }

        var copy = new Dictionary<TKey, int>(source.Count, comparer);
        foreach (var pair in source)
        {
            copy[pair.Key] = pair.Value & _colorMask;
        }

        return copy;
    }

    private static readonly IReadOnlyDictionary<ushort, int> NoKeys = new Dictionary<ushort, int>();
    private static readonly IReadOnlyDictionary<string, int> NoGroups = new Dictionary<string, int>(StringComparer.Ordinal);
    private static readonly IReadOnlyDictionary<int, int> NoLights = new Dictionary<int, int>();

    /// <summary>A frame that says nothing at all.</summary>
    public static readonly KeyFrame Empty = new(null, null, null, null);

    public IReadOnlyDictionary<ushort, int> Keys { get; }
    public IReadOnlyDictionary<string, int> Groups { get; }
    public IReadOnlyDictionary<int, int> Lights { get; }
    public int? Background { get; }
    public KeyFrame? Under { get; }
    public ScreenPicture? Picture { get; }

    public bool IsEmpty => Keys.Count == 0 && Groups.Count == 0 && Lights.Count == 0 && Background == null
        && Under == null && Picture == null;

    /// <summary>
    /// Whether any layer of this frame names lamps by address.
    /// </summary>
    public bool HasLights => Lights.Count > 0 || (Under?.HasLights ?? false);

    /// <summary>
    /// This with no lamp addresses in any layer.
    /// </summary>
    public KeyFrame WithoutLights => !HasLights ? this
        : _withoutLights ??= new KeyFrame(Keys, Groups, null, Background, Under?.WithoutLights, Picture);

    public KeyFrame WithPicture(ScreenPicture? picture) => new(Keys, Groups, Lights, Background, Under, picture);

    public bool Equals(KeyFrame? other) =>
        ReferenceEquals(this, other) ||
        (other != null && other._hash == _hash
            // Equal hashes do not prove equal frames, so the contents are compared too.
            && Background == other.Background && Same(Keys, other.Keys)
            && Same(Groups, other.Groups) && Same(Lights, other.Lights)
            && (Under == null ? other.Under == null : Under.Equals(other.Under))
            && (Picture == null ? other.Picture == null : Picture.Equals(other.Picture)));

    private static bool Same<TKey>(IReadOnlyDictionary<TKey, int> a, IReadOnlyDictionary<TKey, int> b)
        where TKey : notnull
    {
        if (a.Count != b.Count)
        {
            return false;
        }

        foreach (var pair in a)
        {
            if (!b.TryGetValue(pair.Key, out var other) || other != pair.Value)
            {
                return false;
            }
        }

        return true;
    }

    public override bool Equals(object? obj) => Equals(obj as KeyFrame);

    public override int GetHashCode() => _hash;

    /// <summary>
    /// Whether two frames say the same thing, with a missing frame counting as an empty one.
    /// </summary>
    public static bool Same(KeyFrame? a, KeyFrame? b) => (a ?? Empty).Equals(b ?? Empty);
}

/// <summary>
/// Works out the colors a frame gives a device's lamps.
/// </summary>
internal static class LightRenderer
{
    /// <summary>
    /// One color per lamp of <paramref name="map"/>, in its order. A lamp no layer names takes the
    /// picture where there is one and no background is set, and otherwise the fill.
    /// </summary>
    public static int[] Render(LightMap? map, int background, KeyFrame? frame)
    {
        var lights = map?.Lights ?? [];
        var colors = new int[lights.Count];
        // A missing frame renders like an empty one.
        frame ??= KeyFrame.Empty;
        var fill = Fill(background, frame);
        // The picture is used only when no layer sets a background. The count check also means a
        // null map never reaches LightPlacement.Of.
        var picture = lights.Count > 0 && !SetsBackground(frame) ? frame.Picture : null;
        var places = picture != null ? LightPlacement.Of(map!) : null;
        for (var i = 0; i < lights.Count; i++)
        {
            if (ColorOf(frame, lights[i]) is { } color)
            {
                colors[i] = color;
            }
            else if (picture != null && !float.IsNaN(places![i * 2]))
            {
                colors[i] = picture.At(places[i * 2], places[i * 2 + 1]);
            }
            else
            {
                colors[i] = fill;
            }
        }

        return colors;
    }

    private static bool SetsBackground(KeyFrame frame)
    {
        for (var layer = frame; layer != null; layer = layer.Under)
        {
            if (layer.Background.HasValue)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The first background any layer sets, or <paramref name="background"/> when none does.
    /// </summary>
    public static int Fill(int background, KeyFrame frame)
    {
        for (var layer = frame; layer != null; layer = layer.Under)
        {
            if (layer.Background is { } wholeOne)
            {
                return wholeOne & 0xFFFFFF;
            }
        }

        return background & 0xFFFFFF;
    }

    /// <summary>
    /// What the first layer that names this lamp says: by address, then by key usage, then by group.
    /// </summary>
    public static int? ColorOf(KeyFrame frame, in LightInfo light)
    {
        for (var layer = frame; layer != null; layer = layer.Under)
        {
            // The first layer with any match wins. A top layer's group color beats an address
            // named further down. Usage is consulted only for key lamps with a nonzero usage.
            if (layer.Lights.TryGetValue(light.Address, out var address)
                || (light.Kind == LightKind.Key && light.Usage != 0 && layer.Keys.TryGetValue(light.Usage, out address))
                || (light.Group != null && layer.Groups.TryGetValue(light.Group, out address)))
            {
                return address;
            }
        }

        return null;
    }

    /// <summary>Whether two rendered color lists are alike.</summary>
    public static bool Same(int[]? a, int[]? b)
    {
        if (ReferenceEquals(a, b))
        {
            return true;
        }

        // One null and one array are never alike. Two nulls were already caught by
        // ReferenceEquals.
        return a != null && b != null && a.Length == b.Length && a.AsSpan().SequenceEqual(b);
    }
}
