using System.Runtime.InteropServices;
using Windows.Graphics.DirectX.Direct3D11;
using PadForge.Engine;

namespace PadForge.Common.Input.ScreenColor;

/// <summary>
/// Raw DXGI, D3D11 and display-config calls for the screen grabbers.
/// </summary>
internal static class ScreenDxgi
{
    public const int ERROR_WAIT_TIMEOUT = unchecked((int)0x887A0027);
    public const int ERROR_UNSUPPORTED = unchecked((int)0x887A0004);
    public const int ERROR_NOT_CURRENTLY_AVAILABLE = unchecked((int)0x887A0022);
    public const int E_NOTIMPL = unchecked((int)0x80004001);

    public const uint FORMAT_R16G16B16A16_FLOAT = 10;
    public const uint FORMAT_B8G8R8A8_UNORM = 87;

    public const int COLOR_SPACE_HDR = 12; // RGB_FULL_G2084_NONE_P2020

    public struct OutputInfo
    {
        public string Name;      // e.g. "\\.\DISPLAY2"
        public int Rotation;     // DXGI_MODE_ROTATION
        public IntPtr Monitor;   // HMONITOR
    }

    public static Guid IID_IDXGIFactory1 = new("770aae78-f26f-4dba-a829-253c83d1b387");
    public static Guid IID_IDXGIOutput1 = new("00cddea8-939b-4b83-a340-a685226666cc");
    public static Guid IID_IDXGIOutput5 = new(0x80A07424, 0xAB52, 0x42EB, 0x83, 0x3C, 0x0C, 0x42, 0xFD, 0x28, 0x2D, 0x98);
    public static Guid IID_IDXGIOutput6 = new("068346e8-aaec-4b84-add7-137f513f77a1");
    public static Guid IID_IDXGIDevice = new("54ec77fa-1377-44e6-8c32-88fd5f44c84c");
    public static Guid IID_ID3D11Texture2D = new("6f15aaf2-d208-4e89-9ab4-489535d34f9c");

    // Raw P/Invokes for the D3D, DXGI and display-config calls.
    [DllImport("dxgi.dll")]
    static extern unsafe int CreateDXGIFactory1(Guid* riid, out IntPtr factory);
    [DllImport("d3d11.dll")]
    static extern unsafe int D3D11CreateDevice(IntPtr adapter, int driverType, IntPtr software, uint flags,
        int* featureLevels, uint featureLevelCount, uint sdkVersion, out IntPtr device, out int featureLevel, out IntPtr context);
    [DllImport("d3d11.dll")]
    public static extern int CreateDirect3D11DeviceFromDXGIDevice(IntPtr dxgiDevice, out IntPtr graphicsDevice);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    static extern unsafe bool EnumDisplayDevicesW(string device, uint index, byte* displayDevice, uint flags);
    [DllImport("user32.dll")]
    static extern int GetDisplayConfigBufferSizes(uint flags, out uint paths, out uint modes);
    [DllImport("user32.dll")]
    static extern unsafe int QueryDisplayConfig(uint flags, ref uint paths, byte* pathArray,
        ref uint modes, byte* modeArray, IntPtr topology);
    [DllImport("user32.dll")]
    static unsafe extern int DisplayConfigGetDeviceInfo(byte* packet);

    /// <summary>A COM object's vtable slot `index`.</summary>
    public static unsafe IntPtr Slot(IntPtr com, int index) =>
        ((IntPtr*)(*(IntPtr*)com))[index];

    public static void Release(ref IntPtr com)
    {
        // Zeroing the handle makes a second Release of the same field do nothing.
        if (com != 0)
        {
            Marshal.Release(com);
            com = 0;
        }
    }

    /// <summary>The adapter and output that show the screen, and what is known about that output.</summary>
    public static void FindOutput(string display, out IntPtr adapter, out IntPtr output, out OutputInfo info)
    {
        FindOutput(display, out adapter, out output, out info, out var extra);
        // The extra interface from the fuller overload is not needed here and is released straight
        // away.
        Release(ref extra);
    }

    /// <summary>Creates the hardware D3D11 device for an adapter with the default feature levels. D3D11_SDK_VERSION is 7.</summary>
    public static unsafe void CreateDevice(IntPtr adapter, out IntPtr device, out IntPtr context)
    {
        int hr;
        hr = D3D11CreateDevice(adapter, 0 /*UNKNOWN, required: the adapter is given*/, 0, 0,
            null, 0, 7, out device, out _, out context);
        // A failure throws ScreenGrabberUnavailable, which FirstThatRuns answers by trying the
        // other grab.
        if (hr != 0)
        {
            throw new ScreenGrabberUnavailable($"D3D11CreateDevice 0x{hr:X8}");
        }
    }

    /// <summary>Writes a DISPLAYCONFIG_DEVICE_INFO_HEADER: type, size, the adapter's LUID and the id.</summary>
    private static unsafe void Header(byte* header, uint type, uint size, byte* adapterId, uint sourceId)
    {
        *(int*)header = (int)type;
        *(int*)(header + 4) = (int)size;
        *(long*)(header + 8) = *(long*)adapterId;
        *(int*)(header + 16) = (int)sourceId;
    }

