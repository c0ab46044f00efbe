namespace PadForge.Common.Input.Peripherals;

/// <summary>What a Corsair peripheral is, which picks its lights and its frames.</summary>
internal enum CorsairDeviceType
{
    Keyboard,
    Mouse,
    Mousemat,
    HeadsetStand,
    Headset,
}

/// <summary>The shape of one zone of a Corsair v2 device.</summary>
internal enum CorsairZoneType
{
    Single,
    Linear,
    Matrix,
}
