using System;
using System.Collections.Generic;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// What a device that names its own board (or layout) turned out to be: its lights, the colour
/// slots its picture reads, and the picture itself. <see cref="Feature"/> is set when the
/// variant's frames go out as feature reports.
/// </summary>
internal sealed record PluginVariant(IReadOnlyList<LightInfo> Lights, int Slots,
    Func<int[], IEnumerable<PluginStep>> Picture, bool Feature = false);
