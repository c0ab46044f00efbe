using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using PadForge.Engine;

namespace PadForge.Common.Input.KeyboardScreens;

/// <summary>
/// Identity of one enumerated keyboard screen. The <see cref="Id"/> keys the editor and (hashed)
/// the config row, so it is rebuilt from hardware every run and never configured. What is there: the
/// Arx Control panel, screen overlays, the S.T.R.I.K.E. 7, or connected Logitech consoles (G510
/// monochrome, G19 color).
/// </summary>
internal sealed record KeyboardScreenInfo(string Id, KeyboardScreenKind Kind, string Name, string Model)
{
    /// <summary>Id of the Arx Control panel.</summary>
    public const string ArxId = "arx";

    /// <summary>Id of the S.T.R.I.K.E. 7's mono screen.</summary>
    public const string Strike7Id = "strike7";

    /// <summary>The most screen overlays there can be.</summary>
    public const int MaxOverlays = 8;

    /// <summary>
    /// OverlayNumber parses whatever follows this prefix, so overlay ids must be exactly prefix
    /// plus digits. Changing the prefix also changes every overlay's row Guid.
    /// </summary>
    private const string OverlayIdPrefix = "overlay";

    /// <summary>
    /// Formatted as four lowercase hex digits into monochrome ids, giving ids of the form
    /// "hid:046d:{pid}:{container}".
    /// </summary>
    private const ushort LogitechVendorId = 0x046D;

    /// <summary>The row Guid of overlay number <paramref name="number"/>'s device.</summary>
    public static Guid OverlayRow(int number) => RowGuidOf(OverlayIdPrefix + number.ToString(CultureInfo.InvariantCulture));

    /// <summary>The number from an overlay screen's <see cref="Id"/>; zero on any other screen.</summary>
    public int OverlayNumber => Kind == KeyboardScreenKind.Overlay
        && int.TryParse(Id.AsSpan(OverlayIdPrefix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out int number)
            ? number : 0;

    /// <summary>The keyboard part of the config row Guid for this screen.</summary>
    public Guid RowGuid => RowGuidOf(Id);

    /// <summary>Hashes a screen id into the keyboard part of its config row Guid.</summary>
    public static Guid RowGuidOf(string id)
    {
        // The row Guid depends on this exact text, so changing the salt or an id's format moves
        // the screen to a new config row.
        return Md5Guid("pfkeyboardscreen|" + id);
    }

    public static KeyboardScreenInfo Arx() =>
        new(ArxId, KeyboardScreenKind.Arx, "Logitech Arx Control", "Arx Control");

    /// <summary>
    /// Overlay(3) gives Id "overlay3" and Name "Screen Overlay 3".
    /// </summary>
    public static KeyboardScreenInfo Overlay(int number)
    {
        // Invariant digits keep the id stable across cultures and parseable by OverlayNumber's
        // NumberStyles.None.
        string num = number.ToString(CultureInfo.InvariantCulture);

        return new($"{OverlayIdPrefix}{num}", KeyboardScreenKind.Overlay, "Screen Overlay " + num, "Screen Overlay");
    }

    public static KeyboardScreenInfo Strike7() =>
        new(Strike7Id, KeyboardScreenKind.Strike7, "Mad Catz S.T.R.I.K.E. 7 Screen", "S.T.R.I.K.E. 7");

    /// <summary>A connected G510/G510s (monochrome), keyed by the console's HID container, or by its
    /// device path when it has none.</summary>
    public static KeyboardScreenInfo Monochrome(ushort pid, string? container, string path) => new(
        string.IsNullOrEmpty(container)
            ? "hid:" + (path ?? string.Empty).ToLowerInvariant()
            : string.Format(CultureInfo.InvariantCulture, "hid:{0:x4}:{1:x4}:{2}",
                LogitechVendorId, pid, container.ToLowerInvariant()),
        KeyboardScreenKind.Monochrome,
        "Logitech " + KeyboardScreenDevices.NameOf(pid) + " Screen",
        KeyboardScreenDevices.NameOf(pid));

    /// <summary>A connected G19 (color), keyed straight off its USB instance path.</summary>
    public static KeyboardScreenInfo G19(string instanceId) => new(
        "usb:" + (instanceId ?? string.Empty).ToLowerInvariant(),
        KeyboardScreenKind.Color,
        "Logitech G19 Screen",
        "G19");

    private static Guid Md5Guid(string identifier)
    {
        using MD5 md5 = MD5.Create();
        // An MD5 digest is exactly the 16 bytes the Guid constructor needs, so the same id always
        // maps to the same Guid.
        return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(identifier)));
    }
}
