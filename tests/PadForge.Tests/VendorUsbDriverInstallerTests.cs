/*
 * Tests the installer's static bind, restore, refusal and parsing members by pointing its static
 * Machine seams at FakePnp's delegates for the length of each test. FakePnp keeps each instance
 * id's current service, the driver it was plugged with, the ids whose interface is up, and the
 * staged packages keyed by published name. Bind stages a package for the plan's bind id, installs
 * it and needs the interface to come up. Restore deletes the matching packages and then, for a
 * present device, reinstalls it, which puts it back on its plug-time driver once no package names
 * it.
 */
using PadForge.Services;
using static PadForge.Services.VendorUsbDriverInstaller;

namespace PadForge.Tests;

/// <summary>
/// The WinUSB takeover's bind and give-back, through a device tree and driver store held in memory
/// in place of PnP.
/// </summary>
public sealed class VendorUsbDriverInstallerTests : IDisposable
{
    /// <summary>
    /// Both ids share VID, PID and interface 0 and differ only in the instance segment, so a single
    /// bind id names both of them.
    /// </summary>
    private const string Keyboard = @"USB\VID_046D&PID_C33C&MI_00\7&1A2B3C&0&0000";
    private const string SecondKeyboard = @"USB\VID_046D&PID_C33C&MI_00\7&9F8E7D&0&0000";
    /// <summary>
    /// These are the drivers a bind takes a device from; a device on any other service is refused
    /// as OtherDriver.
    /// </summary>
    private static readonly string[] FromHid = { "HidUsb" };

    /// <summary>
    /// Field initializers run before the constructor body, so this captures the Machine that was in
    /// place before the constructor replaces it.
    /// </summary>
    private readonly Pnp _real = Machine;
    private readonly FakePnp _pnp = new();

    public VendorUsbDriverInstallerTests() => Machine = _pnp.Seams();

    public void Dispose() => Machine = _real;

    /// <summary>
    /// First throws unless the id has been plugged, so tests plug the device before building a plan
    /// for it.
    /// </summary>
    private static BindPlan PlanFor(string instanceId)
    {
        var node = ListPresentUsbNodes()!.First(n => n.InstanceId == instanceId);
        return new BindPlan(BindId(in node), "Test keyboard", BindDriver.WinUsb);
    }

    [Fact]
    public void A_bound_keyboard_comes_up_on_WinUSB_and_is_given_back_to_its_Windows_driver()
    {
        _pnp.Plug(Keyboard, "HidUsb");
        var log = new List<string>();
        BindPlan plan = PlanFor(Keyboard);

        Assert.True(Bind(plan, Keyboard, ListPresentUsbNodes(), log.Add, default, FromHid, OptInKind.Keyboard));
        Assert.Equal("WINUSB", _pnp.ServiceOf(Keyboard));
        Assert.True(HasActiveInterface(Keyboard));
        // The package binds the id without its instance segment: the VID, PID and interface part.
        Assert.Single(_pnp.Packages, p => p.Value == @"USB\VID_046D&PID_C33C&MI_00");

        // Restore deletes the package, so the reinstall finds no package naming the keyboard and
        // moves it back to HidUsb without an interface.
        Assert.True(Restore(Keyboard, log.Add));
        Assert.Equal("HidUsb", _pnp.ServiceOf(Keyboard));
        Assert.False(HasActiveInterface(Keyboard));
        Assert.Empty(_pnp.Packages);
    }

    [Fact]
    public void A_bind_that_would_take_another_plugged_in_device_along_is_refused_before_anything_is_staged()
    {
        _pnp.Plug(Keyboard, "HidUsb");
        _pnp.Plug(SecondKeyboard, "HidUsb");
        BindPlan plan = PlanFor(Keyboard);

        // The second keyboard shares the bind id and is on a driver the bind takes from, so
        // binding would move it too; the refusal names it in detail.
        Assert.Equal(BindRefusal.OthersPluggedIn,
            WhyNotBind(plan, Keyboard, ListPresentUsbNodes()!, FromHid, out string detail));
        Assert.Contains(SecondKeyboard, detail);
        // Bind makes the same check first, so no package is staged and the keyboard stays on
        // HidUsb.
        Assert.False(Bind(plan, Keyboard, ListPresentUsbNodes(), _ => { }, default, FromHid));
        Assert.Empty(_pnp.Packages);
        Assert.Equal("HidUsb", _pnp.ServiceOf(Keyboard));
    }

