namespace PadForge.Engine.Common;

/// <summary>How a vendor button's matching report reads; stored as its number (0 Toggle, 1 Level).</summary>
public enum VendorButtonKind
{
    Toggle = 0,
    Level = 1,
}
