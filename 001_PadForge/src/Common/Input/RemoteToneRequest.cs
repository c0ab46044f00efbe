using System;
using PadForge.Engine.Data;

namespace PadForge.Common.Input;

/// <summary>
/// One requested feedback state for a device: the amplitude to play, and a check that says
/// whether the request still stands when its packet is finally built.
/// </summary>
internal sealed class RemoteToneRequest
{
    private readonly Func<bool> _stillCurrent;

    internal RemoteToneRequest(UserDevice device, float amplitude, Func<bool> stillCurrent)
    {
        Device = device ?? throw new ArgumentNullException(nameof(device));
        Amplitude = amplitude;
        _stillCurrent = stillCurrent ?? throw new ArgumentNullException(nameof(stillCurrent));
    }

    /// <summary>The device the packet is built for.</summary>
    internal UserDevice Device { get; }

    /// <summary>The amplitude to play; 0 or less wants nothing built.</summary>
    internal float Amplitude { get; }

    /// <summary>False once the request has been overtaken, so its packet is not worth building.</summary>
    internal bool IsCurrent => _stillCurrent();
}
