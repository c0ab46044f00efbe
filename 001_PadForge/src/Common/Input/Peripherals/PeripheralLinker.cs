using System;
using PadForge.Engine;
using PadForge.ViewModels;

namespace PadForge.Common.Input.Peripherals;

/// <summary>What links input rows to the output paths of their hardware: the facts it shares.</summary>
internal static class PeripheralLinker
{
    /// <summary>
    /// The link table of the engine's device rows over the units the backends read: a unit's own
    /// row lights its unit, and every other row lights the units in its device container (the one
    /// piece of hardware the row reads). A TouchSense unit is buzzed, not lit. Each row takes its
    /// claim level from <see cref="LinkInputs.ClaimLevels"/>.
    /// </summary>
    /// <param name="inputs">What this settlement reads: the units present among it.</param>
    /// <param name="containerOf">The device container of a row's device path; empty when unknown.</param>
    public static LinkTable Build(IReadOnlyList<ISdlInputDevice> rows, LinkInputs inputs, Func<string, Guid> containerOf)
    {
        var links = new List<DeviceLinks>();
        var containers = new Dictionary<Guid, Guid>();
        foreach (var row in rows)
        {
            if (row is IOutputOnlyRow own)
            {
                if (inputs.Units.FirstOrDefault(u => u.Path == own.Unit) is { } unit) links.Add(LinksOf(row.InstanceGuid, [unit], unitRow: true, inputs));
                continue;
            }
            Guid container;
            try { container = containerOf(row.DevicePath); }
            catch (Exception) { container = Guid.Empty; }
            if (container == Guid.Empty) continue;
            containers[row.InstanceGuid] = container;
            var inContainer = inputs.Units.Where(u => u.ContainerId == container).ToArray();
            if (inContainer.Length > 0) links.Add(LinksOf(row.InstanceGuid, inContainer, unitRow: false, inputs));
        }
        return new LinkTable(links) { RowContainers = containers };
    }

    private static DeviceLinks LinksOf(Guid device, IReadOnlyList<DirectUnit> units, bool unitRow, LinkInputs inputs)
    {
        var taken = units.Where(u => inputs.Units.Any(o => ServedByOpenRgb(o, u))).Select(u => u.Path).Distinct().ToArray();
        return new()
        {
            Device = device,
            UnitRow = unitRow,
            MaxClaimLevel = inputs.ClaimLevels.GetValueOrDefault(device),
            Lighting = units.Where(u => u.Family != OutputFamily.TouchSenseUnit).Select(u => u.Path).Distinct().ToArray(),
            Haptics = units.Where(u => u.Family == OutputFamily.TouchSenseUnit).Select(u => u.Path).Distinct().ToArray(),
            TakenByOpenRgb = taken,
        };
    }

    /// <summary>
    /// Whether a unit the OpenRGB server lists drives a unit of another family: the key it holds (a
    /// serial port, a built-in keyboard), else its HID identity (container, vendor and product id,
    /// and on a receiver the kind of device).
    /// </summary>
    private static bool ServedByOpenRgb(DirectUnit openRgb, DirectUnit unit) =>
        openRgb.Family == OutputFamily.OpenRgbDevice && unit.Family is not (OutputFamily.OpenRgbDevice or OutputFamily.TouchSenseUnit)
        && (openRgb.HeldKey != null ? string.Equals(openRgb.HeldKey, unit.Key, StringComparison.OrdinalIgnoreCase)
            : openRgb.ContainerId != Guid.Empty && openRgb.ContainerId == unit.ContainerId && openRgb.VendorId == unit.VendorId
              && openRgb.ProductId == unit.ProductId && (openRgb.Kind == 0 || openRgb.Kind == unit.Kind));

    /// <summary>
    /// How far PadForge may take over the peripherals each device row lights: the highest
    /// <see cref="PeripheralClaimLevel"/> (colours 0, host mode 1, power 2) among the row's lighting
    /// settings that turn peripheral lighting on.
    /// </summary>
    public static Dictionary<Guid, int> ClaimLevels(IEnumerable<DeviceSlotConfigData?>? configs)
    {
        var levels = new Dictionary<Guid, int>();
        foreach (var cfg in configs ?? [])
            if (cfg is { PeripheralLightingEnabled: true })
                levels[cfg.DeviceGuid] = Math.Max(levels.GetValueOrDefault(cfg.DeviceGuid), (int)cfg.PeripheralClaimLevel);
        return levels;
    }

    /// <summary>
    /// The container Windows gives every device built into the computer itself (a laptop's
    /// keyboard, its lid and lightbar).
    /// </summary>
    public static readonly Guid LocalMachineContainer = new("00000000-0000-0000-ffff-ffffffffffff");

    /// <summary>The device types the Logitech LED SDK's rows stand for, keyed as the links name them.</summary>
    public static readonly string[] LedSdkTypes = ["keyboard", "mouse", "mousemat", "headset", "speaker"];

    /// <summary>DirectInput's device type for a keyboard (DI8DEVTYPE_KEYBOARD).</summary>
    internal const int KeyboardCapType = 0x13;

    /// <summary>Whether an input row's capability type is a keyboard's.</summary>
    public static bool IsKeyboard(int capType) => (capType & 0xFF) == KeyboardCapType;
}
