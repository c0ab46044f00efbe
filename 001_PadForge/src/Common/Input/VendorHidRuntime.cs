using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace PadForge.Common.Input;

/// <summary>Strings a vendor HID collection reports about itself.</summary>
internal static class VendorHidRuntime
{
    /// <summary>Maximum length of a HID string in UTF-16 code units.</summary>
    private const int MaxStringChars = 126;

    /// <summary>The product string on an open handle; null when the device reports none.</summary>
    internal static string? ReadProductString(SafeFileHandle handle)
    {
        if (handle == null || handle.IsInvalid) return null;
        // One unit more than is offered, so the text always ends in a terminator.
        var raw = new byte[(MaxStringChars + 1) * 2];
        if (!SonyHeadsetHid.HidD_GetProductString(handle, raw, (uint)(raw.Length - 2))) return null;
        var text = System.Text.Encoding.Unicode.GetString(raw);
        var end = text.IndexOf('\0');
        return end >= 0 ? text[..end] : text;
    }
}
