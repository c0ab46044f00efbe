using System;

namespace PadForge.Common.Input.WinUsbKeyboards
{
    /// <summary>The WinUSB calls a taken-over keyboard's or mouse's channel is made of.</summary>
    internal interface IKeyboardUsb : IDisposable
    {
        void SetTimeout(byte pipe, int timeoutMs);

        /// <summary>The interface's number, its class, its interrupt-in pipe (0 for none) and that pipe's packet size.</summary>
        bool DescribeInterface(out byte number, out byte interfaceClass, out byte inPipe, out ushort packetSize);

        /// <summary>Reads the configuration descriptor; its length, or 0 on a failure.</summary>
        int ReadConfiguration(byte[] buffer);

        bool ControlIn(byte[] setup, byte[] buffer, out int read);

        bool ControlOut(byte[] setup, byte[] data);

        /// <summary>Reads one transfer; its length, or -1 with the Windows error.</summary>
        int ReadPipe(byte pipe, byte[] buffer, out int error);

        /// <summary>Stops a blocked pipe transfer on this handle.</summary>
        void CancelIo();
    }
}
