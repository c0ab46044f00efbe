/*
 * Describes a gamepad as an immutable record whose list properties start as empty arrays, so
 * callers can enumerate them without null checks unless an initializer sets null. Dpad, Haptics
 * and Imu stay null when the pad lacks them. Kind is fixed to Gamepad for code that switches on
 * the base HMLayout.
 */
using System;
using System.Collections.Generic;

namespace HIDMaestro;

/// <summary>The gamepad description. Every collection defaults to empty.</summary>
public sealed record HMGamepadLayout : HMLayout
{
    /// <summary>
    /// Init setters run after this constructor, so any list given in an object initializer replaces
    /// these empty defaults.
    /// </summary>
    public HMGamepadLayout() { Sticks = Array.Empty<HMStick>(); Triggers = Array.Empty<HMTrigger>(); FaceButtons = Array.Empty<HMButtonBinding>(); ShoulderButtons = Array.Empty<HMButtonBinding>(); SystemButtons = Array.Empty<HMButtonBinding>(); ExtraButtons = Array.Empty<HMButtonBinding>(); }

    public override HMLayoutKind Kind => HMLayoutKind.Gamepad;

    public IReadOnlyList<HMStick>         Sticks          { get; init; }
    public IReadOnlyList<HMTrigger>       Triggers        { get; init; }
    public HMDpad?                        Dpad            { get; init; }
    public IReadOnlyList<HMButtonBinding> FaceButtons     { get; init; }
    public IReadOnlyList<HMButtonBinding> ShoulderButtons { get; init; }
    public IReadOnlyList<HMButtonBinding> SystemButtons   { get; init; }
    public IReadOnlyList<HMButtonBinding> ExtraButtons    { get; init; }
    public HMHaptics?                     Haptics         { get; init; }
    public HMImu?                         Imu             { get; init; }
}
