namespace PadForge.Common.Input.Peripherals;

/// <summary>A family of HID lighting devices: it recognises its collections and declares how to drive them.</summary>
internal interface IHidLightingFamily
{
    /// <summary>The family's name, for logs.</summary>
    string Name { get; }

    /// <summary>The model for a collection this family drives; null for any other.</summary>
    HidLightingModel Match(HidCollectionInfo collection);
}
