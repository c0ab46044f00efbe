namespace PadForge.Common.Input.Peripherals;

using System.Collections.Generic;

/// <summary>A key matrix: the led index in each cell, row by row.</summary>
internal sealed record CorsairMatrix(int Rows, int Cols, int[] Cells)
{
    /// <summary>Finds the cell holding <paramref name="index"/>; false when no cell holds it.</summary>
    public bool TryFind(int index, out int row, out int col)
    {
        // The first matching cell wins when an index appears twice.
        for (int i = 0; i < Cells.Length; i++)
            if (Cells[i] == index)
            {
                // Cells run row by row: with 4 columns, cell 9 is row 2, column 1.
                row = i / Cols;
                col = i % Cols;
                return true;
            }
        // Row and column are zeroed on a miss, so the return value must be checked.
        row = col = 0;
        return false;
    }
}

/// <summary>One lighting zone of a v2 device.</summary>
internal sealed record CorsairV2Zone(string Name, CorsairZoneType Type, int Rows, int Cols);

/// <summary>A Corsair v2 device's layout.</summary>
internal sealed record CorsairV2Device(string Name, ushort ProductId, CorsairDeviceType Type, int Rows, int Cols,
    CorsairV2Zone[] Zones, string Layout)
{
    public byte LightCtrlReg { get; init; } = 0x5f;
    public int PacketSize { get; init; } = 65;
    public byte PictureHandle { get; init; }
    public IReadOnlyList<LightInfo>? OwnLights { get; init; }
    public int OwnBuffer { get; init; }
    public int OwnInterface { get; init; } = 1;
    public bool Monochrome { get; init; }
}
