using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PadForge.Common.Input.KeyboardScreens;
using PadForge.Common.Input.Telemetry;
using PadForge.Common.Input.Twitch;
using PadForge.Resources.Strings;
using PadForge.Services;

namespace PadForge.ViewModels;

/// <summary>
/// View model of the Dashboard page: the engine's state, the active slots, and the settings of
/// the services the dashboard switches on (motion server, game telemetry, overlays, web
/// controller, head tracking, remote link, Twitch chat).
/// </summary>
public partial class DashboardViewModel : ViewModelBase
{
    public DashboardViewModel()
    {
        Title = Strings.Instance.Dashboard_Title;
        ChatCommandRegistry.RegistryChanged += (_, _) => RefreshChatWords();
        RefreshChatWords();
    }

    protected override void OnCultureChanged()
    {
        Title = Strings.Instance.Dashboard_Title;
        foreach (ScreenOverlayItem overlay in ScreenOverlays)
            overlay.RefreshText();
    }

    // ----- Engine and slots -----

    /// <summary>The engine state as a key the page's styles pick on, e.g. "Running" or "Stopping".</summary>
    [ObservableProperty] private string _engineStateKey = string.Empty;

    /// <summary>The engine state as text.</summary>
    [ObservableProperty] private string _engineStatus = string.Empty;

    /// <summary>The created slots, in their groups' order.</summary>
    public ObservableCollection<int> ActiveSlots { get; } = new();

    /// <summary>Whether a slot is still free to add a controller to.</summary>
    [ObservableProperty] private bool _canAddController;

    /// <summary>The slot whose pad page is shown, or -1.</summary>
    [ObservableProperty] private int _selectedPadIndex = -1;

    [ObservableProperty] private bool _isHidHideInstalled;
    [ObservableProperty] private bool _isMidiAvailable;
    [ObservableProperty] private bool _isSteamVrInstalled;

    /// <summary>Takes the created slots, in order, and whether a slot is still free.</summary>
    public void RefreshActiveSlots(IEnumerable<int> active, bool anySlotFree)
    {
        ActiveSlots.Clear();
        foreach (int padIndex in active)
            ActiveSlots.Add(padIndex);
        CanAddController = anySlotFree;
    }

    /// <summary>Marks the slot whose pad page is shown; -1 for none.</summary>
    public void SetSelectedPad(int padIndex) => SelectedPadIndex = padIndex;

    // ----- Services (all saved) -----

    [ObservableProperty] private bool _autoReconnect;

    [ObservableProperty] private bool _enableDsuMotionServer;
    [ObservableProperty] private int _dsuMotionServerPort = 26760;

    [ObservableProperty] private bool _enableGameModServer;
    [ObservableProperty] private int _gameModServerPort;
    [ObservableProperty] private bool _gameModDsxStandIn;

    [ObservableProperty] private bool _enableGameTelemetry;
    [ObservableProperty] private string _gameTelemetryFormat = string.Empty;
    [ObservableProperty] private string _gameTelemetryCustomFormat = string.Empty;
    [ObservableProperty] private int _gameTelemetryPort = GameTelemetryRuntime.DefaultPort;
    [ObservableProperty] private int _gameTelemetryForwardPort;
    /// <summary>The speed, in km/h, a speed axis reaches its maximum at.</summary>
    [ObservableProperty] private int _gameTelemetryFullSpeed = GameTelemetryRuntime.DefaultFullSpeedKmh;

    /// <summary>The user's custom telemetry formats, as the formats dialog saves them; replaced whole.</summary>
    [ObservableProperty] private CustomTelemetryFormat[] _gameTelemetryFormats = [];

    // The telemetry settings go to the runtime the input loop reads as they change.
    partial void OnEnableGameTelemetryChanged(bool value) => GameTelemetryRuntime.Enabled = value;
    partial void OnGameTelemetryFormatChanged(string value) =>
        GameTelemetryRuntime.Format = Enum.TryParse(value, true, out GameTelemetryFormat format) && Enum.IsDefined(format)
            ? format : Common.Input.Telemetry.GameTelemetryFormat.Auto;
    partial void OnGameTelemetryCustomFormatChanged(string value) => GameTelemetryRuntime.CustomFormatName = value;
    partial void OnGameTelemetryPortChanged(int value) => GameTelemetryRuntime.Port = value;
    partial void OnGameTelemetryForwardPortChanged(int value) => GameTelemetryRuntime.ForwardPort = value;
    partial void OnGameTelemetryFullSpeedChanged(int value) => GameTelemetryRuntime.FullSpeedKmh = value;

