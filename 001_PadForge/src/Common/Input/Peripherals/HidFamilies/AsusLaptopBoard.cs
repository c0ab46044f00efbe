namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>A known ASUS laptop keyboard layout.</summary>
internal sealed record AsusLaptopBoard(string Name, string Product, string Layout, bool PerKey, bool Zones);
