using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace PadForge.Services;

/// <summary>
/// The native seam to the iCUE SDK: finds and loads the library, binds its exports and wraps
/// them for device, LED-position and color calls.
/// </summary>
internal sealed class IcueSdkNative : PadForge.Common.Input.Peripherals.IIcueNative
{
    /// <summary>
    /// When true (tests), <see cref="TryLoad"/> refuses outright.
    /// </summary>
    internal static bool OffLimitsForTest;

    /// <summary>The SDK library's file name.</summary>
    internal const string LibraryName = "iCUESDK.x64_2019.dll";

    /// <summary>iCUE's own install folder name, which carries the major version.</summary>
    internal const string RunValueName = "Corsair iCUE5 Software";

    /// <summary>Where the installer's Run-key auto-launch lives.</summary>
    private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

    private const uint LoadWithAlteredSearchPath = 0x8; // LOAD_WITH_ALTERED_SEARCH_PATH
    /// <summary>
    /// 4-byte type, three 128-byte strings, then two ints: 4 + 3 × 128 + 4 + 4 = 396 bytes per
    /// device entry.
    /// </summary>
    internal const int DeviceInfoSize = 396;
    /// <summary>
    /// An id int, 4 bytes of padding, then two doubles at offsets 8 and 16: 24 bytes per LED entry.
    /// </summary>
    internal const int LedPositionSize = 24;

    /// <summary>One handler for the process lifetime, so the native side never calls a collected delegate.</summary>
    private static readonly StateHandler s_handler = OnStateChanged;
    private nint _module;

    private ConnectFn _connect;
    private NoArgFn _disconnect;
    private GetDevicesFn _getDevices;
    private GetLedPositionsFn _getLedPositions;
    private SetLedColorsFn _setLedColors;
    private RequestControlFn _requestControl;
    /// <summary>
    /// This is static because the handler is static, so every instance shares one state, which is 0
    /// until the first event.
    /// </summary>
    private static int s_state;

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern nint LoadLibraryExW(string path, nint file, uint flags);

    /// <summary>
    /// GetProcAddress has no wide form, so export names go as ANSI.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true, BestFitMapping = false)]
    private static extern nint GetProcAddress(nint module, string name);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool FreeLibrary(nint module);

    // Each export returns the Corsair*Error enum, 0 being success.

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int ConnectFn(StateHandler handler, nint context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int GetDevicesFn(ref int filter, int sizeMax, nint devices, out int size);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int GetLedPositionsFn(byte[] deviceId, int sizeMax, nint positions, out int size);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int NoArgFn();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int RequestControlFn(byte[] deviceId, int accessLevel);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int SetLedColorsFn(byte[] deviceId, int size, [In] PadForge.Common.Input.Peripherals.IcueLedColor[] colors);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void StateHandler(nint context, nint eventData);

    /// <summary>
    /// Candidate library paths, absolute under Program Files\Corsair.
    /// </summary>
    internal static IEnumerable<string> LibraryPaths()
    {
        var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        if (!string.IsNullOrEmpty(programFiles))
            yield return Path.Combine(programFiles, "Corsair", RunValueName, LibraryName);
    }

    /// <summary>
    /// Paths of the iCUE launcher, for the current and the previous major version.
    /// </summary>
    internal static IEnumerable<string> ProgramPaths()
    {
        var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        if (string.IsNullOrEmpty(programFiles))
            yield break;

        // The current major version's launcher is checked before iCUE 4's.
        yield return Path.Combine(programFiles, "Corsair", RunValueName, "iCUE.exe");
        yield return Path.Combine(programFiles, "Corsair", "CORSAIR iCUE 4 Software", "iCUE.exe");
    }

    /// <summary>
    /// True when iCUE is installed: the Run-key auto-launch or the launcher exe. Checks only;
    /// writes nothing and loads nothing.
    /// </summary>
    internal static bool Installed()
    {
        // The library is x64-only, so other process architectures report not installed.
        if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
            return false;

        try
        {
            foreach (var path in ProgramPaths())
            {
                if (File.Exists(path))
                    return true;
            }

            // A missing key or value gives false.
            using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RunKey);
            return key?.GetValue(RunValueName) != null;
        }
        catch
        {
            return false; // a locked-down box must never throw out of a constructor.
        }
    }

    /// <summary>
    /// This returns the first existing candidate path, or null on a non-x64 process, when nothing
    /// exists, or when a check throws.
    /// </summary>
    internal static string FindLibrary()
    {
        if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
            return null;

        try
        {
            foreach (var path in LibraryPaths())
            {
                if (File.Exists(path))
                    return path;
            }
        }
        catch
        {
            // null path reads as "not found"
        }

        return null;
    }