    [Fact]
    public void Refusals_name_an_absent_device_and_one_on_a_driver_the_bind_does_not_take_it_from()
    {
        _pnp.Plug(Keyboard, "ThirdPartyKbd");
        BindPlan plan = new(@"USB\VID_046D&PID_C33C&MI_00", "Test keyboard", BindDriver.WinUsb);

        Assert.Equal(BindRefusal.OtherDriver, WhyNotBind(plan, Keyboard, ListPresentUsbNodes()!, FromHid, out _));
        Assert.Equal(BindRefusal.NotPresent, WhyNotBind(plan, SecondKeyboard, ListPresentUsbNodes()!, FromHid, out _));
        // A second device already on WinUSB is not taken along: it is bound already.
        _pnp.Plug(SecondKeyboard, "WINUSB");
        // Plugging again overwrites both the current and the plug-time service, which moves
        // Keyboard from ThirdPartyKbd to HidUsb.
        _pnp.Plug(Keyboard, "HidUsb");
        // The second device is already on WINUSB, so it does not count as another device the bind
        // would take along.
        Assert.Equal(BindRefusal.None, WhyNotBind(plan, Keyboard, ListPresentUsbNodes()!, FromHid, out _));
    }

    [Fact]
    public void A_bind_whose_interface_never_comes_up_fails_and_a_restore_that_cannot_delete_its_package_fails()
    {
        _pnp.Plug(Keyboard, "HidUsb");
        // InstallOn still switches the service, but no interface appears, so Bind reports failure.
        _pnp.InterfaceComesUp = false;
        Assert.False(Bind(PlanFor(Keyboard), Keyboard, ListPresentUsbNodes(), _ => { }, default, FromHid));

        // The failed bind's package is still staged; with deletion refused, Restore fails before
        // any reinstall and the package stays.
        _pnp.DeleteRefused = true;
        Assert.False(Restore(Keyboard, _ => { }));
        Assert.Equal(0, _pnp.Reinstalls);
        Assert.NotEmpty(_pnp.Packages);
    }

    [Fact]
    public void A_device_not_present_at_restore_is_given_back_by_removing_its_package()
    {
        _pnp.Plug(Keyboard, "HidUsb");
        Assert.True(Bind(PlanFor(Keyboard), Keyboard, ListPresentUsbNodes(), _ => { }, default, FromHid));
        // Unplugging drops the current service and the interface but keeps the plug-time driver.
        _pnp.Unplug(Keyboard);

        // For an absent device, Restore only deletes the package; Reinstalls stays at 0.
        Assert.True(Restore(Keyboard, _ => { }));
        Assert.Empty(_pnp.Packages);
        Assert.Equal(0, _pnp.Reinstalls);
    }

    [Fact]
    public void Usb_instance_ids_parse_with_and_without_an_interface_and_name_their_bind_id()
    {
        // For the first keyboard id this gives 0x046D, 0xC33C and interface 0.
        Assert.True(TryParseUsbInstanceId(Keyboard, out ushort vid, out ushort pid, out int mi));
        Assert.Equal((0x046D, 0xC33C, 0), (vid, pid, mi));
        // Lowercase is accepted, and an id without MI_ reports interface -1.
        Assert.True(TryParseUsbInstanceId(@"usb\vid_054c&pid_0268\5&2", out _, out _, out mi));
        Assert.Equal(-1, mi);
        // Rejected here: a HID prefix, an id with no instance segment (236), and a three-digit VID
        // (237).
        Assert.False(TryParseUsbInstanceId(@"HID\VID_046D&PID_C33C\1", out _, out _, out _));
        Assert.False(TryParseUsbInstanceId(@"USB\VID_046D&PID_C33C", out _, out _, out _));
        Assert.False(TryParseUsbInstanceId(@"USB\VID_46D&PID_C33C\1", out _, out _, out _));

        var node = new UsbNode(Keyboard, "HidUsb", 0x046D, 0xC33C, 0, null!);
        // The comparison ignores case, and a bind id without MI_00 does not name a node on
        // interface 0.
        Assert.True(Names(node, @"usb\vid_046d&pid_c33c&mi_00"));
        Assert.False(Names(node, @"USB\VID_046D&PID_C33C"));
        // The interface path built by PathOf resolves back to its instance id.
        Assert.True(NamesNode(new[] { FakePnp.PathOf(Keyboard) }, Keyboard));
    }

    [Fact]
    public void Opted_in_ids_count_as_moved_back_only_when_their_device_is_on_another_driver()
    {
        var nodes = new List<UsbNode>
        {
            new(Keyboard, "HidUsb", 0x046D, 0xC33C, 0, null!),
            new(@"USB\VID_1234&PID_0001\1", "WINUSB", 0x1234, 0x0001, -1, null!),
            new(@"USB\VID_1234&PID_0002\1", null!, 0x1234, 0x0002, -1, null!),
        };
        // Only the keyboard is on another driver; 0001 is still on WINUSB, 0002 has no service,
        // and 9999 has no node, so none of those three count.
        var moved = MovedBack(new[] { @"USB\VID_046D&PID_C33C&MI_00", @"USB\VID_1234&PID_0001", @"USB\VID_1234&PID_0002", @"USB\VID_9999&PID_0001" }, nodes);
        Assert.Equal(new[] { @"USB\VID_046D&PID_C33C&MI_00" }, moved);
    }

