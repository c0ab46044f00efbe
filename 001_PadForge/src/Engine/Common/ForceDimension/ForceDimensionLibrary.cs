/*
 * Binds the Force Dimension dhd native library and forwards calls to it. TryLoad gets a module
 * handle from an explicit path or from a search starting at this assembly, then passes it to Wrap
 * with a factory that runs the constructor. The constructor binds each export to a delegate field
 * and calls the SDK version export once. Each instance method narrows int ids to sbyte, forwards
 * to its delegate and returns the SDK's result.
 */
using System.Runtime.InteropServices;
using static PadForge.Engine.Common.VendorLibrary;

namespace PadForge.Engine.Common.ForceDimension;

/// <summary>
/// The Force Dimension SDK's dhd library, loaded from the path the user picked or from the system
/// search path, and called through its exports. Off Windows, or without the SDK, it does not load.
/// </summary>
public sealed class ForceDimensionLibrary : IFalconLink
{
    /// <summary>The library's file name in the SDK.</summary>
    public const string FileName = "dhd64.dll";

    /// <summary>
    /// Each delegate follows a native signature in the Cdecl convention, with the sbyte device id
    /// as the last argument where there is one.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int Position(out double x, out double y, out double z, sbyte id);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int Force(double fx, double fy, double fz, sbyte id);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int ByteSwitch(byte on, sbyte id);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int IntSwitch(int on, sbyte id);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int Value(double value, sbyte id);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int OfDevice(sbyte id);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate double RateOf(sbyte id);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate nint Text();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int Count();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int SerialOf(out ushort serial, sbyte id);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate void Version(out int major, out int minor, out int release, out int revision);

    /// <summary>
    /// These are bound once in the constructor and never reassigned, so each call goes straight to
    /// its export.
    /// </summary>
    private readonly Position _getPosition;
    private readonly Force _setForce;
    private readonly ByteSwitch _enableForce;
    private readonly IntSwitch _setGravityCompensation;
    private readonly Value _setMaxForce;
    private readonly Value _setStandardGravity;
    private readonly OfDevice _getButtonMask;
    private readonly RateOf _getComFreq;
    private readonly OfDevice _close;
    private readonly Count _getDeviceCount;
    private readonly OfDevice _openId;
    private readonly SerialOf _getSerialNumber;
    private readonly Text _lastError;

    private ForceDimensionLibrary(nint handle, string path)
    {
        Path = path;
        _getPosition = Export<Position>(handle, "dhdGetPosition");
        _setForce = Export<Force>(handle, "dhdSetForce");
        _enableForce = Export<ByteSwitch>(handle, "dhdEnableForce");
        _setGravityCompensation = Export<IntSwitch>(handle, "dhdSetGravityCompensation");
        _setMaxForce = Export<Value>(handle, "dhdSetMaxForce");
        _setStandardGravity = Export<Value>(handle, "dhdSetStandardGravity");
        _getButtonMask = Export<OfDevice>(handle, "dhdGetButtonMask");
        _getComFreq = Export<RateOf>(handle, "dhdGetComFreq");
        _close = Export<OfDevice>(handle, "dhdClose");
        _getDeviceCount = Export<Count>(handle, "dhdGetDeviceCount");
        _openId = Export<OfDevice>(handle, "dhdOpenID");
        _getSerialNumber = Export<SerialOf>(handle, "dhdGetSerialNumber");
        _lastError = Export<Text>(handle, "dhdErrorGetLastStr");
        Export<Version>(handle, "dhdGetSDKVersion")(out int major, out int minor, out int release, out int revision);
        SdkVersion = $"{major}.{minor}.{release}.{revision}";
    }

    /// <summary>The file the library was loaded from.</summary>
    public string Path { get; }

    /// <summary>The SDK's version, "major.minor.release.revision".</summary>
    public string SdkVersion { get; }

