using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using Wpf.Ui.Controls;

namespace PadForge;

/// <summary>
/// The Win32 declarations MainWindow uses: the full-screen button's native tooltip, the
/// device-interface notification filter and the foreground call.
/// </summary>
public partial class MainWindow : FluentWindow
{
    #region Native Methods

    // Tooltip control messages (commctrl.h): WM_USER + 7, + 50, + 51.
    private const int TTM_RELAYEVENT = 0x0407;
    private const int TTM_ADDTOOLW = 0x0432;
    private const int TTM_DELTOOLW = 0x0433;

    /// <summary>Extended window style: stays above all non-topmost windows.</summary>
    private const int WS_EX_TOPMOST = 0x00000008;

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SetForegroundWindow(nint hWnd);

    /// <summary>A window message, as TTM_RELAYEVENT takes it.</summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct MSG
    {
        public nint hwnd;
        public int message;
        public nint wParam;
        public nint lParam;
        public int time;
        public int pt_x;
        public int pt_y;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    /// <summary>One tool of a tooltip control (TTTOOLINFOW).</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct TOOLINFO
    {
        public int cbSize;
        public int uFlags;
        public nint hwnd;
        public nint uId;
        public RECT rect;
        public nint hinst;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string lpszText;
        public nint lParam;
        public nint lpReserved;
    }

    /// <summary>The device-interface class filter RegisterDeviceNotification takes.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DEV_BROADCAST_DEVICEINTERFACE
    {
        public int dbcc_size;
        public int dbcc_devicetype;
        public int dbcc_reserved;
        public Guid dbcc_classguid;
        public short dbcc_name;
    }

    /// <summary>
    /// Brings the window to the foreground and drops the Topmost that <see cref="ForceToForeground"/>
    /// set to get it there. False when Windows refused the foreground change.
    /// </summary>
    private bool ForceHwndToForeground()
    {
        var hwnd = new WindowInteropHelper(this).Handle;
        bool done = hwnd != nint.Zero && SetForegroundWindow(hwnd);
        // Topmost was only the lever; the window goes back to the normal z-order.
        return YieldFocusToSelf() || done;
    }

    #endregion
}
