using PadForge.ViewModels;

namespace PadForge.Common.ConfigImport;

internal sealed partial class ImportInput
{
    /// <summary>The macro trigger entry that fires on this input.</summary>
    public MacroItem.TriggerInputEntry ToTriggerEntry() => new()
    {
        SourceDescriptor = Descriptor,
        DeviceGuid = DeviceGuid ?? "",
    };
}
