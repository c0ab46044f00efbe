/*
 * Describes one peripheral as a set of init-only settings: its name and vendor and product ids,
 * which HID interface, usage page and usage to match, report lengths, step lists and delegates.
 * Most members are plain data or callbacks. Only Lights and Feature compute anything. Step and
 * sibling lists default to empty arrays rather than null, and Interface, UsagePage and Usage
 * default to -1.
 */
using System;
using System.Collections.Generic;

namespace PadForge.Common.Input.Peripherals;

internal sealed class PluginDevice
{
    public IReadOnlyList<LightInfo> Lights
    {
        // Builds the list lazily from BuildLights and caches it. If Lights was set at init, the
        // builder is never called. If the builder is absent or returns null, the field stays null
        // and the next read calls the builder again.
        get => _lights ??= _buildLights?.Invoke();
        init => _lights = value;
    }
    private IReadOnlyList<LightInfo> _lights;
    private Func<IReadOnlyList<LightInfo>> _buildLights;
    public Func<IReadOnlyList<LightInfo>> BuildLights { init => _buildLights = value; }

    public Func<IHidReportChannel, IReadOnlyList<IHidReportChannel>, Action<int>, PluginVariant> AskVariant { get; init; }

    public string Name { get; init; }
    public ushort VendorId { get; init; }
    public ushort ProductId { get; init; }
    public string Plugin { get; init; }
    public string Source { get; init; }

    public int[] Interfaces { get; init; }
    /// <summary>
    /// These three start at -1. That keeps them apart from a real zero value when a device leaves
    /// them unset.
    /// </summary>
    public int Interface { get; init; } = -1;
    public int UsagePage { get; init; } = -1;
    public int Usage { get; init; } = -1;
    public int OutputLength { get; init; }
    public int FeatureLength { get; init; }
    /// <summary>
    /// True only for feature-only devices. For example, FeatureLength 65 with OutputLength 0 gives
    /// true, but OutputLength 64 gives false.
    /// </summary>
    public bool Feature => FeatureLength > 0 && OutputLength == 0;

    public Func<bool> OnlyWhen { get; init; }

    public bool HeldByWindows { get; init; }
    /// <summary>
    /// This defaults to 33 ms when the device does not set it.
    /// </summary>
    public int RepaintMs { get; init; } = 33;
    public IReadOnlyList<PluginStep> Start { get; init; } = Array.Empty<PluginStep>();
    public IReadOnlyList<PluginStep> HandBack { get; init; } = Array.Empty<PluginStep>();

    public int Slots { get; init; }
    public Func<int[], IEnumerable<PluginStep>> Picture { get; init; }
    public Func<IHidReportChannel, Action<int>, bool> Answers { get; init; }
    public Func<IHidReportChannel, Action<int>, HidLightingSession> Otherwise { get; init; }

    public bool QmkFirmware { get; init; }

    public int HoldMs { get; init; }

    public int KeepAliveMs { get; init; }
    public Func<IReadOnlyList<IHidReportChannel>, Func<int[], IEnumerable<PluginStep>>> PictureWith { get; init; }

    public int StripDefaultLeds { get; init; }
    public Func<int[], IReadOnlyList<int>, IEnumerable<PluginStep>> StripPicture { get; init; }
    public IReadOnlyList<int> StripMaxLeds { get; init; } = Array.Empty<int>();

    public IReadOnlyList<HidSibling> Siblings { get; init; } = Array.Empty<HidSibling>();

    public IReadOnlyList<PluginStep> SiblingStart { get; init; } = Array.Empty<PluginStep>();
    public IReadOnlyList<PluginStep> SiblingHandBack { get; init; } = Array.Empty<PluginStep>();
    public IReadOnlyList<VendorProgram> Programs { get; init; } = Array.Empty<VendorProgram>();
}
