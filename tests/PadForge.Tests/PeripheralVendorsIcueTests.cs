using PadForge.Engine.Common;
using PadForge.Services;

namespace PadForge.Tests;

/// <summary>The iCUE SDK seam: the gate keeps the library shut, and an unloaded seam answers "not connected".</summary>
[Collection("VendorProgramGate")]
public sealed class PeripheralVendorsIcueTests
{
    [Fact]
    public void IcueSdkNative_LoadsNothingWhileTheGateRefuses_AndAnswersNotConnectedUntilLoaded()
    {
        var native = new IcueSdkNative();
        VendorProgramGate.Refuses = true;
        try
        {
            Assert.False(native.TryLoad(out var refused));
            Assert.Equal("the test host loads no vendor library", refused);
        }
        finally { VendorProgramGate.Refuses = false; }

        // No iCUE here: no bundled copy and nothing under Program Files, so the load binds nothing.
        Assert.False(native.TryLoad(out var absent));
        Assert.Equal("iCUESDK.x64_2019.dll not found", absent);

        // Every call on the unbound seam gives the SDK's NotConnected (1) and touches no native code.
        const int NotConnected = 1;
        Assert.Equal(NotConnected, native.Connect());
        Assert.Equal(NotConnected, native.GetDevices(31, out var devices));
        Assert.Null(devices);
        Assert.Equal(NotConnected, native.SetLedColors("dev", []));
        Assert.Equal(NotConnected, native.Disconnect());
    }
}
