namespace PadForge.Common.Input.Peripherals;

/// <summary>Device info returned by <c>CorsairLedsGetDeviceInfo</c>.</summary>
internal sealed record IcueDeviceInfo(int Type, string Id, string Serial, string Model, int LedCount, int ChannelCount);
