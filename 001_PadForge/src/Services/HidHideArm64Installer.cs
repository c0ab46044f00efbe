using System;
using Microsoft.Win32;
using Nefarius.Utilities.DeviceManagement.PnP;

namespace PadForge.Services;

/// <summary>
/// HidHide on ARM64 machines, where its filter can be left in the device class filter lists after its
/// service is gone; a class filter whose service is missing keeps the class's devices from starting.
/// </summary>
internal static class HidHideArm64Installer
{
    private const string FilterName = "HidHide";

    /// <summary>The device classes HidHide lists itself in as an upper filter.</summary>
    private static readonly Guid[] FilteredClasses =
    {
        new("745a17a0-74d3-11d0-b6fe-00a0c90f57da"), // HIDClass
        new("d61ca365-5af4-4486-998b-9db4734c6ca3"), // XnaComposite
        new("05f5cfe2-4733-4950-a6bb-07aad01a3a84"), // XboxComposite
    };

    /// <summary>Takes HidHide out of the class filter lists when its service is not installed.</summary>
    internal static void RemoveDanglingFilters()
    {
        try
        {
            using (RegistryKey? service = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + FilterName))
            {
                if (service != null) return;
            }

            foreach (Guid cls in FilteredClasses)
            {
                try
                {
                    if (DeviceClassFilters.GetUpper(cls)?.Contains(FilterName, StringComparer.OrdinalIgnoreCase) == true)
                        DeviceClassFilters.RemoveUpper(cls, FilterName);
                }
                catch
                {
                    // A class that cannot be read or written is left as it is.
                }
            }
        }
        catch
        {
        }
    }
}
