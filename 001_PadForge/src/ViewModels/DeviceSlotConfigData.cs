/*
 * Holds one controller slot's settings in a flat shape that XmlSerializer can read and write: each
 * scalar property becomes an attribute on the slot element, and the two palettes become nested
 * arrays of Color elements carrying R, G and B attributes. XmlSerializer builds the object through
 * the implicit parameterless constructor before it applies attributes, so the property
 * initializers are the load-time defaults for any attribute missing from the file. Enum-typed
 * attributes are written by member name, so renaming an enum member stops files that hold the old
 * name from loading.
 */
using System;
using System.Xml.Serialization;

namespace PadForge.ViewModels;

/// <summary>
/// XML-serializable configuration for one controller device slot.
/// </summary>
public class DeviceSlotConfigData
{
    [XmlAttribute] public int SlotIndex { get; set; }
    /// <summary>
    /// A Guid is written in its standard hyphenated text form, and it stays Guid.Empty when the
    /// attribute is missing.
    /// </summary>
    [XmlAttribute] public Guid DeviceGuid { get; set; }

    /// <summary>
    /// Adaptive trigger effect per side.
    /// </summary>
    [XmlAttribute] public AdaptiveTriggerMode LeftTriggerMode { get; set; }
    [XmlAttribute] public AdaptiveTriggerMode RightTriggerMode { get; set; }
    [XmlAttribute] public byte LeftStartPosition { get; set; }
    /// <summary>
    /// The start position defaults to 0 and the end position to 0xFF, so an unedited left zone
    /// spans the full byte range from 0 to 255. The right side below uses the same defaults.
    /// </summary>
    [XmlAttribute] public byte LeftEndPosition { get; set; } = 0xFF;
    [XmlAttribute] public byte LeftStrength { get; set; } = 200;
    [XmlAttribute] public byte LeftFrequency { get; set; } = 10;
    [XmlAttribute] public byte RightStartPosition { get; set; }
    [XmlAttribute] public byte RightEndPosition { get; set; } = 0xFF;
    [XmlAttribute] public byte RightStrength { get; set; } = 200;
    [XmlAttribute] public byte RightFrequency { get; set; } = 10;
    [XmlAttribute] public byte LightbarRed { get; set; }
    [XmlAttribute] public byte LightbarGreen { get; set; }
    /// <summary>
    /// With red and green at 0 and blue at 0xFF, the default static lightbar colour is pure blue
    /// (0, 0, 255).
    /// </summary>
    [XmlAttribute] public byte LightbarBlue { get; set; } = 0xFF;
    [XmlAttribute] public bool LightbarEnabled { get; set; }
    [XmlAttribute] public bool AudioPassthroughEnabled { get; set; }
    /// <summary>
    /// String attributes default to empty rather than null. XmlSerializer omits a null string
    /// attribute on write, and a missing attribute leaves this empty value in place.
    /// </summary>
    [XmlAttribute] public string AudioMirrorSourceId { get; set; } = string.Empty;
    /// <summary>
    /// Engage mode and tone filter mode are plain strings rather than enums, so any text
    /// round-trips without the load failure an unknown enum name would cause.
    /// </summary>
    [XmlAttribute] public string AudioMirrorEngageMode { get; set; } = "Always";
    [XmlAttribute] public string AudioMirrorEngageDeviceGuid { get; set; } = string.Empty;
    [XmlAttribute] public string AudioMirrorEngageButton { get; set; } = string.Empty;
    [XmlAttribute] public int AudioMirrorEngageReleaseMs { get; set; } = 500;
    [XmlAttribute] public bool TouchpadSyntheticPressure { get; set; }
    [XmlAttribute] public int TouchpadSyntheticTouchPercent { get; set; } = 50;
    [XmlAttribute] public string AudioToneFilterMode { get; set; } = "Off";
    [XmlAttribute] public int AudioToneLimitHz { get; set; } = 800;
    [XmlAttribute] public int AudioCrossfeedLevel { get; set; }
    [XmlAttribute] public int AudioCrossfeedCutHz { get; set; } = 700;
    /// <summary>
    /// Doubles are converted through XmlConvert, so 4.5 is written as "4.5" whatever the machine's
    /// culture is.
    /// </summary>
    [XmlAttribute] public double AudioCrossfeedFeedDb { get; set; } = 4.5;
    [XmlAttribute] public bool AudioEqEnabled { get; set; }
    [XmlAttribute] public double AudioEqPreampDb { get; set; }
    [XmlAttribute] public string AudioEqBands { get; set; } = string.Empty;
    /// <summary>
    /// This bool defaults to true, so a file without the attribute loads with the limiter on, while
    /// an explicit "false" turns it off.
    /// </summary>
    [XmlAttribute] public bool AudioLimiterEnabled { get; set; } = true;
    [XmlAttribute] public int AudioLimiterCeiling { get; set; } = 98;