    partial void OnGameTelemetryFormatsChanged(CustomTelemetryFormat[] value)
    {
        GameTelemetryRuntime.Formats = value;
        // The axes the runtime gave the variables are kept in the definitions, so they are saved.
        GameTelemetryRuntime.WriteAxes(value);
    }

    [ObservableProperty] private bool _enableMenuOverlay;
    [ObservableProperty] private bool _enableProfileOverlay;
    [ObservableProperty] private bool _enableShiftLayerFlyout;

    // ----- Screen overlays (saved) -----

    /// <summary>The screen overlays, in the order they were added; an edit to any of them is
    /// announced as a change of this list.</summary>
    public ObservableCollection<ScreenOverlayItem> ScreenOverlays { get; } = new();

    /// <summary>Raised when an overlay's Choose is clicked, for the window to pick what it shows.</summary>
    public event EventHandler<ScreenOverlayItem>? ChooseScreenOverlayContentRequested;

    /// <summary>The overlay with this number, or null.</summary>
    public ScreenOverlayItem? FindScreenOverlay(int number) => ScreenOverlays.FirstOrDefault(o => o.Number == number);

    /// <summary>Adds an overlay under the lowest number not in use; none past the last there can be.</summary>
    [RelayCommand]
    private void AddScreenOverlay()
    {
        for (int number = 1; number <= KeyboardScreenInfo.MaxOverlays; number++)
        {
            if (FindScreenOverlay(number) != null)
                continue;
            ScreenOverlays.Add(new ScreenOverlayItem(this, number));
            ScreenOverlaysCountChanged();
            return;
        }
    }

    internal void ScreenOverlayEdited() => OnPropertyChanged(nameof(ScreenOverlays));

    internal void RequestScreenOverlayChoose(ScreenOverlayItem item) => ChooseScreenOverlayContentRequested?.Invoke(this, item);

    /// <summary>Puts the overlay back where it starts: unplaced, so its window places itself.</summary>
    internal void RequestScreenOverlayResetPosition(ScreenOverlayItem item)
    {
        item.Left = new ScreenOverlayData().Left;
        item.Top = new ScreenOverlayData().Top;
    }

    internal void RemoveScreenOverlay(ScreenOverlayItem item)
    {
        if (ScreenOverlays.Remove(item))
            ScreenOverlaysCountChanged();
    }

    /// <summary>Replaces the overlays with the saved ones; a number out of range or seen before is skipped.</summary>
    public void LoadScreenOverlays(IEnumerable<ScreenOverlayData>? saved)
    {
        ScreenOverlays.Clear();
        foreach (ScreenOverlayData data in saved ?? [])
        {
            if (data == null || data.Number < 1 || data.Number > KeyboardScreenInfo.MaxOverlays || FindScreenOverlay(data.Number) != null)
                continue;
            var item = new ScreenOverlayItem(this, data.Number);
            item.Load(data);
            ScreenOverlays.Add(item);
        }
        ScreenOverlaysCountChanged();
    }

    /// <summary>The overlays' saved form.</summary>
    public ScreenOverlayData[] SaveScreenOverlays() => ScreenOverlays.Select(o => o.ToData()).ToArray();

    private void ScreenOverlaysCountChanged()
    {
        foreach (ScreenOverlayItem overlay in ScreenOverlays)
            overlay.RefreshOneOfSeveral();
        ScreenOverlayEdited();
    }

    [ObservableProperty] private bool _enableTouchpadOverlay;
    [ObservableProperty] private int _touchpadOverlayMonitor;
    private double _touchpadOverlayLeft;
    private double _touchpadOverlayTop;
    private double _touchpadOverlayWidth;
    private double _touchpadOverlayHeight;
    private double _touchpadOverlayOpacity = 1;

    public double TouchpadOverlayLeft { get => _touchpadOverlayLeft; set => SetProperty(ref _touchpadOverlayLeft, value); }
    public double TouchpadOverlayTop { get => _touchpadOverlayTop; set => SetProperty(ref _touchpadOverlayTop, value); }
    public double TouchpadOverlayWidth { get => _touchpadOverlayWidth; set => SetProperty(ref _touchpadOverlayWidth, value); }
    public double TouchpadOverlayHeight { get => _touchpadOverlayHeight; set => SetProperty(ref _touchpadOverlayHeight, value); }
    public double TouchpadOverlayOpacity { get => _touchpadOverlayOpacity; set => SetProperty(ref _touchpadOverlayOpacity, Math.Clamp(value, 0d, 1d)); }

