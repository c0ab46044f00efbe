using PadForge.Common.Input.Peripherals;
using PadForge.Engine.Common;
using PadForge.Services;

namespace PadForge.Tests;

/// <summary>The vendor SDK natives: the gate keeps them shut, an absent library fails cleanly, and an unloaded seam answers "not connected".</summary>
[Collection("VendorProgramGate")]
public sealed class VendorSdkTests
{
    private delegate bool Load(out string detail);

    /// <summary>Asserts that the load binds nothing while the gate refuses, then gives what it says with the gate open.</summary>
    private static string LoadRefusedByTheGate(Load load)
    {
        VendorProgramGate.Refuses = true;
        try
        {
            Assert.False(load(out var refused));
            Assert.Equal("the test host loads no vendor library", refused);
        }
        finally { VendorProgramGate.Refuses = false; }

        Assert.False(load(out var absent));
        return absent;
    }

    [Fact]
    public void MysticLightNative_LoadsNothingWhileTheGateRefuses_AndFailsCleanlyWhereTheLibraryIsAbsent()
    {
        var native = new MysticLightNative();

        // No MLAPI here: no bundled copy and no service install, so the load says so and binds nothing.
        Assert.Equal("MysticLight_SDK not found", LoadRefusedByTheGate(native.TryLoad));
    }

    [Fact]
    public void IcueSdkNative_LoadsNothingWhileTheGateRefuses_AndAnswersNotConnectedUntilLoaded()
    {
        var native = new IcueSdkNative();

        // No iCUE here: no bundled copy and nothing under Program Files, so the load binds nothing.
        Assert.Equal("iCUESDK.x64_2019.dll not found", LoadRefusedByTheGate(native.TryLoad));

        // Every call on the unbound seam gives the SDK's NotConnected (1) and touches no native code.
        const int NotConnected = 1;
        Assert.Equal(NotConnected, native.Connect());
        Assert.Equal(NotConnected, native.GetDevices(31, out var devices));
        Assert.Null(devices);
        Assert.Equal(NotConnected, native.SetLedColors("dev", []));
        Assert.Equal(NotConnected, native.Disconnect());
    }
}
