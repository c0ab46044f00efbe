using System.Runtime.InteropServices;
using static PadForge.Engine.Common.VendorLibrary;

namespace PadForge.Engine.Common.Logitech;

/// <summary>
/// The Logitech Arx library loaded at run time. Each call goes to the export the Arx Control SDK's
/// header documents for it (<c>LogiArxInit</c>, <c>LogiArxAddContentAs</c>,
/// <c>LogiArxAddImageFromBitmap</c>, <c>LogiArxSetIndex</c>, <c>LogiArxSetTagPropertyById</c>,
/// <c>LogiArxGetLastError</c>, <c>LogiArxShutdown</c>). Where the library is absent,
/// <see cref="TryLoad"/> returns null with the reason, and nothing else is touched.
/// </summary>
internal sealed class LogitechArxLibrary : ILogitechArx
{
    /// <summary>The file names the library is looked for under, beside the program and on the search path.</summary>
    internal static readonly string[] LibraryNames = ["LogitechArx.dll", "LogitechGArxControlEnginesWrapper.dll"];

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void EventFn(uint eventType, uint eventValue, nint argument, nint context);

    [StructLayout(LayoutKind.Sequential)]
    private struct CallbackInfo
    {
        public nint Callback;
        public nint Context;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    private delegate bool InitFn(string identifier, string friendlyName, ref CallbackInfo callback);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    private delegate bool AddContentFn(byte[] content, int size, string fileName, string mimeType);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    private delegate bool AddImageFn(byte[] bgra, int width, int height, string fileName);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    private delegate bool SetIndexFn(string fileName);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    private delegate bool SetTagPropertyFn(string tagId, string property, string value);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int LastErrorFn();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void VoidFn();

    private readonly InitFn _init;
    private readonly AddContentFn _addContent;
    private readonly AddImageFn _addImage;
    private readonly SetIndexFn _setIndex;
    private readonly SetTagPropertyFn _setTagProperty;
    private readonly LastErrorFn _lastError;
    private readonly VoidFn _shutdown;

    /// <summary>The session's event callback, held so the collector leaves it while the library may call it.</summary>
    private EventFn? _events;

    private LogitechArxLibrary(nint module)
    {
        _init = Export<InitFn>(module, "LogiArxInit");
        _addContent = Export<AddContentFn>(module, "LogiArxAddContentAs");
        _addImage = Export<AddImageFn>(module, "LogiArxAddImageFromBitmap");
        _setIndex = Export<SetIndexFn>(module, "LogiArxSetIndex");
        _setTagProperty = Export<SetTagPropertyFn>(module, "LogiArxSetTagPropertyById");
        _lastError = Export<LastErrorFn>(module, "LogiArxGetLastError");
        _shutdown = Export<VoidFn>(module, "LogiArxShutdown");
    }

    /// <summary>
    /// Loads the library, or returns null with <paramref name="reason"/>: "platform" off Windows,
    /// "missing" when no file loads, "exports" when an entry point is absent; empty on success.
    /// </summary>
    public static LogitechArxLibrary? TryLoad(out string reason)
    {
        reason = string.Empty;
        return TryLoadFirst(LibraryNames, module => new LogitechArxLibrary(module), ref reason);
    }

    public bool Init(string identifier, string friendlyName, Action<uint, uint> onEvent)
    {
        EventFn events = (type, value, _, _) => onEvent?.Invoke(type, value);
        _events = events;
        var info = new CallbackInfo { Callback = Marshal.GetFunctionPointerForDelegate(events) };
        return _init(identifier, friendlyName, ref info);
    }

    public bool AddContent(byte[] content, string fileName, string mimeType) =>
        _addContent(content, content.Length, fileName, mimeType);

    public bool AddImage(byte[] bgra, int width, int height, string fileName) =>
        _addImage(bgra, width, height, fileName);

    public bool SetIndex(string fileName) => _setIndex(fileName);

    public bool SetTagProperty(string tagId, string property, string value) =>
        _setTagProperty(tagId, property, value);

    public int LastError => _lastError();

    public void Shutdown() => _shutdown();
}
