/*
 * Keeps one G19UsbScreen for each present G19 display, matched by vendor and product id on
 * interface 0 with a non-empty instance id, and keyed case-insensitively by that id. Each Step
 * refreshes the shared USB node list at most once per LookMs, then gives every screen its frame
 * from frameOf along with that same list. An exception in one screen is logged, and the other
 * screens still run. Screens that drop out of a refresh are disposed and their keys cleared.
 */
using System.Runtime.InteropServices;

using PadForge.Services;

namespace PadForge.Common.Input.KeyboardScreens;

/// <summary>The pump's hold on every G19 present, one screen each, with the host looked at once per
/// <see cref="G19UsbScreen.LookMs"/> for all of them.</summary>
internal sealed class G19UsbScreens : IDisposable
{
    private readonly Dictionary<string, G19UsbScreen> _screens = new(StringComparer.OrdinalIgnoreCase);
    private readonly Action<string> _log;
    /// <summary>
    /// Starts at 0, so the first Step with a non-negative now looks at once.
    /// </summary>
    private long _nextLook;
    private readonly CancellationToken _stopping;
    private List<VendorUsbDriverInstaller.UsbNode> _nodes = new List<VendorUsbDriverInstaller.UsbNode>();

    public G19UsbScreens(Action<string> log, CancellationToken stopping = default)
    {
        _log = log ?? (_ => { });
        _stopping = stopping;
    }

    public IReadOnlyList<KeyboardScreenInfo> Screens { get; private set; } = Array.Empty<KeyboardScreenInfo>();

    /// <summary>
    /// Matches on Info.Id, not on the dictionary's instance-id key, so it scans the values.
    /// </summary>
    public G19UsbScreen? Find(string id)
    {
        foreach (G19UsbScreen screen in _screens.Values)
        {
            if (string.Equals(screen.Info.Id, id, StringComparison.Ordinal))
            {
                return screen;
            }
        }

        return null;
    }

    public void Step(Func<string, (byte[]? frame, long version)> frameOf, bool mayBind, long now)
    {
        // Between looks this returns the cached list from the last look.
        List<VendorUsbDriverInstaller.UsbNode> nodes = RefreshNodes(now);

        foreach (G19UsbScreen screen in _screens.Values)
        {
            (byte[]? frame, long version) = frameOf(screen.Info.Id);
            try
            {
                screen.Step(frame, version, mayBind, now, nodes);
            }
            catch (Exception ex)
            {
                _log($"G19 screen: pass failed: {ex.Message}");
            }
        }
    }

    /// <summary>Looks for the screens once per <see cref="G19UsbScreen.LookMs"/>, not once per screen.</summary>
    private List<VendorUsbDriverInstaller.UsbNode> RefreshNodes(long now)
    {
        if (now >= _nextLook)
        {
            // Advanced before listing, so a failed listing waits a full window too: with now 0 the
            // next look is at 5000, and a Step at 4999 reuses the cache.
            _nextLook = now + G19UsbScreen.LookMs;
            // A null listing becomes empty, which removes every screen below.
            _nodes =
                VendorUsbDriverInstaller.ListPresentUsbNodes() ?? new List<VendorUsbDriverInstaller.UsbNode>();
            var present = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (VendorUsbDriverInstaller.UsbNode node in _nodes)
            {
                if (node.Vid != G19UsbScreen.Vid || node.Pid != G19UsbScreen.Pid || node.Interface != 0
                    || string.IsNullOrEmpty(node.InstanceId))
                {
                    continue;
                }

                present.Add(node.InstanceId);
                if (!_screens.ContainsKey(node.InstanceId!))
                {
                    _screens[node.InstanceId!] = new G19UsbScreen(node.InstanceId!, _log, stopping: _stopping);
                }
            }

            // ToList snapshots the keys because the loop removes entries.
            foreach (string id in _screens.Keys.Where(id => !present.Contains(id)).ToList())
            {
                G19UsbScreen gone = _screens[id];
                _screens.Remove(id);
                gone.Dispose();
                KeyboardScreenKeys.ClearScreen(gone.Info.Id);
            }

            // Rebuilt only on a look, sorted ordinally by id.
            Screens = _screens.Values.Select(screen => screen.Info)
                .OrderBy(screen => screen.Id, StringComparer.Ordinal).ToArray();
        }

        return _nodes;
    }

    public void Dispose()
    {
        foreach (G19UsbScreen screen in _screens.Values)
        {
            screen.Dispose();
            KeyboardScreenKeys.ClearScreen(screen.Info.Id);
        }

        _screens.Clear();
        Screens = Array.Empty<KeyboardScreenInfo>();
    }
}
