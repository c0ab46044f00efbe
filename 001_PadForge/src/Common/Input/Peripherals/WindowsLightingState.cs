using System;
using Microsoft.Win32;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Whether Windows' own Dynamic Lighting lights the LampArray devices. While it does, Windows
/// holds them and this program stays off.
/// </summary>
internal sealed class WindowsLightingState
{
    private const string LightingKey = @"Software\Microsoft\Lighting";
    private const string AmbientValue = "AmbientLightingEnabled";

    private readonly Func<object?> _read;

    public WindowsLightingState() : this(null) { }

    /// <param name="read">Reads the Dynamic Lighting switch; the user's registry by default.</param>
    internal WindowsLightingState(Func<object?>? read) => _read = read ?? ReadSwitch;

    /// <summary>
    /// Whether Windows lights the device at <paramref name="path"/>: Dynamic Lighting exists
    /// (Windows 11 22H2 and later) and its switch is on. A switch never written reads as on,
    /// Windows' own default.
    /// </summary>
    public bool Lights(string path)
    {
        if (string.IsNullOrEmpty(path)) return false;
        var value = _read();
        return value switch
        {
            null => OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22621),
            int n => n != 0,
            _ => true,
        };
    }

    private static object? ReadSwitch()
    {
        if (!OperatingSystem.IsWindows()) return 0;
        using var key = Registry.CurrentUser.OpenSubKey(LightingKey);
        return key?.GetValue(AmbientValue);
    }
}
