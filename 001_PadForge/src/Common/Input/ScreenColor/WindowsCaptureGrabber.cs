using System;
using System.Runtime.InteropServices;
using PadForge.Engine;
using Windows.Foundation.Metadata;
using Windows.Graphics.Capture;
using Windows.Graphics.DirectX;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Security.Authorization.AppCapabilityAccess;

namespace PadForge.Common.Input.ScreenColor;

// Captures frames through the Windows Graphics Capture API.
internal sealed class WindowsCaptureGrabber : IScreenGrabber, IDisposable
{
    public string Kind => "Windows.Graphics.Capture";

    public long LastWorkMs { get; private set; }

    public string Output { get; }

    private const string SessionClass = "Windows.Graphics.Capture.GraphicsCaptureSession";
    private const int IdentityRotation = 1;          // DXGI_MODE_ROTATION_IDENTITY
    private const float SdrWhite8Bit = 80f;          // 80 nits per unit on the scRGB scale

    // IGraphicsCaptureItemInterop: CreateForMonitor builds a capture item for the monitor
    // handle itself (no window needed).
    private static Guid s_iidInterop =
        new("3628E81B-3CAC-4C60-B7F4-23CE0E0C3356");

    // IGraphicsCaptureItem: the interface the interop call returns.
    private static Guid s_iidItem =
        new("79C3F95B-31F7-4EC2-A464-632EF5D30760");

    // IDirect3DDxgiInterfaceAccess: reaches the DXGI surface behind a WinRT surface.
    private static Guid s_iidAccess =
        new("A9B3D012-3DF2-4EE3-B8D1-8695F457D3C1");

    private nint _device;
    private nint _context;
    private nint _factory;
    private nint _output;                           // IDXGIOutput of our target display
    private readonly ScreenDownscaler _downscaler;  // readback and downscale
    private readonly ScreenModeWatch _watch;        // watch for a display mode change
    private readonly IDirect3DDevice _captureDevice;
    private readonly Direct3D11CaptureFramePool _pool;
    private readonly GraphicsCaptureSession _session;
    private readonly Windows.Graphics.SizeInt32 _size;  // session's fixed size

    private readonly long _frequency;

    // Set when the capture item closes; volatile for a prompt read on the worker thread.
    private volatile bool _closed;

    /// <summary>
    /// Starts a free-threaded capture of the screen's monitor on a device of its own adapter,
    /// in half-float where the output is HDR. Where the system has no Windows.Graphics.Capture
    /// the screen cannot be grabbed this way and <see cref="ScreenGrabberUnavailable"/> is thrown.
    /// </summary>
    public unsafe WindowsCaptureGrabber(string display)
    {
        _frequency = System.Diagnostics.Stopwatch.Frequency;
        ScreenDxgi.FindOutput(display, out var adapter, out _output, out var info, out _factory);
        IntPtr dxgiDevice = 0, inspectable = 0, item = 0;
        try
        {
            Output = info.Name;
            if (!GraphicsCaptureSession.IsSupported())
                throw new ScreenGrabberUnavailable("Windows.Graphics.Capture is not supported here.");
            ScreenDxgi.CreateDevice(adapter, out _device, out _context);

            // The WinRT device over the same D3D11 device.
            var iidDevice = ScreenDxgi.IID_IDXGIDevice;
            Marshal.ThrowExceptionForHR(Marshal.QueryInterface(_device, in iidDevice, out dxgiDevice));
            Marshal.ThrowExceptionForHR(ScreenDxgi.CreateDirect3D11DeviceFromDXGIDevice(dxgiDevice, out inspectable));
            _captureDevice = WinRT.MarshalInterface<IDirect3DDevice>.FromAbi(inspectable);

            // IGraphicsCaptureItemInterop::CreateForMonitor
            var interop = WinRT.ActivationFactory.Get("Windows.Graphics.Capture.GraphicsCaptureItem", s_iidInterop);
            var iidItem = s_iidItem;
            int hr = ((delegate* unmanaged[Stdcall]<IntPtr, IntPtr, Guid*, IntPtr*, int>)ScreenDxgi.Slot(interop.ThisPtr, 4))(
                interop.ThisPtr, info.Monitor, &iidItem, &item);
            if (hr != 0) throw new ScreenGrabberWaiting($"CreateForMonitor 0x{hr:X8}");
            var captureItem = WinRT.MarshalInspectable<GraphicsCaptureItem>.FromAbi(item);
            captureItem.Closed += OnClosed;

            bool hdr = OutputIsHdr();
            var (format, white) = PoolFormat(hdr, () => ScreenDxgi.SdrWhite(info.Name));
            _size = captureItem.Size;
            _pool = Direct3D11CaptureFramePool.CreateFreeThreaded(_captureDevice, format, 2, _size);
            _session = _pool.CreateCaptureSession(captureItem);
            TurnOffBorderAndPointer();
            _session.StartCapture();
            _watch = new ScreenModeWatch(hdr, white, FactoryIsCurrent, OutputIsHdr,
                () => ScreenDxgi.SdrWhite(info.Name), () => Environment.TickCount64);
            _downscaler = new ScreenDownscaler(_device, _context);
        }
        catch
        {
            Dispose();
            throw;
        }
        finally
        {
            ScreenDxgi.Release(ref item);
            ScreenDxgi.Release(ref inspectable);
            ScreenDxgi.Release(ref dxgiDevice);
            ScreenDxgi.Release(ref adapter);
        }
    }

