/*
 * Describes a joystick as an immutable record: Stick starts as a default HMStick, and the hat and
 * button lists start as empty arrays. Rudder, Throttle and Trigger stay null unless set.
 */
using System;
using System.Collections.Generic;

namespace HIDMaestro;

/// <summary>The joystick description.</summary>
public sealed record HMJoystickLayout : HMLayout
{
    public HMJoystickLayout() { Stick = new HMStick(); Hats = Array.Empty<HMHatBinding>(); StickButtons = Array.Empty<HMButtonBinding>(); BaseButtons = Array.Empty<HMButtonBinding>(); }

    public override HMLayoutKind Kind => HMLayoutKind.Joystick;

    public HMStick                        Stick        { get; init; }
    public HMRudder?                      Rudder       { get; init; }
    public HMPedal?                       Throttle     { get; init; }
    public IReadOnlyList<HMHatBinding>    Hats         { get; init; }
    public HMTriggerButton?               Trigger      { get; init; }
    public IReadOnlyList<HMButtonBinding> StickButtons { get; init; }
    public IReadOnlyList<HMButtonBinding> BaseButtons  { get; init; }
    /// <summary>
    /// Defaults to false when an initializer leaves it out.
    /// </summary>
    public bool                           ForceFeedback { get; init; }
}
