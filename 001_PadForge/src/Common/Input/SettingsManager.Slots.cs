using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PadForge.Engine;
using PadForge.Engine.Common.MadCatz;
using PadForge.Engine.Data;
using PadForge.Common;
using PadForge.Common.Input.Twitch;
using PadForge.Services;
using PadForge.ViewModels;

namespace PadForge.Common.Input;

public static partial class SettingsManager
{
    /// <summary>
    /// The device whose pad setting stands for the slot: the one device assigned to it, so that a
    /// device the slot reads only through its mapping rows uses the slot's setting. Guid.Empty when
    /// the slot has no device or several.
    /// </summary>
    public static Guid ResolveProxyDeviceGuid(int pad)
    {
        lock (UserSettings.SyncRoot)
        {
            var assigned = UserSettings.Items.Where(s => s != null && s.MapTo == pad).Select(s => s.InstanceGuid).Distinct().ToList();
            return assigned.Count == 1 ? assigned[0] : Guid.Empty;
        }
    }

    /// <summary>
    /// The "Gamepad …" reads (SDL's gamepad layout) each legacy target takes by default; "I" reads
    /// a stick's Y axis inverted, as SDL counts it downwards.
    /// </summary>
    private static readonly Dictionary<string, string> s_autoMap = new(StringComparer.Ordinal)
    {
        [nameof(PadSetting.ButtonA)] = "Gamepad ButtonA", [nameof(PadSetting.ButtonB)] = "Gamepad ButtonB",
        [nameof(PadSetting.ButtonX)] = "Gamepad ButtonX", [nameof(PadSetting.ButtonY)] = "Gamepad ButtonY",
        [nameof(PadSetting.ButtonBack)] = "Gamepad ButtonBack", [nameof(PadSetting.ButtonStart)] = "Gamepad ButtonStart",
        [nameof(PadSetting.ButtonGuide)] = "Gamepad ButtonGuide",
        [nameof(PadSetting.LeftShoulder)] = "Gamepad LeftShoulder", [nameof(PadSetting.RightShoulder)] = "Gamepad RightShoulder",
        [nameof(PadSetting.LeftThumbButton)] = "Gamepad LeftStick", [nameof(PadSetting.RightThumbButton)] = "Gamepad RightStick",
        [nameof(PadSetting.DPadUp)] = "Gamepad DPadUp", [nameof(PadSetting.DPadDown)] = "Gamepad DPadDown",
        [nameof(PadSetting.DPadLeft)] = "Gamepad DPadLeft", [nameof(PadSetting.DPadRight)] = "Gamepad DPadRight",
        [nameof(PadSetting.LeftTrigger)] = "Gamepad LeftTrigger", [nameof(PadSetting.RightTrigger)] = "Gamepad RightTrigger",
        [nameof(PadSetting.LeftThumbAxisX)] = "Gamepad LeftStickX", [nameof(PadSetting.LeftThumbAxisY)] = "IGamepad LeftStickY",
        [nameof(PadSetting.RightThumbAxisX)] = "Gamepad RightStickX", [nameof(PadSetting.RightThumbAxisY)] = "IGamepad RightStickY",
    };

    /// <summary>
    /// Maps the slot's devices afresh for a new type: the slot takes <paramref name="profileId"/>, and
    /// each assigned device's legacy descriptors become the default gamepad reads, or none for the
    /// keyboard-and-mouse and MIDI types, which have no gamepad targets. The Extended slot's shape
    /// (<paramref name="extended"/>) is kept as it is.
    /// </summary>
    public static void ReAutoMapSlot(int padIndex, VirtualControllerType type, string profileId, ExtendedSlotConfigData extended)
    {
        if (padIndex < 0 || padIndex >= MaxSlots) return;
        SlotProfileIds[padIndex] = profileId;
        var none = new Dictionary<string, string>();
        bool gamepad = HasGamepadTargets(type);
        lock (UserSettings.SyncRoot)
        {
            foreach (var us in UserSettings.Items.Where(s => s != null && s.MapTo == padIndex))
            {
                var setting = us.GetPadSetting() ?? new PadSetting();
                setting.ClearMappingDescriptors(gamepad ? DefaultReads(us.InstanceGuid) : none, none, none);
                setting.UpdateChecksum();
                us.SetPadSetting(setting);
            }
        }
    }

