/*
 * Drives KeyboardScreenService end to end against an in-memory G510 whose Write hook collects
 * every screen report. Service builds each service with a KeyboardScreenHost whose HID and LGS
 * routes are replaced. The host works on its own thread, so WaitForScreen, WaitForFrame and
 * WaitForStrike7 poll for results instead of reading them once. The tests cover a lightbar setting
 * reaching the screen from an SDL virtual pad's slot, a newer host taking over from a stuck one,
 * blank lightbar and overlay rows, the Strike7 library root, and dashboard overlays. Process-wide
 * state such as LightbarColors, KeyboardScreenKeys and SettingsManager is cleared around the tests
 * that use it.
 */
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using HIDMaestro.Device;
using PadForge.Common.Input;
using PadForge.Common.Input.KeyboardScreens;
using PadForge.Common.Input.Peripherals;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Resources.Strings;
using PadForge.Services;
using PadForge.ViewModels;
using SDL;
using static SDL.SDL3;

namespace PadForge.Tests;

/// <summary>The keyboard screens as the app drives them. The screen listing and the lightbar colours are process-wide, so these run with the other screen tests, one at a time.</summary>
[Collection(nameof(KeyboardScreenDeviceTests))]
public sealed unsafe class KeyboardScreenServiceTests
{
    private const string ScreenPath = @"\\?\hid#vid_046d&pid_c22d&mi_01&col02#9";
    private const string KeysPath = @"\\?\hid#vid_046d&pid_c22d&mi_01&col01#9";
    private const string ScreenId = "hid:046d:c22d:0c0ffee0-0000-4000-8000-000000000009";

    private sealed class KeyReader : G15HidScreens.IKeyReader
    {
        public bool IsAttached => true;
        public void Dispose() { }
    }

    /// <summary>A G510 in memory; the host's worker writes its screen reports here.</summary>
    private sealed class MemoryG510
    {
        /// <summary>
        /// Every report the host's worker wrote, in order. Access is guarded by locking the list
        /// itself, because the worker adds to it from another thread while WaitForFrame reads it.
        /// </summary>
        public readonly List<byte[]> Writes = [];

        /// <summary>
        /// Builds a fresh Hid on each read, with one screen collection and one key collection on
        /// the same container, so the host lists a single monochrome screen. The key reader here
        /// never delivers reports.
        /// </summary>
        public G15HidScreens.Hid Hid => new()
        {
            Paths = () => [(ScreenPath, (ushort)0xC22D, "0C0FFEE0-0000-4000-8000-000000000009"), (KeysPath, (ushort)0xC22D, "0C0FFEE0-0000-4000-8000-000000000009")],
            ReadCaps = path => path == ScreenPath ? new G15HidScreens.Caps(992, 0, 0xFF00, 0x0001) : new G15HidScreens.Caps(0, 5, 0xFF00, 0x0002),
            OpenReader = (path, pid, length, onReport) => new KeyReader(),
            Write = (path, report) => { lock (Writes) Writes.Add(report); return true; },
            Reset = path => { },
        };

        /// <summary>Waits for the screen report of a monochrome frame of one colour.</summary>
        public bool WaitForFrame(byte shade)
        {
            // Builds the expected report through the same chain the host uses: render one shade,
            // convert it to the mono layout, then wrap it as a G15 report. Any write that matches
            // proves that frame went out.
            byte[] bgra = KeyboardScreenRenderer.RenderColor(shade, shade, shade, KeyboardScreenKind.Monochrome);
            byte[] expected = KeyboardScreenFormats.ToG15Report(KeyboardScreenFormats.ToLgsMono(bgra));
            // Polls up to 200 times at 20 ms intervals, about four seconds, before giving up.
            for (int i = 0; i < 200; i++)
            {
                lock (Writes)
                    if (Writes.Any(r => r.AsSpan().SequenceEqual(expected)))
                        return true;
                Thread.Sleep(20);
            }
            return false;
        }
    }

