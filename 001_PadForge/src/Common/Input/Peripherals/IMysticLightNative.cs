/*
 * Declares the MSI Mystic Light SDK calls a backend uses: loading, listing devices, and reading or
 * setting each LED's style and colour by device type and index.
 */
namespace PadForge.Common.Input.Peripherals;

/// <summary>The MSI Mystic Light SDK library.</summary>
internal interface IMysticLightNative
{
    bool TryLoad(out string detail);

    int Initialize();

    int GetDeviceInfo(out string[] types, out string[] ledCounts);

    int GetLedStyle(string type, int index, out string style);

    int GetLedColor(string type, int index, out int r, out int g, out int b);

    int SetLedStyle(string type, int index, string style);

    int SetLedColor(string type, int index, int r, int g, int b);

    int Release();

    void Unload();
}