    /// <summary>True when the screen resolves right now to a DXGI output of the same name.</summary>
    public static bool Resolves(string display)
    {
        // An empty name is rejected before any DXGI object is opened.
        if (string.IsNullOrEmpty(display)) return false;
        // Both start at zero, so the finally releases only what FindOutput actually set, even
        // after a throw.
        IntPtr adapter = 0, output = 0;
        try
        {
            FindOutput(display, out adapter, out output, out var info);
            // Only an output whose DXGI name equals the display counts as resolved.
            return string.Equals(info.Name, display, StringComparison.OrdinalIgnoreCase);
        }
        catch (ScreenGrabberUnavailable) { return false; }
        finally
        {
            Release(ref output);
            Release(ref adapter);
        }
    }

    /// <summary>True when Windows reports the screen attached to the desktop.</summary>
    public static unsafe bool IsAttached(string display)
    {
        if (string.IsNullOrEmpty(display)) return false;
        // 840 = 4 + 32×2 + 128×2 + 4 + 128×2 + 128×2 bytes, since the strings are UTF-16.
        var device = stackalloc byte[840]; // sizeof(DISPLAY_DEVICEW): cb, then device_name[32], device_string[128], state, id[128], key[128]
        for (uint i = 0; ; i++)
        {
            // The buffer is cleared each round and cb set again, because the call needs cb filled
            // in before every use.
            new Span<byte>(device, 840).Clear();
            *(int*)device = 840;
            // Running past the last device means the screen is not listed, which counts as not
            // attached.
            if (!EnumDisplayDevicesW(null, i, device, 0)) return false;
            var name = Marshal.PtrToStringUni((IntPtr)(device + 4)) ?? string.Empty;
            if (string.Equals(name, display, StringComparison.OrdinalIgnoreCase))
            {
                // StateFlags sits at offset 4 + 64 + 256 = 324, just after the two name strings.
                return (*(uint*)(device + 4 + 64 + 256) & 0x01) != 0; // DISPLAY_DEVICE_ATTACHED_TO_DESKTOP
            }
        }
    }
}

/// <summary>
/// Shrinks a frame on the GPU before it is read back.
/// </summary>
internal sealed class ScreenDownscaler(IntPtr device, IntPtr context) : IDisposable
{
    internal const int MaxCols = 64;

    readonly IntPtr _device = device;
    readonly IntPtr _context = context;

    IntPtr _scale;
    IntPtr _view;
    IntPtr _staging;
    uint _width, _height, _format, _mip, _cols, _rows;

    void DisposeTextures()
    {
        // The view is released before the texture it was made from.
        ScreenDxgi.Release(ref _staging);
        ScreenDxgi.Release(ref _view);
        ScreenDxgi.Release(ref _scale);
        _width = _height = _format = 0;
    }

    public void Dispose() => DisposeTextures();
}

/// <summary>
/// Capture through DXGI Desktop Duplication.
/// </summary>
internal sealed class DesktopDuplicationGrabber : IScreenGrabber, IDisposable
{
    IntPtr _device;             // D3D11 device
    IntPtr _context;            // its immediate context
    IntPtr _duplication;
    readonly ScreenDownscaler _downscaler;
    readonly int _rotation;     // DXGI_MODE_ROTATION of the duplicated output
    readonly float _sdrWhite;   // SDR white level
    readonly long _frequency;

    public string Kind => "Desktop Duplication";
    public string Output { get; }
    public long LastWorkMs { get; private set; }

    public void Dispose()
    {
        // The downscaler goes first because its textures belong to this device and context, which
        // are released last.
        _downscaler?.Dispose();
        ScreenDxgi.Release(ref _duplication);
        ScreenDxgi.Release(ref _context);
        ScreenDxgi.Release(ref _device);
    }
}

/// <summary>
/// Checks at most once a second whether the screen's mode still matches the one
/// a grabber was built for.
/// </summary>
internal sealed class ScreenModeWatch
{
    private readonly bool _builtHdr;
    private readonly Func<bool> _current, _hdr;
    private readonly Func<float> _white;
    private readonly Func<long> _clock;
    private long _nextAt;

    public float SdrWhite { get; private set; }

    public ScreenModeWatch(bool builtHdr, float builtWhite, Func<bool> current, Func<bool> hdr, Func<float> white, Func<long> clock)
    {
        (_builtHdr, SdrWhite) = (builtHdr, builtWhite);
        (_current, _hdr, _white, _clock) = (current, hdr, white, clock);
        // The first check comes one second after the watch is built.
        _nextAt = clock() + 1000;
    }

    /// <summary>True when the output no longer matches or its HDR state differs from the built one; otherwise an HDR build refreshes its SDR white level.</summary>
    public bool Changed()
    {
        var now = _clock();
        // Calls inside the one-second window return false without touching the output.
        if (now < _nextAt) return false;
        _nextAt = now + 1000;
        // A lost output or a changed HDR state needs a new grabber, so the white level is not
        // updated.
        if (!_current() || _hdr() != _builtHdr) return true;
        // An SDR build keeps the white level it was built with.
        if (_builtHdr) SdrWhite = _white();
        return false;
    }
}
