using System;
using System.Runtime.InteropServices;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// A TouchSense mouse reached through WinUSB: the device interface the vendor USB driver binds,
/// opened overlapped for WinUSB, with the HID interface's descriptor, its interrupt pipes and its
/// control transfers. Pipe calls pass no OVERLAPPED and block up to the pipe's timeout.
/// </summary>
internal sealed class WinUsbTouchSenseUsb : ITouchSenseUsb, WinUsbKeyboards.IKeyboardUsb
{
    private const uint GENERIC_READ = 0x80000000, GENERIC_WRITE = 0x40000000;
    private const uint FILE_SHARE_RW = 0x3, OPEN_EXISTING = 3, FILE_FLAG_OVERLAPPED = 0x40000000;
    private const uint PIPE_TRANSFER_TIMEOUT = 0x03;
    private const byte USB_CONFIGURATION_DESCRIPTOR_TYPE = 0x02;
    private const int PipeTypeInterrupt = 3;
    private static readonly nint InvalidHandle = -1;

    private nint _dev;
    private nint _ifh;

    private WinUsbTouchSenseUsb(nint dev, nint ifh)
    {
        _dev = dev;
        _ifh = ifh;
    }

    /// <summary>The device at this interface path, or null when it cannot be opened for WinUSB.</summary>
    internal static WinUsbTouchSenseUsb Open(string path)
    {
        if (string.IsNullOrEmpty(path)) return null;
        try
        {
            nint dev = CreateFile(path, GENERIC_READ | GENERIC_WRITE, FILE_SHARE_RW, IntPtr.Zero,
                OPEN_EXISTING, FILE_FLAG_OVERLAPPED, IntPtr.Zero);
            if (dev == InvalidHandle || dev == IntPtr.Zero) return null;
            if (!WinUsb_Initialize(dev, out nint ifh))
            {
                CloseHandle(dev);
                return null;
            }
            return new WinUsbTouchSenseUsb(dev, ifh);
        }
        // Off Windows, or without winusb.dll, there is no such device.
        catch (DllNotFoundException) { return null; }
        catch (EntryPointNotFoundException) { return null; }
    }

    public void SetTimeout(byte pipe, int timeoutMs)
    {
        uint value = (uint)Math.Max(0, timeoutMs);
        WinUsb_SetPipePolicy(_ifh, pipe, PIPE_TRANSFER_TIMEOUT, sizeof(uint), ref value);
    }

    public bool Describe(out byte interfaceClass, out byte inPipe, out byte outPipe)
    {
        interfaceClass = 0; inPipe = 0; outPipe = 0;
        if (!WinUsb_QueryInterfaceSettings(_ifh, 0, out USB_INTERFACE_DESCRIPTOR iface)) return false;
        interfaceClass = iface.bInterfaceClass;
        // The first interrupt pipe each way; the IN endpoints carry bit 7.
        for (byte p = 0; p < iface.bNumEndpoints; p++)
        {
            if (!WinUsb_QueryPipe(_ifh, 0, p, out WINUSB_PIPE_INFORMATION pipe) || pipe.PipeType != PipeTypeInterrupt)
                continue;
            if ((pipe.PipeId & 0x80) != 0) { if (inPipe == 0) inPipe = pipe.PipeId; }
            else if (outPipe == 0) outPipe = pipe.PipeId;
        }
        return true;
    }

    /// <summary>The interface's number and class, with its first interrupt-in pipe and that pipe's packet size.</summary>
    public bool DescribeInterface(out byte number, out byte interfaceClass, out byte inPipe, out ushort packetSize)
    {
        number = 0; interfaceClass = 0; inPipe = 0; packetSize = 0;
        if (!WinUsb_QueryInterfaceSettings(_ifh, 0, out USB_INTERFACE_DESCRIPTOR iface)) return false;
        number = iface.bInterfaceNumber;
        interfaceClass = iface.bInterfaceClass;
        for (byte p = 0; p < iface.bNumEndpoints; p++)
        {
            if (!WinUsb_QueryPipe(_ifh, 0, p, out WINUSB_PIPE_INFORMATION pipe) || pipe.PipeType != PipeTypeInterrupt
                || (pipe.PipeId & 0x80) == 0)
                continue;
            inPipe = pipe.PipeId;
            packetSize = pipe.MaximumPacketSize;
            break;
        }
        return true;
    }

    public int ReadConfiguration(byte[] buffer)
        => WinUsb_GetDescriptor(_ifh, USB_CONFIGURATION_DESCRIPTOR_TYPE, 0, 0, buffer, (uint)buffer.Length, out uint read)
            ? (int)read : 0;

