using System;
using System.Collections.Generic;
using System.Linq;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

internal sealed partial class PluginDeviceLighting
{
    /// <summary>
    /// One row's hold on its device: the start steps before the first picture, a picture per
    /// paint (from the variant the device named, the picture made with its siblings, the strip
    /// picture or the row's own), and the hand-back steps once painted.
    /// </summary>
    internal sealed partial class Session : HidLightingSession
    {
        private readonly PluginDevice _device;
        private readonly PluginVariant? _variant;
        private readonly IReadOnlyList<IHidReportChannel> _siblings;
        private readonly Func<int[], IEnumerable<PluginStep>>? _picture;
        private IReadOnlyList<int> _counts = StripCounts.None;
        private LightMap? _map;
        private bool _started;

        public Session(PluginDevice device, PluginVariant? variant, IReadOnlyList<IHidReportChannel> siblings)
        {
            _device = device;
            _variant = variant;
            _siblings = siblings;
            // A variant's picture wins; a row that builds its picture from its siblings may give
            // none, and then its own picture (or strip picture) is used.
            _picture = variant?.Picture
                ?? (device.PictureWith is not null && siblings.Count > 0 ? device.PictureWith(siblings) : null)
                ?? device.Picture;
            if (variant is not null)
                _map = MapOf(device, variant.Lights, _counts);
        }

        public override bool Feature => _variant?.Feature == true || _device.Feature;

        public override LightMap? Map => _map;

        public override string DeviceName => _device.Name;

        public override int? RepaintMs => _device.RepaintMs;

        /// <summary>Nothing is owed until the start steps went out; then the hand-back's writes.</summary>
        public override byte[][] CrashFrames => _started
            ? _device.HandBack.Where(IsWrite).Select(BytesOf).ToArray()
            : [];

        public override bool SizeStrips(IHidReportChannel io, Action<int> wait, IReadOnlyList<int> counts)
        {
            if (_device.StripMaxLeds.Count == 0)
                return true;
            _counts = counts ?? StripCounts.None;
            _map = MapOf(_device, _variant?.Lights ?? _device.Lights, _counts);
            return true;
        }

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait,
            IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            if (io is null)
                return HidLightingPaint.Failed;
            if (!_started)
            {
                // Marked before the steps run, so a start that fails part way is still handed back.
                _started = true;
                if (!RunAll(io, wait, _device.Start))
                    return HidLightingPaint.Failed;
                if (_siblings.Count > 0 && !RunAll(_siblings[0], wait, _device.SiblingStart))
                    return HidLightingPaint.Failed;
            }
            int slots = _variant?.Slots ?? _device.Slots;
            int[] byAddress = KeyboardLedNames.ByAddress(lights, colors, slots);
            IEnumerable<PluginStep>? steps = _device.StripPicture is not null
                ? _device.StripPicture(byAddress, LedCounts())
                : _picture?.Invoke(byAddress);
            if (steps is null)
                return HidLightingPaint.Failed;
            return RunAll(io, wait, steps) ? HidLightingPaint.Sent : HidLightingPaint.Failed;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait)
        {
            // Never painted, so there is nothing to restore.
            if (!_started)
                return true;
            if (io is null)
                return false;
            bool ok = RunAll(io, wait, _device.HandBack);
            if (_siblings.Count > 0)
                ok &= RunAll(_siblings[0], wait, _device.SiblingHandBack);
            return ok;
        }

        /// <summary>Every step in order; the first that fails ends the run.</summary>
        private static bool RunAll(IHidReportChannel io, Action<int> wait, IEnumerable<PluginStep> steps)
        {
            foreach (var step in steps)
                if (!Run(io, wait, step))
                    return false;
            return true;
        }
    }
}
