namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// One supported keyboard: its wire matrix, the shape of its key picture, its
/// lights, and which recipe applies.
/// </summary>
internal sealed class RazerLightRow
{
    public ushort ProductId { get; init; }
    public RazerLightPlan Plan { get; init; }

    /// <summary>Rows and columns of the keyboard's matrix.</summary>
    public byte Rows { get; init; }
    public byte Columns { get; init; }

    public string KeyboardRecipe { get; init; }

    /// <summary>The key picture block's origin in the device's linear numbering;
    /// not defaulted because the wrong origin lights the wrong keys silently.</summary>
    public int KeyBase { get; init; }

    /// <summary>The (section, app, device row, device column) writes that
    /// reproduce Synapse for that keyboard, Source naming the capture they are
    /// read from. Empty means the keyboard never lights its keys.</summary>
    public (int Section, int App, int DeviceRow, int DeviceColumn)[] SameKeyCells { get; init; }
        = System.Array.Empty<(int, int, int, int)>();

    /// <summary>Key picture geometry, and the device column count, which is not
    /// always the picture width.</summary>
    public byte KeyRows { get; init; }
    public byte KeyColumns { get; init; }
    /// <summary>
    /// Index device cells with this, not KeyColumns, since the two can differ.
    /// </summary>
    public byte DeviceColumns { get; init; }

    /// <summary>There is a key picture at all.</summary>
    public bool HasKeys => KeyRows > 0;

    public LightInfo[] Lights { get; init; } = System.Array.Empty<LightInfo>();
    public string Source { get; init; }
}
