using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using PadForge.Common.Input;
using PadForge.Common.Input.KeyboardScreens;
using PadForge.Resources.Strings;
using PadForge.ViewModels;

namespace PadForge.Services;

/// <summary>What a keyboard screen, or a screen overlay, shows.</summary>
public enum KeyboardScreenMode
{
    Off,
    ProfileName,
    ProfileNumber,
    ProfilePicture,
    Clock,
    PlayTime,
    Picture,
    Stopwatch,
    Lightbar,
}

/// <summary>One screen's settings, kept per screen row (the screen's row Guid) in the settings file.</summary>
public class KeyboardScreenData
{
    /// <summary>The screen's row Guid in its "D" form.</summary>
    [XmlAttribute] public string Device { get; set; } = string.Empty;

    /// <summary>A screen with no saved settings shows the lightbar colour.</summary>
    [XmlAttribute] public KeyboardScreenMode Mode { get; set; } = KeyboardScreenMode.Lightbar;

    /// <summary>The picture of <see cref="KeyboardScreenMode.Picture"/>, as IconPackageManager stores it.</summary>
    [XmlAttribute] public string? Picture { get; set; }

    [XmlAttribute] public int PanX { get; set; }
    [XmlAttribute] public int PanY { get; set; }

    /// <summary>An overlay picture's zoom in percent.</summary>
    [XmlAttribute] public int Zoom { get; set; } = 100;

    /// <summary>The slot whose lightbar colour is shown, 0-based; -1 for the lowest slot that has one.</summary>
    [XmlAttribute] public int LightbarSlot { get; set; } = -1;

    internal KeyboardScreenData Clone() => (KeyboardScreenData)MemberwiseClone();
}

/// <summary>
/// The keyboard screens as the app drives them: keeps each screen's settings, renders what each
/// screen shows and hands the frames to the <see cref="KeyboardScreenHost"/>, and puts the host's
/// status of a screen into words.
/// </summary>
public sealed class KeyboardScreenService : IDisposable
{
    /// <summary>Why a screen that is running shows nothing.</summary>
    internal enum Blank
    {
        None,
        NoLightbar,
        NoPicture,
    }

    /// <summary>How often the shown content is drawn again (the clocks tick by the second).</summary>
    internal const int RefreshMs = 250;

    private readonly Func<AppSettingsData> _settings;
    private readonly Action? _changed;
    private readonly Func<KeyboardScreenHost> _newHost;
    private readonly object _lock = new();
    private readonly long _started = Environment.TickCount64;

    /// <summary>When each row's stopwatch was started: when the row was set to that mode.</summary>
    private readonly Dictionary<Guid, long> _stopwatchFrom = new();

    private KeyboardScreenHost? _host;
    private Thread? _loop;
    private volatile bool _stop;

    /// <param name="settings">The settings the screens' rows are kept in.</param>
    /// <param name="changed">Called after a row is changed, to have the settings saved.</param>
    public KeyboardScreenService(Func<AppSettingsData> settings, Action? changed)
        : this(settings, changed, () => new KeyboardScreenHost(null, 0, 0, null))
    {
    }

    internal KeyboardScreenService(Func<AppSettingsData> settings, Action? changed, Func<KeyboardScreenHost> newHost)
    {
        _settings = settings;
        _changed = changed;
        _newHost = newHost;
    }

    /// <summary>The running host, or null while the screens are off.</summary>
    internal KeyboardScreenHost? Host
    {
        get
        {
            lock (_lock)
                return _host;
        }
    }

    /// <summary>Starts the host and the drawing loop, once.</summary>
    public void Start()
    {
        if (!StartHost())
            return;

        _stop = false;
        // Text and pictures are drawn with WPF, which wants a single-threaded apartment.
        var loop = new Thread(Loop) { IsBackground = true, Name = "PadForge.KeyboardScreenFrames" };
        if (OperatingSystem.IsWindows())
            loop.SetApartmentState(ApartmentState.STA);
        _loop = loop;
        loop.Start();
    }

    /// <summary>Starts the host alone; false when it already runs.</summary>
    internal bool StartHost()
    {
        KeyboardScreenHost host;
        lock (_lock)
        {
            if (_host != null)
                return false;
            _host = host = _newHost();
        }
        ApplyStrike7Library(host);
        host.Start();
        return true;
    }

