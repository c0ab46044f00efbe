using PadForge.Common.Input;
using PadForge.Engine.Data;

namespace PadForge.Engine;

/// <summary>
/// Finds the input devices the engine reads: every joystick SDL enumerates, opened through an
/// <see cref="SdlDeviceWrapper"/>, and the rows PadForge makes itself (keyboard, telemetry, chat,
/// touchpads…), added with <see cref="AddRow"/>. Each <see cref="Refresh"/> opens what came, drops
/// what went, and brings the device roster up to date: a device seen for the first time joins it, and
/// every roster entry's IsOnline says whether its device is open now.
/// </summary>
public sealed class DeviceDiscovery : IDisposable
{
    private readonly DeviceCollection _roster;
    private readonly Dictionary<uint, SdlDeviceWrapper> _sdl = new();
    private readonly List<ISdlInputDevice> _rows = new();
    private ISdlInputDevice[] _devices = [];

    /// <summary>Keeps <paramref name="roster"/>, or the settings' roster when null, up to date.</summary>
    public DeviceDiscovery(DeviceCollection? roster = null) => _roster = roster ?? SettingsManager.UserDevices;

    /// <summary>The devices open now, SDL's first; a new array after every change, so a reader may keep it.</summary>
    public IReadOnlyList<ISdlInputDevice> Devices => Volatile.Read(ref _devices);

    /// <summary>The open device with this instance GUID, or null.</summary>
    public ISdlInputDevice? Find(Guid instanceGuid) =>
        Array.Find(Volatile.Read(ref _devices), d => d.InstanceGuid == instanceGuid);

    /// <summary>Opens a row of PadForge's own and keeps it until it detaches or is removed; false when it does not open.</summary>
    public bool AddRow(ISdlInputDevice row)
    {
        if (!row.Open())
        {
            row.Dispose();
            return false;
        }
        _rows.Add(row);
        Publish();
        return true;
    }

    /// <summary>Closes the row with this instance GUID; false when there is none.</summary>
    public bool RemoveRow(Guid instanceGuid)
    {
        int i = _rows.FindIndex(r => r.InstanceGuid == instanceGuid);
        if (i < 0)
            return false;
        _rows[i].Dispose();
        _rows.RemoveAt(i);
        Publish();
        return true;
    }

    /// <summary>Opens SDL's new joysticks, drops the devices that went away; true when the set changed.</summary>
    public bool Refresh()
    {
        bool changed = false;
        var present = new HashSet<uint>(SdlEventPump.GetJoystickIds());
        foreach (var (id, device) in _sdl.ToArray())
        {
            if (present.Contains(id) && device.IsAttached)
                continue;
            SdlDiagLog.WriteLine($"Devices: {device.Name} went away");
            device.Dispose();
            _sdl.Remove(id);
            changed = true;
        }
        foreach (uint id in present)
        {
            if (_sdl.ContainsKey(id))
                continue;
            var device = new SdlDeviceWrapper(id);
            if (!device.Open())
            {
                device.Dispose();
                continue;
            }
            SdlDiagLog.WriteLine($"Devices: {device.Name} ({device.VendorId:X4}:{device.ProductId:X4}) came");
            _sdl.Add(id, device);
            changed = true;
        }
        for (int i = _rows.Count - 1; i >= 0; i--)
        {
            if (_rows[i].IsAttached)
                continue;
            _rows[i].Dispose();
            _rows.RemoveAt(i);
            changed = true;
        }
        if (changed)
            Publish();
        return changed;
    }

    private void Publish()
    {
        var devices = _sdl.Values.Cast<ISdlInputDevice>().Concat(_rows).ToArray();
        Volatile.Write(ref _devices, devices);
        UpdateRoster(devices);
    }

    private void UpdateRoster(ISdlInputDevice[] devices)
    {
        lock (_roster.SyncRoot)
        {
            var online = new HashSet<Guid>();
            foreach (ISdlInputDevice device in devices)
            {
                online.Add(device.InstanceGuid);
                UserDevice? known = _roster.Items.Find(u => u != null && u.InstanceGuid == device.InstanceGuid);
                if (known == null)
                {
                    known = new UserDevice { InstanceGuid = device.InstanceGuid, InstanceName = device.Name };
                    _roster.Items.Add(known);
                }
                known.ProductGuid = device.ProductGuid;
                known.ProductName = device.Name;
                known.VendorId = device.VendorId;
                known.ProdId = device.ProductId;
                known.DevicePath = device.DevicePath;
                known.SerialNumber = device.SerialNumber;
                known.CapType = device.GetInputDeviceType();
                known.HasGyro = device.HasGyro;
            }
            foreach (UserDevice u in _roster.Items)
                if (u != null)
                    u.IsOnline = online.Contains(u.InstanceGuid);
        }
    }

    public void Dispose()
    {
        foreach (var device in _sdl.Values)
            device.Dispose();
        _sdl.Clear();
        foreach (var row in _rows)
            row.Dispose();
        _rows.Clear();
        Publish();
    }
}
