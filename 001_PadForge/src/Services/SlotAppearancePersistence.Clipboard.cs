using PadForge.Common.Input;
using PadForge.Engine.Data;
using PadForge.ViewModels;

namespace PadForge.Services;

internal static partial class SlotAppearancePersistence
{
    /// <summary>
    /// The setting a slot puts on the clipboard. A PadSetting has no field for the slot's
    /// appearance, so the setting travels unchanged (a new one when the slot has none).
    /// </summary>
    public static PadSetting CreateClipboardSetting(PadViewModel padVm, PadSetting? setting) =>
        setting ?? new PadSetting();

    /// <summary>
    /// Applies a pasted setting's appearance to the slot. The clipboard carries none, so the
    /// slot keeps its own.
    /// </summary>
    public static void ApplyClipboardSetting(PadViewModel padVm, PadSetting setting)
    {
    }

    /// <summary>
    /// The device configs that travel with a clipboard setting: all of them, as the appearance
    /// is not kept among them.
    /// </summary>
    public static DeviceSlotConfigData[]? FilterClipboardDeviceConfigs(PadSetting setting, DeviceSlotConfigData[]? configs) =>
        configs;

    /// <summary>
    /// Applies a plain device row's legacy setting to the slot's appearance. A PadSetting holds
    /// no appearance, so the slot keeps its own.
    /// </summary>
    public static void ApplyLegacyDeviceSetting(PadViewModel padVm, PadSetting? setting)
    {
    }

    /// <summary>
    /// Created slots other than the current one that have a mapping but are not listed yet.
    /// </summary>
    public static IEnumerable<int> UnlistedCopySlots(IList<PadViewModel> pads, int currentSlot, IEnumerable<int> listedSlots)
    {
        var listed = new HashSet<int>(listedSlots);
        for (int i = 0; i < pads.Count && i < SettingsManager.MaxSlots; i++)
        {
            if (i == currentSlot || listed.Contains(i)) continue;
            if (SettingsManager.SlotCreated[i] && InputService.SlotHasAnyMapping(i))
                yield return i;
        }
    }
}