    /// <summary>Stops the drawing loop and the host, which closes the screens.</summary>
    public void Stop()
    {
        _stop = true;
        Thread? loop = _loop;
        _loop = null;
        if (loop != null && loop != Thread.CurrentThread)
            loop.Join(2000);

        KeyboardScreenHost? host;
        lock (_lock)
        {
            host = _host;
            _host = null;
        }
        host?.Dispose();
    }

    public void Dispose() => Stop();

    private void Loop()
    {
        while (!_stop)
        {
            try
            {
                Refresh(Environment.TickCount64);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Keyboard screens: drawing failed: " + ex.Message);
            }
            Thread.Sleep(RefreshMs);
        }
    }

    /// <summary>
    /// The Strike 7 library goes to the host: the one found under the saved Strike 7 root
    /// (<see cref="AppSettingsData.KeyboardMapRoot"/>) with its hash, so a file changed since
    /// reads as changed; else the library file <see cref="AppSettingsData.Strike7LibraryPath"/>
    /// names, unchecked.
    /// </summary>
    private void ApplyStrike7Library(KeyboardScreenHost host)
    {
        AppSettingsData settings = _settings();
        if (SettingsManager.TryResolveStrike7Display(settings.KeyboardMapRoot, out _, out _, out _, out string? dll, out string? sha256)
            && dll != null)
        {
            host.SetStrike7Library(dll, sha256);
            return;
        }
        string? stored = settings.Strike7LibraryPath;
        host.SetStrike7Library(string.IsNullOrWhiteSpace(stored) ? null : IconPackageManager.ResolvePath(stored), null);
    }

    /// <summary>After a Strike 7 library pick: the running host takes the library the settings now name.</summary>
    internal void Strike7LibraryPicked()
    {
        if (Host is { } host)
            ApplyStrike7Library(host);
    }

    #region Rows

    /// <summary>The screen behind a screen row: a screen the host found, or a screen overlay.</summary>
    internal KeyboardScreenInfo? ScreenOf(Guid row)
    {
        KeyboardScreenInfo? found = KeyboardScreensRuntime.Screens.FirstOrDefault(s => s.RowGuid == row);
        if (found != null)
            return found;

        for (int number = 1; number <= KeyboardScreenInfo.MaxOverlays; number++)
            if (KeyboardScreenInfo.OverlayRow(number) == row)
                return KeyboardScreenInfo.Overlay(number);
        return null;
    }

    /// <summary>A copy of a row's settings, or null when the row has none saved.</summary>
    internal KeyboardScreenData? Get(Guid row) => Find(_settings(), row)?.Clone();

    /// <summary>Changes a row's settings (made when it has none), saves them and shows the change.</summary>
    internal void Update(Guid row, Action<KeyboardScreenData> edit)
    {
        AppSettingsData settings = _settings();
        KeyboardScreenData? data = Find(settings, row);
        if (data == null)
        {
            data = new KeyboardScreenData();
            settings.KeyboardScreens = [.. settings.KeyboardScreens ?? [], data];
        }

        KeyboardScreenMode before = data.Mode;
        edit(data);
        data.Device = row.ToString("D");
        if (data.Mode == KeyboardScreenMode.Stopwatch && before != KeyboardScreenMode.Stopwatch)
        {
            lock (_stopwatchFrom)
                _stopwatchFrom[row] = Environment.TickCount64;
        }

        _changed?.Invoke();
    }

    private static KeyboardScreenData? Find(AppSettingsData settings, Guid row) =>
        settings.KeyboardScreens?.FirstOrDefault(d =>
            d != null && Guid.TryParse(d.Device, out Guid device) && device == row);

    #endregion

    #region Drawing

    /// <summary>Draws every screen the host found and hands the frames over.</summary>
    internal void Refresh(long now)
    {
        KeyboardScreenHost? host = Host;
        if (host == null)
            return;

        string profileName = DreamcastScreenService.ActiveProfileName();
        string? profilePicture = ActiveProfilePicture();
        foreach (KeyboardScreenInfo screen in host.Screens)
        {
            KeyboardScreenData settings = Get(screen.RowGuid) ?? new KeyboardScreenData();
            (byte[]? frame, _) = Render(screen, settings, profilePicture, profileName, now);
            host.Publish(screen.Id, frame);
        }
    }

    /// <summary>What a screen would show with these settings, for the dialog's preview; an empty frame when it shows nothing.</summary>
    internal byte[] Preview(KeyboardScreenInfo screen, KeyboardScreenData settings, string? profilePicture, string profileName)
    {
        (byte[]? frame, _) = Render(screen, settings, profilePicture, profileName, Environment.TickCount64);
        (int width, int height) = KeyboardScreenFormats.SizeOf(screen.Kind);
        return frame ?? new byte[width * height * 4];
    }

