using System;
using Microsoft.Win32;

namespace PadForge.Services;

/// <summary>
/// Starting PadForge when the user logs in: the program's entry under the user's Run key.
/// </summary>
internal static class StartupHelper
{
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string ValueName = "PadForge";

    /// <summary>Whether the Run key starts this program at login.</summary>
    internal static bool IsStartupEnabled()
    {
        try
        {
            using RegistryKey? key = Registry.CurrentUser.OpenSubKey(RunKey);
            return key?.GetValue(ValueName) is string command && !string.IsNullOrWhiteSpace(command);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Adds or removes the program's Run entry.</summary>
    internal static void SetStartupEnabled(bool enabled)
    {
        try
        {
            using RegistryKey? key = Registry.CurrentUser.CreateSubKey(RunKey, true);
            if (key == null) return;
            if (enabled && Environment.ProcessPath is { } exe)
                key.SetValue(ValueName, "\"" + exe + "\"", RegistryValueKind.String);
            else
                key.DeleteValue(ValueName, false);
        }
        catch
        {
            // Without access to the Run key the setting stays as Windows has it.
        }
    }
}
