/*
 * Checks how SettingsService and MainViewModel.Settings work together. Changed properties mark the
 * service dirty and auto-save to the file. Saved window bounds, lists, hosts and language come
 * back in a new view model, and loading settings updates the UI culture and SDL's
 * background-events hint. NewService shortens the auto-save delay to 30 ms, so waiting for
 * AutoSaved takes little time. Each test writes with one service and view model and then reads
 * with new ones on the same file.
 */
using System.Globalization;
using System.Reflection;
using CommunityToolkit.Mvvm.Input;
using PadForge.Common;
using PadForge.Engine;
using PadForge.Resources.Strings;
using PadForge.Services;
using PadForge.ViewModels;

namespace PadForge.Tests;

[Collection(SettingsCollectionDefinition.Name)]
public sealed class SettingsViewModelTests : IDisposable
{
    private readonly SettingsTestFolder _tmp = new();
    public void Dispose() => _tmp.Dispose();

    /// <summary>
    /// Every service in these tests points at this test's temporary file.
    /// </summary>
    private SettingsService NewService(MainViewModel vm) =>
        new(vm, _tmp.File) { AutoSaveDelay = TimeSpan.FromMilliseconds(30) };

    [Fact]
    public void SettingChange_MarksDirtyAndAutoSavesIntoTheFile()
    {
        var vm = new MainViewModel();
        using var service = NewService(vm);
        service.Initialize();
        // As the main window does for the names on its auto-save list.
        vm.Settings.PropertyChanged += (_, e) =>
        {
            // The service does not watch the view model by itself. Only properties that call
            // MarkDirty lead to an auto-save.
            if (e.PropertyName is nameof(SettingsViewModel.AutoStartEngine) or nameof(SettingsViewModel.PollingRateMs))
                service.MarkDirty();
        };
        using var saved = new ManualResetEventSlim();
        service.AutoSaved += (_, _) => saved.Set();

        vm.Settings.AutoStartEngine = true;
        vm.Settings.PollingRateMs = 4;

        // The flag is set at once when a property changes. The save happens after the 30 ms delay,
        // which clears it again.
        Assert.True(service.IsDirty);
        Assert.True(saved.Wait(TimeSpan.FromSeconds(5)));
        Assert.False(service.IsDirty);

        var reloaded = new MainViewModel();
        using var again = NewService(reloaded);
        again.Initialize();
        Assert.True(reloaded.Settings.AutoStartEngine);
        Assert.Equal(4, reloaded.Settings.PollingRateMs);
    }

    [Fact]
    public void SaveAndLoad_CarryWindowBoundsWhitelistAndHostsAndMarkAnUnplacedWindow()
    {
        var vm = new MainViewModel();
        using (var service = NewService(vm))
        {
            service.Initialize();
            // A file without a window position reads as the window's "never placed" value.
            Assert.Equal(SettingsViewModel.UnsetWindowBound, vm.Settings.MainWindowLeft);
            Assert.Equal(SettingsViewModel.UnsetWindowBound, vm.Settings.MainWindowTop);

            vm.Settings.MainWindowLeft = 120;
            vm.Settings.MainWindowTop = 80;
            vm.Settings.MainWindowWidth = 1280;
            vm.Settings.HidHideWhitelistPaths.Add(@"C:\Games\game.exe");
            // The host is trimmed and saved with port 40007 added. The text that is not a host is
            // rejected and never reaches the list.
            vm.Settings.AddDjiRemoteHostCommand.Execute(" 127.0.0.1 ");
            vm.Settings.AddDjiRemoteHostCommand.Execute("not a host");
            service.Save();
        }

        var reloaded = new MainViewModel();
        using var again = NewService(reloaded);
        again.Initialize();
        Assert.Equal(120, reloaded.Settings.MainWindowLeft);
        Assert.Equal(80, reloaded.Settings.MainWindowTop);
        Assert.Equal(1280, reloaded.Settings.MainWindowWidth);
        Assert.Equal(new[] { @"C:\Games\game.exe" }, reloaded.Settings.HidHideWhitelistPaths);
        Assert.Equal(new[] { "127.0.0.1:40007" }, reloaded.Settings.DjiRemoteHosts);
    }

    [Fact]
    public void ChosenLanguage_IsSavedAndBecomesTheStringsCultureWhenTheSettingsLoad()
    {
        var before = CultureInfo.CurrentUICulture;
        var defaultBefore = CultureInfo.DefaultThreadCurrentUICulture;
        try
        {
            // As the start sets it: the system's language, which the app does not carry.
            Strings.ChangeCulture(CultureInfo.GetCultureInfo("fr-FR"));
            var vm = new MainViewModel();
            using (var service = NewService(vm))
            {
                service.Initialize();
                Assert.Null(vm.Settings.SelectedLanguage);
                vm.Settings.SelectedLanguage = LanguageCatalog.English;
                // Choosing a language changes the UI culture right away, before any save.
                Assert.Equal("en-US", CultureInfo.CurrentUICulture.Name);
                service.Save();
            }

            // The culture is set back to French so the reload has to switch it to en-US by itself.
            Strings.ChangeCulture(CultureInfo.GetCultureInfo("fr-FR"));
            var reloaded = new MainViewModel();
            using (var again = NewService(reloaded))
            {
                again.Initialize();
                Assert.Equal("en-US", CultureInfo.CurrentUICulture.Name);
                Assert.Same(LanguageCatalog.English, reloaded.Settings.SelectedLanguage);

                // A stored tag the app has no language for leaves the system's language.
                reloaded.Settings.LanguageTag = "xx";
                again.Save();
            }
            Strings.ChangeCulture(CultureInfo.GetCultureInfo("fr-FR"));
            using (var third = NewService(new MainViewModel()))
                third.Initialize();
            Assert.Equal("fr-FR", CultureInfo.CurrentUICulture.Name);
        }
        finally
        {
            // Strings.ChangeCulture can change both the current and the default UI culture, so
            // both are put back.
            CultureInfo.CurrentUICulture = before;
            CultureInfo.DefaultThreadCurrentUICulture = defaultBefore;
        }
    }

    [Fact]
    public void BackgroundPollingOff_TurnsSdlsBackgroundEventsOffWhenTheSettingsLoad()
    {
        var vm = new MainViewModel();
        using (var service = NewService(vm))
        {
            service.Initialize();
            vm.Settings.EnablePollingOnFocusLoss = false;
            service.Save();
        }
        // Setting the property back to true changes SDL's hint to "1" at once. The reload below
        // must then turn it off again from the file.
        vm.Settings.EnablePollingOnFocusLoss = true;
        Assert.Equal("1", SDL.SDL3.SDL_GetHint(SDL.SDL3.SDL_HINT_JOYSTICK_ALLOW_BACKGROUND_EVENTS));
        try
        {
            using var again = NewService(new MainViewModel());
            again.Initialize();
            Assert.False(SdlEventPump.AllowBackgroundEvents);
            Assert.Equal("0", SDL.SDL3.SDL_GetHint(SDL.SDL3.SDL_HINT_JOYSTICK_ALLOW_BACKGROUND_EVENTS));
        }
        finally
        {
            // The event pump's setting is static, so it is put back for the tests that follow.
            SdlEventPump.AllowBackgroundEvents = true;
        }
    }
}
