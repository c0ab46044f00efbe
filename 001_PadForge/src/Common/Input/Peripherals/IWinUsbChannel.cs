using System;

namespace PadForge.Common.Input.Peripherals;

/// <summary>A WinUSB channel some part of the program holds open for a path.</summary>
internal interface IWinUsbChannel : IDisposable
{
    string Path { get; }

    bool IsOpen { get; }
}
