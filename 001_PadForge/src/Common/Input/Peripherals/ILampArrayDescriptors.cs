namespace PadForge.Common.Input.Peripherals;

/// <summary>What hid.dll says about a LampArray collection.</summary>
internal interface ILampArrayDescriptors
{
    LampArrayLayout? Read(string path, out string? rejection);

    bool? AttributesAgree(string path, LampArrayLayout layout, byte[] report, LampArrayAttributes parsed);

    string? ProductName(string path);
}