    /// <summary>
    /// The settings lambda makes the service read the same AppSettingsData the test later inspects.
    /// The host factory swaps in the in-memory HID route and an LGS route whose session factory
    /// returns null and which finds no server processes.
    /// </summary>
    private static KeyboardScreenService Service(AppSettingsData settings, MemoryG510 g510, Action? changed = null) =>
        new(() => settings, changed, () => new KeyboardScreenHost(null!, 0, 0, null!)
        {
            Hid = new G15HidScreens(g510.Hid),
            Lgs = new LgsLcdScreens(_ => null, () => []),
        });

    /// <summary>
    /// Polls until the host has scanned and ScreenOf reports the row as a monochrome screen, for at
    /// most about four seconds.
    /// </summary>
    private static KeyboardScreenInfo WaitForScreen(KeyboardScreenService service, Guid row)
    {
        for (int i = 0; i < 200; i++)
        {
            if (service.ScreenOf(row) is { Kind: KeyboardScreenKind.Monochrome } screen)
                return screen;
            Thread.Sleep(20);
        }
        throw new TimeoutException("The host never listed the keyboard.");
    }

    /// <summary>
    /// SDL calls this for the virtual pad's LED. Returning true reports the colour as applied, so
    /// the lightbar path runs with no hardware.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static SDLBool OnLed(nint userdata, byte red, byte green, byte blue) => true;

    [Fact]
    public void A_screen_setting_made_through_the_service_shows_the_lightbar_the_engine_sent_over_the_hosts_direct_route()
    {
        // Resets every piece of process-wide state the test touches, so earlier tests cannot leak
        // colours, keys or settings into it.
        LightbarColors.Clear();
        KeyboardScreenKeys.ClearAll();
        SettingsManager.Clear();
        StandInHost.Install();
        PeripheralLightFeed.ResetForTest();
        // SDL must be running before a virtual joystick can be attached. If it is not, the
        // assertion message shows SDL's error.
        Assert.True(SdlEventPump.Initialize(), SDL_GetError());
        // Describes a virtual gamepad with six axes, fifteen buttons and an LED callback, so the
        // engine sees a pad that has a lightbar.
        SDL_INIT_INTERFACE(out SDL_VirtualJoystickDesc desc);
        desc.type = (ushort)SDL_JoystickType.SDL_JOYSTICK_TYPE_GAMEPAD;
        desc.naxes = 6;
        desc.nbuttons = 15;
        desc.SetLED = &OnLed;
        SDL_JoystickID id = SDL_AttachVirtualJoystick(&desc);
        var discovery = new DeviceDiscovery();
        var engine = new InputManager(discovery);
        var settings = new AppSettingsData();
        var g510 = new MemoryG510();
        int changed = 0;
        // The row GUID is derived from the screen id, so the test knows it before the host has
        // listed the screen.
        Guid row = KeyboardScreenInfo.RowGuidOf(ScreenId);
        try
        {
            // The second slot's pad shows its own lightbar, black: the engine sends it, and the
            // screen set to that slot shows it.
            var pad = new SdlDeviceWrapper((uint)id);
            // The pad becomes a device row and is mapped to slot index 1. That slot's config asks
            // for a static lightbar with blue set to zero.
            Assert.True(discovery.AddRow(pad));
            SettingsManager.SlotCreated[1] = true;
            var user = new UserSetting { InstanceGuid = pad.InstanceGuid, MapTo = 1 };
            user.SetPadSetting(new PadSetting());
            SettingsManager.UserSettings.Items.Add(user);
            SettingsManager.Settings.DeviceSlotConfigs =
                [new DeviceSlotConfigData { SlotIndex = 1, DeviceGuid = pad.InstanceGuid, LightbarEnabled = true,
                    LightbarMode = LightbarMode.Static, LightbarBlue = 0 }];
            // Feeding the peripheral lights and running one engine poll makes the engine send the
            // slot's colour. The Lightbar screen mode later reads that colour.
            PeripheralLightFeed.Feed();
            engine.Poll();

            using KeyboardScreenService service = Service(settings, g510, () => changed++);
            // The host starts its worker. WaitForScreen then blocks until the worker has found the
            // in-memory keyboard.
            Assert.True(service.StartHost());
            KeyboardScreenInfo screen = WaitForScreen(service, row);
            service.Update(row, d => { d.Mode = KeyboardScreenMode.Lightbar; d.LightbarSlot = 1; });
            // Update invokes the changed callback once. It stores the screen's data in settings
            // under the row GUID, written in D format.
            Assert.Equal(1, changed);
            KeyboardScreenData saved = Assert.Single(settings.KeyboardScreens!);
            Assert.Equal(row.ToString("D"), saved.Device);

            // Refresh passes the current frames to the host. The worker then writes the G15 report
            // that WaitForFrame is looking for.
            service.Refresh(Environment.TickCount64);
            Assert.True(g510.WaitForFrame(0));                     // the second slot's black
            Strings s = Strings.Instance;
            // The expected status line is the direct-route text for the model, wrapped in the
            // general line format.
            Assert.Equal(string.Format(CultureInfo.CurrentCulture, s.KeyboardScreens_Status_Line_Format,
                string.Format(CultureInfo.CurrentCulture, s.KeyboardScreens_Status_Direct_Format, "G510")), service.StatusLine(screen));

            // Off takes the frame away and the screen is blanked.
            service.Update(row, d => d.Mode = KeyboardScreenMode.Off);
            // With the mode set to off, the frame is removed and the host writes a blank report.
            // On the mono panel light pixels are unlit, so the blank report equals the one
            // rendered from shade 255.
            service.Refresh(Environment.TickCount64);
            Assert.True(g510.WaitForFrame(255));                   // every pixel off
            // Turning the screen off keeps its saved entry rather than removing it.
            Assert.Single(settings.KeyboardScreens!);
        }
        finally
        {
            // Tear-down undoes the set-up and resets shared state even when an assertion has
            // failed.
            engine.Dispose();
            discovery.Dispose();
            SDL_DetachVirtualJoystick(id);
            StandInHost.Uninstall();
            PeripheralLightFeed.ResetForTest();
            SettingsManager.Clear();
            LightbarColors.Clear();
        }

        // Stopped: the listing is gone and the screens read as off.
        Assert.Empty(KeyboardScreensRuntime.Screens);
    }

