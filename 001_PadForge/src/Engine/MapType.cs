namespace PadForge.Engine;

/// <summary>The kind of input a recording captured.</summary>
public enum MapType
{
    /// <summary>A button, key or hat direction: on or off.</summary>
    Button,
    /// <summary>An axis or slider: a range of values.</summary>
    Analog,
}