    public int State => Volatile.Read(ref s_state);

    /// <summary>
    /// Loads <see cref="LibraryName"/> from the assembly's own folder first, then from
    /// Program Files\Corsair, and binds the SDK exports.
    /// </summary>
    public bool TryLoad(out string detail)
    {
        if (OffLimitsForTest || PadForge.Engine.Common.VendorProgramGate.Refuses)
        {
            detail = "the test host loads no vendor library";
            return false;
        }

        // A second call keeps the existing bindings and rebinds nothing.
        if (_module != nint.Zero)
        {
            detail = "already loaded";
            return true;
        }

        // This label only appears in detail when the bundled copy loads.
        string path = "iCUESDK.x64_2019.dll (PadForge's copy)";
        nint module = nint.Zero;

        // The copy shipped beside the assembly comes first.
        if (RuntimeInformation.ProcessArchitecture == Architecture.X64)
        {
            try
            {
                // On failure module stays zero, and the catch also zeroes it, so the Program Files
                // search runs next.
                NativeLibrary.TryLoad(LibraryName, typeof(IcueSdkNative).Assembly, DllImportSearchPath.AssemblyDirectory, out module);
            }
            catch
            {
                module = nint.Zero;
            }
        }

        if (module == nint.Zero)
        {
            path = FindLibrary();
            if (path == null)
            {
                detail = $"{LibraryName} not found";
                return false;
            }

            // Its directory joins the search path for its own dependencies.
            module = LoadLibraryExW(path, nint.Zero, LoadWithAlteredSearchPath);
            if (module == nint.Zero)
            {
                // The error code is meaningful because the import sets SetLastError.
                detail = $"LoadLibrary failed ({Marshal.GetLastWin32Error()}) for {path}";
                return false;
            }
        }

        // Egl reads the local module, so every export is bound before anything is stored in the
        // fields.
        var connect = Egl<ConnectFn>("CorsairConnect");
        var disconnect = Egl<NoArgFn>("CorsairDisconnect");
        var getDevices = Egl<GetDevicesFn>("CorsairGetDevices");
        var getLedPositions = Egl<GetLedPositionsFn>("CorsairGetLedPositions");
        var setLedColors = Egl<SetLedColorsFn>("CorsairSetLedColors");
        var requestControl = Egl<RequestControlFn>("CorsairRequestControl");

        if (connect == null || disconnect == null || getDevices == null
            || getLedPositions == null || setLedColors == null || requestControl == null)
        {
            // A partial bind releases the module and leaves the fields untouched, so a later
            // TryLoad can retry.
            FreeLibrary(module);
            detail = $"iCUE SDK exports missing in {path}";
            return false;
        }

        // The fields are set only after every export bound, so the wrappers see either all exports
        // or none.
        _module = module;
        _connect = connect;
        _disconnect = disconnect;
        _getDevices = getDevices;
        _getLedPositions = getLedPositions;
        _setLedColors = setLedColors;
        _requestControl = requestControl;
        detail = "loaded " + path;
        return true;

        T Egl<T>(string name)
            where T : class
        {
            var address = GetProcAddress(module, name);
            return address == nint.Zero ? null : Marshal.GetDelegateForFunctionPointer<T>(address);
        }
    }

    /// <summary>
    /// This is called from the native side, so nothing may throw out of it; the first int32 of the
    /// event is the new state.
    /// </summary>
    private static void OnStateChanged(nint context, nint eventData)
    {
        if (eventData == nint.Zero)
            return;

        try
        {
            Volatile.Write(ref s_state, Marshal.ReadInt32(eventData));
        }
        catch
        {
            // A failed read leaves the last known state.
        }
    }

    /// <summary>
    /// Opens the SDK session; state changes arrive through the static handler. Returns 1 when
    /// the library is not loaded.
    /// </summary>
    public int Connect() => _connect != null ? _connect(s_handler, nint.Zero) : 1;

