namespace HIDMaestro.Internal.Programs;

// The flat entries ReportProgram interprets, one unmanaged struct per kind of stage. Offsets are
// byte indexes into the state block (Src), the report (Dst) or ReportProgram's tables (Table).

/// <summary>A run of bytes copied, or of words byte-swapped (Len is then the word count).</summary>
internal struct CopyE
{
    public int Src, Dst, Len;
}

/// <summary>A 256-entry table from one state byte, ORed into one report byte.</summary>
internal struct RemapE
{
    public int Src, Dst, Table;
}

/// <summary>A bit read from the state block, and when it is a field, its scaling and store.</summary>
internal struct FieldE
{
    public int ByteOff, Shift, Bits;
    public uint Mask;
    public int BigEndianWord;
    public int Center, Negate, Num, Den, Offset, Min, Max, Wrap16;
    public int Dst, OutBytes, OutBigEndian;
}

/// <summary>Two 16-bit values packed as a 12-bit pair into three bytes.</summary>
internal struct PackE
{
    public int X, Y, Dst;
}

/// <summary>A counter slot, scaled and offset, written Width bytes wide.</summary>
internal struct CounterE
{
    public int Slot, Dst, Width, BigEndian;
    public uint Scale, Add;
}

/// <summary>Two axis reads turned into one of nine hat values through a table.</summary>
internal struct HatE
{
    public FieldE X, Y;
    public int Center;
    public long Dz2;
    public int YUp, Dst, Table;
}

/// <summary>The greatest of a run of decode terms.</summary>
internal struct MaxE
{
    public int Dst, TermStart, TermCount;
}

/// <summary>One decode term: its parts index one table.</summary>
internal struct DTermE
{
    public int PartStart, PartCount, Table;
}

/// <summary>A conditional block: its condition's groups and its ops.</summary>
internal struct BlockE
{
    public int GroupStart, GroupCount, OpStart, OpCount;
}

/// <summary>One condition term; InCount 0 compares against Value.</summary>
internal struct TermE
{
    public int Register;
    public uint Mask, Value;
    public int NotEqual, InStart, InCount;
}

/// <summary>One op of a block: Kind 0 constant bytes, 1 a copy, 2 a counter.</summary>
internal struct BlockOpE
{
    public int Kind, Src, Dst, Len, Slot, BigEndian;
    public uint Scale, Add;
}
