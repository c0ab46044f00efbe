using System.Runtime.InteropServices;
using static PadForge.Engine.Common.VendorLibrary;

namespace PadForge.Engine.Common.Logitech;

/// <summary>
/// The Logitech LCD library loaded at run time. Each call goes to the library export named
/// <c>LogiLcd</c> plus the member name. Where the library is absent, <see cref="TryLoad"/> returns
/// null with the reason, and nothing else is touched.
/// </summary>
internal sealed class LogitechLcdLibrary : ILogitechLcd
{
    /// <summary>The file names the library is looked for under, beside the program and on the search path.</summary>
    internal static readonly string[] LibraryNames = ["LogitechLcd.dll", "LogitechLcdEnginesWrapper.dll"];

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    private delegate bool InitFn(string friendlyName, int lcdType);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate bool IntFn(int value);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void VoidFn();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate bool BitmapFn(byte[] bitmap);

    private readonly nint _module;
    private readonly InitFn _init;
    private readonly IntFn _isConnected;
    private readonly IntFn _isButtonPressed;
    private readonly VoidFn _update;
    private readonly BitmapFn _monoSetBackground;
    private readonly BitmapFn _colorSetBackground;
    private readonly VoidFn _shutdown;

    private LogitechLcdLibrary(nint module)
    {
        _module = module;
        _init = Export<InitFn>(module, "LogiLcdInit");
        _isConnected = Export<IntFn>(module, "LogiLcdIsConnected");
        _isButtonPressed = Export<IntFn>(module, "LogiLcdIsButtonPressed");
        _update = Export<VoidFn>(module, "LogiLcdUpdate");
        _monoSetBackground = Export<BitmapFn>(module, "LogiLcdMonoSetBackground");
        _colorSetBackground = Export<BitmapFn>(module, "LogiLcdColorSetBackground");
        _shutdown = Export<VoidFn>(module, "LogiLcdShutdown");
    }

    /// <summary>
    /// Loads the library, or returns null and sets <paramref name="reason"/>: "platform" off
    /// Windows, "missing" when no file loads, "exports" when an entry point is absent.
    /// <paramref name="reason"/> is left as it was on success.
    /// </summary>
    public static LogitechLcdLibrary? TryLoad(ref string reason) =>
        TryLoadFirst(LibraryNames, module => new LogitechLcdLibrary(module), ref reason);

    public bool Init(string friendlyName, int lcdType) => _init(friendlyName, lcdType);

    public bool IsConnected(int lcdType) => _isConnected(lcdType);

    public bool IsButtonPressed(int button) => _isButtonPressed(button);

    public void Update() => _update();

    public bool MonoSetBackground(byte[] monoBitmap) => _monoSetBackground(monoBitmap);

    public bool ColorSetBackground(byte[] colorBitmap) => _colorSetBackground(colorBitmap);

    public void Shutdown() => _shutdown();
}
