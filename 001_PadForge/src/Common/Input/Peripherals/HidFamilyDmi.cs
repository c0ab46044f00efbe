using System.Management;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

// WMI reads of the machine's firmware identity (Win32_BaseBoard and Win32_ComputerSystem). A
// blocked or absent WMI answers null rather than failing the caller.
internal static class HidFamilyDmi
{
    // Set under test so nothing reads the machine's firmware identity.
    internal static bool OffLimitsForTest;

    internal static string Manufacturer() => Read("SELECT Manufacturer FROM Win32_BaseBoard", "Manufacturer");
    internal static string ProductName() => Read("SELECT Model FROM Win32_ComputerSystem", "Model");
    internal static string ProductSku() => Read("SELECT SystemSKUNumber FROM Win32_ComputerSystem", "SystemSKUNumber");
    internal static string ProductFamily() => Read("SELECT SystemFamily FROM Win32_ComputerSystem", "SystemFamily");

    // The first result's value, "" when there is no result or no value, null when WMI fails.
    private static string Read(string query, string key)
    {
        // Under test the answer is null, the same as a WMI failure.
        if (OffLimitsForTest) return null;
        try
        {
            using var searcher = new ManagementObjectSearcher(query);
            using var results = searcher.Get();
            // Only the first result is read; the return inside the loop ends the search.
            foreach (ManagementBaseObject result in results)
                using (result)
                    return result[key]?.ToString() ?? "";
            return "";
        }
        catch { return null; }
    }
}