    [Fact]
    public void A_host_let_go_after_a_newer_host_took_over_leaves_the_newer_hosts_listing()
    {
        // entered signals that the old host's worker has reached its pass. stuck holds the worker
        // there until the finally block releases it.
        var entered = new ManualResetEventSlim();
        var stuck = new ManualResetEventSlim();
        // The old host has a 50 ms join time, so Dispose stops waiting for its stuck worker
        // quickly.
        var old = new KeyboardScreenHost(null!, 0, 0, null!)
        {
            Lgs = new LgsLcdScreens(_ => null, () => []),
            JoinMs = 50,
            PassForTest = () => { entered.Set(); stuck.Wait(); },
        };
        // The newer host waits at most 50 ms for its predecessor before it takes over the shared
        // screen listing.
        var host = new KeyboardScreenHost(null!, 0, 0, null!)
        {
            Hid = new G15HidScreens(new MemoryG510().Hid),
            Lgs = new LgsLcdScreens(_ => null, () => []),
            PredecessorWaitMs = 50,
        };
        // The newer host is started only once the old worker sits inside its stuck pass, so both
        // hosts are alive at the same time.
        old.Start();
        Assert.True(entered.Wait(5000));
        host.Start();
        try
        {
            // Waits until the newer host has published its listing to KeyboardScreensRuntime.
            Assert.True(SpinWait.SpinUntil(() => KeyboardScreensRuntime.Screens.Length > 0, 5000));
            // The old worker is stuck, so its wait times out and the newer host holds the screens.
            old.Dispose();
            Assert.NotEmpty(KeyboardScreensRuntime.Screens);
        }
        finally
        {
            // Releases the stuck worker so the old host's thread can finish after the test.
            stuck.Set();
            host.Dispose();
        }
    }

