using System;

namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>
/// One parsed <c>REGISTER_HID_*</c> macro from an <c>HidFamilies/*.cs</c>
/// source file. Plain data record: no engine, OpenRGB.NET, or P/Invoke
/// dependencies.
/// </summary>
/// <remarks>
/// Discovery seeds <see cref="EnabledByDefault"/> from the macro name
/// alone — the OpenRGB convention is that <c>REGISTER_HID_HIDDEV</c>
/// declares a protocol of uncertain correctness and PadForge opts it out
/// until the HID path is hardware-validated.
/// </remarks>
/// <param name="Family">Source file name without its <c>.cs</c> extension.</param>
/// <param name="Name">The code's human-readable product name.</param>
/// <param name="Detector">The <c>R&quot;(…)&quot;</c> raw-string source, verbatim and unparsed.</param>
/// <param name="Macro">The <c>REGISTER_HID_*</c> macro name verbatim.</param>
/// <param name="Transport">Adapter selected by <paramref name="Macro"/>.</param>
/// <param name="VendorId">System VID, or <see cref="Any"/> for the generic
/// macro's <c>-1</c> sentinel.</param>
/// <param name="ProductId">System PID, or <see cref="Any"/> likewise.</param>
/// <param name="Interface">Device-lib interface number; <see cref="Any"/> for
/// macros that do not carry one (hidapi, SPI).</param>
/// <param name="UsagePage">HID usage page; <see cref="Any"/> when the macro
/// does not specify one.</param>
/// <param name="Usage">HID usage; <see cref="Any"/> likewise.</param>
/// <param name="Bus">Bus family taken as-is (<c>I2C=1</c>, <c>SPI=2</c>,
/// <c>HID=3</c>). <see cref="Any"/> (<c>-1</c>) when the macro names only
/// a transport.</param>
/// <param name="EnabledByDefault">Advertise as an enabled choice. HIDDEV
/// seeds false; all other families true.</param>
/// <param name="FromSettings">OpenRGB's <c>_from_settings</c> variant —
/// still a registration, just one whose protocol reads device-specific
/// configuration under OpenRGB's settings directory.
/// OpenRGB's <c>_simple</c> macros are NOT this: they are plain
/// registrations that never touch the filesystem.</param>
/// <param name="Source">Relative <c>HidFamilies/&lt;Family&gt;.cs</c> path
/// — the audit trail behind every choice in the catalog.</param>
internal sealed record OpenRgbRegistration(
    string Family,
    string Name,
    string Detector,
    string Macro,
    OpenRgbTransport Transport,
    int VendorId,
    int ProductId,
    int Interface,
    int UsagePage,
    int Usage,
    int Bus,
    bool EnabledByDefault,
    bool FromSettings,
    string Source)
{
    /// <summary>Sentinel for an unspecified numeric field.</summary>
    public const int Any = -1;

    /// <summary>True when the macro carries no specific VID/PID — either
    /// <c>_NONSPECIFIC</c> (way-offset selection) or the bare catch-all.</summary>
    public bool IsGeneric => VendorId == Any && ProductId == Any;

    /// <summary>True for the <c>REGISTER_HID_WRAPPED_*</c> family.</summary>
    public bool IsWrapped => Macro.StartsWith("REGISTER_HID_WRAPPED_", StringComparison.Ordinal);
}
