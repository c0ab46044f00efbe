using System.Globalization;

namespace PadForge.Engine.Common.Mapping;

/// <summary>What a bounded read bounds.</summary>
public enum BoundedReadKind
{
    /// <summary>A sector of a stick: a direction window around a bearing, between an inner and an
    /// outer edge of the stick's ring.</summary>
    Sector,

    /// <summary>An input read only below an upper limit; its lower edge is the source's dead zone.</summary>
    Below,
}

/// <summary>
/// One bounded read, as <see cref="BoundedReads.Parse"/> reads it back. Edges are in percent of
/// travel along the x and y axes (an ellipse); an outer edge of 0 leaves the read open outward.
/// </summary>
public sealed class BoundedRead
{
    public BoundedReadKind Kind { get; init; }

    /// <summary>The input read inside the bounds, e.g. "Gamepad LeftStickRing".</summary>
    public string Inner { get; init; } = "";

    /// <summary>The sector's bearing in degrees: right 0, up 90, left 180, down 270.</summary>
    public double Center { get; init; }

    /// <summary>How far the sector reaches on either side of <see cref="Center"/>, in degrees; 180 is the full circle.</summary>
    public double HalfWidth { get; init; }

    /// <summary>The inner edge along x and y.</summary>
    public int X { get; init; }
    public int Y { get; init; }

    /// <summary>The outer edge along x and y; 0 for none.</summary>
    public int NextX { get; init; }
    public int NextY { get; init; }
}

/// <summary>
/// The text form of a bounded read, kept in a mapping source's gate: the kind, the inner read and
/// the bounds, joined by '|', numbers in the invariant culture. "Sector|Gamepad LeftStickRing|90|22.5|30|30|66|66"
/// is the upward sector from 30 to 66 percent; "Below|Gamepad LeftTrigger|66" the trigger below 66 percent.
/// </summary>
public static class BoundedReads
{
    private const char Separator = '|';

    /// <summary>The sector around <paramref name="center"/>, <paramref name="halfWidth"/> degrees either
    /// side, from edge (<paramref name="x"/>, <paramref name="y"/>) of <paramref name="ring"/> up to
    /// (<paramref name="nextX"/>, <paramref name="nextY"/>), open outward when those are 0.</summary>
    public static string Sector(double center, double halfWidth, int x, int y, int nextX, int nextY, string ring)
        => string.Join(Separator, nameof(BoundedReadKind.Sector), ring, Text(center), Text(halfWidth),
            Text(x), Text(y), Text(nextX), Text(nextY));

    /// <summary><paramref name="inner"/> read only below <paramref name="limit"/> percent.</summary>
    public static string Below(string inner, int limit)
        => string.Join(Separator, nameof(BoundedReadKind.Below), inner, Text(limit));

    /// <summary>The bounded read a gate holds, or null when it holds none (empty, a plain descriptor, or malformed).</summary>
    public static BoundedRead? Parse(string? text)
    {
        if (string.IsNullOrEmpty(text)) return null;
        var parts = text.Split(Separator);
        switch (parts[0])
        {
            case nameof(BoundedReadKind.Sector) when parts.Length == 8
                && Number(parts[2], out var center) && Number(parts[3], out var halfWidth)
                && Whole(parts[4], out var x) && Whole(parts[5], out var y)
                && Whole(parts[6], out var nextX) && Whole(parts[7], out var nextY):
                return new BoundedRead
                {
                    Kind = BoundedReadKind.Sector, Inner = parts[1], Center = center, HalfWidth = halfWidth,
                    X = x, Y = y, NextX = nextX, NextY = nextY,
                };
            case nameof(BoundedReadKind.Below) when parts.Length == 3 && Whole(parts[2], out var limit):
                return new BoundedRead { Kind = BoundedReadKind.Below, Inner = parts[1], NextX = limit, NextY = limit };
            default:
                return null;
        }
    }

    private static string Text(double value) => value.ToString(CultureInfo.InvariantCulture);

    private static string Text(int value) => value.ToString(CultureInfo.InvariantCulture);

    private static bool Number(string text, out double value)
        => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    private static bool Whole(string text, out int value)
        => int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
}
