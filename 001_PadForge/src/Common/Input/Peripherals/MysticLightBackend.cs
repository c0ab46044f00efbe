using System;
using System.Collections.Generic;
using System.Globalization;
using PadForge.Engine;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The MSI Mystic Light SDK, MLAPI. Lights are grouped by the device type MLAPI names: the mainboard, the video card
/// and the mouse each have their own path, and every other type goes to the other path.
/// <para/>A zone MLAPI refuses to drive is left out for the session, so one light's refusal never costs the device
/// the lights that took.
/// <para/>Each zone's style and colour are read before the first colour is set, and put back when the path is
/// released or the backend closes.
/// </summary>
internal sealed class MysticLightBackend : SdkCategoryBackend
{
    /// <summary>
    /// Steady, the MLAPI_LED_STYLE that holds the zone on the colour rather than starting one of the motion effects.
    /// </summary>
    internal const string SteadyStyle = "Steady";
    /// <summary>MLAPI_Err_NoError.</summary>
    internal const int MlapiOk = 0;
    /// <summary>MLAPI_Err_Timeout.</summary>
    internal const int MlapiTimeout = -2;
    /// <summary>MLAPI_Err_Not_Initialize.</summary>
    internal const int MlapiNotInitialized = -4;
    /// <summary>
    /// Static, so a later backend instance sees a predecessor's hand-back marks.
    /// </summary>
    static readonly WorkerSuccession s_workers = new();
    static readonly IReadOnlyList<VendorProgram> MysticLightList = [VendorPrograms.MsiMysticLight];

    readonly IMysticLightNative _native;
    bool _loaded;
    /// <summary>
    /// The position of a zone in its path list is its index in the frame and the picture.
    /// </summary>
    readonly Dictionary<string, List<(string DeviceType, int LightIndex)>> _leds = new(StringComparer.Ordinal);
    /// <summary>
    /// A zone with an entry here has been taken and has yet to be restored.
    /// </summary>
    readonly Dictionary<(string DeviceType, int Zone), (string Style, int R, int G, int B)> _saved = new();
    /// <summary>
    /// Zones that accepted a colour at least once this open. A later failure on one of them ends
    /// the run.
    /// </summary>
    readonly HashSet<(string DeviceType, int Zone)> _took = new();
    readonly HashSet<(string DeviceType, int Zone)> _refused = new();
    /// <summary>
    /// Not cleared by Open, so each zone's refusal or restore failure is logged once for the
    /// backend's lifetime.
    /// </summary>
    readonly HashSet<(string DeviceType, int Zone)> _refusedLogged = new();
    readonly HashSet<(string DeviceType, int Zone)> _restoreLogged = new();

    public MysticLightBackend() : this(null) { }

    /// <summary>Builds the backend around the MLAPI bindings, replaced only by the test of its answers.</summary>
    internal MysticLightBackend(
        IMysticLightNative? native, int pollMs = 50, int retryMs = 30000, int stopWaitMs = 3000,
        int predecessorWaitMs = 15000)
        : base(pollMs, retryMs, stopWaitMs, predecessorWaitMs) =>
        _native = native ?? new MysticLightNative();

    protected override WorkerSuccession Workers => s_workers;
    public override OutputFamily Family => OutputFamily.MysticLightType;
    protected override IReadOnlyList<string> Categories => PathKeys;
    protected override string LogName => "MYSTIC LIGHT SDK";
    protected override bool Installed(PeripheralPresence presence) => presence.MsiMysticLightSdk;

    protected override bool ProgramRuns(PeripheralPresence presence) =>
        presence.Programs.FirstOf(MysticLightList) != null;

    /// <summary>The PeripheralBinding path the light type takes when it is one this backend lights.</summary>
    internal static string PathOfType(string type) =>
        System.Array.IndexOf(PathKeys, type) >= 0 && type != "other" ? type : "other";

    /// <summary>
    /// The layout is known only after Open reads the device table.
    /// </summary>
    protected override LightMap? StaticMap(string category) => null;