    /// <summary>
    /// The newest frame the pool holds, waiting up to <paramref name="timeoutMs"/> for one. A closed
    /// item, a resized monitor or a changed display mode ends the capture.
    /// </summary>
    public unsafe ScreenGrabResult Grab(int timeoutMs, out ScreenFrame? frame)
    {
        frame = null;
        long deadline = Environment.TickCount64 + Math.Max(timeoutMs, 0);
        Direct3D11CaptureFrame? next;
        while (true)
        {
            if (_closed || _watch.Changed()) return ScreenGrabResult.Ended;
            next = Newest(_pool.TryGetNextFrame);
            if (next != null) break;
            if (Environment.TickCount64 >= deadline) return ScreenGrabResult.NoChange;
            Thread.Sleep(2);
        }

        long started = System.Diagnostics.Stopwatch.GetTimestamp();
        IntPtr surface = 0, access = 0, texture = 0;
        using (next)
        {
            try
            {
                if (next.ContentSize.Width != _size.Width || next.ContentSize.Height != _size.Height)
                    return ScreenGrabResult.Ended;
                // IDirect3DDxgiInterfaceAccess::GetInterface reaches the D3D11 texture.
                surface = WinRT.MarshalInterface<IDirect3DSurface>.FromManaged(next.Surface);
                if (Marshal.QueryInterface(surface, in s_iidAccess, out access) != 0) return ScreenGrabResult.Ended;
                var iidTexture = ScreenDxgi.IID_ID3D11Texture2D;
                if (((delegate* unmanaged[Stdcall]<IntPtr, Guid*, IntPtr*, int>)ScreenDxgi.Slot(access, 3))(access, &iidTexture, &texture) != 0)
                    return ScreenGrabResult.Ended;
                var cells = _downscaler.Read(texture, _watch.SdrWhite, out var cols, out var rows);
                if (cells is null) return ScreenGrabResult.Ended;
                // The capture comes in the display's own orientation.
                frame = ScreenColorMath.Oriented(cols, rows, cells, IdentityRotation);
                return ScreenGrabResult.Frame;
            }
            finally
            {
                ScreenDxgi.Release(ref texture);
                ScreenDxgi.Release(ref access);
                ScreenDxgi.Release(ref surface);
                LastWorkMs = (System.Diagnostics.Stopwatch.GetTimestamp() - started) * 1000 / _frequency;
            }
        }
    }

    public void Dispose()
    {
        // Objects that draw on the capture device go first, so the session, pool and downscaler
        // are gone before the raw COM pointers behind them are released. The null checks let a
        // partly built instance be disposed.
        _session?.Dispose();
        _pool?.Dispose();
        _downscaler?.Dispose();
        _captureDevice?.Dispose();
        ScreenDxgi.Release(ref _context);
        ScreenDxgi.Release(ref _device);
        ScreenDxgi.Release(ref _output);
        ScreenDxgi.Release(ref _factory);
    }

    /// <summary>
    /// Only ever sets the flag, never clears it. A closed item stays closed for this grabber's
    /// lifetime.
    /// </summary>
    private void OnClosed(GraphicsCaptureItem _, object __) => _closed = true;

    private bool FactoryIsCurrent() => ScreenDxgi.IsCurrent(_factory);

    private bool OutputIsHdr() => ScreenDxgi.IsHdr(_output);

    // Drains next until it returns null, disposing every item but the last one,
    // which is returned (default when there was none).
    internal static T Newest<T>(Func<T> next) where T : class, IDisposable
    {
        T newest = default;
        for (T item = next(); item != null; item = next())
        {
            // Every superseded item is disposed here because the caller only ever sees the last.
            // For example, with items a, b and c, a and b are disposed and c is returned.
            newest?.Dispose();
            newest = item;
        }
        return newest;
    }

    // An HDR pool gets a half-float format and the display's SDR white level;
    // an SDR pool gets 8-bit BGRA and the 80-nit unit white.
    internal static (DirectXPixelFormat Format, float Adjust) PoolFormat(
        bool hdr, Func<float> sdrWhite) =>
        hdr ? (DirectXPixelFormat.R16G16B16A16Float, sdrWhite())
            : (DirectXPixelFormat.B8G8R8A8UIntNormalized, SdrWhite8Bit);

    // Borderless, no cursor. Both are best-effort.
    private void TurnOffBorderAndPointer()
    {
        try
        {
            // The property must exist and the build must be new enough before the setter is
            // touched.
            if (ApiInformation.IsPropertyPresent(SessionClass, "IsCursorCaptureEnabled") &&
                OperatingSystem.IsWindowsVersionAtLeast(10, 0, 19041, 0))
                _session.IsCursorCaptureEnabled = false;
            if (ApiInformation.IsPropertyPresent(SessionClass, "IsBorderRequired") &&
                OperatingSystem.IsWindowsVersionAtLeast(10, 0, 20348, 0))
            {
                // Borderless access is requested synchronously before IsBorderRequired is cleared.
                GraphicsCaptureAccess.RequestAccessAsync(
                    GraphicsCaptureAccessKind.Borderless).AsTask().GetAwaiter().GetResult();
                _session.IsBorderRequired = false;
            }
        }
        catch (Exception e)
        {
            // A refusal only logs, and capture carries on with the border or pointer still
            // visible.
            SdlDiagLog.WriteLine($"SCREEN capture border or pointer setting refused: {e.Message}");
        }
    }
}