    /// <summary>
    /// What a screen overlay would show with these settings, for the dialog's preview (the
    /// overlay is the row the settings name); null when it shows nothing.
    /// </summary>
    internal System.Windows.Media.ImageSource? OverlayPreview(KeyboardScreenData settings, string? profilePicture, string profileName)
    {
        if (!Guid.TryParse(settings.Device, out Guid row) || ScreenOf(row) is not { } screen)
            return null;
        (byte[]? frame, _) = Render(screen, settings, profilePicture, profileName, Environment.TickCount64);
        return frame == null ? null : KeyboardScreenRenderer.ToBitmap(frame, screen.Kind);
    }

    /// <summary>A screen's frame for its settings, or null (and why) when it shows nothing.</summary>
    internal (byte[]? Frame, Blank Blank) Render(KeyboardScreenInfo screen, KeyboardScreenData settings,
        string? profilePicture, string profileName, long now)
    {
        KeyboardScreenKind kind = screen.Kind;
        switch (settings.Mode)
        {
            case KeyboardScreenMode.Lightbar:
                Func<int, bool>? slots = settings.LightbarSlot < 0 ? null : slot => slot == settings.LightbarSlot;
                // A colour counts while its pad is plugged in and still on the slot it was sent for.
                return LightbarColors.TryGetLowest((device, slot) => SettingsManager.FindDeviceByInstanceGuid(device) is { IsOnline: true }
                        && SettingsManager.FindSettingByInstanceGuidAndSlot(device, slot) != null, slots, out (byte R, byte G, byte B) color)
                    ? (KeyboardScreenRenderer.RenderColor(color.R, color.G, color.B, kind), Blank.None)
                    : (null, Blank.NoLightbar);

            case KeyboardScreenMode.ProfileName:
                return (KeyboardScreenRenderer.RenderText(profileName, kind), Blank.None);

            case KeyboardScreenMode.ProfileNumber:
                return (KeyboardScreenRenderer.RenderText(ActiveProfileNumber().ToString(CultureInfo.CurrentCulture), kind), Blank.None);

            case KeyboardScreenMode.Clock:
                return (KeyboardScreenRenderer.RenderText(DateTime.Now.ToString("t", CultureInfo.CurrentCulture), kind), Blank.None);

            case KeyboardScreenMode.PlayTime:
                return (KeyboardScreenRenderer.RenderText(Elapsed(now - _started), kind), Blank.None);

            case KeyboardScreenMode.Stopwatch:
                long from;
                lock (_stopwatchFrom)
                    from = _stopwatchFrom.TryGetValue(screen.RowGuid, out long started) ? started : _started;
                return (KeyboardScreenRenderer.RenderText(Elapsed(now - from), kind), Blank.None);

            case KeyboardScreenMode.Picture:
                return RenderPicture(settings.Picture, kind, settings.PanX, settings.PanY) is { } picture
                    ? (picture, Blank.None)
                    : (null, Blank.NoPicture);

            case KeyboardScreenMode.ProfilePicture:
                return RenderPicture(profilePicture, kind, 0, 0) is { } profile
                    ? (profile, Blank.None)
                    : (null, Blank.NoPicture);

            default:
                return (null, Blank.None);
        }
    }

    /// <summary>Kept out of line so that drawing the other modes never loads the imaging types.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static byte[]? RenderPicture(string? stored, KeyboardScreenKind kind, int panX, int panY)
    {
        var picture = KeyboardScreenRenderer.LoadPicture(stored);
        return picture == null ? null : KeyboardScreenRenderer.RenderWindow(picture, kind, panX, panY);
    }

    /// <summary>Hours, minutes and seconds, e.g. 1:02:03.</summary>
    private static string Elapsed(long ms) =>
        TimeSpan.FromMilliseconds(Math.Max(0, ms)).ToString(@"h\:mm\:ss", CultureInfo.InvariantCulture);

    /// <summary>The active profile's picture, or the default profile's when none is active.</summary>
    private string? ActiveProfilePicture()
    {
        string? id = SettingsManager.ActiveProfileId;
        ProfileData? profile = string.IsNullOrEmpty(id) ? null : SettingsManager.Profiles.Find(p => p.Id == id);
        string? picture = profile != null ? profile.KeyboardScreenPicture : _settings().DefaultProfileKeyboardScreenPicture;
        return string.IsNullOrEmpty(picture) ? null : picture;
    }

