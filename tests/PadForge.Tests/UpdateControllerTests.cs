/*
 * Checks the start-up update check against a fetch delegate that records each address it is asked
 * for and answers with a fixed status and body, with 2.0.0 as the running version. The update
 * address is the global SettingsManager.Settings.UpdateSource, so each test saves it when it
 * starts and puts it back in Dispose. Start runs a check only when an address is set and automatic
 * checks are on, and it exposes that check as the Check task. NewerReleaseAsync reads the list and
 * returns the newest version above the running one, or null.
 */
using System.Net;
using PadForge.Common.Input;
using PadForge.Services;
using PadForge.ViewModels;

namespace PadForge.Tests;

/// <summary>The start-up update check, reading its release list through a stand-in, never over the network.</summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class UpdateControllerTests : IDisposable
{
    private const string Source = "https://releases.invalid/list";
    /// <summary>
    /// Against 2.0.0: v3.0.0 is a draft and is skipped, the beta counts only when pre-releases are
    /// included (it comes back as "2.1.0", without its suffix), and "nightly" is never the answer
    /// in these tests.
    /// </summary>
    private const string Releases = """
        [
          { "tag_name": "v2.1.0-beta", "prerelease": true, "draft": false },
          { "tag_name": "v3.0.0", "prerelease": false, "draft": true },
          { "tag_name": "v2.0.1", "prerelease": false, "draft": false },
          { "tag_name": "nightly", "prerelease": false, "draft": false }
        ]
        """;

    /// <summary>
    /// xUnit builds a new instance for each test, so this holds the setting as it was before that
    /// test changed it.
    /// </summary>
    private readonly string? _source = SettingsManager.Settings.UpdateSource;
    private readonly List<string> _asked = new();

    public void Dispose() => SettingsManager.Settings.UpdateSource = _source;

    /// <summary>
    /// The empty callback does nothing, and the fetch delegate ignores its second argument; only
    /// the status and body vary between tests.
    /// </summary>
    private UpdateController Controller(MainViewModel vm, HttpStatusCode status = HttpStatusCode.OK, string body = Releases) =>
        new(vm, () => { }, (address, _) =>
        {
            // Recording the address lets the tests check both which address was read and that
            // nothing was read at all.
            _asked.Add(address);
            return Task.FromResult(new UpdateController.Fetched(status, body));
        }, new Version(2, 0, 0));

    [Fact]
    public async Task A_newer_release_at_the_set_address_is_announced_on_the_status_bar()
    {
        // The address is set before the view model and the controller are built.
        SettingsManager.Settings.UpdateSource = Source;
        var vm = new MainViewModel();

        using var controller = Controller(vm);
        // No UI thread here: the announcement is made on the check's own thread, before Check ends.
        SynchronizationContext.SetSynchronizationContext(null);
        controller.Start();
        // Check is non-null here because an address is set and automatic checks are on.
        await controller.Check!;

        // Exactly one read was made, and it went to the address in the settings.
        Assert.Equal(new[] { Source }, _asked);
        Assert.Contains("2.0.1", vm.StatusText);
    }

    [Fact]
    public void Nothing_is_read_without_an_address_or_with_the_check_off()
    {
        // An address that is only whitespace counts as no address, so Start leaves Check null.
        SettingsManager.Settings.UpdateSource = "  ";
        var vm = new MainViewModel();
        using (var controller = Controller(vm))
        {
            controller.Start();
            Assert.Null(controller.Check);
        }

        SettingsManager.Settings.UpdateSource = Source;
        // The check is turned off on the view model's settings.
        vm.Settings.CheckForUpdatesAutomatically = false;
        using (var controller = Controller(vm))
        {
            controller.Start();
            Assert.Null(controller.Check);
        }
        // Neither case fetched anything.
        Assert.Empty(_asked);
    }

    [Fact]
    public async Task Drafts_are_skipped_pre_releases_count_only_when_included_and_a_failed_read_finds_nothing()
    {
        var vm = new MainViewModel();
        using var controller = Controller(vm);
        // With pre-releases excluded, the newest eligible release is 2.0.1; with them included,
        // the beta wins as 2.1.0.
        Assert.Equal("2.0.1", await controller.NewerReleaseAsync(Source, false, default));
        Assert.Equal("2.1.0", await controller.NewerReleaseAsync(Source, true, default));

        // Here the running version is 2.0.1, so no non-draft release is newer and the result is
        // null.
        using var older = new UpdateController(vm, () => { },
            (_, _) => Task.FromResult(new UpdateController.Fetched(HttpStatusCode.OK, Releases)), new Version(2, 0, 1));
        Assert.Null(await older.NewerReleaseAsync(Source, false, default));

        using var limited = Controller(vm, HttpStatusCode.Forbidden);
        Assert.Null(await limited.NewerReleaseAsync(Source, true, default));
        using var broken = Controller(vm, body: "{ not json");
        Assert.Null(await broken.NewerReleaseAsync(Source, true, default));
    }
}
