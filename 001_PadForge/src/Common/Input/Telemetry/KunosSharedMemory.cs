using System;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace PadForge.Common.Input.Telemetry;

/// <summary>
/// The reader for Kunos' shared-memory telemetry: <c>acpmf_physics</c>, <c>acpmf_static</c> and
/// <c>acpmf_graphics</c>, published as <c>Local\</c> mappings.
///
/// The mappings may outlive the game that created them, so mere existence means nothing and the
/// signal is that the packet counter moves. This reader only decides whether the shared-memory
/// port has a fresh packet.
/// </summary>
internal sealed class KunosSharedMemory : IDisposable
{
    public const string PhysicsName = "Local\\acpmf_physics";
    public const string StaticName = "Local\\acpmf_static";
    public const string GraphicsName = "Local\\acpmf_graphics";

    /// <summary>How long to wait between attempts to open mappings the games have not created.</summary>
    public const long RetryMs = 2000;

    /// <summary>
    /// How long a packet counter that stops moving is believed before the mappings are thrown
    /// away and reopened.
    /// </summary>
    public const long StaleMs = 5000;

    /// <summary>Test support: when set, the three real mapping names may not be opened.</summary>
    internal static bool OffLimitsForTest;

    private readonly string _physicsName;
    private readonly string _staticName;
    private readonly string _graphicsName;
    private MemoryMappedFile _physicsMap;
    private MemoryMappedFile _staticMap;
    private MemoryMappedFile _graphicsMap;
    private MemoryMappedViewAccessor _physics;
    private MemoryMappedViewAccessor _statics;
    private MemoryMappedViewAccessor _graphics;
    private long _nextOpenMs;
    private int _lastPacketId;
    private long _lastMoveMs;
    private bool _seen;

    public readonly byte[] Physics = new byte[368];
    public readonly byte[] Statics = new byte[416];
    public readonly byte[] Graphics = new byte[8];

    internal KunosSharedMemory(
        string physicsName = PhysicsName, string staticName = StaticName,
        string graphicsName = GraphicsName)
    {
        _physicsName = physicsName;
        _staticName = staticName;
        _graphicsName = graphicsName;
    }

    /// <summary>Whether the three mappings are currently open.</summary>
    public bool IsOpen => _physics != null;

    /// <summary>
    /// Reads the three blocks, opening the mappings if they have appeared. Returns whether the
    /// packet counter moved since the previous read; the first read after opening returns false.
    /// </summary>
    public bool TryRead(long nowMs)
    {
        if (_physics == null)
        {
            if (nowMs < _nextOpenMs)
                return false;

            // Scheduled before the attempt, so a failing open is retried at most once every
            // RetryMs (2000 ms).
            _nextOpenMs = nowMs + RetryMs;
            if (!TryOpen())
                return false;

            // A freshly opened mapping is not the game talking.
            _seen = false;
            // Starts the stale timer at the open, so a counter that never moves is dropped StaleMs
            // after opening.
            _lastMoveMs = nowMs;
        }

        try
        {
            _physics.ReadArray(0, Physics, 0, Physics.Length);
            _statics.ReadArray(0, Statics, 0, Statics.Length);
            _graphics.ReadArray(0, Graphics, 0, Graphics.Length);
        }
        catch (Exception)
        {
            // A mapping can vanish between the open and the read.
            Close();
            return false;
        }

        // The packet counter is the first four bytes of the physics block, read in the host's byte
        // order.
        int id = BitConverter.ToInt32(Physics, 0);
        if (_seen && id == _lastPacketId)
        {
            // For example, a counter last moved at 10000 and still unchanged at 15000 closes the
            // mappings, and the next open is tried at 17000.
            if (nowMs - _lastMoveMs >= StaleMs)
            {
                Close();
                _nextOpenMs = nowMs + RetryMs;
            }

            return false;
        }

        bool began = !_seen;
        _seen = true;
        _lastPacketId = id;
        _lastMoveMs = nowMs;
        // The first read after opening only records the counter as a baseline. Only a later change
        // reports a fresh packet.
        return !began;
    }

    private bool TryOpen()
    {
        // Tests must never open the real mapping names.
        if (OffLimitsForTest &&
            (_physicsName == PhysicsName || _staticName == StaticName || _graphicsName == GraphicsName))
        {
            return false;
        }

        try
        {
            _physicsMap = MemoryMappedFile.OpenExisting(
                _physicsName, MemoryMappedFileRights.Read);
            _staticMap = MemoryMappedFile.OpenExisting(
                _staticName, MemoryMappedFileRights.Read);
            _graphicsMap = MemoryMappedFile.OpenExisting(
                _graphicsName, MemoryMappedFileRights.Read);

            // Each view is exactly as long as its buffer, so ReadArray never reads past the
            // buffer.
            _physics = _physicsMap.CreateViewAccessor(0, Physics.Length, MemoryMappedFileAccess.Read);
            _statics = _staticMap.CreateViewAccessor(0, Statics.Length, MemoryMappedFileAccess.Read);
            _graphics = _graphicsMap.CreateViewAccessor(0, Graphics.Length, MemoryMappedFileAccess.Read);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            // Not created yet, or the game closed them between the check and the open.
            Close();
            return false;
        }
    }

    private void Close()
    {
        try { _physics?.Dispose(); } catch { }
        try { _statics?.Dispose(); } catch { }
        try { _graphics?.Dispose(); } catch { }
        try { _physicsMap?.Dispose(); } catch { }
        try { _staticMap?.Dispose(); } catch { }
        try { _graphicsMap?.Dispose(); } catch { }

        // Nulled so that IsOpen reports false and the next TryRead tries to reopen.
        _physics = _statics = _graphics = null;
        _physicsMap = _staticMap = _graphicsMap = null;
    }

    public void Dispose()
    {
        Close();
    }
}