    [XmlAttribute] public bool AudioPersonaHapticsEnabled { get; set; }
    [XmlAttribute] public int AudioPersonaHapticsGain { get; set; } = 100;
    [XmlAttribute] public int AudioTritonLowPassHz { get; set; } = 250;
    [XmlAttribute] public int HeadphoneVolume { get; set; } = 100;
    [XmlAttribute] public int Ds5AudioBufferLength { get; set; } = 48;

    /// <summary>
    /// Enum properties that have no initializer take the member whose value is 0 when their
    /// attribute is absent.
    /// </summary>
    [XmlAttribute] public AudioOutputPath AudioOutputPath { get; set; }

    [XmlAttribute] public MicLedMode MicLedMode { get; set; }
    [XmlAttribute] public bool MicLightOn { get; set; }
    [XmlAttribute] public PlayerLedMode PlayerLedMode { get; set; }
    [XmlAttribute] public PlayerLedBrightness PlayerLedBrightness { get; set; }
    [XmlAttribute] public GuideLedMode GuideLedMode { get; set; }
    [XmlAttribute] public int GuideLedBrightness { get; set; } = 100;

    // Identity of the device the mic LED follows; empty = none picked.
    [XmlAttribute] public string MicLedFollowDeviceId { get; set; } = string.Empty;

    [XmlAttribute] public bool AudioLightbarEnabled { get; set; }
    [XmlAttribute] public double AudioLightbarSensitivity { get; set; } = 4;

    [XmlAttribute] public AudioLightbarMode AudioLightbarMode { get; set; }

    [XmlAttribute] public byte AudioLowR { get; set; }
    /// <summary>
    /// The default audio band colours are green for low (0, 255, 0), yellow for mid (255, 255, 0)
    /// and red for high (255, 0, 0).
    /// </summary>
    [XmlAttribute] public byte AudioLowG { get; set; } = 255;
    [XmlAttribute] public byte AudioLowB { get; set; }
    [XmlAttribute] public byte AudioMidR { get; set; } = 255;
    [XmlAttribute] public byte AudioMidG { get; set; } = 255;
    [XmlAttribute] public byte AudioMidB { get; set; }
    [XmlAttribute] public byte AudioHighR { get; set; } = 255;
    [XmlAttribute] public byte AudioHighG { get; set; }
    [XmlAttribute] public byte AudioHighB { get; set; }
    /// <summary>
    /// The default thresholds of 33 and 66 split the 0 to 100 range into roughly equal thirds.
    /// </summary>
    [XmlAttribute] public double AudioLowToMidPercent { get; set; } = 33;
    [XmlAttribute] public double AudioMidToHighPercent { get; set; } = 66;
    [XmlAttribute] public double AudioCrossFadePercent { get; set; } = 5;