    /// <summary>
    /// Links MLAPI and reads the light table. The path key separates the mainboard, the video card and the mouse;
    /// every other device type counted goes to the other path.
    /// </summary>
    protected override bool Open(out string detail)
    {
        // Resets the state of any earlier open so a reopen starts from a fresh table.
        _leds.Clear();
        _saved.Clear();
        _took.Clear();
        _refused.Clear();

        if (!_native.TryLoad(out detail))
            return false;
        // Set before Initialize so that its failure still unloads the library.
        _loaded = true;

        int status = _native.Initialize();
        if (status != MlapiOk)
        {
            detail = "MLAPI_Initialize answered " + status.ToString(CultureInfo.InvariantCulture);
            Unload();
            return false;
        }

        status = _native.GetDeviceInfo(out string[] types, out string[] counts);
        // Mismatched lengths would pair a type with another type's count.
        if (status != MlapiOk || types == null || counts == null || types.Length != counts.Length)
        {
            detail = "MLAPI_GetDeviceInfo answered " + status.ToString(CultureInfo.InvariantCulture);
            ReleaseAndUnload();
            return false;
        }
        // Every path gets a list, even an empty one.
        foreach (string path in PathKeys)
            _leds[path] = [];
        for (int d = 0; d < types.Length; d++)
        {
            // Skips empty types and counts that are unparsable or not positive.
            if (string.IsNullOrEmpty(types[d])
                || !int.TryParse(counts[d], NumberStyles.Integer, CultureInfo.InvariantCulture, out int count)
                || count <= 0)
                continue;
            // Given types MSI_MB and X with counts "3" and "2", MSI_MB gets (MSI_MB,0..2) and
            // other gets (X,0),(X,1). Unknown types share the other path in table order.
            List<(string DeviceType, int LightIndex)> lights = _leds[PathOfType(types[d])];
            for (int i = 0; i < count; i++)
                lights.Add((types[d], i));
        }
        // Counts every reported type, skipped ones included.
        detail = types.Length.ToString(CultureInfo.InvariantCulture) + " device types";
        return true;
    }

    /// <summary>The frame a path's zones paint into.</summary>
    protected override LightMap? SessionMap(string category)
    {
        // The frame addresses are 0..n-1 and the zones 1..n, matching the positions in _leds.
        if (!_leds.TryGetValue(category, out List<(string DeviceType, int LightIndex)>? zones) || zones.Count < 2)
            return null;
        LightInfo[] lights = new LightInfo[zones.Count];
        for (int i = 0; i < zones.Count; i++)
            lights[i] = new LightInfo(i, LightKind.Zone, 0, LightKeySource.None) { Zone = i + 1 };
        return new LightMap(lights, "MSI Mystic Light SDK, " + category + " LEDs");
    }

    protected override bool Paint(string category, SdkPicture picture, SdkPicture? last)
    {
        // A path this open does not know paints nothing and still succeeds.
        if (!_leds.TryGetValue(category, out List<(string DeviceType, int LightIndex)>? zones))
            return true;
        for (int i = 0; i < zones.Count; i++)
        {
            // Checked per zone so a stop does not wait for the rest of the path.
            if (RunEnded)
                return true;
            (string deviceType, int zone) = zones[i];
            if (_refused.Contains((deviceType, zone)))
                continue;
            int color = picture.ColorAt(i);
            // An untaken zone is always painted. A taken one is painted only when its colour
            // changed since the last picture.
            bool needsTaking = !_saved.ContainsKey((deviceType, zone));
            if (!needsTaking && last != null && last.ColorAt(i) == color)
                continue;
            if (needsTaking)
            {
                // The light and the style it was on go back when the listener lets go. A predecessor worker's
                // un-restored mark takes the hand back instead of reading the light again, which would hand
                // PadForge its own frozen color as the machine's.
                string key = KeyOf((deviceType, zone));
                if (!Workers.TakeHandBack<(string Style, int R, int G, int B)>(key, CurrentRun, out (string Style, int R, int G, int B) saved))
                {
                    int r = 0, g = 0, b = 0;
                    // The style is read first and the colour only if that succeeded. A failure in
                    // either refuses the zone before anything on it was changed.
                    int statusGet = _native.GetLedStyle(deviceType, zone, out string style);
                    if (statusGet == MlapiOk)
                        statusGet = _native.GetLedColor(deviceType, zone, out r, out g, out b);
                    if (statusGet != MlapiOk)
                    {
                        if (ProgramGone(statusGet))
                            return false;
                        Refuse((deviceType, zone), statusGet);
                        continue;
                    }
                    // Returning here leaves _saved unset, so nothing was changed and nothing needs
                    // restoring.
                    if (RunEnded)
                        return true;
                    saved = (style, r, g, b);
                }
                // Recorded before Steady is set, so a restore covers the zone even if the later
                // calls fail.
                _saved[(deviceType, zone)] = saved;
                Workers.NoteHandBack(key, CurrentRun, saved);
                // Only a lost MLAPI stops the run here. Any other answer falls through to the
                // colour set.
                int status = _native.SetLedStyle(deviceType, zone, SteadyStyle);
                if (ProgramGone(status))
                    return false;
            }
            // The colour is 0xRRGGBB, so 0x12AB34 gives R 0x12, G 0xAB, B 0x34. Any byte above
            // those is masked off.
            int set = _native.SetLedColor(deviceType, zone, (int)((uint)color >> 16 & 0xFF), (int)((uint)color >> 8 & 0xFF), color & 0xFF);
            if (set == MlapiOk)
                _took.Add((deviceType, zone));
            else
            {
                // A failure on a zone that took a color before ends the run, as a lost MLAPI does.
                if (ProgramGone(set) || _took.Contains((deviceType, zone)))
                    return false;
                // The zone is put back the way it was found and left out from here on.
                Restore((deviceType, zone));
                Refuse((deviceType, zone), set);
            }
        }
        // A path whose every zone was refused is noted as refused.
        if (zones.Count > 0 && zones.TrueForAll(_refused.Contains))
            NotePathRefused(category);
        return true;
    }

