using System;

namespace PadForge.Common.Input.Peripherals;

/// <summary>A TouchSense mouse's buzz channel.</summary>
internal interface ITouchSenseChannel : IDisposable
{
    string Path { get; }

    /// <summary>Whether the interface also carries the pointer, so it is read.</summary>
    bool ReadsPointer { get; }

    bool IsOpen { get; }

    bool Send(byte[] frame);

    bool TryRead(Span<byte> report, out int length);
}