    /// <summary>A PnP device that records the calls made on it.</summary>
    public class RecordingDevice : System.Reflection.DispatchProxy
    {
        public List<string> Calls { get; } = new();

        protected override object? Invoke(System.Reflection.MethodInfo? method, object?[]? args)
        {
            // Only string arguments are recorded, so the INF name appears in the record and other
            // arguments do not.
            Calls.Add(method!.Name + "(" + string.Join(",", args!.Where(a => a is string)) + ")");
            // The out flag (a reboot is needed) answers no.
            for (int i = 0; i < args.Length; i++)
                if (method.GetParameters()[i].IsOut) args[i] = false;
            return null;
        }
    }

    [Fact]
    public void A_package_goes_on_its_device_after_the_null_driver_and_by_its_INF_name_alone()
    {
        var device = System.Reflection.DispatchProxy.Create<Nefarius.Utilities.DeviceManagement.PnP.IPnPDevice, RecordingDevice>();
        // The order matters: first the null driver, then the custom driver named only by its
        // published INF.
        Assert.True(InstallPackageOn(device, "oem42.inf"));
        Assert.Equal(new[] { "InstallNullDriver()", "InstallCustomDriver(oem42.inf)" }, ((RecordingDevice)(object)device).Calls);
    }

    /// <summary>PnP and the driver store, held in memory.</summary>
    private sealed class FakePnp
    {
        /// <summary>
        /// Current service for each instance id, ignoring case.
        /// </summary>
        private readonly Dictionary<string, string> _service = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The service each id had when plugged; Reinstall returns an unbound device to it.
        /// </summary>
        private readonly Dictionary<string, string> _windowsDriver = new(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _interfaces = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Counter for published names, so the first staged package is oem1.inf, the next oem2.inf,
        /// and so on.
        /// </summary>
        private int _published;

        /// <summary>Published name to the bind id its package binds.</summary>
        public Dictionary<string, string> Packages { get; } = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// When false, InstallOn still reports success and switches the service, but the interface
        /// never appears.
        /// </summary>
        public bool InterfaceComesUp { get; set; } = true;
        /// <summary>
        /// When true, DeletePackage fails and leaves the package in place.
        /// </summary>
        public bool DeleteRefused { get; set; }
        public int Reinstalls { get; private set; }

        /// <summary>
        /// Example: USB\VID_046D&amp;PID_C33C&amp;MI_00\x becomes
        /// \\?\USB#VID_046D&amp;PID_C33C&amp;MI_00#x#{guid}, with the installer's interface GUID in
        /// braces.
        /// </summary>
        public static string PathOf(string instanceId) =>
            @"\\?\" + instanceId.Replace('\\', '#') + "#" + InterfaceGuid.ToString("B");

        public void Plug(string instanceId, string service)
        {
            _service[instanceId] = service;
            _windowsDriver[instanceId] = service;
        }

        public void Unplug(string instanceId)
        {
            _service.Remove(instanceId);
            _interfaces.Remove(instanceId);
        }

        public string ServiceOf(string instanceId) => _service[instanceId];

        public Pnp Seams() => new()
        {
            ListNodes = () => _service.Select(kv =>
            {
                // The parse result is ignored, so a key that is not a USB id would get zeros and
                // -1 from the out parameters.
                TryParseUsbInstanceId(kv.Key, out ushort vid, out ushort pid, out int mi);
                return new UsbNode(kv.Key, kv.Value, vid, pid, mi, null!);
            }).ToList(),
            InterfacePaths = guid => guid == InterfaceGuid ? _interfaces.Select(PathOf).ToList() : new List<string>(),
            StagePackage = plan =>
            {
                string published = "oem" + (++_published) + ".inf";
                Packages[published] = plan.BindId;
                return published;
            },
            InstallOn = (instanceId, published) =>
            {
                // Installing fails for a package that was never staged or a device that is not
                // plugged.
                if (!Packages.ContainsKey(published) || !_service.ContainsKey(instanceId)) return false;
                _service[instanceId] = "WINUSB";
                if (InterfaceComesUp) _interfaces.Add(instanceId);
                return true;
            },
            PackagesBinding = bindId => Packages.Where(p => string.Equals(p.Value, bindId, StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Key).ToList(),
            DeletePackage = published => !DeleteRefused && Packages.Remove(published),
            Reinstall = instanceId =>
            {
                Reinstalls++;
                TryParseUsbInstanceId(instanceId, out ushort vid, out ushort pid, out int mi);
                // The device stays on WINUSB while any remaining package names it; once Restore
                // has deleted the package, it returns to its plug-time driver.
                bool bound = Packages.Values.Any(id => Names(new UsbNode(instanceId, null!, vid, pid, mi, null!), id));
                _service[instanceId] = bound ? "WINUSB" : _windowsDriver[instanceId];
                if (!bound) _interfaces.Remove(instanceId);
                return true;
            },
            Wait = (_, _) => { },
        };
    }
}
