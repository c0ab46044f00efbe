using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;

namespace PadForge.Common
{
    /// <summary>
    /// Hands files, folders and addresses to the shell, and text to the clipboard.
    /// </summary>
    internal static class ShellLaunch
    {
        /// <summary>Starts what <paramref name="info"/> names; the process handle is not kept.</summary>
        internal static void Start(ProcessStartInfo info)
        {
            Process.Start(info)?.Dispose();
        }

        /// <summary>
        /// Puts text on the clipboard. Another program may hold the clipboard for a moment, so a busy
        /// clipboard is tried a few more times before the failure is passed on.
        /// </summary>
        internal static void SetClipboardText(string text)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    Clipboard.SetText(text);
                    return;
                }
                catch (COMException) when (attempt < 4)
                {
                    Thread.Sleep(50);
                }
            }
        }
    }
}