    public bool ControlIn(byte[] setup, byte[] buffer, out int read)
    {
        bool ok = WinUsb_ControlTransfer(_ifh, Setup(setup), buffer, (uint)buffer.Length, out uint got, IntPtr.Zero);
        read = ok ? (int)got : 0;
        return ok;
    }

    public bool ControlOut(byte[] setup, byte[] data)
        => WinUsb_ControlTransfer(_ifh, Setup(setup), data, (uint)data.Length, out _, IntPtr.Zero);

    public bool WritePipe(byte pipe, byte[] data)
        => WinUsb_WritePipe(_ifh, pipe, data, (uint)data.Length, out uint written, IntPtr.Zero)
            && written == (uint)data.Length;

    public int ReadPipe(byte pipe, byte[] buffer, out int error)
    {
        error = 0;
        if (WinUsb_ReadPipe(_ifh, pipe, buffer, (uint)buffer.Length, out uint read, IntPtr.Zero))
            return (int)Math.Min(read, (uint)buffer.Length);
        error = Marshal.GetLastWin32Error();
        return -1;
    }

    public void CancelIo()
    {
        if (_dev != InvalidHandle && _dev != IntPtr.Zero)
            CancelIoEx(_dev, IntPtr.Zero);
    }

    public void Dispose()
    {
        if (_ifh != IntPtr.Zero) WinUsb_Free(_ifh);
        if (_dev != InvalidHandle && _dev != IntPtr.Zero) CloseHandle(_dev);
        _ifh = IntPtr.Zero;
        _dev = InvalidHandle;
    }

    /// <summary>The eight setup bytes (request type, request, value, index, length; little-endian) as WinUSB's packet.</summary>
    private static WINUSB_SETUP_PACKET Setup(byte[] s) => new()
    {
        RequestType = s[0],
        Request = s[1],
        Value = (ushort)(s[2] | s[3] << 8),
        Index = (ushort)(s[4] | s[5] << 8),
        Length = (ushort)(s[6] | s[7] << 8),
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct WINUSB_SETUP_PACKET
    {
        public byte RequestType;
        public byte Request;
        public ushort Value;
        public ushort Index;
        public ushort Length;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct USB_INTERFACE_DESCRIPTOR
    {
        public byte bLength;
        public byte bDescriptorType;
        public byte bInterfaceNumber;
        public byte bAlternateSetting;
        public byte bNumEndpoints;
        public byte bInterfaceClass;
        public byte bInterfaceSubClass;
        public byte bInterfaceProtocol;
        public byte iInterface;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct WINUSB_PIPE_INFORMATION
    {
        public int PipeType;
        public byte PipeId;
        public ushort MaximumPacketSize;
        public byte Interval;
    }

    [DllImport("winusb.dll", SetLastError = true)]
    private static extern bool WinUsb_Initialize(nint dev, out nint ifh);

    [DllImport("winusb.dll", SetLastError = true)]
    private static extern bool WinUsb_Free(nint ifh);

    [DllImport("winusb.dll", SetLastError = true)]
    private static extern bool WinUsb_ReadPipe(nint ifh, byte pipeId, byte[] buf, uint len,
        out uint transferred, nint overlapped);

    [DllImport("winusb.dll", SetLastError = true)]
    private static extern bool WinUsb_WritePipe(nint ifh, byte pipeId, byte[] buf, uint len,
        out uint transferred, nint overlapped);

    [DllImport("winusb.dll", SetLastError = true)]
    private static extern bool WinUsb_ControlTransfer(nint ifh, WINUSB_SETUP_PACKET setup, byte[] buf, uint len,
        out uint transferred, nint overlapped);

    [DllImport("winusb.dll", SetLastError = true)]
    private static extern bool WinUsb_GetDescriptor(nint ifh, byte type, byte index, ushort languageId,
        byte[] buf, uint len, out uint transferred);

    [DllImport("winusb.dll", SetLastError = true)]
    private static extern bool WinUsb_QueryInterfaceSettings(nint ifh, byte alt, out USB_INTERFACE_DESCRIPTOR desc);

    [DllImport("winusb.dll", SetLastError = true)]
    private static extern bool WinUsb_QueryPipe(nint ifh, byte alt, byte pipeIndex,
        out WINUSB_PIPE_INFORMATION pipe);

    [DllImport("winusb.dll", SetLastError = true)]
    private static extern bool WinUsb_SetPipePolicy(nint ifh, byte pipeId, uint policyType,
        uint valueLen, ref uint value);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern nint CreateFile(string name, uint access, uint share, nint sa,
        uint disp, uint flags, nint tmpl);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CancelIoEx(nint h, nint overlapped);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CloseHandle(nint h);
}
