/*
 * Drives Razer charging pads as one row of colours over HID feature reports. Match caches one
 * model per registration name. The model's Begin creates a Session holding the device table's
 * transaction id and column count. The first Paint claims the LEDs with a software-mode report and
 * arms a hardware-mode report as the crash frame. Every Paint then sends one matrix row and a
 * custom-effect report, and HandBack sends the crash frame and resets so the next Paint claims the
 * LEDs again.
 */
using System;
using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Razer Charging Pad HID lighting family.
/// </summary>
internal sealed class RazerChargingPadLighting : IHidLightingFamily
{
    internal const string Detector = "DetectRazerControllers";

    /// <summary>
    /// Device mode, transaction class <c>0x00</c> command <c>0x04</c>, arguments
    /// <c>{mode, 0}</c>. Mode <c>0x00</c> hands the LEDs back to the firmware;
    /// mode <c>0x03</c> claims them for the host.
    /// </summary>
    internal const byte DeviceModeHardware = 0x00;

    internal const byte DeviceModeSoftware = 0x03;

    /// <summary>
    /// HandBackReport always uses this transaction id, not the session's.
    /// </summary>
    internal const byte OpenrazerModeTransaction = 0x3F;

    internal const int RowWaitMs = 1;

    internal const int RepaintMs = 50;

    public static readonly RazerChargingPadLighting Instance = new RazerChargingPadLighting();

    // One model per registration name.
    private readonly Dictionary<string, HidLightingModel> _models = new();

    public string Name => "Razer Charging Pad";

    /// <summary>
    /// Requires feature reports of at least 91 bytes. The cache is keyed by name only, so products
    /// sharing a name reuse the first one's transaction id and column count.
    /// </summary>
    public HidLightingModel? Match(HidCollectionInfo collection)
    {
        OpenRgbRegistration? entry = RazerHidTable.Match(collection, Detector);
        if (entry == null || collection.FeatureReportLength < 91)
            return null;
        lock (_models)
        {
            if (!_models.TryGetValue(entry.Name, out HidLightingModel? model))
                _models[entry.Name] = model = Model(entry.Name, collection.ProductId);
            return model;
        }
    }

    internal HidLightingModel Model(string name, ushort productId)
    {
        RazerHidDevice? device = RazerHidTable.Device(productId);
        // Products missing from the device table use transaction id 0x1F and a single column.
        byte transaction = device?.TransactionId ?? 0x1F;
        int columns = device?.Columns ?? 1;
        return new HidLightingModel
        {
            Family = this,
            Name = name,
            Programs = VendorPrograms.Razer,
            Map = RazerHidTable.MapOf(productId),
            RepaintMs = RepaintMs,
            Begin = (io, wait) => io == null ? null : new Session(transaction, columns),
        };
    }

    /// <summary>Device-mode report (transaction class <c>0x00</c> command <c>0x04</c>).</summary>
    internal static unsafe byte[] DeviceMode(byte transaction, byte mode)
    {
        byte ta = transaction;
        byte* p = stackalloc byte[2];
        *p = mode;
        *(p + 1) = 0;
        ReadOnlySpan<byte> args = new ReadOnlySpan<byte>(p, 2);
        return RazerDirectProtocol.Report(ta, 0x00, 0x04, 2, args);
    }

    /// <summary>
    /// Device mode back to hardware.
    /// </summary>
    internal static byte[] HandBackReport() => DeviceMode(OpenrazerModeTransaction, DeviceModeHardware);

    /// <summary>
    /// One row of the pad's columns, black where no colour is given.
    /// </summary>
    internal static byte[] Row(byte transaction, int columns, IReadOnlyList<int>? colors)
    {
        // Example: 3 columns with 2 colours sends the third column black. Colours beyond the
        // column count are ignored, and the row index is always 0.
        var values = new int[columns];
        for (int c = 0; c < columns; ++c)
            values[c] = colors != null && c < colors.Count ? colors[c] : 0;
        return RazerDirectProtocol.ExtendedMatrixRow(transaction, 0, values);
    }

    internal sealed class Session : HidLightingSession
    {
        private readonly byte _transaction;
        private readonly int _columns;
        /// <summary>
        /// True once the software-mode report has been accepted. HandBack clears it.
        /// </summary>
        private bool _software;

        private byte[][] _crash = [];

        public Session(byte transaction, int columns)
        {
            _transaction = transaction; _columns = columns;
        }

        public override bool Feature => true;
        public override byte[][] CrashFrames => _crash;

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int>? wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            if (!_software)
            {
                // The crash frame is armed before the mode switch, so a pending or failed switch
                // still leaves a hand-back to send.
                _crash = [RazerChargingPadLighting.HandBackReport()];
                bool? mode = RazerFeatureLink.Send(io, RazerChargingPadLighting.DeviceMode(_transaction, RazerChargingPadLighting.DeviceModeSoftware), 250);
                if (mode == null)
                    return Later();
                if (mode == false)
                    return HidLightingPaint.Failed;
                _software = true;
            }
            wait?.Invoke(RazerChargingPadLighting.RowWaitMs);
            // Paint uses only colors, by index; lights is not read.
            bool? row = RazerFeatureLink.Send(io, RazerChargingPadLighting.Row(_transaction, _columns, colors), 25);
            if (row == null)
                return Later();
            if (row == false)
                return HidLightingPaint.Failed;
            wait?.Invoke(RazerChargingPadLighting.RowWaitMs);
            bool? show = RazerFeatureLink.Send(io, RazerDirectProtocol.ExtendedCustom(_transaction), 25);
            if (show == null)
                return Later();
            // Any result other than true after the null check fails the paint.
            if (!show.GetValueOrDefault())
                return HidLightingPaint.Failed;
            return HidLightingPaint.Sent;
        }

        private HidLightingPaint Later()
        {
            LaterMs = 25;
            return HidLightingPaint.Later;
        }

        /// <summary>
        /// Uses the io passed in. It stops at the first write that is not true and keeps the crash
        /// frame for a retry.
        /// </summary>
        public override bool HandBack(IHidReportChannel io, Action<int>? wait)
        {
            if (_crash.Length == 0)
                return true;
            foreach (byte[] crash in _crash)
            {
                if (RazerFeatureLink.Send(io, crash, 250) != true)
                    return false;
            }
            _software = false;
            _crash = [];
            return true;
        }
    }
}