    [Fact]
    public void A_lightbar_screen_with_no_colour_for_its_slot_is_blank_and_overlay_rows_are_screens_too()
    {
        // Clears the shared colours so that slot 4 has no lightbar colour.
        LightbarColors.Clear();
        var settings = new AppSettingsData();
        using KeyboardScreenService service = Service(settings, new MemoryG510());
        // Overlay rows need no device. ScreenOf answers them directly, an unknown GUID gives null,
        // and an overlay with nothing saved gives null from Get.
        KeyboardScreenInfo overlay = KeyboardScreenInfo.Overlay(3);

        Assert.Equal(overlay, service.ScreenOf(KeyboardScreenInfo.OverlayRow(3)));
        Assert.Null(service.ScreenOf(Guid.NewGuid()));
        Assert.Null(service.Get(overlay.RowGuid));

        var data = new KeyboardScreenData { LightbarSlot = 4 };
        // Render returns no frame, with NoLightbar as the reason, because the slot has no colour.
        Assert.Equal((null, KeyboardScreenService.Blank.NoLightbar), service.Render(overlay, data, null, "", 0));
        // Nothing shown previews as an empty frame of the screen's size.
        Assert.All(service.Preview(overlay, new KeyboardScreenData { Mode = KeyboardScreenMode.Off }, null, ""), b => Assert.Equal(0, b));
        Assert.Equal(Strings.Instance.KeyboardScreens_Mode_Lightbar, KeyboardScreenService.ModeName(KeyboardScreenMode.Lightbar));
        LightbarColors.Clear();
    }

    [Fact]
    public void The_running_host_takes_the_strike7_library_under_the_picked_root_and_drops_it_once_the_root_is_cleared()
    {
        // Creates a fresh temporary root, deleted in finally, holding a three-byte screen.dll
        // under sdk.
        string root = Directory.CreateTempSubdirectory("padforge-s7-").FullName;
        try
        {
            Directory.CreateDirectory(Path.Combine(root, "sdk"));
            File.WriteAllBytes(Path.Combine(root, "sdk", "screen.dll"), [1, 2, 3]);
            var settings = new AppSettingsData();
            using KeyboardScreenService service = Service(settings, new MemoryG510());
            Assert.True(service.StartHost());
            // With no root set, the host reports that no Strike7 library was found.
            Assert.True(WaitForStrike7(service, KeyboardScreenRoute.Strike7NoLibrary));

            // The library under the root, with its hash, reaches the loader: here it stops at the platform.
            settings.KeyboardMapRoot = root;
            // Strike7LibraryPicked makes the running host look again under the new root. The
            // expected route is the platform refusal, so the loader stops before the file's
            // contents matter.
            service.Strike7LibraryPicked();
            Assert.True(WaitForStrike7(service, KeyboardScreenRoute.NotOnArm64));

            // Clearing the root and signalling again drops the library, and the route goes back to
            // no library.
            settings.KeyboardMapRoot = null;
            service.Strike7LibraryPicked();
            Assert.True(WaitForStrike7(service, KeyboardScreenRoute.Strike7NoLibrary));
        }
        finally { Directory.Delete(root, true); }
    }

