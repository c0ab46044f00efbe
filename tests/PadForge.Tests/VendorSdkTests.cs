using PadForge.Common.Input.Peripherals;
using PadForge.Engine.Common;
using PadForge.Services;

namespace PadForge.Tests;

/// <summary>The vendor SDK natives: the gate keeps them shut and an absent library fails cleanly.</summary>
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
}
