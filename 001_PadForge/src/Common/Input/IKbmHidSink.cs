using System;
using HIDMaestro;

namespace PadForge.Common.Input;

/// <summary>
/// Where a KBMHID composite output sends its keyboard, consumer-control and mouse reports,
/// and where the host's keyboard LED reports come back from.
/// </summary>
internal interface IKbmHidSink : IDisposable
{
    /// <summary>Sends the modifier byte and the held (non-modifier) keys.</summary>
    void SubmitKeyboard(HMKeyModifiers modifiers, HMKey[] keys);

    /// <summary>Sends the held consumer-control usages.</summary>
    void SubmitConsumer(ushort[] usages);

    /// <summary>Sends one mouse report: buttons, motion, wheel and pan.</summary>
    void SubmitMouse(in HMMouseState state);

    /// <summary>The host's last keyboard LED report, or null until it sends one.</summary>
    HMKeyboardLeds? KeyboardLeds { get; }

    /// <summary>Raised with each keyboard LED report the host sends.</summary>
    event Action<HMKeyboardLeds> KeyboardLedsChanged;
}