    /// <summary>
    /// These two answers mean MLAPI itself is gone. Every other failure is held against the single
    /// zone.
    /// </summary>
    static bool ProgramGone(int status) => status == MlapiNotInitialized || status == MlapiTimeout;

    void Refuse((string DeviceType, int Zone) led, int status)
    {
        _refused.Add(led);
        if (_refusedLogged.Add(led))
            SdlDiagLog.WriteLine($"PERIPHERAL {LogName} LED {led.DeviceType}:{led.Zone} left out for this session, it answered {status.ToString(CultureInfo.InvariantCulture)}");
    }

    /// <summary>
    /// Restore skips zones never taken, so the whole path can be walked.
    /// </summary>
    protected override void Release(string category)
    {
        if (!_leds.TryGetValue(category, out List<(string DeviceType, int LightIndex)>? zones))
            return;
        foreach ((string deviceType, int zone) in zones)
            Restore((deviceType, zone));
    }

    /// <summary>
    /// For example "MSI_MB:3". NoteHandBack, TakeHandBack and HandedBack must all receive the same
    /// key for one zone.
    /// </summary>
    static string KeyOf((string DeviceType, int Zone) led) =>
        led.DeviceType + ":" + led.Zone.ToString(CultureInfo.InvariantCulture);

    /// <summary>Puts one zone back the way the SDK found it, once.</summary>
    void Restore((string DeviceType, int Zone) led)
    {
        if (!_saved.TryGetValue(led, out (string Style, int R, int G, int B) colour))
            return;
        // Removed before trying, so a failed restore is not retried by a later Release or Close.
        _saved.Remove(led);
        // A restore that fails keeps the hand-back mark for the shutdown restore; one that succeeds clears it.
        string? failure = null;
        try
        {
            int status = _native.SetLedColor(led.DeviceType, led.Zone, colour.R, colour.G, colour.B);
            if (status != MlapiOk)
                failure = status.ToString(CultureInfo.InvariantCulture);
            // An empty saved style leaves the style as it is and restores only the colour.
            if (!string.IsNullOrEmpty(colour.Style))
            {
                status = _native.SetLedStyle(led.DeviceType, led.Zone, colour.Style);
                // The first failing answer is the one reported.
                if (status != MlapiOk && failure == null)
                    failure = status.ToString(CultureInfo.InvariantCulture);
            }
        }
        catch (Exception exception)
        {
            // Caught so that one zone's throw does not stop Close from restoring the rest.
            failure = exception.GetType().Name;
        }
        if (failure == null)
            Workers.HandedBack(KeyOf(led), CurrentRun);
        if (failure != null && _restoreLogged.Add(led))
            SdlDiagLog.WriteLine(
                $"PERIPHERAL {LogName} could not restore LED {led.DeviceType}:{led.Zone}, it answered {failure}");
    }

    protected override void Close()
    {
        // Iterates a copy because Restore removes entries from _saved.
        foreach ((string deviceType, int zone) in new List<(string DeviceType, int Zone)>(_saved.Keys))
            Restore((deviceType, zone));
        _leds.Clear();
        ReleaseAndUnload();
    }

    void ReleaseAndUnload()
    {
        // A throwing Release still lets the library unload.
        try { _native.Release(); } catch { }
        Unload();
    }

    /// <summary>Unloads the MLAPI library once, if it was loaded.</summary>
    void Unload()
    {
        if (!_loaded)
            return;
        // Cleared before the call, so a throwing Unload is not attempted again.
        _loaded = false;
        try { _native.Unload(); } catch { }
    }

    /// <summary>The path keys the SDK names for its three light trees, and the other path for everything else.</summary>
    internal static readonly string[] PathKeys =
        ["MSI_MB", "MSI_VGA", "MSI_MOUSE", "other"];
}
