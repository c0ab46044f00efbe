using System;
using System.Collections.Generic;

namespace PadForge.Common.Input.Peripherals;

/// <summary>What one wait on an OpenRGB link came to.</summary>
internal enum OpenRgbReceive
{
    /// <summary>A whole packet arrived.</summary>
    Packet,
    /// <summary>Nothing whole arrived in time; the link is still up.</summary>
    Timeout,
    /// <summary>The server closed the link, or it broke.</summary>
    Closed,
}

/// <summary>How an OpenRGB detector reaches its device.</summary>
internal enum OpenRgbTransport
{
    Hid,
    UsbSerial,
    Wmi,
    Other,
}

/// <summary>One controller as the OpenRGB SDK server describes it.</summary>
internal sealed class OpenRgbController
{
    public int Type { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Vendor { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public string Version { get; init; } = string.Empty;
    public string Serial { get; init; } = string.Empty;
    public string Location { get; init; } = string.Empty;
    public int ActiveMode { get; init; }
    public IReadOnlyList<OpenRgbMode> Modes { get; init; } = Array.Empty<OpenRgbMode>();
    public IReadOnlyList<OpenRgbZone> Zones { get; init; } = Array.Empty<OpenRgbZone>();
    public IReadOnlyList<string> Leds { get; init; } = Array.Empty<string>();
    public uint[] Colors { get; init; } = Array.Empty<uint>();
    public uint Flags { get; init; }
}

/// <summary>One mode of a controller, field for field as the server sends it.</summary>
internal sealed record OpenRgbMode(
    string Name, int Value, uint Flags, uint SpeedMin, uint SpeedMax, uint BrightnessMin, uint BrightnessMax,
    uint ColorsMin, uint ColorsMax, uint Speed, uint Brightness, uint Direction, uint ColorMode, uint[] Colors);

/// <summary>One zone of a controller; a matrix zone carries its cells row by row (0xFFFFFFFF for none).</summary>
internal sealed record OpenRgbZone(
    string Name, int Type, uint LedsMin, uint LedsMax, uint LedsCount, uint MatrixWidth, uint MatrixHeight,
    uint[] Matrix, uint Flags);
