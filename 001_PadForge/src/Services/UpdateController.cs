using System;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Resources.Strings;
using PadForge.ViewModels;

namespace PadForge.Services;

/// <summary>
/// The update check made at start: reads the release list at the address the settings hold
/// (<see cref="AppSettingsData.UpdateSource"/>) and says on the status bar when a newer build is out.
/// Nothing is read while the automatic check is off or no address is set.
///
/// The release list is a JSON array of releases, each with its <c>tag_name</c> (the version, optionally
/// with a leading "v") and its <c>prerelease</c> and <c>draft</c> flags. Pre-releases count only when the
/// settings include them.
/// </summary>
internal sealed class UpdateController : IDisposable
{
    /// <summary>What one read of the release list gave: the HTTP status and the body.</summary>
    internal readonly record struct Fetched(HttpStatusCode Status, string Body);

    private readonly MainViewModel _vm;
    private readonly Func<string, CancellationToken, Task<Fetched>> _fetch;
    private readonly Version _current;
    private readonly CancellationTokenSource _stop = new();
    private HttpClient? _http;

    /// <param name="exit">Closes the program for an update to be installed; the install itself (download, check and
    /// swap of the program's files) is not part of this check.</param>
    public UpdateController(MainViewModel vm, Action exit)
        : this(vm, exit, null, typeof(UpdateController).Assembly.GetName().Version ?? new Version(0, 0))
    {
    }

    /// <summary>For tests: the release list is read through <paramref name="fetch"/> and compared with <paramref name="current"/>.</summary>
    internal UpdateController(MainViewModel vm, Action exit, Func<string, CancellationToken, Task<Fetched>>? fetch, Version current)
    {
        _vm = vm ?? throw new ArgumentNullException(nameof(vm));
        _fetch = fetch ?? FetchAsync;
        _current = current;
    }

    /// <summary>The check started by <see cref="Start"/>, or null when none was started.</summary>
    internal Task? Check { get; private set; }

    /// <summary>Starts the check in the background when the automatic check is on and an address is set.</summary>
    public void Start()
    {
        string? source = SettingsManager.Settings?.UpdateSource;
        if (!_vm.Settings.CheckForUpdatesAutomatically || string.IsNullOrWhiteSpace(source))
            return;

        bool includePreReleases = _vm.Settings.IncludePreReleaseUpdates;
        SynchronizationContext? context = SynchronizationContext.Current;
        Check = Task.Run(async () =>
        {
            string? found = await NewerReleaseAsync(source.Trim(), includePreReleases, _stop.Token).ConfigureAwait(false);
            if (found == null) return;
            string text = string.Format(CultureInfo.CurrentCulture, Strings.Instance.Update_AvailableStatusBar_Format, found);
            if (context != null) context.Post(_ => _vm.SetStatus(text, sticky: true), null);
            else _vm.SetStatus(text, sticky: true);
        });
    }

    /// <summary>The newest release's version when it is newer than this build; null when there is none or the read failed.</summary>
    internal async Task<string?> NewerReleaseAsync(string source, bool includePreReleases, CancellationToken ct)
    {
        Fetched fetched;
        try
        {
            fetched = await _fetch(source, ct).ConfigureAwait(false);
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or InvalidOperationException or UriFormatException)
        {
            SdlDiagLog.WriteLine("Update check failed: " + e.Message);
            return null;
        }

        if (fetched.Status is HttpStatusCode.Forbidden or HttpStatusCode.TooManyRequests)
        {
            SdlDiagLog.WriteLine("Update check: " + Strings.Instance.Update_RateLimited);
            return null;
        }
        if (fetched.Status != HttpStatusCode.OK)
        {
            SdlDiagLog.WriteLine($"Update check failed: HTTP {(int)fetched.Status}");
            return null;
        }

        (Version Version, string Tag)? newest = null;
        try
        {
            using JsonDocument doc = JsonDocument.Parse(fetched.Body);
            if (doc.RootElement.ValueKind != JsonValueKind.Array) return null;
            foreach (JsonElement release in doc.RootElement.EnumerateArray())
            {
                if (Flag(release, "draft") || (!includePreReleases && Flag(release, "prerelease"))) continue;
                if (!release.TryGetProperty("tag_name", out JsonElement tag) || tag.ValueKind != JsonValueKind.String) continue;
                if (TryParseTag(tag.GetString(), out Version version) && (newest == null || version > newest.Value.Version))
                    newest = (version, tag.GetString()!);
            }
        }
        catch (JsonException e)
        {
            SdlDiagLog.WriteLine("Update check failed: " + e.Message);
            return null;
        }

        return newest is { } n && n.Version > _current ? n.Version.ToString() : null;
    }

    private static bool Flag(JsonElement release, string name) =>
        release.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.True;

    /// <summary>Reads a release tag such as "v1.4.2" or "1.4.2-beta"; the part after '-' or '+' is left out.</summary>
    internal static bool TryParseTag(string? tag, out Version version)
    {
        version = new Version(0, 0);
        if (string.IsNullOrWhiteSpace(tag)) return false;
        string text = tag.Trim().TrimStart('v', 'V');
        int cut = text.IndexOfAny(new[] { '-', '+', ' ' });
        if (cut >= 0) text = text[..cut];
        if (!Version.TryParse(text, out Version? parsed)) return false;
        version = parsed;
        return true;
    }

    private async Task<Fetched> FetchAsync(string source, CancellationToken ct)
    {
        _http ??= new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        using var request = new HttpRequestMessage(HttpMethod.Get, source);
        request.Headers.UserAgent.ParseAdd("PadForge/" + _current);
        using HttpResponseMessage response = await _http.SendAsync(request, ct).ConfigureAwait(false);
        string body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        return new Fetched(response.StatusCode, body);
    }

    public void Dispose()
    {
        _stop.Cancel();
        _http?.Dispose();
    }
}