    /// <summary>
    /// A device's default gamepad reads: the "Gamepad …" reads for a gamepad, for the Twitch chat
    /// row the button of the chat word placed on each control (<see cref="ChatGamepadPlacement"/>),
    /// none for any other device.
    /// </summary>
    private static IReadOnlyDictionary<string, string> DefaultReads(Guid instanceGuid)
    {
        int? type = FindDeviceByInstanceGuid(instanceGuid)?.CapType;
        if (type != (int)PadDeviceType.TwitchChat) return type == (int)SdlDeviceType.Gamepad ? s_autoMap : new Dictionary<string, string>();
        var placement = ChatGamepadPlacement.For();
        string[] buttons =
        [
            nameof(PadSetting.ButtonA), nameof(PadSetting.ButtonB), nameof(PadSetting.ButtonX), nameof(PadSetting.ButtonY),
            nameof(PadSetting.LeftShoulder), nameof(PadSetting.RightShoulder), nameof(PadSetting.ButtonBack),
            nameof(PadSetting.ButtonStart), nameof(PadSetting.LeftThumbButton), nameof(PadSetting.RightThumbButton),
        ];
        string[] dpad = [nameof(PadSetting.DPadUp), nameof(PadSetting.DPadDown), nameof(PadSetting.DPadLeft), nameof(PadSetting.DPadRight)];
        var reads = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            [nameof(PadSetting.LeftTrigger)] = placement.Triggers[2] ?? "",
            [nameof(PadSetting.RightTrigger)] = placement.Triggers[5] ?? "",
        };
        for (int i = 0; i < buttons.Length; i++) reads[buttons[i]] = placement.Buttons[i] ?? "";
        for (int i = 0; i < dpad.Length; i++) reads[dpad[i]] = placement.Dpad[i] ?? "";
        return reads;
    }

    /// <summary>Whether a slot of the type has the gamepad targets: the keyboard-and-mouse and MIDI types have none.</summary>
    public static bool HasGamepadTargets(VirtualControllerType type) =>
        type is not (VirtualControllerType.KeyboardMouse or VirtualControllerType.MIDI);

    /// <summary>
    /// A device just assigned to a gamepad slot whose mapping set has no rows yet, and that has no
    /// reads of its own, takes its default gamepad reads (as <see cref="ReAutoMapSlot"/> gives them),
    /// and the slot's set is rebuilt from its devices' reads. False when nothing was mapped.
    /// </summary>
    public static bool AutoMapAssignedDevice(int padIndex, UserSetting setting)
    {
        if (padIndex < 0 || padIndex >= MaxSlots || !HasGamepadTargets(SlotControllerTypes[padIndex])
            || SlotMappingSets[padIndex] is { Rows.Count: > 0 } || setting.GetPadSetting() is not { HasAnyMapping: false } pad)
            return false;
        var none = new Dictionary<string, string>();
        if (DefaultReads(setting.InstanceGuid) is not { Count: > 0 } reads) return false;
        pad.ClearMappingDescriptors(reads, none, none);
        pad.UpdateChecksum();
        setting.SetPadSetting(pad);
        SettingsService.RefreshMappingSetsFromLegacy();
        return true;
    }

    /// <summary>
    /// The Strike 7 screen library under <paramref name="folder"/>: the folder holding the first
    /// library file (<see cref="ListFilter.Strike7LibraryFile"/>) in it or one level below, with
    /// that file, its SHA-256 and whether the Visual C++ 2008 runtime it needs is installed. Null,
    /// with the outs empty, when no library is there.
    /// </summary>
    public static string? FindStrike7Library(string folder, out string? dll, out string? sha256, out bool runtimeInstalled)
    {
        dll = null;
        sha256 = null;
        runtimeInstalled = false;
        if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder)) return null;
        try
        {
            dll = Directory.EnumerateFiles(folder, ListFilter.Strike7LibraryFile).FirstOrDefault()
                  ?? Directory.EnumerateDirectories(folder)
                      .SelectMany(d => Directory.EnumerateFiles(d, ListFilter.Strike7LibraryFile)).FirstOrDefault();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            dll = null;
        }
        if (dll == null) return null;
        sha256 = DriverInstaller.Sha256Hex(dll);
        runtimeInstalled = Strike7Library.IsVc2008RuntimeInstalled();
        return Path.GetDirectoryName(dll);
    }

    /// <summary>
    /// Resolves the saved Strike 7 root (<see cref="MakeKeyboardMapStoredPath"/> form): the root as
    /// saved (<paramref name="display"/>) and in full, with the library found under it
    /// (<see cref="FindStrike7Library"/>). False, with the outs empty, when the root is blank or its
    /// folder is gone.
    /// </summary>
    public static bool TryResolveStrike7Display(string? storedRoot, out string display, out string root,
        out string? libraryDir, out string? dll, out string? sha256)
    {
        display = storedRoot ?? string.Empty;
        libraryDir = dll = sha256 = null;
        if (!TryResolveStrike7Root(storedRoot, out root)) return false;
        libraryDir = FindStrike7Library(root, out dll, out sha256, out _);
        return true;
    }

    /// <summary>The saved Strike 7 root in full; false, with it empty, when it is blank or its folder is gone.</summary>
    internal static bool TryResolveStrike7Root(string? storedRoot, out string root)
    {
        root = string.Empty;
        if (string.IsNullOrWhiteSpace(storedRoot)) return false;
        var full = Path.GetFullPath(storedRoot, AppContext.BaseDirectory);
        if (!Directory.Exists(full)) return false;
        root = full;
        return true;
    }
}