    [XmlAttribute] public LightbarMode LightbarMode { get; set; }
    [XmlAttribute] public int LightbarPeriodMs { get; set; } = 3000;
    [XmlAttribute] public bool LightbarColorCycleSmooth { get; set; } = true;
    [XmlAttribute] public string KeyLighting { get; set; } = string.Empty;
    [XmlAttribute] public string LedStripCounts { get; set; } = string.Empty;
    [XmlAttribute] public int LightbarRainbowBrightness { get; set; } = 100;

    /// <summary>Screen display selection: a <c>\\.\DISPLAY#</c> device name (empty = the primary monitor).</summary>
    [XmlAttribute] public string ScreenColorDisplay { get; set; } = string.Empty;
    [XmlAttribute] public int ScreenColorLeft { get; set; } = 25;
    [XmlAttribute] public int ScreenColorTop { get; set; } = 25;
    [XmlAttribute] public int ScreenColorWidth { get; set; } = 50;
    [XmlAttribute] public int ScreenColorHeight { get; set; } = 50;
    [XmlAttribute] public ScreenColorArea ScreenColorArea { get; set; }
    [XmlAttribute] public ScreenColorMethod ScreenColorMethod { get; set; }
    [XmlAttribute] public int ScreenColorSaturation { get; set; } = 100;
    [XmlAttribute] public int ScreenColorBrightness { get; set; } = 100;
    [XmlAttribute] public int ScreenColorSmoothing { get; set; } = 30;
    [XmlAttribute] public bool ScreenColorSpread { get; set; } = true;
    /// <summary>
    /// The default battery colours are red for low (255, 0, 0) and green for high (0, 255, 0).
    /// </summary>
    [XmlAttribute] public byte LightbarBatteryLowR { get; set; } = 255;
    [XmlAttribute] public byte LightbarBatteryLowG { get; set; }
    [XmlAttribute] public byte LightbarBatteryLowB { get; set; }
    [XmlAttribute] public byte LightbarBatteryHighR { get; set; }
    [XmlAttribute] public byte LightbarBatteryHighG { get; set; } = 255;
    [XmlAttribute] public byte LightbarBatteryHighB { get; set; }
    /// <summary>
    /// XmlArray and XmlArrayItem write a LightbarPalette element that wraps one Color element per
    /// entry. A null array is omitted on write and stays null on load when the element is missing,
    /// because no initializer supplies an empty one.
    /// </summary>
    [XmlArray("LightbarPalette"), XmlArrayItem("Color")]
    public LightbarPaletteEntryData[]? LightbarPalette { get; set; }
    /// <summary>
    /// This palette uses the same layout under its own element name, so the two palettes are stored
    /// and loaded independently of each other.
    /// </summary>
    [XmlArray("LightbarInputReactivePalette"), XmlArrayItem("Color")]
    public LightbarPaletteEntryData[]? LightbarInputReactivePalette { get; set; }
    [XmlAttribute] public int LightbarInputDecayMs { get; set; } = 600;
    [XmlAttribute] public int LightbarInputHoldMs { get; set; }
    [XmlAttribute] public bool LightbarInputRandomize { get; set; } = true;
    [XmlAttribute] public byte InputReactiveR { get; set; } = 255;
    [XmlAttribute] public byte InputReactiveG { get; set; } = 255;
    [XmlAttribute] public byte InputReactiveB { get; set; } = 255;
    [XmlAttribute] public InputReactiveMode InputReactiveMode { get; set; }
    [XmlAttribute] public bool PeripheralLightingEnabled { get; set; }
    [XmlAttribute] public PeripheralClaimLevel PeripheralClaimLevel { get; set; }

    [XmlAttribute] public int LightingRev { get; set; }
}

/// <summary>
/// Serializable RGB byte triple for one palette swatch, stored as attributes on each array item.
/// </summary>
public class LightbarPaletteEntryData
{
    /// <summary>
    /// Each channel is a byte attribute, so loading fails on a value outside 0 to 255 instead of
    /// clamping it.
    /// </summary>
    [XmlAttribute] public byte R { get; set; }
    [XmlAttribute] public byte G { get; set; }
    [XmlAttribute] public byte B { get; set; }
}
