/*
 * Declares sealed records that derive from Op and only hold settings; none of them computes
 * anything here. Each has a constructor and a Deconstruct whose out parameters follow the same
 * order, so values can be built and taken apart positionally. The init setters let callers make
 * changed copies with 'with'. Nothing is checked on construction, so zero, negative, out-of-order
 * or null arguments are stored as given.
 */
namespace HIDMaestro.Internal.Programs
{
internal sealed record FieldOp : Op
{
    public Src From { get; init; }
    public int Center { get; init; }
    public bool Negate { get; init; }
    public int Num { get; init; }
    public int Den { get; init; }
    public int Offset { get; init; }
    public int Min { get; init; }
    public int Max { get; init; }
    public bool Wrap16 { get; init; }
    public int Dst { get; init; }
    public int OutBytes { get; init; }
    public bool OutBigEndian { get; init; }
    /// <summary>
    /// Arguments are stored unchanged, so a zero Den or a Min above Max reaches whatever reads this
    /// op. Keep this parameter order in step with Deconstruct below.
    /// </summary>
    public FieldOp(Src From, int Center, bool Negate, int Num, int Den,
                   int Offset, int Min, int Max, bool Wrap16,
                   int Dst, int OutBytes, bool OutBigEndian)
    {
        this.From = From; this.Center = Center; this.Negate = Negate;
        this.Num = Num; this.Den = Den; this.Offset = Offset;
        this.Min = Min; this.Max = Max; this.Wrap16 = Wrap16;
        this.Dst = Dst;
        this.OutBytes = OutBytes; this.OutBigEndian = OutBigEndian;
    }
    public void Deconstruct(out Src From, out int Center, out bool Negate,
                            out int Num, out int Den, out int Offset,
                            out int Min, out int Max, out bool Wrap16,
                            out int Dst, out int OutBytes, out bool OutBigEndian)
    {
        From = this.From; Center = this.Center; Negate = this.Negate;
        Num = this.Num; Den = this.Den; Offset = this.Offset;
        Min = this.Min; Max = this.Max; Wrap16 = this.Wrap16;
        Dst = this.Dst;
        OutBytes = this.OutBytes; OutBigEndian = this.OutBigEndian;
    }
}

internal sealed record Pack12Op : Op
{
    public int SrcX { get; init; }
    public int SrcY { get; init; }
    public int Dst { get; init; }
    public Pack12Op(int SrcX, int SrcY, int Dst) =>
        (this.SrcX, this.SrcY, this.Dst) = (SrcX, SrcY, Dst);
    public void Deconstruct(out int SrcX, out int SrcY, out int Dst) =>
        (SrcX, SrcY, Dst) = (this.SrcX, this.SrcY, this.Dst);
}

internal sealed record CounterOp : Op
{
    public int Slot { get; init; }
    public int Dst { get; init; }
    public int Width { get; init; }
    public uint Scale { get; init; }
    public uint Add { get; init; }
    public bool BigEndian { get; init; }
    /// <summary>
    /// BigEndian defaults to false, so a call with five arguments stores false, while Deconstruct
    /// still returns all six values.
    /// </summary>
    public CounterOp(int Slot, int Dst, int Width, uint Scale, uint Add,
                     bool BigEndian = false) =>
        (this.Slot, this.Dst, this.Width, this.Scale, this.Add, this.BigEndian) =
        (Slot, Dst, Width, Scale, Add, BigEndian);
    public void Deconstruct(out int Slot, out int Dst, out int Width,
                            out uint Scale, out uint Add, out bool BigEndian) =>
        (Slot, Dst, Width, Scale, Add, BigEndian) =
        (this.Slot, this.Dst, this.Width, this.Scale, this.Add, this.BigEndian);
}

internal sealed record Hat8Op : Op
{
    public Src X { get; init; }
    public Src Y { get; init; }
    public int Center { get; init; }
    public int Deadzone { get; init; }
    public bool YUp { get; init; }
    /// <summary>
    /// Record equality compares this array by reference, so two Hat8Op values with identical table
    /// contents are not equal unless they share the same array instance.
    /// </summary>
    public byte[] Table9 { get; init; }
    public int Dst { get; init; }
    public Hat8Op(Src X, Src Y, int Center, int Deadzone, bool YUp,
                  byte[] Table9, int Dst)
    {
        this.X = X; this.Y = Y; this.Center = Center;
        this.Deadzone = Deadzone; this.YUp = YUp;
        // The caller's array is kept rather than copied, so later writes to that array show
        // through this record.
        this.Table9 = Table9; this.Dst = Dst;
    }
    public void Deconstruct(out Src X, out Src Y, out int Center,
                            out int Deadzone, out bool YUp,
                            out byte[] Table9, out int Dst)
    {
        X = this.X; Y = this.Y; Center = this.Center;
        Deadzone = this.Deadzone; YUp = this.YUp;
        Table9 = this.Table9; Dst = this.Dst;
    }
}

internal sealed record MaxOfOp : Op
{
    /// <summary>
    /// Like the arrays in DecodeTerm, Terms takes part in equality only by reference, and its
    /// elements are not copied.
    /// </summary>
    public DecodeTerm[] Terms { get; init; }
    public int Dst { get; init; }
    public MaxOfOp(DecodeTerm[] Terms, int Dst) =>
        (this.Terms, this.Dst) = (Terms, Dst);
    public void Deconstruct(out DecodeTerm[] Terms, out int Dst) =>
        (Terms, Dst) = (this.Terms, this.Dst);
}

/// <summary>
/// Unlike the records above, this one does not derive from Op; here it serves as the element type
/// of MaxOfOp.Terms.
/// </summary>
internal sealed record DecodeTerm
{
    public Src[] Parts { get; init; }
    public byte[] Table { get; init; }
    public DecodeTerm(Src[] Parts, byte[] Table) =>
        (this.Parts, this.Table) = (Parts, Table);
    public void Deconstruct(out Src[] Parts, out byte[] Table) =>
        (Parts, Table) = (this.Parts, this.Table);
}

}
