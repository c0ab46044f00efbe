using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace PadForge.ViewModels;

/// <summary>
/// A user-editable palette swatch for the Lightbar palette modes. Holds the RGB as three settable bytes plus
/// a derived "RRGGBB" <see cref="Hex"/> string (XmlIgnored). Editing the bytes raises <c>Hex</c> so a hex
/// text box bound to <c>Hex</c> (TwoWay) stays in sync; assigning <c>Hex</c> parses it back into the bytes
/// (an optional leading '#' is accepted) and always raises <c>Hex</c>.
/// </summary>
public class LightbarPaletteEntry : ObservableObject
{
    private byte _r;
    private byte _g;
    private byte _b;

    /// <summary>XML-serialization/WPF use only - callers set the bytes.</summary>
    public LightbarPaletteEntry()
    {
    }

    public LightbarPaletteEntry(byte r, byte g, byte b)
    {
        _r = r;
        _g = g;
        _b = b;
    }

    public byte R
    {
        get => _r;
        // SetProperty returns true only on an actual change, so Hex is raised only then.
        set { if (SetProperty(ref _r, value)) OnPropertyChanged(nameof(Hex)); }
    }

    public byte G
    {
        get => _g;
        set { if (SetProperty(ref _g, value)) OnPropertyChanged(nameof(Hex)); }
    }

    public byte B
    {
        get => _b;
        set { if (SetProperty(ref _b, value)) OnPropertyChanged(nameof(Hex)); }
    }

    [System.Xml.Serialization.XmlIgnore]
    public string Hex
    {
        // Always six uppercase digits with no '#', e.g. R=255, G=128, B=0 gives "FF8000".
        get => $"{_r:X2}{_g:X2}{_b:X2}";
        set
        {
            if (!string.IsNullOrEmpty(value))
            {
                var s = value.Trim();
                // Only one leading '#' is removed, so "##FF8000" then fails the length check.
                if (s.StartsWith("#"))
                {
                    s = s.Substring(1);
                }

                // "#ff8000" and " FF8000 " both set 255, 128, 0; any other length or an unparsable
                // pair leaves all three bytes unchanged.
                if (s.Length == 6
                    && byte.TryParse(s.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r)
                    && byte.TryParse(s.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g)
                    && byte.TryParse(s.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                {
                    R = r;
                    G = g;
                    B = b;
                }
            }

            // Raised even when parsing failed or nothing changed, so a TwoWay box holding rejected
            // text re-reads the getter and shows the current colour again.
            OnPropertyChanged(nameof(Hex));
        }
    }
}