    /// <summary>The active profile's place in the profile list from 1; 0 for the default profile.</summary>
    private static int ActiveProfileNumber()
    {
        string? id = SettingsManager.ActiveProfileId;
        return string.IsNullOrEmpty(id) ? 0 : SettingsManager.Profiles.FindIndex(p => p.Id == id) + 1;
    }

    #endregion

    #region Screen overlays

    /// <summary>How long each picture of an overlay's folder stays before the next.</summary>
    internal const int OverlayPictureMs = 1000;

    private static readonly string[] s_pictureFiles = [".png", ".jpg", ".jpeg", ".bmp", ".gif"];

    /// <summary>The picture shows of the overlays that show a folder, by overlay number, with the folder each was made from.</summary>
    private readonly Dictionary<int, (string Folder, KeyboardScreenShow? Show)> _overlayShows = new();

    /// <summary>
    /// Draws the Dashboard's overlays: an enabled one shows the pictures of its picked folder in
    /// turn, looping, or else what its screen row is set to, and is marked running with why it
    /// shows nothing; a disabled one is handed no frame and marked stopped.
    /// </summary>
    internal void DrawOverlays(IEnumerable<ScreenOverlayItem> overlays, long now, Action<ScreenOverlayItem, byte[]?> show)
    {
        string profileName = DreamcastScreenService.ActiveProfileName();
        string? profilePicture = ActiveProfilePicture();
        foreach (ScreenOverlayItem overlay in overlays)
        {
            byte[]? frame = null;
            Blank blank = Blank.None;
            if (overlay.Enabled && overlay.OverlayScreenFolder.Length > 0)
            {
                frame = FolderShow(overlay.Number, overlay.OverlayScreenFolder, now)?.Frame(now);
                blank = frame == null ? Blank.NoPicture : Blank.None;
            }
            else if (overlay.Enabled)
            {
                KeyboardScreenInfo screen = KeyboardScreenInfo.Overlay(overlay.Number);
                (frame, blank) = Render(screen, Get(screen.RowGuid) ?? new KeyboardScreenData(), profilePicture, profileName, now);
            }
            overlay.IsRunning = overlay.Enabled;
            overlay.Blank = blank;
            show(overlay, frame);
        }
    }

