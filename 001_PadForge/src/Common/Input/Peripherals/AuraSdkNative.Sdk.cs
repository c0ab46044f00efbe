/*
 * Drives the Aura Sync SDK through COM. Open creates the SDK object, takes over the lighting with
 * SwitchMode, and walks the device collection. For each device it fills four lists kept side by
 * side: the device, its light handles, a cache of key handles, and its keyboard interface or null.
 * It also builds the summary exposed as Devices. SetLight and SetKey only stage colours on those
 * handles, and Apply pushes a device's staged colours out. Close hands control back, empties every
 * list and frees the SDK object; Open calls it first, so each Open starts from nothing.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32;
using PadForge.Engine.Common;

namespace PadForge.Common.Input.Peripherals;

// What of AuraSdkNative waits for AuraLights.PerKey, which no file shows (README, Peripheral lighting).
/// <summary>The Aura Sync SDK reached through its COM interfaces: the SDK object, its device
/// collection, each device's lights and, on per-key keyboards, its keys.</summary>
internal sealed partial class AuraSdkNative : IAuraSdkNative
{
    private IAuraSdk2? _sdk;
    private IAuraSyncDeviceCollection? _collection;

    public bool Open(out string detail)
    {
        // The test host calls no vendor SDK.
        if (VendorProgramGate.Refuses)
        {
            detail = "the test host opens no vendor SDK";
            return false;
        }

        // Without this, a second Open would append to the lists of the first one, and device
        // indices would no longer match the new collection.
        Close();
        try
        {
            // With throwOnError false, an unregistered class comes back as null and is reported
            // through detail rather than thrown.
            var type = Type.GetTypeFromCLSID(AuraSdkClsid, throwOnError: false);
            if (type == null)
            {
                detail = "AuraSdk class not registered";
                return false;
            }

            if (Activator.CreateInstance(type) is not IAuraSdk2 sdk)
            {
                detail = "AuraSdk object answers no IAuraSdk2";
                return false;
            }
            _sdk = sdk;

            // Take over the lighting; Close hands it back with ReleaseControl.
            sdk.SwitchMode();
            _collection = sdk.Enumerate(0u);
            int count = _collection.get_Count();
            var found = new List<AuraDevice>(count);
            for (int d = 0; d < count; d++)
            {
                var dev = _collection.get_Item(d);
                var collection = dev.get_Lights();
                int lights = collection.get_Count();
                var handles = new IAuraRgbLight[lights];
                // Each light handle is fetched once here, so SetLight indexes an array instead of
                // calling into the collection on every write.
                for (int i = 0; i < lights; i++) handles[i] = collection.get_Item(i);

                uint type_ = dev.get_Type();
                var keyCodes = new List<ushort>();
                IAuraSyncKeyboard? keyboard = null;
                // Keys are read only when AuraLights.PerKey accepts the type and the same COM
                // object also answers IAuraSyncKeyboard. Otherwise keyboard stays null and
                // keyCodes stays empty.
                if (AuraLights.PerKey(type_) && dev is IAuraSyncKeyboard kb)
                {
                    keyboard = kb;
                    var keys = kb.get_Keys();
                    for (int k = 0, n = keys.get_Count(); k < n; k++) keyCodes.Add(keys.get_Item(k).get_Code());
                }

                // The four lists grow together, so one position d names the same device in each of
                // them, and the summary entry records that d.
                _devices.Add(dev);
                _lights.Add(handles);
                _keys.Add(new());
                _keyboards.Add(keyboard);
                found.Add(new(d, type_, dev.get_Name(), lights, keyCodes));
            }
            _found = found;
            detail = $"{count} devices";
            return true;
        }
        catch (Exception ex)
        {
            // HResult prints as eight hex digits of its two's complement, so -1 shows as
            // 0xFFFFFFFF. The Close that follows undoes a partial Open, including giving control
            // back if SwitchMode already ran.
            detail = "AuraSdk " + ex.GetType().Name + " 0x" + ex.HResult.ToString("X8");
            Close();
            return false;
        }
    }

    /// <summary>
    /// device is a position from Devices and index must be below that device's light count. The
    /// colour does not show until Apply.
    /// </summary>
    public void SetLight(int device, int index, int rgb) => Color(_lights[device][index], rgb);

    public void SetKey(int device, ushort code, int rgb)
    {
        var keys = _keys[device];
        // A key handle is fetched from the keyboard on first use and cached per code. Use this
        // only for a device Open recorded with a keyboard interface, since the entry is null for
        // any other device.
        if (!keys.TryGetValue(code, out var key)) keys[code] = key = _keyboards[device]!.get_Key(code);
        Color(key, rgb);
    }

    /// <summary>
    /// rgb is read as 0xRRGGBB, and each byte cast keeps the low eight bits after the shift, so
    /// 0x12AB34 gives red 0x12, green 0xAB and blue 0x34.
    /// </summary>
    private static void Color(IAuraRgbLight light, int rgb)
    {
        light.set_Red((byte)(rgb >> 16));
        light.set_Green((byte)(rgb >> 8));
        light.set_Blue((byte)rgb);
    }

    /// <summary>
    /// Sends everything SetLight and SetKey have staged for this device.
    /// </summary>
    public void Apply(int device) => _devices[device].Apply();

    public void Close()
    {
        // Hands the lighting back to the vendor's service, then drops the COM references.
        var sdk = _sdk;
        // Clearing the field first means a repeated Close skips the SDK calls. A failing
        // ReleaseControl is swallowed so the lists below are still cleared.
        _sdk = null;
        if (sdk != null) try { sdk.ReleaseControl(0); } catch { }

        _devices.Clear();
        _lights.Clear();
        _keys.Clear();
        _keyboards.Clear();
        // After Close, Devices reports no devices.
        _found = [];
        _collection = null;
        // Last - only after the release above, which must go through the same proxy Open called SwitchMode on.
        if (sdk != null) try { Marshal.FinalReleaseComObject(sdk); } catch { }
    }

    // Per device, in the collection's own order.
    private readonly List<IAuraSyncDevice> _devices = [];
    private readonly List<IAuraRgbLight[]> _lights = [];
    private readonly List<Dictionary<ushort, IAuraRgbLight>> _keys = [];
    private readonly List<IAuraSyncKeyboard?> _keyboards = [];

    /// <summary>
    /// Replaced as a whole only at the end of a successful Open; a failed Open leaves it empty
    /// because Close has run.
    /// </summary>
    private IReadOnlyList<AuraDevice> _found = [];
    public IReadOnlyList<AuraDevice> Devices => _found;

    /// <summary>
    /// For these dual interfaces, the order of declaration sets each method's vtable slot, so
    /// members must not be reordered. The getter and setter of one property share a dispatch id.
    /// </summary>
    [ComImport, Guid("95E6C828-6DE4-441E-873A-C44AE850F3A2"),
     InterfaceType(ComInterfaceType.InterfaceIsDual)]
    internal interface IAuraRgbKey
    {
        [DispId(1)] byte get_Red();
        [DispId(1)] void set_Red(byte value);
        [DispId(2)] byte get_Green();
        [DispId(2)] void set_Green(byte value);
        [DispId(3)] byte get_Blue();
        [DispId(3)] void set_Blue(byte value);
        [DispId(4)][return: MarshalAs(UnmanagedType.BStr)] string get_Name();
        [DispId(5)] uint get_Color();
        [DispId(5)] void set_Color(uint value);
        [DispId(6)] ushort get_Code();
        [DispId(7)] int get_X();
        [DispId(8)] int get_Y();
    }

    /// <summary>
    /// Its items carry the codes Open collects into each keyboard's key list.
    /// </summary>
    [ComImport, Guid("81C61F82-4DA0-4081-BDDE-108E1FCDDA7F"),
     InterfaceType(ComInterfaceType.InterfaceIsDual)]
    internal interface IAuraRgbKeyCollection
    {
        [DispId(-4)][return: MarshalAs(UnmanagedType.IUnknown)] object GetEnumerator();
        [DispId(2)] int get_Count();
        [DispId(0)][return: MarshalAs(UnmanagedType.Interface)] IAuraRgbKey get_Item(int index);
    }

    [ComImport, Guid("9AF6260E-4311-417D-B3EF-B85A34CF3244"),
     InterfaceType(ComInterfaceType.InterfaceIsDual)]
    internal interface IAuraRgbLight
    {
        [DispId(1)] byte get_Red();
        [DispId(1)] void set_Red(byte value);
        [DispId(2)] byte get_Green();
        [DispId(2)] void set_Green(byte value);
        [DispId(3)] byte get_Blue();
        [DispId(3)] void set_Blue(byte value);
        [DispId(4)][return: MarshalAs(UnmanagedType.BStr)] string get_Name();
        [DispId(5)] uint get_Color();
        [DispId(5)] void set_Color(uint value);
    }

    // An RGB light collection - the thing Lights returns.
    [ComImport, Guid("003065BC-B562-454E-ADCB-A9B70042D486"),
     InterfaceType(ComInterfaceType.InterfaceIsDual)]
    internal interface IAuraRgbLightCollection
    {
        [DispId(-4)][return: MarshalAs(UnmanagedType.IUnknown)] object GetEnumerator();
        [DispId(2)] int get_Count();
        [DispId(0)][return: MarshalAs(UnmanagedType.Interface)] IAuraRgbLight get_Item(int index);
    }

    /// <summary>
    /// Enumerate is called with 0u, SwitchMode takes the lighting, and ReleaseControl(0) gives it
    /// back in Close.
    /// </summary>
    [ComImport, Guid("EE69DBAE-33FF-4E45-B378-01797A59852D"),
     InterfaceType(ComInterfaceType.InterfaceIsDual)]
    internal interface IAuraSdk2
    {
        [DispId(1)][return: MarshalAs(UnmanagedType.Interface)]
        IAuraSyncDeviceCollection Enumerate(uint devType);
        [DispId(2)] void SwitchMode();
        [DispId(3)] void ReleaseControl(uint reserve);
    }

    [ComImport, Guid("6A30D789-F5DA-4F26-BF09-6DFB9DEDF91E"),
     InterfaceType(ComInterfaceType.InterfaceIsDual)]
    internal interface IAuraSyncDevice
    {
        [DispId(7)][return: MarshalAs(UnmanagedType.Interface)]
        IAuraRgbLightCollection get_Lights();
        [DispId(8)] uint get_Type();
        [DispId(9)][return: MarshalAs(UnmanagedType.BStr)] string get_Name();
        [DispId(13)] uint get_Width();
        [DispId(14)] uint get_Height();
        [DispId(1)] void Apply();
    }

    // The device collection; indices are 0-based.
    [ComImport, Guid("87FC56AB-99CA-4FD3-B561-2EEDD719DA57"),
     InterfaceType(ComInterfaceType.InterfaceIsDual)]
    internal interface IAuraSyncDeviceCollection
    {
        [DispId(-4)][return: MarshalAs(UnmanagedType.IUnknown)] object GetEnumerator();
        [DispId(2)] int get_Count();
        [DispId(0)][return: MarshalAs(UnmanagedType.Interface)] IAuraSyncDevice get_Item(int index);
    }

    /// <summary>
    /// Repeats the device members in the same order, then adds the two key members. Open reaches it
    /// by casting the device object it already holds.
    /// </summary>
    [ComImport, Guid("87B03DD6-59E6-44F5-8772-56A7494F9900"),
     InterfaceType(ComInterfaceType.InterfaceIsDual)]
    internal interface IAuraSyncKeyboard
    {
        [DispId(7)][return: MarshalAs(UnmanagedType.Interface)]
        IAuraRgbLightCollection get_Lights();
        [DispId(8)] uint get_Type();
        [DispId(9)][return: MarshalAs(UnmanagedType.BStr)] string get_Name();
        [DispId(13)] uint get_Width();
        [DispId(14)] uint get_Height();
        [DispId(1)] void Apply();
        [DispId(15)][return: MarshalAs(UnmanagedType.Interface)]
        IAuraRgbLight get_Key(ushort keyCode);
        [DispId(16)][return: MarshalAs(UnmanagedType.Interface)]
        IAuraRgbKeyCollection get_Keys();
    }
}