    [ObservableProperty] private bool _enableWebController;
    [ObservableProperty] private int _webControllerPort;
    [ObservableProperty] private string _webControllerAccessCode = string.Empty;
    [ObservableProperty] private bool _enableWebControllerPlainHttp;
    [ObservableProperty] private int _webControllerPlainHttpPort;
    [ObservableProperty] private bool _webControllerPlainHttpLocalOnly = true;

    [ObservableProperty] private bool _enableRemoteLink;
    [ObservableProperty] private int _remoteLinkPort;

    [ObservableProperty] private bool _enableTwitchChat;
    [ObservableProperty] private string _twitchChatChannel = string.Empty;
    [ObservableProperty] private int _twitchChatClaimApprovalIndex;

    // The chat settings go to the chat runtime as they change.
    partial void OnEnableTwitchChatChanged(bool value) => TwitchChatRuntime.Enabled = value;
    partial void OnTwitchChatChannelChanged(string value) => TwitchChatRuntime.Channel = value;
    partial void OnTwitchChatClaimApprovalIndexChanged(int value) =>
        TwitchChatRuntime.ClaimApproval = Enum.IsDefined((TwitchClaimApproval)value) ? (TwitchClaimApproval)value : TwitchClaimApproval.Streamer;

    // ----- Twitch chat command words (the manager dialog) -----

    /// <summary>The chat command words and their buttons, as the registry holds them.</summary>
    public ObservableCollection<ChatCommandRegistry.CommandEntry> ChatWords { get; } = new();

    /// <summary>The word typed to be added.</summary>
    [ObservableProperty] private string _newChatWord = string.Empty;

    /// <summary>What the last add came to: why the word was refused, or that it was added.</summary>
    [ObservableProperty] private string _chatWordStatus = string.Empty;

    private void RefreshChatWords()
    {
        ChatWords.Clear();
        foreach (var entry in ChatCommandRegistry.Words)
            ChatWords.Add(entry);
    }

    /// <summary>Adds the typed word at the lowest free button, or says why it can't be.</summary>
    [RelayCommand]
    private void AddChatWord()
    {
        var s = Strings.Instance;
        string word = ChatCommandRegistry.Normalize(NewChatWord);
        var problem = ChatCommandRegistry.Check(word);
        if (problem != ChatCommandRegistry.WordProblem.None)
        {
            ChatWordStatus = problem switch
            {
                ChatCommandRegistry.WordProblem.TooLong => string.Format(s.TwitchChat_Problem_TooLong_Format, ChatCommandRegistry.MaxWordLength),
                ChatCommandRegistry.WordProblem.Characters => s.TwitchChat_Problem_Characters,
                ChatCommandRegistry.WordProblem.EndsInTime => s.TwitchChat_Problem_EndsInTime,
                ChatCommandRegistry.WordProblem.Reserved => s.TwitchChat_Problem_Reserved,
                _ => string.Empty,
            };
            return;
        }
        if (ChatCommandRegistry.ButtonFor(word) >= 0)
        {
            ChatWordStatus = string.Format(s.TwitchChat_Exists_Format, word);
            return;
        }
        if (ChatCommandRegistry.Add(word) < 0)
        {
            ChatWordStatus = string.Format(s.TwitchChat_Problem_Full_Format, ChatCommandRegistry.MaxWords);
            return;
        }
        ChatWordStatus = string.Format(s.TwitchChat_Added_Format, word);
        NewChatWord = string.Empty;
    }

    /// <summary>Removes a word; the button it held is freed.</summary>
    [RelayCommand]
    private void RemoveChatWord(string word) => ChatCommandRegistry.Remove(word);

    /// <summary>Puts back any of the sixteen usual words that are missing.</summary>
    [RelayCommand]
    private void RestoreChatWords() => ChatCommandRegistry.RestoreUsualWords();

    // ----- Head tracking -----