    [Fact]
    public void An_enabled_dashboard_overlay_is_drawn_from_its_screen_row_and_marked_running_with_why_it_is_blank()
    {
        var settings = new AppSettingsData();
        using KeyboardScreenService service = Service(settings, new MemoryG510());
        // Adds two overlays, numbered 1 and 2. Only the first is enabled, and its row is given
        // slot 15, for which no colour is expected.
        var dashboard = new DashboardViewModel();
        dashboard.AddScreenOverlayCommand.Execute(null);
        dashboard.AddScreenOverlayCommand.Execute(null);
        ScreenOverlayItem one = dashboard.FindScreenOverlay(1)!, two = dashboard.FindScreenOverlay(2)!;
        one.Enabled = true;
        service.Update(KeyboardScreenInfo.OverlayRow(1), d => d.LightbarSlot = 15);
        var shown = new Dictionary<int, byte[]?>();

        // The callback runs for both overlays and both frames are null. The enabled overlay is
        // blank for lack of a lightbar, and the disabled one is reported as stopped.
        service.DrawOverlays(dashboard.ScreenOverlays, 0, (item, frame) => shown[item.Number] = frame);
        Assert.True(one.IsRunning);
        Assert.Equal(KeyboardScreenService.Blank.NoLightbar, one.Blank);
        Assert.False(two.IsRunning);
        Assert.Equal(Strings.Instance.Common_Stopped, two.Status);
        Assert.Equal([null, null], shown.Values);

        // Disabling the overlay and drawing again marks it as not running.
        one.Enabled = false;
        service.DrawOverlays(dashboard.ScreenOverlays, 0, (_, _) => { });
        Assert.False(one.IsRunning);
    }

    /// <summary>
    /// Polls the running host's Strike7 status for up to five seconds. Host is dereferenced
    /// directly, so StartHost must already have been called.
    /// </summary>
    private static bool WaitForStrike7(KeyboardScreenService service, KeyboardScreenRoute route) =>
        SpinWait.SpinUntil(() => service.Host!.Strike7Status.Route == route, 5000);

    [Fact]
    public void Dashboard_overlays_take_the_lowest_free_number_announce_every_edit_and_load_back_as_saved()
    {
        var dashboard = new DashboardViewModel();
        var announced = new List<string?>();
        // Records every property change the view model raises, to check which edits announce
        // ScreenOverlays.
        dashboard.PropertyChanged += (_, e) => announced.Add(e.PropertyName);

        dashboard.AddScreenOverlayCommand.Execute(null);
        dashboard.AddScreenOverlayCommand.Execute(null);
        ScreenOverlayItem first = dashboard.FindScreenOverlay(1)!;
        Assert.True(first.OneOfSeveral);
        // Removing overlay 1 leaves a single overlay, so it is no longer one of several. The next
        // add reuses the lowest free number, 1, and is appended after 2.
        dashboard.RemoveScreenOverlay(first);
        Assert.False(dashboard.FindScreenOverlay(2)!.OneOfSeveral);
        dashboard.AddScreenOverlayCommand.Execute(null);
        Assert.Equal([2, 1], dashboard.ScreenOverlays.Select(o => o.Number));

        // Width 40 is below MinWidth and is raised to it, and a NaN Left is refused. Together
        // these edits announce only a single ScreenOverlays change.
        announced.Clear();
        ScreenOverlayItem one = dashboard.FindScreenOverlay(1)!;
        one.Width = 40;                                         // raised to the least width
        one.Left = double.NaN;                                  // refused
        Assert.Equal(ScreenOverlayItem.MinWidth, one.Width);
        Assert.Equal([nameof(DashboardViewModel.ScreenOverlays)], announced);

        ScreenOverlayItem? chosen = null;
        // ChooseCommand raises ChooseScreenOverlayContentRequested with the overlay itself as the
        // argument.
        dashboard.ChooseScreenOverlayContentRequested += (_, item) => chosen = item;
        one.ChooseCommand.Execute(null);
        Assert.Same(one, chosen);

        ScreenOverlayData[] saved = dashboard.SaveScreenOverlays();
        var again = new DashboardViewModel();
        // Loads the saved overlays plus a second number 1 and a number 99. Only the two saved
        // overlays come back, in their saved order, and the saved width holds.
        again.LoadScreenOverlays([.. saved, new ScreenOverlayData { Number = 1 }, new ScreenOverlayData { Number = 99 }]);
        Assert.Equal([2, 1], again.ScreenOverlays.Select(o => o.Number));
        Assert.Equal(ScreenOverlayItem.MinWidth, again.FindScreenOverlay(1)!.Width);
    }
}
