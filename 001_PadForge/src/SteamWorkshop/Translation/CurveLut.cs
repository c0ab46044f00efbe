using System.Collections.Generic;
using System.Globalization;

namespace PadForge.SteamWorkshop.Translation;

/// <summary>
/// A response curve as a lookup table: "x,y" points joined by ';', x the input travel and y the
/// output, both 0..1, numbers in the invariant culture ("0,0;0.5,0.25;1,1").
/// </summary>
public static class CurveLut
{
    /// <summary>The points of a curve's text, in their order; a point that does not read as two
    /// numbers is left out, and empty text has none.</summary>
    public static IReadOnlyList<(double X, double Y)> Parse(string? points)
    {
        var result = new List<(double X, double Y)>();
        if (string.IsNullOrEmpty(points)) return result;
        foreach (var point in points.Split(';'))
        {
            var xy = point.Split(',');
            if (xy.Length == 2
                && double.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                && double.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                result.Add((x, y));
        }
        return result;
    }
}