    [ObservableProperty] private bool _headTrackingEnabled;
    [ObservableProperty] private bool _headTrackingFreeTrack;
    [ObservableProperty] private bool _headTrackingOpenXr;
    [ObservableProperty] private string _selectedOpenXrRuntime = string.Empty;
    [ObservableProperty] private int _headTrackingUdpPort;
    private double _headTrackingRangeYaw;
    private double _headTrackingRangePitch;
    private double _headTrackingRangeRoll;
    private double _headTrackingRangeX;
    private double _headTrackingRangeY;
    private double _headTrackingRangeZ;
    private double _headTrackingRotationRange;
    private double _headTrackingTranslationRange;

    public double HeadTrackingRangeYaw { get => _headTrackingRangeYaw; set => SetProperty(ref _headTrackingRangeYaw, value); }
    public double HeadTrackingRangePitch { get => _headTrackingRangePitch; set => SetProperty(ref _headTrackingRangePitch, value); }
    public double HeadTrackingRangeRoll { get => _headTrackingRangeRoll; set => SetProperty(ref _headTrackingRangeRoll, value); }
    public double HeadTrackingRangeX { get => _headTrackingRangeX; set => SetProperty(ref _headTrackingRangeX, value); }
    public double HeadTrackingRangeY { get => _headTrackingRangeY; set => SetProperty(ref _headTrackingRangeY, value); }
    public double HeadTrackingRangeZ { get => _headTrackingRangeZ; set => SetProperty(ref _headTrackingRangeZ, value); }
    public double HeadTrackingRotationRange { get => _headTrackingRotationRange; set => SetProperty(ref _headTrackingRotationRange, value); }
    public double HeadTrackingTranslationRange { get => _headTrackingTranslationRange; set => SetProperty(ref _headTrackingTranslationRange, value); }

    // ----- Settings file -----

    /// <summary>Takes the loaded (or reset) app settings.</summary>
    internal void LoadFrom(AppSettingsData d)
    {
        AutoReconnect = d.AutoReconnect;
        EnableDsuMotionServer = d.EnableDsuMotionServer;
        DsuMotionServerPort = d.DsuMotionServerPort;
        EnableGameModServer = d.EnableGameModServer;
        GameModServerPort = d.GameModServerPort;
        GameModDsxStandIn = d.GameModDsxStandIn;
        // The formats first, so a custom format named below is in the runtime when telemetry starts.
        GameTelemetryFormats = (d.GameTelemetryFormats ?? []).Where(f => f != null).ToArray();
        GameTelemetryFormat = d.GameTelemetryFormat ?? string.Empty;
        GameTelemetryCustomFormat = d.GameTelemetryCustomFormat ?? string.Empty;
        GameTelemetryPort = d.GameTelemetryPort;
        GameTelemetryForwardPort = d.GameTelemetryForwardPort;
        GameTelemetryFullSpeed = d.GameTelemetryFullSpeed;
        EnableGameTelemetry = d.EnableGameTelemetry;
        EnableMenuOverlay = d.EnableMenuOverlay;
        EnableProfileOverlay = d.EnableProfileOverlay;
        EnableShiftLayerFlyout = d.EnableShiftLayerFlyout;
        LoadScreenOverlays(d.ScreenOverlays);
        EnableTouchpadOverlay = d.EnableTouchpadOverlay;
        TouchpadOverlayMonitor = d.TouchpadOverlayMonitor;
        TouchpadOverlayLeft = d.TouchpadOverlayLeft;
        TouchpadOverlayTop = d.TouchpadOverlayTop;
        TouchpadOverlayWidth = d.TouchpadOverlayWidth;
        TouchpadOverlayHeight = d.TouchpadOverlayHeight;
        TouchpadOverlayOpacity = d.TouchpadOverlayOpacity;
        EnableWebController = d.EnableWebController;
        WebControllerPort = d.WebControllerPort;
        WebControllerAccessCode = d.WebControllerAccessCode ?? string.Empty;
        EnableWebControllerPlainHttp = d.EnableWebControllerPlainHttp;
        WebControllerPlainHttpPort = d.WebControllerPlainHttpPort;
        WebControllerPlainHttpLocalOnly = d.WebControllerPlainHttpLocalOnly;
        EnableRemoteLink = d.EnableRemoteLink;
        RemoteLinkPort = d.RemoteLinkPort;
        TwitchChatChannel = d.TwitchChatChannel ?? string.Empty;
        TwitchChatClaimApprovalIndex = d.TwitchChatClaimApprovalIndex;
        EnableTwitchChat = d.EnableTwitchChat;
        HeadTrackingEnabled = d.HeadTrackingEnabled;
        HeadTrackingFreeTrack = d.HeadTrackingFreeTrack;
        HeadTrackingOpenXr = d.HeadTrackingOpenXr;
        SelectedOpenXrRuntime = d.SelectedOpenXrRuntime ?? string.Empty;
        HeadTrackingUdpPort = d.HeadTrackingUdpPort;
        HeadTrackingRangeYaw = d.HeadTrackingRangeYaw;
        HeadTrackingRangePitch = d.HeadTrackingRangePitch;
        HeadTrackingRangeRoll = d.HeadTrackingRangeRoll;
        HeadTrackingRangeX = d.HeadTrackingRangeX;
        HeadTrackingRangeY = d.HeadTrackingRangeY;
        HeadTrackingRangeZ = d.HeadTrackingRangeZ;
        HeadTrackingRotationRange = d.HeadTrackingRotationRange;
        HeadTrackingTranslationRange = d.HeadTrackingTranslationRange;
    }

