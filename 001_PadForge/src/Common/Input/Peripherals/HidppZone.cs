namespace PadForge.Common.Input.Peripherals;

/// <summary>A light zone of the device and the index of its static effect.</summary>
internal readonly record struct HidppZone(byte Zone, byte StaticEffectIndex);
