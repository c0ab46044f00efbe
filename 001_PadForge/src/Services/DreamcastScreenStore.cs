using System;
using System.Collections.Generic;

namespace PadForge.Services;

/// <summary>What one Bliss-Box port's Dreamcast screen shows and how its controller reads.</summary>
public sealed class DreamcastScreenData
{
    /// <summary>The picture the adapter shows on its own, as a picture data line (see <see cref="DreamcastScreenService.TryDecode"/>).</summary>
    public string AdapterPicture { get; set; } = string.Empty;

    /// <summary>What the screen shows.</summary>
    public DreamcastScreenMode Mode { get; set; }

    /// <summary>Seconds each slideshow picture stays on the screen.</summary>
    public int SlideshowIntervalSeconds { get; set; }

    /// <summary>The slideshow's picture files, in the order shown.</summary>
    public string[] SlideshowFiles { get; set; } = Array.Empty<string>();

    /// <summary>Whether the controller's directional pad is read as its own arrows rather than as the stick.</summary>
    public bool NativeDirectional { get; set; }
}

/// <summary>The Dreamcast screen data of each Bliss-Box port, by the port's instance GUID.</summary>
public sealed class DreamcastScreenStore
{
    private readonly object _lock = new();
    private readonly Dictionary<Guid, DreamcastScreenData> _ports = new();

    /// <summary>The port's screen data, or null when none was set.</summary>
    public DreamcastScreenData? Get(Guid instanceGuid)
    {
        lock (_lock)
            return _ports.TryGetValue(instanceGuid, out var data) ? data : null;
    }

    /// <summary>Changes the port's screen data, starting from empty data when the port has none yet.</summary>
    public void Update(Guid instanceGuid, Action<DreamcastScreenData> change)
    {
        lock (_lock)
        {
            if (!_ports.TryGetValue(instanceGuid, out var data))
                _ports[instanceGuid] = data = new DreamcastScreenData();
            change(data);
        }
    }

    /// <summary>Drops the port's screen data.</summary>
    public bool Remove(Guid instanceGuid)
    {
        lock (_lock)
            return _ports.Remove(instanceGuid);
    }
}
