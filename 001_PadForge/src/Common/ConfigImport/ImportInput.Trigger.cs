using PadForge.ViewModels;

namespace PadForge.Common.ConfigImport;

internal sealed partial class ImportInput
{
    /// <summary>
    /// The macro trigger entry that fires on this input: an analog read carries its legacy flags
    /// ("I", "H", "IH"), and its dead zone is the travel past which it fires.
    /// </summary>
    public MacroItem.TriggerInputEntry ToTriggerEntry() => new()
    {
        SourceDescriptor = (IsAnalog ? (Invert ? "I" : "") + (HalfAxis ? "H" : "") : "") + Descriptor,
        DeviceGuid = DeviceGuid ?? "",
        Threshold = IsAnalog ? Math.Clamp(DeadZone, 0, 99) : 0,
    };
}
