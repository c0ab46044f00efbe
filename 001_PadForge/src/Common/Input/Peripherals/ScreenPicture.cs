namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The colours of a screen as a grid of cells, with the grid's size kept beside them.
/// </summary>
internal sealed class ScreenPicture : IEquatable<ScreenPicture>
{
    private readonly int[] _cells;
    /// <summary>
    /// Taken once in the constructor, so the cells array must not change after it is handed in.
    /// </summary>
    private readonly int _hash;

    public int Cols { get; }
    public int Rows { get; }

    public ScreenPicture(int cols, int rows, int[] cells)
    {
        Cols = cols;
        Rows = rows;
        _cells = cells;

        var hash = new HashCode();
        hash.Add(cols);
        hash.Add(rows);
        foreach (int c in cells)
            hash.Add(c);
        _hash = hash.ToHashCode();
    }

    /// <summary>The colour at a point across and down the picture, both 0 to 1.</summary>
    public int At(float across, float down)
    {
        // The cast and clamp keep edge values in range: with Cols 4, across 1 gives 4 and clamps
        // to column 3, and across -0.1 gives 0.
        int x = Math.Clamp((int)(across * Cols), 0, Cols - 1);
        int y = Math.Clamp((int)(down * Rows), 0, Rows - 1);
        return _cells[y * Cols + x];
    }

    /// <summary>Whether the cells are these, at this size.</summary>
    public bool SameCells(int cols, int rows, int[] cells)
    {
        return cols == Cols && rows == Rows
            && _cells.AsSpan().SequenceEqual(cells.AsSpan());
    }

    /// <summary>By the size and the cells.</summary>
    public bool Equals(ScreenPicture other) =>
        ReferenceEquals(this, other)
        || (other is not null && other._hash == _hash
            && SameCells(other.Cols, other.Rows, other._cells));

    public override bool Equals(object obj) => Equals(obj as ScreenPicture);

    /// <summary>
    /// The hash covers the size and every cell, so equal pictures always hash alike. Equals
    /// compares it first to skip most cell-by-cell checks.
    /// </summary>
    public override int GetHashCode() => _hash;
}
