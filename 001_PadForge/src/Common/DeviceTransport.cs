using PadForge.Common.Input;

namespace PadForge.Common
{
    /// <summary>
    /// Decides whether a controller is connected over Bluetooth.
    ///
    /// Known product families are recognized by vendor and product ID.
    /// Everything else is judged by Bluetooth markers in the device path.
    /// </summary>
    internal static class DeviceTransport
    {
        private const ushort MicrosoftVid = 0x045E;

        /// <summary>
        /// Order matters: the ID checks run first, so known Xbox and Joy-Con IDs count as Bluetooth
        /// whatever the path says. The Switch 2 ID check runs only when the path is null or empty.
        /// </summary>
        internal static bool IsBluetooth(string devicePath, ushort vendorId, ushort productId)
        {
            // Xbox controllers in Bluetooth mode are recognized by product ID.
            if (vendorId == MicrosoftVid && IsXboxBluetoothPid(productId))
                return true;

            // Joy-Con pairs are recognized by vendor and product ID.
            if (BluetoothLinkHelper.IsJoyConPair(vendorId, productId))
                return true;

            if (!string.IsNullOrEmpty(devicePath))
            {
                // Bluetooth HID service GUID.
                if (devicePath.IndexOf("{00001124", System.StringComparison.OrdinalIgnoreCase) >= 0) return true;
                // \\?\BTHENUM#... paired HID device.
                if (devicePath.StartsWith(@"\\?\BTHENUM", System.StringComparison.OrdinalIgnoreCase)) return true;
                // BthPS3 driver path.
                if (devicePath.IndexOf("BTHPS3", System.StringComparison.OrdinalIgnoreCase) >= 0) return true;
                // BLE HID service.
                if (devicePath.IndexOf("{00001812", System.StringComparison.OrdinalIgnoreCase) >= 0) return true;
                // When a path exists, it alone decides: with no marker the answer is false, even
                // for IDs that IsSwitch2 would accept.
                return false;
            }

            // No device path: decide from the product ID.
            return BluetoothLinkHelper.IsSwitch2(vendorId, productId);
        }

        /// <summary>
        /// Microsoft product IDs of Xbox controllers in Bluetooth mode.
        /// </summary>
        private static bool IsXboxBluetoothPid(ushort productId)
        {
            // Any Microsoft product ID not listed here is treated as not Bluetooth by ID and falls
            // through to the path checks.
            switch (productId)
            {
                case 0x02E0:
                case 0x02FD:
                case 0x0B05:
                case 0x0B0C:
                case 0x0B13:
                case 0x0B20:
                case 0x0B21:
                case 0x0B22:
                    return true;
                default:
                    return false;
            }
        }
    }
}
