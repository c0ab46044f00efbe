namespace PadForge.Common.Input.Peripherals;

/// <summary>What a settable light is on its device; the UI pages and the renderer group lights by it.</summary>
internal enum LightKind
{
    /// <summary>A key of a keyboard, found by its usage.</summary>
    Key,
    /// <summary>One of a device's numbered zones.</summary>
    Zone,
    /// <summary>An edge or underglow strip.</summary>
    Edge,
    /// <summary>A logo.</summary>
    Logo,
    /// <summary>A status light (lock keys, profile, battery).</summary>
    Status,
    /// <summary>Anything else.</summary>
    Other,
    /// <summary>A backlight behind the whole device.</summary>
    Backlight,
    /// <summary>An indicator lamp.</summary>
    Indicator,
    /// <summary>A keyboard lit as one light.</summary>
    Keyboard,
    /// <summary>The logo on a laptop's lid.</summary>
    LidLogo,
}

/// <summary>Where a light's key usage came from.</summary>
internal enum LightKeySource
{
    /// <summary>The light has no key.</summary>
    None,
    /// <summary>The device described the key itself.</summary>
    Device,
    /// <summary>Worked out from a layout table.</summary>
    Generated,
    /// <summary>Taught by the user (see LearnedKeyMaps).</summary>
    Learned,
    /// <summary>Named by the vendor's SDK or tables.</summary>
    Vendor,
}

/// <summary>What a light is named for on its own, where it has a name.</summary>
internal enum LightLabel
{
    None,
    Fn,
    GKey,
    MacroKey,
    ProfileKey,
    Numbered,
    Brightness,
    CapsLock,
    NumLock,
    ScrollLock,
    GameMode,
    Mute,
    Volume,
    VolumeUp,
    VolumeDown,
    Play,
    PlayPause,
    Stop,
    Next,
    Previous,
    NextTrack,
    PreviousTrack,
    Dial,
    Fan,
    Logo,
    Rog,
    ScrollWheel,
    Aimpad,
    AimpadUp,
    AimpadDown,
    AimUp,
    AimDown,
    AimToggle,
}

/// <summary>What the keys a key layer does not colour show.</summary>
public enum KeyBackgroundRule
{
    /// <summary>The same colour as the rest of the device.</summary>
    Same,
    /// <summary>The base layer's colours.</summary>
    BaseLayer,
    /// <summary>A colour of their own.</summary>
    Color,
    /// <summary>Dark.</summary>
    Off,
}
