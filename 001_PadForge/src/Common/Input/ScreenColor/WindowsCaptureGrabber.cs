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
