using PadForge.Common.Input.Peripherals;
using PadForge.Engine.Common;

namespace PadForge.Tests;

/// <summary>The vendor SDK natives: the gate keeps them shut, and an absent library fails cleanly.</summary>
[Collection("VendorProgramGate")]
public sealed class VendorSdkTests
{
    [Fact]
    public void MysticLightNative_LoadsNothingWhileTheGateRefuses_AndFailsCleanlyWhereTheLibraryIsAbsent()
    {
        var native = new MysticLightNative();
        VendorProgramGate.Refuses = true;
        try
        {
            Assert.False(native.TryLoad(out var refused));
            Assert.Equal("the test host loads no vendor library", refused);
        }
        finally { VendorProgramGate.Refuses = false; }

        // No MLAPI here: no bundled copy and no service install, so the load says so and binds nothing.
        Assert.False(native.TryLoad(out var absent));
        Assert.Equal("MysticLight_SDK not found", absent);
    }
}
