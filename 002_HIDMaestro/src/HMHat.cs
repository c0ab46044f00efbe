namespace HIDMaestro;

/// <summary>
/// The D-pad as one hat: 0 when nothing is pressed, then the eight directions clockwise from
/// North. A diagonal counts for both of its directions.
/// </summary>
public enum HMHat : byte
{
    None = 0,
    North = 1,
    NorthEast = 2,
    East = 3,
    SouthEast = 4,
    South = 5,
    SouthWest = 6,
    West = 7,
    NorthWest = 8,
}
