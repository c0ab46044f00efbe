using System;
using System.Collections.Generic;
using System.Linq;
using PadForge.Common.Input;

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

/// <summary>
/// The Dreamcast screen data of each Bliss-Box port, by the port's instance GUID. What is saved of
/// it (mode, adapter picture, native arrows) is kept in the settings' port list
/// (<see cref="AppSettingsData.BlissBoxPorts"/>) on each change, and read back from it when the
/// settings were loaded anew.
/// </summary>
public sealed class DreamcastScreenStore
{
    private readonly object _lock = new();
    private readonly Dictionary<Guid, DreamcastScreenData> _ports = new();
    private AppSettingsData? _loadedFrom;

    /// <summary>The port's screen data, or null when none was set.</summary>
    public DreamcastScreenData? Get(Guid instanceGuid)
    {
        lock (_lock)
        {
            Sync();
            return _ports.TryGetValue(instanceGuid, out var data) ? data : null;
        }
    }

    /// <summary>Changes the port's screen data, starting from empty data when the port has none yet.</summary>
    public void Update(Guid instanceGuid, Action<DreamcastScreenData> change)
    {
        lock (_lock)
        {
            Sync();
            if (!_ports.TryGetValue(instanceGuid, out var data))
                _ports[instanceGuid] = data = new DreamcastScreenData();
            change(data);
            Store();
        }
    }

    /// <summary>Drops the port's screen data.</summary>
    public bool Remove(Guid instanceGuid)
    {
        lock (_lock)
        {
            Sync();
            bool removed = _ports.Remove(instanceGuid);
            Store();
            return removed;
        }
    }

    /// <summary>Reads the saved ports when the settings in use are not the ones last read.</summary>
    private void Sync()
    {
        var app = SettingsManager.Settings;
        if (ReferenceEquals(app, _loadedFrom)) return;
        _loadedFrom = app;
        _ports.Clear();
        foreach (var port in BlissBoxPortData.Normalize(app?.BlissBoxPorts ?? Array.Empty<BlissBoxPortData>()))
            _ports[Guid.Parse(port.Device)] = new DreamcastScreenData
            {
                Mode = port.ScreenMode, AdapterPicture = port.AdapterPicture ?? string.Empty, NativeDirectional = port.NativeArrows,
            };
    }

    /// <summary>Writes the saved part of every port into the settings' port list.</summary>
    private void Store()
    {
        if (_loadedFrom == null) return;
        var ports = BlissBoxPortData.Normalize(_ports.Select(p => new BlissBoxPortData
        {
            Device = p.Key.ToString("D"), ScreenMode = p.Value.Mode, AdapterPicture = p.Value.AdapterPicture,
            NativeArrows = p.Value.NativeDirectional,
        }).ToArray());
        _loadedFrom.BlissBoxPorts = ports.Count > 0 ? ports.ToArray() : null;
    }
}
