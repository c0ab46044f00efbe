using System.IO;
using System.Runtime.InteropServices;
using static PadForge.Engine.Common.VendorLibrary;

namespace PadForge.Engine.Common.MadCatz;

/// <summary>
/// The Mad Catz S.T.R.I.K.E. 7 screen library, loaded from the path the user gave: opens an applet
/// with an icon, draws BGRA frames to the screen the device shows it on, and passes the device's
/// events back. The library needs the Visual C++ 2008 runtime; without it, or off x64 Windows,
/// <see cref="TryLoad"/> returns null with the reason and nothing else is touched.
/// </summary>
internal sealed class Strike7Library
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void EventFn(ushort appletId, ushort endpointId, int kind, int pressed, int x, int y);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    private delegate ushort OpenFn(string name, int iconWidth, int iconHeight, byte[] iconBgra, EventFn onEvent);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate bool DrawScreenFn(ushort appletId, ushort endpointId, byte[] bgra, int length);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CloseFn(ushort appletId);

    private readonly OpenFn _open;
    private readonly DrawScreenFn _drawScreen;
    private readonly CloseFn _close;

    /// <summary>The event callbacks of the applets opened, held while the library may call them.</summary>
    private readonly Dictionary<ushort, EventFn> _callbacks = new();

    /// <summary>How many runtime lookups found the runtime; see <see cref="RuntimeFoundCount"/>.</summary>
    private static long s_runtimeFound;

    private Strike7Library(nint module)
    {
        _open = Export<OpenFn>(module, "Open");
        _drawScreen = Export<DrawScreenFn>(module, "DrawScreen");
        _close = Export<CloseFn>(module, "Close");
    }

    /// <summary>
    /// How many times a runtime lookup has found the Visual C++ 2008 runtime in this process. A
    /// screen waiting for the runtime tries loading again when the count moves.
    /// </summary>
    public static long RuntimeFoundCount => Interlocked.Read(ref s_runtimeFound);

    /// <summary>
    /// Whether the x64 Visual C++ 2008 runtime is in the side-by-side store.
    /// </summary>
    public static bool IsVc2008RuntimeInstalled()
    {
        if (!OperatingSystem.IsWindows())
            return false;

        bool found;
        try
        {
            string sxs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "WinSxS");
            found = Directory.Exists(sxs) && Directory.EnumerateDirectories(sxs, "amd64_microsoft.vc90.crt_*")
                .Any(dir => File.Exists(Path.Combine(dir, "msvcr90.dll")));
        }
        catch (Exception)
        {
            found = false;
        }

        if (found)
            Interlocked.Increment(ref s_runtimeFound);

        return found;
    }

    /// <summary>
    /// Loads the library at <paramref name="path"/>, or returns null with <paramref name="reason"/>:
    /// "platform" off x64 Windows, "missing" with no file, "runtime" without the Visual C++ 2008
    /// runtime, "load" when the file will not load, "exports" when an entry point is absent. Empty
    /// on success.
    /// </summary>
    public static Strike7Library? TryLoad(string path, out string reason)
    {
        if (!OperatingSystem.IsWindows() || RuntimeInformation.ProcessArchitecture != Architecture.X64)
        {
            reason = "platform";
            return null;
        }

        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            reason = "missing";
            return null;
        }

        if (!IsVc2008RuntimeInstalled())
        {
            reason = "runtime";
            return null;
        }

        if (!NativeLibrary.TryLoad(path, out nint module))
        {
            reason = "load";
            return null;
        }

        reason = string.Empty;
        return Wrap(module, loaded => new Strike7Library(loaded), ref reason);
    }

    /// <summary>Opens an applet; 0 when the device refuses it. Events for it go to <paramref name="onEvent"/>.</summary>
    public ushort Open(string name, int iconWidth, int iconHeight, byte[] iconBgra, Action<Strike7Event> onEvent)
    {
        EventFn callback = (applet, endpoint, kind, pressed, x, y) =>
            onEvent?.Invoke(new Strike7Event(applet, endpoint, (Strike7EventKind)kind, pressed != 0, x, y));
        ushort id = _open(name, iconWidth, iconHeight, iconBgra, callback);
        if (id != 0)
        {
            lock (_callbacks)
                _callbacks[id] = callback;
        }

        return id;
    }

    /// <summary>Draws one BGRA frame on the screen the applet is shown on.</summary>
    public bool DrawScreen(ushort appletId, ushort endpointId, byte[] bgra) =>
        _drawScreen(appletId, endpointId, bgra, bgra.Length);

    /// <summary>Closes an applet.</summary>
    public void Close(ushort appletId)
    {
        _close(appletId);
        lock (_callbacks)
            _callbacks.Remove(appletId);
    }
}
