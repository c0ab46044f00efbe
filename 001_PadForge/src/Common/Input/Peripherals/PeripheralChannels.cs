using System;
using System.Collections.Generic;

namespace PadForge.Common.Input.Peripherals;

/// <summary>A serial line (a COM port) a lighting family talks over.</summary>
internal interface ISerialLineChannel : IDisposable
{
    /// <summary>Writes all the bytes; false when the line did not take them.</summary>
    bool Write(byte[] bytes);

    /// <summary>Reads what has arrived, up to the buffer's length; the count read, 0 on a timeout, -1 on a failure.</summary>
    int Read(byte[] buffer);
}

/// <summary>The HP BIOS WMI method (hpqBIntM) that drives laptop keyboard lighting.</summary>
internal interface IHpBiosChannel : IDisposable
{
    /// <summary>The method's output data; null when the call failed or returned an error.</summary>
    byte[] Call(int command, int commandType, byte[] input);
}

/// <summary>The ASUS ATK ACPI device's method calls.</summary>
internal interface IAtkAcpiChannel : IDisposable
{
    /// <summary>The method's result; null when the call failed.</summary>
    int? Call(uint method, byte[] arguments);
}


/// <summary>The lock the Razer programs take around a device's feature reports.</summary>
internal interface IRazerGuard : IDisposable
{
    /// <summary>Takes the lock, waiting at most <paramref name="waitMs"/>; true when this thread may go on.</summary>
    bool Take(int waitMs);

    /// <summary>Releases the lock this thread took.</summary>
    void Release();
}

/// <summary>The WinUSB calls a TouchSense mouse's channel is made of.</summary>
internal interface ITouchSenseUsb : IDisposable
{
    void SetTimeout(byte pipe, int timeoutMs);

    /// <summary>The HID interface's class and its interrupt endpoints (0 for none).</summary>
    bool Describe(out byte interfaceClass, out byte inPipe, out byte outPipe);

    /// <summary>Reads the configuration descriptor; its length, or 0 on a failure.</summary>
    int ReadConfiguration(byte[] buffer);

    bool ControlIn(byte[] setup, byte[] buffer, out int read);

    bool ControlOut(byte[] setup, byte[] data);

    bool WritePipe(byte pipe, byte[] data);

    /// <summary>Reads one transfer; its length, or -1 with the Windows error.</summary>
    int ReadPipe(byte pipe, byte[] buffer, out int error);

    /// <summary>Stops a blocked pipe transfer on this handle.</summary>
    void CancelIo();
}