    /// <summary>Writes the settings into the app settings about to be saved.</summary>
    internal void SaveTo(AppSettingsData d)
    {
        d.AutoReconnect = AutoReconnect;
        d.EnableDsuMotionServer = EnableDsuMotionServer;
        d.DsuMotionServerPort = DsuMotionServerPort;
        d.EnableGameModServer = EnableGameModServer;
        d.GameModServerPort = GameModServerPort;
        d.GameModDsxStandIn = GameModDsxStandIn;
        d.EnableGameTelemetry = EnableGameTelemetry;
        d.GameTelemetryFormat = GameTelemetryFormat;
        d.GameTelemetryCustomFormat = GameTelemetryCustomFormat;
        d.GameTelemetryPort = GameTelemetryPort;
        d.GameTelemetryForwardPort = GameTelemetryForwardPort;
        d.GameTelemetryFullSpeed = GameTelemetryFullSpeed;
        d.GameTelemetryFormats = GameTelemetryFormats;
        d.EnableMenuOverlay = EnableMenuOverlay;
        d.EnableProfileOverlay = EnableProfileOverlay;
        d.EnableShiftLayerFlyout = EnableShiftLayerFlyout;
        d.ScreenOverlays = SaveScreenOverlays();
        d.EnableTouchpadOverlay = EnableTouchpadOverlay;
        d.TouchpadOverlayMonitor = TouchpadOverlayMonitor;
        d.TouchpadOverlayLeft = TouchpadOverlayLeft;
        d.TouchpadOverlayTop = TouchpadOverlayTop;
        d.TouchpadOverlayWidth = TouchpadOverlayWidth;
        d.TouchpadOverlayHeight = TouchpadOverlayHeight;
        d.TouchpadOverlayOpacity = TouchpadOverlayOpacity;
        d.EnableWebController = EnableWebController;
        d.WebControllerPort = WebControllerPort;
        d.WebControllerAccessCode = WebControllerAccessCode;
        d.EnableWebControllerPlainHttp = EnableWebControllerPlainHttp;
        d.WebControllerPlainHttpPort = WebControllerPlainHttpPort;
        d.WebControllerPlainHttpLocalOnly = WebControllerPlainHttpLocalOnly;
        d.EnableRemoteLink = EnableRemoteLink;
        d.RemoteLinkPort = RemoteLinkPort;
        d.EnableTwitchChat = EnableTwitchChat;
        d.TwitchChatChannel = TwitchChatChannel;
        d.TwitchChatClaimApprovalIndex = TwitchChatClaimApprovalIndex;
        d.HeadTrackingEnabled = HeadTrackingEnabled;
        d.HeadTrackingFreeTrack = HeadTrackingFreeTrack;
        d.HeadTrackingOpenXr = HeadTrackingOpenXr;
        d.SelectedOpenXrRuntime = SelectedOpenXrRuntime;
        d.HeadTrackingUdpPort = HeadTrackingUdpPort;
        d.HeadTrackingRangeYaw = HeadTrackingRangeYaw;
        d.HeadTrackingRangePitch = HeadTrackingRangePitch;
        d.HeadTrackingRangeRoll = HeadTrackingRangeRoll;
        d.HeadTrackingRangeX = HeadTrackingRangeX;
        d.HeadTrackingRangeY = HeadTrackingRangeY;
        d.HeadTrackingRangeZ = HeadTrackingRangeZ;
        d.HeadTrackingRotationRange = HeadTrackingRotationRange;
        d.HeadTrackingTranslationRange = HeadTrackingTranslationRange;
    }
}
