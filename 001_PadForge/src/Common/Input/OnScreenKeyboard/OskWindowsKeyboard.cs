using System;
using System.Runtime.InteropServices;

namespace PadForge.Common.Input.OnScreenKeyboard;

/// <summary>
/// The user's keyboard as Windows is set up: which layout follows the focus and
/// how the repeat behaves. Read from the foreground window's thread rather than
/// our own, because the whole point is that the user sees the right characters.
/// </summary>
public static class OskWindowsKeyboard
{
    const uint SPI_GETKEYBOARDSPEED = 0x000A;
    const uint SPI_GETKEYBOARDDELAY = 0x0016;

    [DllImport("user32.dll")]
    static extern nint GetForegroundWindow();

    [DllImport("user32.dll")]
    static extern uint GetWindowThreadProcessId(nint hWnd, nint lpdwProcessId);

    [DllImport("user32.dll")]
    static extern nint GetKeyboardLayout(uint idThread);

    [DllImport("user32.dll", SetLastError = true)]
    static extern bool SystemParametersInfo(uint uiAction, uint uiParam, out uint pvParam, uint fWinIni);

    /// <summary>
    /// HKL of the layout the focused window is using. Zero thread means "no
    /// foreground window"; fall back to ours so lookups still work then.
    /// </summary>
    public static nint ForegroundLayout()
    {
        var fg = GetForegroundWindow();
        // Only the thread id is wanted, so no process id pointer is passed.
        var tid = fg == nint.Zero ? 0 : GetWindowThreadProcessId(fg, nint.Zero);
        return GetKeyboardLayout(tid);
    }

    /// <summary>(delay, rate) in milliseconds for the OSK's auto-repeat.</summary>
    /// <remarks>
    /// Windows stores the delay as a 0..3 setting index (<c>(i + 1) * 250ms</c>)
    /// and the repeat rate as one of 32 discrete speeds; <c>(1000 / (2.5 + speed
    /// * 27.5/31))</c> is the conversion Microsoft documents. The defaults returned
    /// when the call fails are the stock Windows values.
    /// </remarks>
    public static (int DelayMs, int RateMs) RepeatTiming()
    {
        var delayMs = 500;
        var rateMs = 33;
        if (SystemParametersInfo(SPI_GETKEYBOARDDELAY, 0, out var delay, 0))
            delayMs = ((int)Math.Min(delay, 3) + 1) * 250;
        if (SystemParametersInfo(SPI_GETKEYBOARDSPEED, 0, out var speed, 0))
        {
            // The speed is clamped to 31: 0 gives 2.5 Hz, about 400 ms, and 31 gives 30 Hz, about
            // 33 ms, the default above.
            var hz = 2.5 + Math.Min(speed, 31) * 27.5 / 31;
            rateMs = (int)Math.Round(1000 / hz);
        }
        return (delayMs, rateMs);
    }
}
