using HIDMaestro;
using HIDMaestro.Internal;

namespace HIDMaestro.Tests;

public class PresentationPlanTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("hm-plan-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public void CatalogPadsPresentOnTheirOwnPaths()
    {
        PresentationPlan bt = PresentationPlan.Of(HMProfile.FromCatalog("xbox-one-s-bt")!.Inner);
        Assert.Equal(PresentationPlan.CreatePath.XinputhidGamepad, bt.Path);
        Assert.Equal("HIDMAESTRO_VID_045E_PID_02FD&IG_00", bt.Enumerator);
        Assert.Equal(PresentationPlan.BusTypeStamp.None, bt.BusType);
        Assert.Contains(@"BTHENUM\{00001124-0000-1000-8000-00805f9b34fb}", bt.CompatibleIds);
        Assert.Equal("own", bt.PresentationSource);

        PresentationPlan ds4 = PresentationPlan.Of(HMProfile.FromCatalog("dualshock-4-v2")!.Inner);
        Assert.Equal((PresentationPlan.CreatePath.Root, "HIDClass"), (ds4.Path, ds4.Enumerator));
        Assert.Equal(@"root\VID_054C&PID_09CC", ds4.HardwareIds[0]);
        Assert.False(ds4.XusbCompanion);
    }

    [Fact]
    public void APresentationTakenFromAModelBringsItsDriverPid()
    {
        Directory.CreateDirectory(Path.Combine(_dir, "models"));
        File.WriteAllText(Path.Combine(_dir, "models", "hid-pad.json"),
            """{ "id": "hid-pad", "xinput": { "via": "xinputhid" }, "driverPid": "0x0B13" }""");
        File.WriteAllText(Path.Combine(_dir, "pad.json"),
            ProfileDatabaseTests.Pad("pad", """, "deviceModelFrom": "hid-pad" """));

        ProfileDatabase db = ProfileDatabase.Load(_dir, ModelRegistry.Empty);
        ControllerProfile p = Assert.Single(db.All);
        PresentationPlan plan = PresentationPlan.Of(p);

        Assert.Equal(PresentationPlan.CreatePath.XinputhidGamepad, plan.Path);
        Assert.Equal((ushort)0x0B13, plan.HardwarePid);
        Assert.Equal(@"root\VID_1234&PID_0B13&IG_00", plan.HardwareIds[0]);
        Assert.Equal("named:hid-pad", plan.PresentationSource);
    }
}
