using PadForge.Engine.Common;

namespace PadForge.Common.Input;

/// <summary>
/// The handheld's extra buttons: each one a registry button fired by a key chord, a HID report
/// byte or a WMI event.
/// </summary>
public static partial class HandheldButtonRegistry
{
    /// <summary>One extra button and the source that fires it.</summary>
    public sealed class Entry
    {
        public string Name { get; set; } = string.Empty;

        /// <summary>The registry button it presses; -1 for none.</summary>
        public int Button { get; set; } = -1;

        /// <summary>The virtual-key chord that fires it, or null.</summary>
        public int[]? Keys { get; set; }

        /// <summary>The HID collection whose report fires it, or null.</summary>
        public string? Collection { get; set; }
        public byte ReportId { get; set; }
        public int ByteIndex { get; set; }
        public byte Mask { get; set; }
        public byte Value { get; set; }
        public VendorButtonKind ValueKind { get; set; }

        /// <summary>The WMI class and property whose value fires it, or null.</summary>
        public string? WmiClass { get; set; }
        public string? WmiProperty { get; set; }
        public string WmiValue { get; set; } = string.Empty;

        public bool HasChord => Keys is { Length: > 0 };
        public bool HasReport => !string.IsNullOrEmpty(Collection);
        public bool HasWmi => !string.IsNullOrEmpty(WmiClass) && !string.IsNullOrEmpty(WmiProperty);
    }
}
