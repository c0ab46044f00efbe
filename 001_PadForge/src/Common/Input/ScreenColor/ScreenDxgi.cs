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

    public const int DXGI_ERROR_NOT_FOUND = unchecked((int)0x887A0002);
    public const int DXGI_ERROR_ACCESS_LOST = unchecked((int)0x887A0026);
    public const int E_ACCESSDENIED = unchecked((int)0x80070005);

    /// <summary>The SDR white level Windows assumes where it reports none: 80 nits.</summary>
    public const float DefaultSdrWhite = 80f;

    /// <summary>
    /// The adapter and output that show the screen, what is known about that output, and the
    /// DXGI factory they came from. An empty name, or a screen that is not attached now, gives the
    /// primary output (the one at the desktop's origin), else the first attached one; the caller
    /// compares <see cref="OutputInfo.Name"/> to see which it got.
    /// </summary>
    public static unsafe void FindOutput(string display, out IntPtr adapter, out IntPtr output, out OutputInfo info,
        out IntPtr factory)
    {
        adapter = output = 0;
        info = default;
        var iid = IID_IDXGIFactory1;
        int hr = CreateDXGIFactory1(&iid, out factory);
        if (hr != 0)
            throw new ScreenGrabberUnavailable($"CreateDXGIFactory1 0x{hr:X8}");

        IntPtr spareAdapter = 0, spareOutput = 0;
        OutputInfo spareInfo = default;
        bool sparePrimary = false;
        var desc = stackalloc byte[96]; // DXGI_OUTPUT_DESC
        try
        {
            for (uint a = 0; ; a++)
            {
                IntPtr ad;
                // IDXGIFactory1::EnumAdapters1; DXGI_ERROR_NOT_FOUND ends the list.
                if (((delegate* unmanaged[Stdcall]<IntPtr, uint, IntPtr*, int>)Slot(factory, 12))(factory, a, &ad) != 0)
                    break;
                for (uint o = 0; ; o++)
                {
                    IntPtr op;
                    // IDXGIAdapter::EnumOutputs
                    if (((delegate* unmanaged[Stdcall]<IntPtr, uint, IntPtr*, int>)Slot(ad, 7))(ad, o, &op) != 0)
                        break;
                    // IDXGIOutput::GetDesc: DeviceName[32], DesktopCoordinates, AttachedToDesktop, Rotation, Monitor.
                    if (((delegate* unmanaged[Stdcall]<IntPtr, byte*, int>)Slot(op, 7))(op, desc) != 0
                        || *(int*)(desc + 80) == 0)
                    {
                        Release(ref op);
                        continue;
                    }
                    var found = new OutputInfo
                    {
                        Name = Marshal.PtrToStringUni((IntPtr)desc) ?? string.Empty,
                        Rotation = *(int*)(desc + 84),
                        Monitor = *(IntPtr*)(desc + 88),
                    };
                    bool primary = *(int*)(desc + 64) == 0 && *(int*)(desc + 68) == 0;
                    if (display.Length > 0 && string.Equals(found.Name, display, StringComparison.OrdinalIgnoreCase))
                    {
                        Marshal.AddRef(ad);
                        (adapter, output, info) = (ad, op, found);
                        Release(ref ad);
                        return;
                    }
                    // The primary output wins the spare place; otherwise the first attached one keeps it.
                    if (spareOutput == 0 || (primary && !sparePrimary))
                    {
                        Release(ref spareOutput);
                        Release(ref spareAdapter);
                        Marshal.AddRef(ad);
                        (spareAdapter, spareOutput, spareInfo, sparePrimary) = (ad, op, found, primary);
                    }
                    else
                    {
                        Release(ref op);
                    }
                }
                Release(ref ad);
            }

            if (spareOutput == 0)
                throw new ScreenGrabberUnavailable("No output is attached to the desktop.");
            (adapter, output, info) = (spareAdapter, spareOutput, spareInfo);
            spareAdapter = spareOutput = 0;
        }
        catch
        {
            Release(ref factory);
            throw;
        }
        finally
        {
            Release(ref spareOutput);
            Release(ref spareAdapter);
        }
    }

    /// <summary>IDXGIFactory1::IsCurrent: false once the adapters or outputs changed since the
    /// factory was made.</summary>
    public static unsafe bool IsCurrent(IntPtr factory) =>
        factory != 0 && ((delegate* unmanaged[Stdcall]<IntPtr, int>)Slot(factory, 13))(factory) != 0;

    /// <summary>Whether the output shows HDR now (IDXGIOutput6 reports the HDR10 colour space).</summary>
    public static unsafe bool IsHdr(IntPtr output)
    {
        if (output == 0) return false;
        var iid = IID_IDXGIOutput6;
        // An output without IDXGIOutput6 predates HDR.
        if (Marshal.QueryInterface(output, in iid, out var output6) != 0) return false;
        try
        {
            var desc = stackalloc byte[152]; // DXGI_OUTPUT_DESC1; ColorSpace at 100
            return ((delegate* unmanaged[Stdcall]<IntPtr, byte*, int>)Slot(output6, 27))(output6, desc) == 0
                && *(int*)(desc + 100) == COLOR_SPACE_HDR;
        }
        finally
        {
            Release(ref output6);
        }
    }

    /// <summary>The screen's SDR white level in nits, as Windows composes SDR content on an HDR
    /// screen; <see cref="DefaultSdrWhite"/> where it cannot be read.</summary>
    public static unsafe float SdrWhite(string display)
    {
        const uint QDC_ONLY_ACTIVE_PATHS = 2;
        const uint GET_SOURCE_NAME = 1, GET_SDR_WHITE_LEVEL = 11;
        const int PathSize = 72, ModeSize = 64;
        if (string.IsNullOrEmpty(display)
            || GetDisplayConfigBufferSizes(QDC_ONLY_ACTIVE_PATHS, out var paths, out var modes) != 0)
            return DefaultSdrWhite;
        var pathArray = new byte[paths * PathSize];
        var modeArray = new byte[modes * ModeSize];
        fixed (byte* p = pathArray)
        fixed (byte* m = modeArray)
        {
            if (QueryDisplayConfig(QDC_ONLY_ACTIVE_PATHS, ref paths, p, ref modes, m, 0) != 0)
                return DefaultSdrWhite;
            var source = stackalloc byte[84];  // header + viewGdiDeviceName[32]
            var white = stackalloc byte[24];   // header + SDRWhiteLevel
            for (uint i = 0; i < paths; i++)
            {
                // DISPLAYCONFIG_PATH_INFO: the source's LUID and id at 0 and 8, the target's at 20 and 28.
                byte* path = p + i * PathSize;
                Header(source, GET_SOURCE_NAME, 84, path, *(uint*)(path + 8));
                if (DisplayConfigGetDeviceInfo(source) != 0
                    || !string.Equals(Marshal.PtrToStringUni((IntPtr)(source + 20)), display, StringComparison.OrdinalIgnoreCase))
                    continue;
                Header(white, GET_SDR_WHITE_LEVEL, 24, path + 20, *(uint*)(path + 28));
                // The level counts thousandths of 80 nits.
                if (DisplayConfigGetDeviceInfo(white) == 0)
                    return *(uint*)(white + 20) * 80f / 1000f;
            }
        }
        return DefaultSdrWhite;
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

    /// <summary>
    /// Reads a texture back as a grid of at most <see cref="MaxCols"/> columns: the picture is
    /// copied into a mipmapped texture, the GPU averages it down, and the first mip level narrow
    /// enough is read through a staging copy. 8-bit BGRA is read as it is; half-float scRGB is
    /// scaled to <paramref name="sdrWhite"/>. Null for any other format.
    /// </summary>
    public unsafe int[]? Read(IntPtr texture, float sdrWhite, out int cols, out int rows)
    {
        cols = rows = 0;
        var desc = stackalloc uint[11]; // D3D11_TEXTURE2D_DESC
        // ID3D11Texture2D::GetDesc
        ((delegate* unmanaged[Stdcall]<IntPtr, uint*, void>)ScreenDxgi.Slot(texture, 10))(texture, desc);
        uint width = desc[0], height = desc[1], format = desc[4];
        if (format != ScreenDxgi.FORMAT_B8G8R8A8_UNORM && format != ScreenDxgi.FORMAT_R16G16B16A16_FLOAT)
            return null;
        if (width != _width || height != _height || format != _format)
        {
            DisposeTextures();
            Build(width, height, format);
        }

        // ID3D11DeviceContext::CopySubresourceRegion into mip 0, GenerateMips, then the chosen mip
        // to the staging texture.
        var copy = (delegate* unmanaged[Stdcall]<IntPtr, IntPtr, uint, uint, uint, uint, IntPtr, uint, void*, void>)ScreenDxgi.Slot(_context, 46);
        copy(_context, _scale, 0, 0, 0, 0, texture, 0, null);
        ((delegate* unmanaged[Stdcall]<IntPtr, IntPtr, void>)ScreenDxgi.Slot(_context, 54))(_context, _view);
        copy(_context, _staging, 0, 0, 0, 0, _scale, _mip, null);

        var mapped = stackalloc byte[16]; // D3D11_MAPPED_SUBRESOURCE: pData, RowPitch, DepthPitch
        // ID3D11DeviceContext::Map for reading.
        int hr = ((delegate* unmanaged[Stdcall]<IntPtr, IntPtr, uint, int, uint, byte*, int>)ScreenDxgi.Slot(_context, 14))(
            _context, _staging, 0, 1 /*D3D11_MAP_READ*/, 0, mapped);
        if (hr != 0) return null;
        try
        {
            byte* data = *(byte**)mapped;
            uint pitch = *(uint*)(mapped + 8);
            cols = (int)_cols;
            rows = (int)_rows;
            var cells = new int[cols * rows];
            for (int y = 0; y < rows; y++)
            {
                byte* line = data + y * pitch;
                for (int x = 0; x < cols; x++)
                {
                    if (_format == ScreenDxgi.FORMAT_B8G8R8A8_UNORM)
                    {
                        byte* px = line + x * 4;
                        cells[y * cols + x] = px[2] << 16 | px[1] << 8 | px[0];
                    }
                    else
                    {
                        var px = (Half*)(line + x * 8);
                        cells[y * cols + x] = ScreenColorMath.ScRgbToRgb((float)px[0], (float)px[1], (float)px[2], sdrWhite);
                    }
                }
            }
            return cells;
        }
        finally
        {
            // ID3D11DeviceContext::Unmap
            ((delegate* unmanaged[Stdcall]<IntPtr, IntPtr, uint, void>)ScreenDxgi.Slot(_context, 15))(_context, _staging, 0);
        }
    }

    /// <summary>The mipmapped copy, its view, and the staging texture of the first mip level no
    /// wider than <see cref="MaxCols"/>.</summary>
    unsafe void Build(uint width, uint height, uint format)
    {
        uint mip = 0;
        while ((width >> (int)mip) > MaxCols) mip++;
        var desc = stackalloc uint[11]
        {
            width, height, mip + 1, 1, format, 1, 0,
            0 /*DEFAULT*/, 0x8 | 0x20 /*SHADER_RESOURCE | RENDER_TARGET*/, 0, 0x1 /*GENERATE_MIPS*/,
        };
        IntPtr scale, view, staging;
        // ID3D11Device::CreateTexture2D and CreateShaderResourceView
        var create = (delegate* unmanaged[Stdcall]<IntPtr, uint*, void*, IntPtr*, int>)ScreenDxgi.Slot(_device, 5);
        int hr = create(_device, desc, null, &scale);
        if (hr != 0) throw new ScreenGrabberWaiting($"CreateTexture2D 0x{hr:X8}");
        _scale = scale;
        hr = ((delegate* unmanaged[Stdcall]<IntPtr, IntPtr, void*, IntPtr*, int>)ScreenDxgi.Slot(_device, 7))(_device, _scale, null, &view);
        if (hr != 0) throw new ScreenGrabberWaiting($"CreateShaderResourceView 0x{hr:X8}");
        _view = view;

        _cols = Math.Max(1, width >> (int)mip);
        _rows = Math.Max(1, height >> (int)mip);
        desc[0] = _cols; desc[1] = _rows; desc[2] = 1;
        desc[7] = 3 /*STAGING*/; desc[8] = 0; desc[9] = 0x20000 /*CPU_ACCESS_READ*/; desc[10] = 0;
        hr = create(_device, desc, null, &staging);
        if (hr != 0) throw new ScreenGrabberWaiting($"CreateTexture2D 0x{hr:X8}");
        _staging = staging;
        (_width, _height, _format, _mip) = (width, height, format, mip);
    }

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

    /// <summary>
    /// Duplicates the screen's output on a device of its own adapter, asking for half-float
    /// frames where the output is HDR. An output that cannot be duplicated at all throws
    /// <see cref="ScreenGrabberUnavailable"/>; one that is busy or behind the secure desktop throws
    /// <see cref="ScreenGrabberWaiting"/>.
    /// </summary>
    public unsafe DesktopDuplicationGrabber(string display)
    {
        ScreenDxgi.FindOutput(display, out var adapter, out var output, out var info);
        try
        {
            Output = info.Name;
            _rotation = info.Rotation;
            _sdrWhite = ScreenDxgi.SdrWhite(info.Name);
            _frequency = System.Diagnostics.Stopwatch.Frequency;
            ScreenDxgi.CreateDevice(adapter, out _device, out _context);

            IntPtr duplication;
            int hr;
            var iid5 = ScreenDxgi.IID_IDXGIOutput5;
            var iid1 = ScreenDxgi.IID_IDXGIOutput1;
            if (Marshal.QueryInterface(output, in iid5, out var output5) == 0)
            {
                // IDXGIOutput5::DuplicateOutput1 with the formats this reader takes, HDR first.
                var formats = stackalloc uint[] { ScreenDxgi.FORMAT_R16G16B16A16_FLOAT, ScreenDxgi.FORMAT_B8G8R8A8_UNORM };
                hr = ((delegate* unmanaged[Stdcall]<IntPtr, IntPtr, uint, uint, uint*, IntPtr*, int>)ScreenDxgi.Slot(output5, 26))(
                    output5, _device, 0, 2, formats, &duplication);
                ScreenDxgi.Release(ref output5);
            }
            else if (Marshal.QueryInterface(output, in iid1, out var output1) == 0)
            {
                // IDXGIOutput1::DuplicateOutput
                hr = ((delegate* unmanaged[Stdcall]<IntPtr, IntPtr, IntPtr*, int>)ScreenDxgi.Slot(output1, 22))(
                    output1, _device, &duplication);
                ScreenDxgi.Release(ref output1);
            }
            else
            {
                throw new ScreenGrabberUnavailable("The output has no IDXGIOutput1.");
            }

            if (hr == ScreenDxgi.ERROR_NOT_CURRENTLY_AVAILABLE || hr == ScreenDxgi.E_ACCESSDENIED)
                throw new ScreenGrabberWaiting($"DuplicateOutput 0x{hr:X8}");
            if (hr != 0)
                throw new ScreenGrabberUnavailable($"DuplicateOutput 0x{hr:X8}");
            _duplication = duplication;
            _downscaler = new ScreenDownscaler(_device, _context);
        }
        catch
        {
            Dispose();
            throw;
        }
        finally
        {
            ScreenDxgi.Release(ref output);
            ScreenDxgi.Release(ref adapter);
        }
    }

    public unsafe ScreenGrabResult Grab(int timeoutMs, out ScreenFrame? frame)
    {
        frame = null;
        var frameInfo = stackalloc byte[48]; // DXGI_OUTDUPL_FRAME_INFO; LastPresentTime first
        IntPtr resource;
        // IDXGIOutputDuplication::AcquireNextFrame
        int hr = ((delegate* unmanaged[Stdcall]<IntPtr, uint, byte*, IntPtr*, int>)ScreenDxgi.Slot(_duplication, 8))(
            _duplication, (uint)Math.Max(timeoutMs, 0), frameInfo, &resource);
        if (hr == ScreenDxgi.ERROR_WAIT_TIMEOUT) return ScreenGrabResult.NoChange;
        // Access lost (a mode change, the secure desktop) or any other failure ends this duplication.
        if (hr != 0) return ScreenGrabResult.Ended;

        long started = System.Diagnostics.Stopwatch.GetTimestamp();
        try
        {
            // A frame that only moved the pointer has no new desktop image.
            if (*(long*)frameInfo == 0) return ScreenGrabResult.NoChange;
            var iid = ScreenDxgi.IID_ID3D11Texture2D;
            if (Marshal.QueryInterface(resource, in iid, out var texture) != 0) return ScreenGrabResult.Ended;
            try
            {
                var cells = _downscaler.Read(texture, _sdrWhite, out var cols, out var rows);
                if (cells is null) return ScreenGrabResult.Ended;
                frame = ScreenColorMath.Oriented(cols, rows, cells, _rotation);
                return ScreenGrabResult.Frame;
            }
            finally
            {
                ScreenDxgi.Release(ref texture);
            }
        }
        finally
        {
            ScreenDxgi.Release(ref resource);
            // IDXGIOutputDuplication::ReleaseFrame
            ((delegate* unmanaged[Stdcall]<IntPtr, int>)ScreenDxgi.Slot(_duplication, 14))(_duplication);
            LastWorkMs = (System.Diagnostics.Stopwatch.GetTimestamp() - started) * 1000 / _frequency;
        }
    }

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
