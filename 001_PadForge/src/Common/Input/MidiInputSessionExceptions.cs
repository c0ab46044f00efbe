using System;

namespace PadForge.Common.Input;

/// <summary>
/// The MIDI session could not be created.
/// </summary>
internal sealed class MidiSessionUnavailableException : InvalidOperationException
{
    /// <summary>
    /// Derives from InvalidOperationException, so handlers for that type also catch it.
    /// </summary>
    internal MidiSessionUnavailableException() : base("Failed to create MIDI session.") { }
}

/// <summary>
/// Windows MIDI Services stayed unavailable after a service restart.
/// </summary>
internal sealed class MidiServiceUnavailableException : TimeoutException
{
    /// <summary>
    /// A TimeoutException, so handlers for timeouts also catch this.
    /// </summary>
    internal MidiServiceUnavailableException(string deviceName)
        : base($"Windows MIDI Services stayed unavailable after a service restart while creating '{deviceName}'.") { }
}