    /// <summary>The show of a folder's pictures, made once per folder; null when it holds none.</summary>
    private KeyboardScreenShow? FolderShow(int number, string folder, long now)
    {
        if (_overlayShows.TryGetValue(number, out var made) && made.Folder == folder)
            return made.Show;
        var frames = new List<byte[]>();
        try
        {
            foreach (string file in System.IO.Directory.EnumerateFiles(folder).Order(StringComparer.OrdinalIgnoreCase))
                if (s_pictureFiles.Contains(System.IO.Path.GetExtension(file), StringComparer.OrdinalIgnoreCase)
                    && KeyboardScreenRenderer.LoadPicture(file) is { } picture)
                    frames.Add(KeyboardScreenRenderer.RenderFitted(picture, KeyboardScreenKind.Overlay));
        }
        catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException)
        {
        }
        KeyboardScreenShow? show = frames.Count > 0 ? new KeyboardScreenShow(frames, OverlayPictureMs, 0, now) : null;
        _overlayShows[number] = (folder, show);
        return show;
    }

    #endregion

    #region Names

    /// <summary>The name a screen overlay goes by.</summary>
    internal static string OverlayName(int number) =>
        string.Format(CultureInfo.CurrentCulture, Strings.Instance.Dashboard_ScreenOverlay_Number_Format, number);

    internal static string ScreenName(KeyboardScreenInfo screen) =>
        screen.Kind == KeyboardScreenKind.Overlay ? OverlayName(screen.OverlayNumber) : screen.Name;

    internal static string ModeName(KeyboardScreenMode mode)
    {
        Strings s = Strings.Instance;
        return mode switch
        {
            KeyboardScreenMode.ProfileName => s.DreamcastScreen_Mode_ProfileName,
            KeyboardScreenMode.ProfileNumber => s.DreamcastScreen_Mode_ProfileNumber,
            KeyboardScreenMode.ProfilePicture => s.DreamcastScreen_Mode_ProfilePicture,
            KeyboardScreenMode.Clock => s.DreamcastScreen_Mode_Clock,
            KeyboardScreenMode.PlayTime => s.DreamcastScreen_Mode_PlayTime,
            KeyboardScreenMode.Picture => s.DreamcastScreen_Mode_Picture,
            KeyboardScreenMode.Stopwatch => s.KeyboardScreens_Mode_Stopwatch,
            KeyboardScreenMode.Lightbar => s.KeyboardScreens_Mode_Lightbar,
            _ => s.KeyboardScreens_Mode_Off,
        };
    }

    /// <summary>The host's status of a screen as one line for the dialog.</summary>
    internal string StatusLine(KeyboardScreenInfo screen)
    {
        Strings s = Strings.Instance;
        CultureInfo culture = CultureInfo.CurrentCulture;
        KeyboardScreenHost? host = Host;
        if (host == null)
            return string.Format(culture, s.KeyboardScreens_Status_Line_Format, s.KeyboardScreens_Status_Off);

        KeyboardScreenStatus status = screen.Kind switch
        {
            KeyboardScreenKind.Arx => host.ArxStatus,
            KeyboardScreenKind.Strike7 => host.Strike7Status,
            _ => host.StatusOf(screen.Id),
        };
        string detail = status.Detail ?? string.Empty;
        string text = status.Route switch
        {
            KeyboardScreenRoute.Direct => string.Format(culture, s.KeyboardScreens_Status_Direct_Format, detail),
            KeyboardScreenRoute.Lgs => host.SharedLeader(screen.Kind) is { } leader && leader.Id != screen.Id
                ? string.Format(culture, s.KeyboardScreens_LgsShared_Format, ScreenName(leader))
                : s.KeyboardScreens_Status_Lgs,
            KeyboardScreenRoute.G19Preparing => s.KeyboardScreens_Status_G19Preparing,
            KeyboardScreenRoute.G19OtherDriver => string.Format(culture, s.KeyboardScreens_Status_G19OtherDriver_Format, detail),
            KeyboardScreenRoute.G19ForeignDriver => string.Format(culture, s.KeyboardScreens_Status_G19ForeignDriver_Format, detail),
            KeyboardScreenRoute.NotOnArm64 => s.Common_NotAvailableOnArm64,
            KeyboardScreenRoute.ArxNoLibrary => s.KeyboardScreens_Status_ArxNoLibrary,
            KeyboardScreenRoute.ArxNotRunning => s.KeyboardScreens_Status_ArxNotRunning,
            KeyboardScreenRoute.ArxWaiting => s.KeyboardScreens_Status_ArxWaiting,
            KeyboardScreenRoute.ArxOnPhone => s.KeyboardScreens_Status_ArxOnPhone,
            KeyboardScreenRoute.Strike7NoLibrary => s.KeyboardScreens_Status_Strike7NoLibrary,
            KeyboardScreenRoute.Strike7Changed => s.KeyboardScreens_Status_Strike7Changed,
            KeyboardScreenRoute.Strike7NeedsRuntime => s.KeyboardScreens_Status_Strike7NeedsRuntime,
            KeyboardScreenRoute.Strike7LoadFailed => s.KeyboardScreens_Status_Strike7LoadFailed,
            KeyboardScreenRoute.Strike7NotRunning => s.KeyboardScreens_Status_Strike7NotRunning,
            KeyboardScreenRoute.Strike7Waiting => s.KeyboardScreens_Status_Strike7Waiting,
            KeyboardScreenRoute.Strike7Showing => s.KeyboardScreens_Status_Strike7Showing,
            _ => s.KeyboardScreens_Status_NotFound,
        };
        return string.Format(culture, s.KeyboardScreens_Status_Line_Format, text);
    }

    #endregion

    #region Strike 7 library download

    /// <summary>
    /// Where a downloaded Strike 7 library would be. No download source is known, so nothing is
    /// ever downloaded and this stays empty.
    /// </summary>
    internal static string DownloadedStrike7Library => string.Empty;

    /// <summary>
    /// The Strike 7 library download. No download source is known, so the operation reports that
    /// the download is not available, through <paramref name="run"/>, and nothing is installed or
    /// changed; the library is picked as a file instead.
    /// </summary>
    internal static Task DownloadStrike7Library(Func<Action, Task> run, Action install,
        SettingsViewModel settings, Action markDirty) =>
        run(() => throw new PlatformNotSupportedException(
            "No download source is known for the Strike 7 library; pick the library file instead."));

    #endregion
}
