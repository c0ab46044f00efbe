/*
 * Paints lighting categories onto Aura Sync devices by overriding the hooks of SdkCategoryBackend,
 * and only when the SDK is present and Armoury Crate runs. After Open succeeds, Paint goes over
 * the native device list and handles only the devices whose type maps to the requested category.
 * For each of those it writes just the lights whose colour differs from the previous picture, then
 * applies the changes to that device.
 */
namespace PadForge.Common.Input.Peripherals;

/// <summary>Paints lighting categories onto Aura Sync devices through the vendor's SDK while
/// Armoury Crate runs.</summary>
internal sealed class AuraSdkBackend : SdkCategoryBackend
{
    /// <summary>
    /// Static, so every instance of this backend shares one worker succession.
    /// </summary>
    private static readonly WorkerSuccession s_workers = new();
    private readonly IAuraSdkNative _native;
    private static readonly IReadOnlyList<VendorProgram> ArmouryCrateList = [VendorPrograms.ArmouryCrate];

    public AuraSdkBackend() : this(null) { }

    /// <summary>
    /// A null native gets the real COM-backed implementation. The timing values go unchanged to the
    /// base class.
    /// </summary>
    internal AuraSdkBackend(
        IAuraSdkNative? native,
        int pollMs = 50,
        int retryMs = 30000,
        int stopWaitMs = 3000,
        int predecessorWaitMs = 15000
    ) : base(pollMs, retryMs, stopWaitMs, predecessorWaitMs)
    {
        _native = native ?? new AuraSdkNative();
    }

    protected override WorkerSuccession Workers => s_workers;

    public override OutputFamily Family => OutputFamily.AuraSdkType;
    protected override IReadOnlyList<string> Categories => AuraLights.Categories;
    protected override string LogName => "AURA SDK";

    protected override bool Installed(PeripheralPresence presence) => presence.AsusAuraSdk;
    protected override bool ProgramRuns(PeripheralPresence presence) =>
        presence.Programs.FirstOf(ArmouryCrateList) != null;

    /// <summary>
    /// Only the keyboard category has a fixed map; other categories get their map from the live
    /// device list through SessionMap.
    /// </summary>
    protected override LightMap? StaticMap(string category) => category == "keyboard" ? AuraLights.KeyboardMap : null;

    protected override bool Open(out string detail) => _native.Open(out detail);

    protected override LightMap? SessionMap(string category) =>
        AuraLights.MapFor(category, _native.Devices);

    /// <summary>
    /// Returns true even when it stops early because the run ended. A null last means nothing was
    /// painted before, so every light is written.
    /// </summary>
    protected override bool Paint(string category, SdkPicture picture, SdkPicture? last)
    {
        foreach (var device in _native.Devices)
        {
            if (AuraLights.CategoryOf(device.Type) != category) continue;
            bool wrote = false;
            if (category == "keyboard" && AuraLights.PerKey(device.Type))
            {
                foreach (var code in device.KeyCodes)
                {
                    // Checked before each light so a long per-key pass can stop between writes.
                    if (RunEnded) return true;
                    int color = picture.ColorAt(code);
                    if (last == null || last.ColorAt(code) != color)
                    {
                        _native.SetKey(device.Index, code, color);
                        wrote = true;
                    }
                }
                // The lights beyond the key slots are read from the device's name.
                foreach (var extra in AuraLights.ExtraLightsOf(device.Name))
                {
                    if (RunEnded) return true;
                    // Extra lights whose index is not below the device's light count are skipped.
                    if (extra.Index >= device.LightCount) continue;
                    // Key codes are ushort and stay below 65536, so extra lights at 131072 + index
                    // never clash with keys; for example, index 3 reads atom 131075.
                    int atom = 131072 + extra.Index;
                    int color = picture.ColorAt(atom);
                    if (last == null || last.ColorAt(atom) != color)
                    {
                        _native.SetLight(device.Index, extra.Index, color);
                        wrote = true;
                    }
                }
            }
            else
            {
                // A keyboard without per-key lighting reads its lights from the keyboard region,
                // every other device from index 0.
                int region = category == "keyboard" ? 65536 : 0;
                for (int i = 0; i < device.LightCount; i++)
                {
                    if (RunEnded) return true;
                    int color = picture.ColorAt(region + i);
                    if (last == null || last.ColorAt(region + i) != color)
                    {
                        _native.SetLight(device.Index, i, color);
                        wrote = true;
                    }
                }
            }
            // Apply is called only when at least one light was written, so unchanged devices are
            // not touched.
            if (wrote) _native.Apply(device.Index);
        }
        return true;
    }

    protected override bool HandsBackAllAtOnce => true;

    protected override void Close() => _native.Close();
}
