/*
 * Checks that the main window's view models persist through SettingsService and push their options
 * into the static runtimes the input loop reads. Each round trip builds a MainViewModel, runs
 * Initialize on a temporary file, changes properties and saves. It then loads the file into a
 * fresh view model and compares. A reflection helper walks a list of property names, gives each
 * writable one a value different from its current one, and records which names raised
 * PropertyChanged. The telemetry, chat and Falcon runtimes and the chat command registry are
 * static, so they are reset when each test is built and again when it is disposed.
 */
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using PadForge.Common.Input.Falcon;
using PadForge.Common.Input.Telemetry;
using PadForge.Common.Input.Twitch;
using PadForge.Resources.Strings;
using PadForge.Services;
using PadForge.ViewModels;

namespace PadForge.Tests;

/// <summary>
/// The Dashboard's and the Settings page's saved options: every name on the main window's
/// auto-save lists comes back from the file, and the telemetry, chat and Falcon options reach the
/// runtimes the input loop reads.
/// </summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class DashboardSettingsTests : IDisposable
{
    /// <summary>
    /// A temporary folder holding the settings file; it is removed in Dispose.
    /// </summary>
    private readonly SettingsTestFolder _tmp = new();

    /// <summary>
    /// Resetting in the constructor keeps one test's runtime state from leaking into the next.
    /// </summary>
    public DashboardSettingsTests() => ResetRuntimes();

    public void Dispose()
    {
        ResetRuntimes();
        _tmp.Dispose();
    }

    private static void ResetRuntimes()
    {
        GameTelemetryRuntime.ResetForTest();
        TwitchChatRuntime.ResetForTest();
        FalconRuntime.Enabled = false;
        FalconRuntime.PickedLibrary = null;
        // Passing null resets the registry; the chat test depends on it starting from the usual
        // words alone.
        ChatCommandRegistry.LoadRegistry(null!);
    }

    /// <summary>The Dashboard names the main window marks the settings dirty for (MainWindow.Constructor).</summary>
    private static readonly string[] DashboardAutoSaveList =
    [
        "EnableDsuMotionServer", "HeadTrackingFreeTrack", "SelectedOpenXrRuntime", "HeadTrackingRangeRoll",
        "EnableTouchpadOverlay", "TouchpadOverlayHeight", "DsuMotionServerPort", "EnableGameModServer",
        "EnableGameTelemetry", "TouchpadOverlayLeft", "GameTelemetryFormat", "HeadTrackingEnabled",
        "HeadTrackingUdpPort", "EnableWebController", "GameModServerPort", "GameModDsxStandIn",
        "GameTelemetryPort", "TwitchChatChannel", "WebControllerPort", "EnableMenuOverlay",
        "GameTelemetryCustomFormat", "HeadTrackingRotationRange", "GameTelemetryForwardPort", "GameTelemetryFullSpeed",
        "HeadTrackingRangePitch", "TouchpadOverlayOpacity", "TouchpadOverlayMonitor", "EnableShiftLayerFlyout",
        "GameTelemetryFormats", "HeadTrackingRangeYaw", "TouchpadOverlayWidth", "EnableProfileOverlay",
        "EnableTwitchChat", "EnableRemoteLink", "TwitchChatClaimApprovalIndex", "HeadTrackingTranslationRange",
        "EnableWebControllerPlainHttp", "HeadTrackingOpenXr", "HeadTrackingRangeX", "HeadTrackingRangeY",
        "HeadTrackingRangeZ", "TouchpadOverlayTop", "WebControllerPlainHttpPort", "WebControllerPlainHttpLocalOnly",
        "WebControllerAccessCode", "AutoReconnect", "RemoteLinkPort", "ScreenOverlays",
    ];

    /// <summary>The Settings names on the same list; StartAtLogin is kept by the logon task, not the file.</summary>
    private static readonly string[] SettingsAutoSaveList =
    [
        "SelectedThemeIndex", "AlwaysShowTrayIcon", "AutoStartEngine", "BlissBoxEnabled", "MinimizeToTray",
        "StartMinimized", "CloseToTray", "CheckForUpdatesAutomatically", "InstallUpdatesAutomatically",
        "EnableCommunityConfigLookup", "IncludePreReleaseUpdates", "EnablePollingOnFocusLoss",
        "DiagnosticsLoggingEnabled", "ShowLegacyWorkshopConfigs", "GKeysEnabled", "PollingRateMs",
        "HmInactivityDestroyTimeoutSeconds", "EnableInputHiding", "BatteryNotifyFull", "HandheldButtonsEnabled",
        "BatteryNotifyThreshold", "AnalogKeyboardsEnabled", "KeyboardScreensEnabled", "AssignOfferNewDevice",
        "AssignOfferEmptySlot", "BatteryNotifyEnabled", "BatteryNotifyVibrate", "BatteryNotifyRepeatMinutes",
        "EnableAutoProfileSwitching", "KeepHidHideCloaksBetweenLaunches", "FlydigiEnhancedProtocol",
        "NovintFalconEnabled", "Use2DControllerView", "EnableExternalControl",
    ];

    /// <summary>
    /// Every service made here writes to the same temporary file, so a second service reads what
    /// the first one saved.
    /// </summary>
    private SettingsService NewService(MainViewModel vm) => new(vm, _tmp.File);

    /// <summary>
    /// A custom format with two fields; the second is a variable, which the runtime later assigns
    /// an axis to.
    /// </summary>
    private static CustomTelemetryFormat Rally() => new()
    {
        Name = "Rally", Length = 8, BigEndian = true,
        Fields =
        {
            new CustomTelemetryField { Target = CustomTelemetryTarget.Speed, Type = CustomTelemetryType.U16, Scale = 0.1 },
            new CustomTelemetryField { Target = CustomTelemetryTarget.Variable, Name = "Boost", Offset = 4, Max = 2 },
        },
    };

    /// <summary>Gives the property a value other than the one it has, and returns what to expect back.</summary>
    private static object Change(object vm, PropertyInfo p)
    {
        object? now = p.GetValue(vm);
        // The new value is chosen to differ from the current one. Booleans flip, ints add 7 (30
        // becomes 37), doubles swap between 0.25 and 0.5, strings get text naming the property,
        // and format arrays become the Rally format. Any other type throws, so a newly listed
        // setting of an unhandled type fails instead of being silently skipped.
        object value = now switch
        {
            bool b => !b,
            int i => i + 7,
            double d => d == 0.25 ? 0.5 : 0.25,
            string => "Changed " + p.Name,
            CustomTelemetryFormat[] => new[] { Rally() },
            _ => throw new InvalidOperationException($"{p.Name}: no test value for {p.PropertyType.Name}"),
        };
        // Setting through reflection runs the real setter, so its change notification and any push
        // to a runtime happen as they would from the UI.
        p.SetValue(vm, value);
        return value;
    }

    /// <summary>Sets every listed property, saves, loads into a fresh view model and compares.</summary>
    private void AssertListSurvivesSaveAndLoad(string[] names, Func<MainViewModel, object> part, Action<object>? changeOthers = null)
    {
        var vm = new MainViewModel();
        var expected = new Dictionary<string, object>();
        // Holds every property name raised by the target; it is compared with the list after the
        // save.
        var raised = new HashSet<string?>();
        using (var service = NewService(vm))
        {
            service.Initialize();
            // The part is taken after Initialize, so the handler sees only changes made below and
            // not those made while loading.
            var target = part(vm);
            ((INotifyPropertyChanged)target).PropertyChanged += (_, e) => raised.Add(e.PropertyName);
            foreach (string name in names)
            {
                var p = target.GetType().GetProperty(name);
                Assert.True(p != null, $"{name} is not a property of {target.GetType().Name}");
                // A read-only name must still exist and raise its change, but it is neither
                // written nor compared after reload.
                if (p!.CanWrite)
                    expected[name] = Change(target, p);
            }
            // Runs after the listed changes, so the extra edits go into the same save.
            changeOthers?.Invoke(target);
            service.Save();
        }

        // Each name raises its change, so the main window's list marks the settings dirty.
        var silent = names.Where(n => !raised.Contains(n)).ToList();
        Assert.Empty(silent);

        // A fresh view model and service share nothing with the first pair except the file.
        var reloaded = new MainViewModel();
        using var again = NewService(reloaded);
        again.Initialize();
        var back = part(reloaded);
        foreach (var (name, value) in expected)
        {
            object? got = back.GetType().GetProperty(name)!.GetValue(back);
            // Format arrays have no value equality, so they are compared on name, length, byte
            // order and field count for each entry.
            if (value is CustomTelemetryFormat[] formats)
            {
                var loaded = Assert.IsType<CustomTelemetryFormat[]>(got);
                Assert.Equal(formats.Select(f => (f.Name, f.Length, f.BigEndian, f.Fields.Count)),
                    loaded.Select(f => (f.Name, f.Length, f.BigEndian, f.Fields.Count)));
            }
            else
            {
                // The static Equals compares the boxed values, so equal ints, doubles, bools and
                // strings match even though they are different objects.
                Assert.True(Equals(value, got), $"{name}: saved {value}, loaded {got}");
            }
        }
    }

    [Fact]
    public void Every_dashboard_setting_on_the_auto_save_list_survives_a_save_and_a_fresh_load()
    {
        AssertListSurvivesSaveAndLoad(DashboardAutoSaveList, vm => vm.Dashboard, target =>
        {
            // The overlays are a list: two are added and the second is edited.
            var dashboard = (DashboardViewModel)target;
            dashboard.AddScreenOverlayCommand.Execute(null);
            dashboard.AddScreenOverlayCommand.Execute(null);
            // ScreenOverlays[1] is the second overlay added, which is reloaded with Number 2.
            dashboard.ScreenOverlays[1].Opacity = 0.35;
            dashboard.ScreenOverlays[1].Enabled = true;
        });

        var reloaded = new MainViewModel();
        using var service = NewService(reloaded);
        service.Initialize();
        // The overlays come back numbered 1 and 2, in order, and the second keeps its edited
        // opacity and enabled flag.
        Assert.Equal(new[] { 1, 2 }, reloaded.Dashboard.ScreenOverlays.Select(o => o.Number));
        Assert.Equal(0.35, reloaded.Dashboard.ScreenOverlays[1].Opacity);
        Assert.True(reloaded.Dashboard.ScreenOverlays[1].Enabled);
    }

    [Fact]
    public void Every_settings_page_option_on_the_auto_save_list_survives_a_save_and_a_fresh_load() =>
        AssertListSurvivesSaveAndLoad(SettingsAutoSaveList, vm => vm.Settings);

    [Fact]
    public void A_chat_word_added_on_the_dashboard_is_saved_and_comes_back_and_a_reserved_or_repeated_word_is_refused()
    {
        var vm = new MainViewModel();
        var dashboard = vm.Dashboard;
        int button;
        using (var service = NewService(vm))
        {
            service.Initialize();
            // The leading '!' and the capital letter are dropped, so the word is stored as "jump".
            dashboard.NewChatWord = "!Jump";
            dashboard.AddChatWordCommand.Execute(null);
            button = ChatCommandRegistry.ButtonFor("jump");
            // A new word takes the next button after the usual ones: with N usual words it gets
            // button N + 1.
            Assert.Equal(ChatCommandRegistry.UsualWords.Count + 1, button);
            Assert.Equal(string.Format(Strings.Instance.TwitchChat_Added_Format, "jump"), dashboard.ChatWordStatus);
            // A successful add clears the input box.
            Assert.Equal("", dashboard.NewChatWord);

            // A word the claim commands use, and one already there, are refused and said why.
            dashboard.NewChatWord = "claim";
            dashboard.AddChatWordCommand.Execute(null);
            Assert.Equal(Strings.Instance.TwitchChat_Problem_Reserved, dashboard.ChatWordStatus);
            // Case does not matter, so "JUMP" counts as a repeat of "jump".
            dashboard.NewChatWord = "JUMP";
            dashboard.AddChatWordCommand.Execute(null);
            Assert.Equal(string.Format(Strings.Instance.TwitchChat_Exists_Format, "jump"), dashboard.ChatWordStatus);
            // Neither refused word was added; the count is still the usual words plus one.
            Assert.Equal(ChatCommandRegistry.UsualWords.Count + 1, dashboard.ChatWords.Count);

            // Removing a word that was never added does nothing, and that word must not appear
            // after the reload.
            dashboard.RemoveChatWordCommand.Execute("x");
            service.Save();
        }
        // Clearing the registry means the reload has to rebuild "jump" from the file, not from
        // what is held in memory.
        ChatCommandRegistry.LoadRegistry(null!);

        var reloaded = new MainViewModel();
        using var again = NewService(reloaded);
        again.Initialize();
        // The reloaded word keeps the button number it was given when it was added.
        Assert.Contains(reloaded.Dashboard.ChatWords, w => w.Word == "jump" && w.Button == button);
        Assert.DoesNotContain(reloaded.Dashboard.ChatWords, w => w.Word == "x");
    }

    [Fact]
    public void Twitch_telemetry_and_falcon_options_changed_in_the_view_models_reach_their_runtimes()
    {
        var vm = new MainViewModel();
        var dashboard = vm.Dashboard;

        dashboard.GameTelemetryFormats = [Rally()];
        dashboard.GameTelemetryFormat = "custom";
        dashboard.GameTelemetryCustomFormat = "Rally";
        dashboard.GameTelemetryPort = 30123;
        dashboard.GameTelemetryForwardPort = 30124;
        dashboard.GameTelemetryFullSpeed = 240;
        // Version is read just before enabling, so the assertion shows that enabling alone changed
        // it.
        int before = GameTelemetryRuntime.Version;
        dashboard.EnableGameTelemetry = true;

        Assert.True(GameTelemetryRuntime.Enabled);
        Assert.NotEqual(before, GameTelemetryRuntime.Version);     // the loop picks the change up
        Assert.Equal(GameTelemetryFormat.Custom, GameTelemetryRuntime.Format);
        Assert.Equal("Rally", GameTelemetryRuntime.CustomFormatName);
        Assert.Equal(30123, GameTelemetryRuntime.Port);
        Assert.Equal(30124, GameTelemetryRuntime.ForwardPort);
        Assert.Equal(240, GameTelemetryRuntime.FullSpeedKmh);
        Assert.Equal(new[] { "Rally" }, GameTelemetryRuntime.Formats.Select(f => f.Name));
        // The axis the runtime gave the variable is written back into the definition that is saved.
        Assert.Equal(0, dashboard.GameTelemetryFormats[0].Fields[1].Axis);

        dashboard.TwitchChatChannel = "https://www.twitch.tv/SomeStreamer";
        dashboard.TwitchChatClaimApprovalIndex = (int)TwitchClaimApproval.Viewers;
        dashboard.EnableTwitchChat = true;
        Assert.True(TwitchChatRuntime.Enabled);
        // The runtime holds the channel in the form NormalizeChannel produces, not as it was
        // typed.
        Assert.Equal(TwitchChatClient.NormalizeChannel("https://www.twitch.tv/SomeStreamer"), TwitchChatRuntime.Channel);
        Assert.Equal(TwitchClaimApproval.Viewers, TwitchChatRuntime.ClaimApproval);

        vm.Settings.NovintFalconEnabled = true;
        Assert.True(FalconRuntime.Enabled);
        // A library picked inside the program's folder is stored relative to it and handed over in full.
        vm.Settings.FalconLibraryPath = "dhd64.dll";
        Assert.Equal(Path.Combine(AppContext.BaseDirectory, "dhd64.dll"), FalconRuntime.PickedLibrary);
        // An empty path clears the picked library back to null.
        vm.Settings.FalconLibraryPath = "";
        Assert.Null(FalconRuntime.PickedLibrary);

        // Switching each option off must reach its runtime just as switching it on did.
        dashboard.EnableGameTelemetry = false;
        dashboard.EnableTwitchChat = false;
        vm.Settings.NovintFalconEnabled = false;
        Assert.False(GameTelemetryRuntime.Enabled);
        Assert.False(TwitchChatRuntime.Enabled);
        Assert.False(FalconRuntime.Enabled);
    }

    [Fact]
    public void A_loaded_file_puts_its_telemetry_and_chat_options_into_the_runtimes()
    {
        var vm = new MainViewModel();
        using (var service = NewService(vm))
        {
            service.Initialize();
            vm.Dashboard.GameTelemetryFormat = "Forza";
            vm.Dashboard.GameTelemetryPort = 30200;
            vm.Dashboard.EnableGameTelemetry = true;
            vm.Dashboard.TwitchChatChannel = "streamer";
            vm.Dashboard.EnableTwitchChat = true;
            vm.Settings.NovintFalconEnabled = true;
            service.Save();
        }
        // The runtimes are reset after the save, so only the load below can bring these values
        // back.
        ResetRuntimes();

        using var again = NewService(new MainViewModel());
        // Initialize alone, with no property set by hand, must fill the runtimes from the file.
        again.Initialize();

        Assert.True(GameTelemetryRuntime.Enabled);
        Assert.Equal(GameTelemetryFormat.Forza, GameTelemetryRuntime.Format);
        Assert.Equal(30200, GameTelemetryRuntime.Port);
        Assert.True(TwitchChatRuntime.Enabled);
        Assert.Equal("streamer", TwitchChatRuntime.Channel);
        Assert.True(FalconRuntime.Enabled);
    }

    [Fact]
    public void A_format_name_or_claim_index_the_runtime_does_not_know_falls_back_to_auto_and_the_streamer()
    {
        // A view model with no settings service behind it still pushes each value to its runtime
        // as the value is set.
        var dashboard = new DashboardViewModel
        {
            GameTelemetryFormat = "Forza",
            TwitchChatClaimApprovalIndex = (int)TwitchClaimApproval.Moderators,
        };
        Assert.Equal(GameTelemetryFormat.Forza, GameTelemetryRuntime.Format);
        Assert.Equal(TwitchClaimApproval.Moderators, TwitchChatRuntime.ClaimApproval);

        dashboard.GameTelemetryFormat = "NoSuchGame";
        // 9 is past the last approval level, so the runtime falls back to Streamer.
        dashboard.TwitchChatClaimApprovalIndex = 9;
        Assert.Equal(GameTelemetryFormat.Auto, GameTelemetryRuntime.Format);
        Assert.Equal(TwitchClaimApproval.Streamer, TwitchChatRuntime.ClaimApproval);

        // A number that names no format is refused too.
        dashboard.GameTelemetryFormat = "Forza";
        // Setting Forza first makes Auto a real change, so it can only come from "42" being
        // refused.
        dashboard.GameTelemetryFormat = "42";
        dashboard.TwitchChatClaimApprovalIndex = (int)TwitchClaimApproval.Moderators;
        // An index below zero falls back to Streamer as well.
        dashboard.TwitchChatClaimApprovalIndex = -1;
        Assert.Equal(GameTelemetryFormat.Auto, GameTelemetryRuntime.Format);
        Assert.Equal(TwitchClaimApproval.Streamer, TwitchChatRuntime.ClaimApproval);
    }
}
