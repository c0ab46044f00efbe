/*
 * Matches a HID collection against a table of OpenRGB registrations (All, defined elsewhere in
 * this partial class) to find which ones apply. Match runs two passes, unwrapped registrations
 * first and then wrapped ones. In each pass it tries the specific registrations that share the
 * collection's vendor and product IDs, and falls back to generic registrations only when none of
 * them shared those IDs. Compare does the field-by-field check, treating -1 in a registration as
 * "any value". When the caller passes no bus, Compare derives it from the device path through
 * BusOf. Of and the family overload of Match filter the results by family name.
 */
namespace PadForge.Common.Input.Peripherals.HidFamilies
{
    internal static partial class OpenRgbRegistrations
    {
        public const int BusUsb = 1;

        public const int BusBluetooth = 2;

        internal const string OpenRgbCommit = "b9d903b544a40486709c4ca097d0b234b617db9c";

        public static System.Collections.Generic.IEnumerable<OpenRgbRegistration> Of(string family)
        {
            foreach (OpenRgbRegistration registration in All)
            {
                if (registration.Family == family)
                {
                    yield return registration;
                }
            }
        }

        /// <summary>
        /// Returns -1 for a null collection, an empty path, or a path with none of the markers. The
        /// two GUID checks run before the USB check, so a path that contains both kinds of marker
        /// counts as Bluetooth.
        /// </summary>
        public static int BusOf(HidCollectionInfo collection)
        {
            string path = collection?.Path;
            if (string.IsNullOrEmpty(path))
            {
                return -1;
            }
            if (path.Contains("{00001124-0000-1000-8000-00805f9b34fb}", System.StringComparison.OrdinalIgnoreCase)
                || path.Contains("{00001812-0000-1000-8000-00805f9b34fb}", System.StringComparison.OrdinalIgnoreCase))
            {
                return BusBluetooth;
            }
            if (path.Contains("hid#vid_", System.StringComparison.OrdinalIgnoreCase))
            {
                return BusUsb;
            }
            return -1;
        }

        /// <summary>
        /// On USB, a collection with no interface number (-1) is treated as interface 0, so a
        /// registration that names interface 0 can still match it. On other buses the -1 is
        /// returned unchanged.
        /// </summary>
        public static int InterfaceOf(HidCollectionInfo collection, int bus)
        {
            if (collection.InterfaceNumber != -1 || bus != BusUsb)
            {
                return collection.InterfaceNumber;
            }
            return 0;
        }

        /// <summary>
        /// A busType of -1 means the bus is taken from the path. For example, a registration with
        /// VendorId 0x1234 and every other field -1 matches any collection with that vendor ID, on
        /// any bus.
        /// </summary>
        public static bool Compare(OpenRgbRegistration registration, HidCollectionInfo collection, int busType = -1)
        {
            if (registration.Transport != OpenRgbTransport.Hid || registration.FromSettings || collection == null)
            {
                return false;
            }
            int bus = busType != -1 ? busType : BusOf(collection);
            if (registration.VendorId != -1 && registration.VendorId != collection.VendorId)
            {
                return false;
            }
            if (registration.ProductId != -1 && registration.ProductId != collection.ProductId)
            {
                return false;
            }
            if (registration.UsagePage != -1 && registration.UsagePage != collection.UsagePage)
            {
                return false;
            }
            if (registration.Usage != -1 && registration.Usage != collection.Usage)
            {
                return false;
            }
            if (registration.Interface != -1 && registration.Interface != InterfaceOf(collection, bus))
            {
                return false;
            }
            return registration.Bus == -1 || registration.Bus == bus;
        }

        /// <summary>
        /// Unlike Compare, this requires the vendor ID to be equal, so a registration whose
        /// VendorId is -1 only matches a collection whose own vendor ID is -1.
        /// </summary>
        public static bool MatchingId(OpenRgbRegistration registration, HidCollectionInfo collection)
        {
            return registration.VendorId == collection.VendorId
                && (registration.ProductId == collection.ProductId || registration.ProductId == -1);
        }

        public static System.Collections.Generic.List<OpenRgbRegistration> Match(HidCollectionInfo collection, int busType = -1, System.Collections.Generic.IReadOnlyList<OpenRgbRegistration> table = null)
        {
            // A null table means the full built-in table, All.
            if (table == null)
            {
                table = All;
            }
            var matches = new System.Collections.Generic.List<OpenRgbRegistration>();
            foreach (bool wrapped in new[] { false, true })
            {
                // idMatched is set when a specific registration shares the IDs, even if Compare
                // then rejects it. That alone is enough to suppress the generic fallback for this
                // pass.
                bool idMatched = false;
                foreach (OpenRgbRegistration registration in table)
                {
                    if (registration.IsWrapped == wrapped
                        && !registration.IsGeneric
                        && registration.EnabledByDefault
                        && registration.Transport == OpenRgbTransport.Hid
                        && !registration.FromSettings
                        && MatchingId(registration, collection))
                    {
                        idMatched = true;
                        if (Compare(registration, collection, busType))
                        {
                            matches.Add(registration);
                        }
                    }
                }
                if (!idMatched)
                {
                    // Generic registrations skip the MatchingId filter and rely on Compare alone,
                    // which also enforces the Hid transport and excludes registrations from
                    // settings.
                    foreach (OpenRgbRegistration registration in table)
                    {
                        if (registration.IsWrapped == wrapped
                            && registration.IsGeneric
                            && registration.EnabledByDefault
                            && Compare(registration, collection, busType))
                        {
                            matches.Add(registration);
                        }
                    }
                }
            }
            return matches;
        }

        /// <summary>
        /// Matches against the full table, then keeps only the given family, so the order still
        /// follows the two-pass result.
        /// </summary>
        public static System.Collections.Generic.List<OpenRgbRegistration> Match(string family, HidCollectionInfo collection, int busType = -1)
        {
            return Match(collection, busType, null).FindAll(r => r.Family == family);
        }
    }
}
