using System.Runtime.InteropServices;
using Microsoft.Win32;
using PadForge.Engine.Common;

namespace PadForge.Common.Input.Peripherals;

/// <summary>One Aura Sync device as the SDK lists it - the atoms the decision is made of.</summary>
internal sealed record AuraDevice(int Index, uint Type, string Name, int LightCount, IReadOnlyList<ushort> KeyCodes);

/// <summary>The ASUS Aura SDK's COM objects.</summary>
internal interface IAuraSdkNative
{
    bool Open(out string detail);

    IReadOnlyList<AuraDevice> Devices { get; }

    void SetLight(int device, int index, int rgb);

    void SetKey(int device, ushort code, int rgb);

    void Apply(int device);

    void Close();
}

/// <summary>The Aura Sync SDK reached through its COM interfaces: the SDK object, its device
/// collection, each device's lights and, on per-key keyboards, its keys.</summary>
internal sealed partial class AuraSdkNative
{
    /// <summary>
    /// The same class id serves the registry check and COM activation, so the two cannot disagree.
    /// </summary>
    internal static readonly Guid AuraSdkClsid = new("05921124-5057-483E-A037-E9497B523590");

    /// <summary>Whether the SDK's COM class is registered, in either registry view.</summary>
    internal static bool Registered()
    {
        // Looked up under HKEY_CLASSES_ROOT as "CLSID\{...}" with upper-case hex in the braced
        // form.
        var key = "CLSID\\{" + AuraSdkClsid.ToString("D").ToUpperInvariant() + "}";
        // Both views are tried because a registration made only for 32-bit is not seen in the
        // 64-bit view. A failure to open one view counts as absent there.
        foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            try { using var hive = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, view);
                  using var cls = hive.OpenSubKey(key);
                  if (cls != null) return true; }
            catch { }
        return false;
    }
}