    /// <summary>
    /// This returns 1 when not loaded, otherwise the SDK error; devices stays null unless the
    /// result is 0.
    /// </summary>
    public int GetDevices(int typeMask, out IReadOnlyList<PadForge.Common.Input.Peripherals.IcueDeviceInfo> devices)
    {
        devices = null;
        if (_getDevices == null)
            return 1;

        // This holds 64 entries: 64 × 396 = 25344 bytes, always freed in finally.
        var block = Marshal.AllocHGlobal(64 * DeviceInfoSize);
        try
        {
            // The type mask is copied to a local because the filter goes by reference.
            int filter = typeMask;
            int error = _getDevices(ref filter, 64, block, out var size);
            if (error != 0)
                return error;

            var list = new List<PadForge.Common.Input.Peripherals.IcueDeviceInfo>(size);
            // The count is clamped to the buffer, so a larger reported size never reads past the
            // 64 entries.
            for (int i = 0; i < Math.Min(size, 64); i++)
            {
                var at = block + (i * DeviceInfoSize);
                // The fields sit at offsets 0, 4, 132, 260, 388 and 392.
                list.Add(new PadForge.Common.Input.Peripherals.IcueDeviceInfo(
                    Marshal.ReadInt32(at),               // type
                    ReadString(at + 4),                  // model[128]
                    ReadString(at + 4 + 128),            // serial[128]
                    ReadString(at + 4 + 256),            // deviceId[128]
                    Marshal.ReadInt32(at + 4 + 384),     // channels
                    Marshal.ReadInt32(at + 8 + 384)));   // ledCount
            }

            devices = list;
            return error;
        }
        finally
        {
            Marshal.FreeHGlobal(block);
        }
    }

    public int GetLedPositions(string deviceId, out IReadOnlyList<PadForge.Common.Input.Peripherals.IcueLedPosition> leds)
    {
        leds = null;
        if (_getLedPositions == null)
            return 1;

        // This holds 512 entries: 512 × 24 = 12288 bytes.
        var block = Marshal.AllocHGlobal(512 * LedPositionSize);
        try
        {
            int error = _getLedPositions(Id(deviceId), 512, block, out var size);
            if (error != 0)
                return error;

            var list = new List<PadForge.Common.Input.Peripherals.IcueLedPosition>(size);
            for (int i = 0; i < Math.Min(size, 512); i++)
            {
                var at = block + (i * LedPositionSize);
                // Marshal has no double reader, so the coordinates are read as 64-bit patterns and
                // reinterpreted.
                list.Add(new PadForge.Common.Input.Peripherals.IcueLedPosition(
                    (uint)Marshal.ReadInt32(at),
                    BitConverter.Int64BitsToDouble(Marshal.ReadInt64(at + 8)),
                    BitConverter.Int64BitsToDouble(Marshal.ReadInt64(at + 16))));
            }

            leds = list;
            return error;
        }
        finally
        {
            Marshal.FreeHGlobal(block);
        }
    }

    public int RequestControl(string deviceId, int accessLevel)
        => _requestControl != null ? _requestControl(Id(deviceId), accessLevel) : 1;

    /// <summary>
    /// colors must not be null, since its Length is read before the call.
    /// </summary>
    public int SetLedColors(string deviceId, PadForge.Common.Input.Peripherals.IcueLedColor[] colors)
        => _setLedColors != null ? _setLedColors(Id(deviceId), colors.Length, colors) : 1;

    public int Disconnect() => _disconnect != null ? _disconnect() : 1;

    /// <summary>
    /// Drops the bound exports and frees the library.
    /// </summary>
    public void Unload()
    {
        // The delegates are cleared before the library is freed, so later calls return 1 instead
        // of entering unloaded code.
        _connect = null;
        _disconnect = null;
        _getDevices = null;
        _getLedPositions = null;
        _setLedColors = null;
        _requestControl = null;

        if (_module != nint.Zero)
        {
            // A failed free is ignored and the handle is still cleared, so TryLoad can load again.
            try { FreeLibrary(_module); }
            catch { }
            _module = nint.Zero;
        }
    }

    /// <summary>The UTF-8, NUL-terminated 128-byte id a CorsairDeviceId parameter takes.</summary>
    internal static byte[] Id(string deviceId)
    {
        // The last byte stays 0 as the terminator, so at most 127 encoded bytes are kept; a null
        // id is treated as empty.
        var bytes = new byte[128];
        var encoded = Encoding.UTF8.GetBytes(deviceId ?? string.Empty);
        Array.Copy(encoded, bytes, Math.Min(encoded.Length, bytes.Length - 1));
        return bytes;
    }

    private static string ReadString(nint at)
    {
        var bytes = new byte[128];
        Marshal.Copy(at, bytes, 0, bytes.Length);
        // If no NUL appears in the 128 bytes, the whole field is decoded.
        int length = Array.IndexOf(bytes, (byte)0);
        return Encoding.UTF8.GetString(bytes, 0, length < 0 ? bytes.Length : length);
    }
}