    /// <summary>
    /// Loads the library at <paramref name="path"/>, or the installed one when null. Null on a
    /// miss, with <paramref name="reason"/>: "missing" (no such file), "load" (it would not load)
    /// or "exports" (it lacks an entry point the row calls).
    /// </summary>
    public static ForceDimensionLibrary? TryLoad(string? path, out string reason)
    {
        // An explicit path is checked first, so a file that does not exist reports "missing" and
        // not "load".
        if (path != null && !System.IO.File.Exists(path))
        {
            reason = "missing";
            return null;
        }
        nint handle;
        try
        {
            // With no path, the file name is searched for from this assembly's location under the
            // default search rules (the null search path).
            bool loaded = path != null ? NativeLibrary.TryLoad(path, out handle)
                : NativeLibrary.TryLoad(FileName, typeof(ForceDimensionLibrary).Assembly, null, out handle);
            if (!loaded)
            {
                // With no path, a failed load means the library was found nowhere, so it reports
                // "missing". With a path, the file exists but would not load.
                reason = path != null ? "load" : "missing";
                return null;
            }
        }
        catch (Exception ex) when (ex is BadImageFormatException or ArgumentException)
        {
            reason = "load";
            return null;
        }
        reason = string.Empty;
        // The recorded Path is the caller's path, or after a search, the file Windows reports for
        // the loaded module.
        return Wrap(handle, loaded => new ForceDimensionLibrary(loaded, path ?? LoadedPath(loaded)), ref reason);
    }

    public int DeviceCount() => _getDeviceCount();
    /// <summary>
    /// The SDK takes device indexes and ids as sbyte, so values must lie in -128..127 to reach the
    /// device meant.
    /// </summary>
    public int Open(int index) => _openId((sbyte)index);

    public int GetSerialNumber(int id, out ushort serial) => _getSerialNumber(out serial, (sbyte)id);

    public int GetPosition(int id, ref double x, ref double y, ref double z)
    {
        // The outputs go to locals first, so the caller's x, y and z change only when the result
        // is non-negative. A failed read leaves the last values untouched.
        int result = _getPosition(out double px, out double py, out double pz, (sbyte)id);
        if (result >= 0)
        {
            x = px;
            y = py;
            z = pz;
        }
        return result;
    }

    public int SetForce(int id, double fx, double fy, double fz) => _setForce(fx, fy, fz, (sbyte)id);
    public int EnableForce(int id, bool on) => _enableForce(on ? (byte)1 : (byte)0, (sbyte)id);
    public int SetGravityCompensation(int id, bool on) => _setGravityCompensation(on ? 1 : 0, (sbyte)id);
    public int SetMaxForce(int id, double newtons) => _setMaxForce(newtons, (sbyte)id);
    public int SetStandardGravity(int id, double gravity) => _setStandardGravity(gravity, (sbyte)id);
    /// <summary>
    /// The mask's bits are reinterpreted as they are, so a set bit 31 gives a large uint and not a
    /// negative number.
    /// </summary>
    public uint ButtonMask(int id) => unchecked((uint)_getButtonMask((sbyte)id));
    public double ComFrequency(int id) => _getComFreq((sbyte)id);
    public int Close(int id) => _close((sbyte)id);
    /// <summary>
    /// The returned pointer is read as an ANSI string, and a null pointer gives an empty string.
    /// </summary>
    public string LastErrorText() => Marshal.PtrToStringAnsi(_lastError()) ?? string.Empty;

    /// <summary>Where the system found the library, by asking Windows for the module's file.</summary>
    private static string LoadedPath(nint handle)
    {
        // Off Windows, or when the call returns 0, the bare FileName is returned in place of a
        // full path.
        var buffer = new char[1024];
        int length = OperatingSystem.IsWindows() ? GetModuleFileNameW(handle, buffer, buffer.Length) : 0;
        return length > 0 ? new string(buffer, 0, length) : FileName;
    }

    /// <summary>
    /// This is called only on Windows, behind the OperatingSystem check in LoadedPath.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetModuleFileNameW(nint module, [Out] char[] fileName, int size);
}
