using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Windows.System;
using Microsoft.Win32;
using PadForge.Common;
using PadForge.Common.Input;
using PadForge.Common.Input.Falcon;
using PadForge.Controls;
using PadForge.Engine;
using PadForge.Engine.Common.BlissBox;
using PadForge.Engine.Data;
using PadForge.Services;
using PadForge.ViewModels;
using PadForge.Views;
using PadForge.Views.Controls;
using Wpf.Ui.Controls;
using SW = System.Windows;
using SWCtrl = System.Windows.Controls;
using SWMedia = System.Windows.Media;
using WF = System.Windows.Forms;
using Strings = PadForge.Resources.Strings;

namespace PadForge;

/// <summary>
/// Main application window for PadForge.
/// </summary>
public partial class MainWindow : FluentWindow
{
    /// <summary>The Forced Dimension SDK download page, opened by the Install button while the runtime is missing.</summary>
    internal const string FalconSdkDownloadUrl = "https://www.forcedimension.com/software/sdk";
    #region Fields

    private readonly MainViewModel _viewModel;
    private InputService? _inputService;
    private DispatcherTimer? _sdlPumpTimer;
    private SettingsService? _settingsService;
    private RecorderService? _recorderService;
    private DeviceService? _deviceService;

    // Controller type picker popup (shared popup at window level).
    private Popup? _controllerTypePopup;
    private DateTime _popupClosedAt;
    private UIElement? _popupClosedAnchor;

    // Profile switcher popup (profile pill → choose / rename / delete / new profile).
    private Popup? _profileSwitcherPopup;
    private DateTime _profilePopupClosedAt;

    // Right-click capture state.
    private MappingItem? _pendingNegMapping;           // mapping awaiting negative right-click
    private string? _savedPosDescriptor;               // positive descriptor for preservation
    private string? _savedPosDeviceGuid;               // positive device GUID for preservation
    private string? _savedPosDeviceLabel;              // positive device label for preservation
    private MappingItem? _negChainCompletedMapping;      // mapping whose conversion path is complete

    // Kind recording capture state.
    private MappingItem? _kindRecordMapping;             // mapping being recorded, or null
    private KindRecStage _kindRecordStage;               // current recording phase

    // Tray icon.
    private WF.NotifyIcon? _notifyIcon;

    // Driver status polling.
    private DispatcherTimer? _driverStatusTimer;

    // Card drag-and-drop reorder state.
    private SW.Point _cardDragStartPoint;
    private Border? _cardDragSource;
    private CardDragAdorner? _dragAdorner;
    private InsertionLineAdorner? _insertionAdorner;
    private AdornerLayer? _dragAdornerLayer;

    // Update check controller.
    private UpdateController? _updateController;
    internal const int KeepDriverSeconds = 15;
    internal const int TouchpadSettleMs = 5000;

    // Shutdown state.
    private bool _shutdownComplete;
    private bool _shutdownStarted;
    private bool _exitRequested;
    #endregion

    #region Path Data

    // Xbox controller icon.
    private const string XboxSvgPath = "M16 5.425c-1.888-1.125-4.106-1.922-6.473-2.249l-0.092-0.010c-0.070-0.005-0.152-0.008-0.234-0.008-0.613 0-1.188 0.16-1.687 0.441l0.017-0.009c2.357-1.634 5.277-2.61 8.426-2.61 0.008 0 0.016 0 0.024 0h0.019c0.005 0 0.011 0 0.018 0 3.157 0 6.086 0.976 8.501 2.642l-0.050-0.033c-0.478-0.272-1.051-0.433-1.662-0.433-0.085 0-0.169 0.003-0.252 0.009l0.011-0.001c-2.459 0.336-4.677 1.13-6.648 2.297l0.082-0.045zM5.554 5.268c-0.041 0.014-0.077 0.032-0.11 0.054l0.002-0.001c-2.758 2.723-4.466 6.504-4.466 10.684 0 3.584 1.256 6.875 3.353 9.457l-0.022-0.028c-1.754-3.261 4.48-12.455 7.61-16.159-3.53-3.521-5.277-4.062-6.015-4.062-0.010-0-0.021-0.001-0.032-0.001-0.115 0-0.225 0.021-0.326 0.060l0.006-0.002zM20.083 9.275c3.129 3.706 9.367 12.908 7.605 16.161 2.075-2.554 3.332-5.845 3.332-9.43 0-4.181-1.709-7.962-4.467-10.684l-0.002-0.002c-0.029-0.021-0.063-0.039-0.1-0.052l-0.003-0.001c-0.1-0.036-0.216-0.056-0.336-0.056-0.005 0-0.011 0-0.016 0h0.001c-0.741-0-2.485 0.543-6.014 4.063zM6.114 27.306c2.627 2.306 6.093 3.714 9.888 3.714s7.261-1.407 9.905-3.728l-0.017 0.015c2.349-2.393-5.402-10.901-9.89-14.29-4.483 3.39-12.24 11.897-9.886 14.29z";
    // DS4 icon.
    private const string DS4SvgPath = "M3.262 24.248c-2.374-0.681-2.767-2.084-1.69-2.899 0.776-0.51 1.668-0.954 2.612-1.288l0.087-0.027 7.017-2.516v2.89l-5.030 1.839c-0.881 0.339-1.031 0.79-0.299 1.032 0.365 0.093 0.783 0.147 1.214 0.147 0.615 0 1.204-0.109 1.749-0.308l-0.035 0.011 2.422-0.882v2.592c-0.15 0.037-0.32 0.055-0.487 0.091-0.775 0.136-1.667 0.214-2.577 0.214-1.778 0-3.486-0.298-5.078-0.846l0.110 0.033zM18.049 24.544l7.868-2.843c0.893-0.322 1.032-0.781 0.307-1.022-0.363-0.089-0.779-0.14-1.208-0.14-0.622 0-1.22 0.108-1.774 0.305l0.037-0.011-5.255 1.874v-2.983l0.3-0.106c1.050-0.349 2.284-0.62 3.557-0.761l0.083-0.008c0.468-0.050 1.010-0.078 1.559-0.078 1.877 0 3.677 0.331 5.343 0.939l-0.108-0.035c2.309 0.751 2.549 1.839 1.969 2.589-0.559 0.557-1.235 0.998-1.988 1.282l-0.039 0.013-10.677 3.883v-2.869zM12.231 4.248v21.927l4.892 1.576v-18.39c0-0.862 0.38-1.438 0.992-1.238 0.795 0.225 0.95 1.017 0.95 1.881v7.342c3.050 1.491 5.451-0.003 5.451-3.939 0-4.045-1.407-5.842-5.546-7.282-1.785-0.648-4.040-1.294-6.347-1.805l-0.389-0.072z";
    // Switch Pro controller icon.
    private const string SwitchSvgPath = "M 21.661,0 C 20.071,0 18.746,0.02 18.726,0.046 C 18.699,0.066 18.679,7.248 18.679,16.007 C 18.679,30.458 18.686,31.922 18.785,31.962 C 18.964,32.028 24.106,32.001 24.742,31.935 C 27.432,31.63 29.804,29.994 31.096,27.562 C 31.261,27.251 31.48,26.727 31.592,26.403 C 32.01,25.157 31.997,25.488 31.997,15.968 C 31.997,8.368 31.983,7.235 31.891,6.751 C 31.235,3.3 28.604,0.696 25.146,0.099 C 24.682,0.02 23.966,0 21.661,0 L 21.661,0 M 13.635,0.006 C 13.077,0.004 12.342,0.005 11.371,0.007 C 8.218,0.013 7.27,0.033 6.853,0.106 C 3.666,0.676 1.102,3.035 0.293,6.135 C 0.002,7.255 -0.018,7.911 0.015,16.597 C 0.035,24.574 0.042,24.76 0.174,25.376 C 0.91,28.695 3.268,31.061 6.621,31.842 C 7.058,31.942 7.615,31.962 11.199,31.981 C 14.909,32.008 15.294,32.001 15.393,31.902 C 15.492,31.803 15.499,30.524 15.499,16.027 C 15.499,5.281 15.479,0.219 15.433,0.126 C 15.383,0.036 15.307,0.01 13.635,0.006 L 13.635,0.006 M 12.849,2.584 L 12.849,16.007 L 12.849,29.431 L 10.152,29.397 C 7.668,29.371 7.403,29.358 6.906,29.232 C 4.772,28.682 3.189,27.039 2.745,24.899 C 2.599,24.23 2.599,7.745 2.738,7.089 C 3.136,5.228 4.428,3.684 6.17,2.988 C 7.045,2.637 7.449,2.597 10.285,2.591 L 12.849,2.584 M 7.967,6.575 C 7.787,6.577 7.605,6.596 7.423,6.632 C 7.005,6.712 6.369,7.03 6.031,7.328 C 5.335,7.931 4.991,8.785 5.044,9.793 C 5.071,10.316 5.104,10.455 5.316,10.879 C 5.627,11.522 6.097,11.992 6.74,12.31 C 7.184,12.529 7.297,12.555 7.873,12.575 C 8.396,12.595 8.582,12.575 8.933,12.456 C 10.371,11.972 11.239,10.574 10.994,9.143 C 10.74,7.627 9.43,6.557 7.967,6.575 M 25.025,14.374 C 25.283,14.376 25.543,14.41 25.802,14.477 C 26.835,14.748 27.683,15.537 28.028,16.544 C 28.247,17.167 28.24,18.081 28.021,18.651 C 27.617,19.698 26.822,20.433 25.802,20.705 C 24.145,21.135 22.383,20.135 21.899,18.492 C 21.754,17.988 21.76,17.14 21.926,16.623 C 22.345,15.254 23.637,14.361 25.025,14.374 L 25.025,14.374";
    // Extended controller icon.
    private const string ExtendedSvgPath = "M11.915 15H13V9.874A4.002 4.002 0 0 1 14 2a4 4 0 0 1 1 7.874V15h2a3 3 0 0 1 3 3v4H4v-4a3 3 0 0 1 3-3h.085A1.5 1.5 0 0 1 8.5 14h2a1.5 1.5 0 0 1 1.415 1z";
    #endregion

    #region Window State

    // Sidebar navigation items.
    private NavigationViewItem? _navDashboard;
    private NavigationViewItem? _navProfiles;
    private NavigationViewItem? _navDevices;
    private const int ControllerInsertIndex = 3;
    private bool _rebuildingControllerSection;
    private Wpf.Ui.Controls.Button? _pendingSidebarDeleteBtn;

    // Pill glow adorners (selected and hovered).
    private CardAdorner? _selGlowAdorner;
    private AdornerLayer? _selGlowLayer;
    private PillGlowAdorner? _hoverGlowAdorner;
    private AdornerLayer? _hoverGlowLayer;
    private string? _glowSelectedControllerTag;

    // Card drag progress.
    private bool _isDraggingCard;
    private bool _isCardFading;
    private bool _rebuildPendingAfterFade;

    // Drag indices: source pad index into the full PadSettings collection, source visual card
    // position, target insert position; swap mode swaps the cards instead of inserting.
    private int _dragSourcePadIndex;
    private int _dragSourceVisualPos;
    private int _dragDropIndex;
    private bool _dragIsSwapMode;
    private Border? _dragSwapHighlight;
    private SWMedia.Brush? _dragSwapHighlightPriorBrush;

    private bool _isFullScreen;
    private nint _nativeTooltip;

    // Win32 messages and device notification constants.
    private const int WM_DEVICECHANGE = 0x0219;
    private const int DBT_DEVICEARRIVAL = 0x8000;
    private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
    private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
    private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
    private const int ENDSESSION_CLOSEAPP = 1;
    private const int WM_QUERYENDSESSION = 0x0011;

    // Title bar click debouncing.
    private const int TouchClickDebounceMs = 400;
    private long _lastFullScreenClickTick;
    private long _lastMaximizeClickTick;
    private SW.WindowState _preFullScreenState;

    private CancellationTokenSource? _workshopUpdateCts;
    private SW.Window? _trayMenuHost;
    private DispatcherTimer? _glowReattachTimer;
    private bool _isRestoring;
    private Task? _engineStopTask;
    private bool? _lastMidiAvailableForNav;
    private bool? _lastSteamVrInstalledForNav;
    private bool _steamVrPathsChecked;

    #endregion

    #region Native Methods

    [DllImport("user32.dll")]
    private static extern nint SendMessage(nint hWnd, int msg, nint wParam, nint lParam);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern nint CreateWindowEx(int exStyle, string className, string windowName, int style,
        int x, int y, int w, int h, nint parent, nint menu, nint instance, nint param);

    [DllImport("user32.dll")]
    private static extern int GetMessageTime();

    [DllImport("user32.dll")]
    private static extern bool GetCursorPos(out System.Drawing.Point lpPoint);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern nint RegisterDeviceNotification(nint recipient, nint notificationFilter, int flags);

    [DllImport("user32.dll")]
    private static extern bool UnregisterDeviceNotification(nint handle);

    [DllImport("user32.dll")]
    private static extern bool ScreenToClient(nint hWnd, ref System.Drawing.Point lpPoint);

    #endregion

    #region Services

    /// <summary>
    /// Runs a BlissBox action on the selected device's port. Nothing happens
    /// while the port is replaced or its session is busy.
    /// </summary>
    private async Task OnBlissBoxActionAsync(BlissBoxAction action)
    {
        var row = _viewModel.Devices.SelectedDevice;
        // Without a selected device row nothing runs.
        if (row == null) return;

        // The port as the runtime sees it right now: re-resolved per
        // action, never cached from an older roster snapshot.
        var port = BlissBoxRuntime.Find(FindUserDeviceForBlissBox(row.InstanceGuid));
        // A missing port, or one marked Replaced, takes no action of any kind. A successful player
        // change sets that flag.
        if (port == null || port.Replaced) return;

        var s = Strings.Strings.Instance;
        var culture = System.Globalization.CultureInfo.CurrentCulture;

        switch (action)
        {
            case BlissBoxAction.Player:
            {
                if (port.Session.Busy) break; // Unreachable with the command enabled; defensive.
                var player = BlissBoxPlayerDialog.Show(this, port.Session.Player, row.BlissBoxLine);
                // Zero and the port's current player both mean there is nothing to change, so no
                // job is queued.
                if (player == 0 || player == port.Session.Player) break;

                var screen = _inputService!.DreamcastScreen;
                if (port.Replaced || port.Session.Busy) break; // Replaced during the dialog.
                DreamcastScreenService.TryDecode(screen.Get(port.InstanceGuid)?.AdapterPicture, out var speedup);
                var job = new BlissBoxPlayerJob(player, speedup);
                // The job is queued before Wake so that the woken port finds it waiting.
                port.Session.Enqueue(job);
                port.Wake();
                // The await resumes on the UI thread, so the Replaced flag, the screen-data
                // removal and SetStatus below all run there.
                var result = await job.Completion;
                if (result.Ok)
                {
                    // The port is marked replaced and its screen data dropped.
                    port.Replaced = true;
                    // From here on every action on this port returns early at the Replaced check.
                    // Its per-port screen data is removed along with it.
                    screen.Remove(port.InstanceGuid);
                    _settingsService?.MarkDirty();
                    _viewModel.SetStatus(string.Format(culture, s.Status_BlissBoxPlayer_Format, player), false);
                }
                else
                {
                    _viewModel.SetStatus(JobErrorText(result), true);
                }

                break;
            }
            case BlissBoxAction.DreamcastScreen:
            {
                if (port.Session.Busy) break; // Unreachable with the command enabled; defensive.

                var screen = _inputService!.DreamcastScreen;
                var profileId = SettingsManager.ActiveProfileId;
                // A null or empty active profile id, or an id with no matching profile, falls back
                // to the default-profile picture in the settings.
                var profile = String.IsNullOrEmpty(profileId)
                    ? null
                    : SettingsManager.Profiles.Find(p => p.Id == profileId);
                var choice = DreamcastScreenDialog.Show(this, screen, port, screen.Get(port.InstanceGuid),
                    DreamcastScreenService.ActiveProfileName(),
                    profile != null ? profile.DreamcastPicture : _viewModel.Settings.DefaultProfileDreamcastPicture,
                    row.BlissBoxLine);
                // Null means the dialog was cancelled, and nothing is stored.
                if (choice == null) break;

                // The chosen picture goes back to the place it was read from: the active profile,
                // or the default-profile setting.
                if (profile != null)
                    profile.DreamcastPicture = choice.ProfilePicture;
                else
                    _viewModel.Settings.DefaultProfileDreamcastPicture = choice.ProfilePicture;
                // Mode and slideshow settings apply only to this port's screen data, not to the
                // profile.
                screen.Update(port.InstanceGuid, data =>
                {
                    data.Mode = choice.Mode;
                    data.SlideshowIntervalSeconds = choice.SlideshowIntervalSeconds;
                    data.SlideshowFiles = choice.SlideshowFiles;
                });
                _settingsService?.MarkDirty();
                _viewModel.SetStatus(string.Format(culture, s.Status_DreamcastScreen_Format,
                    DreamcastScreenDialog.ModeName(choice.Mode)), false);
                break;
            }
            case BlissBoxAction.PakBackup:
            {
                if (port.Session.Busy) break; // Unreachable with the command enabled; defensive.
                var dialog = new SaveFileDialog
                {
                    Filter = s.BlissBoxPak_FileFilter,
                    DefaultExt = ".mpk",
                    FileName = string.Format(culture, s.BlissBoxPak_DefaultFileName_Format, port.Session.Player),
                };
                if (dialog.ShowDialog(this) != true) break;
                if (port.Replaced || port.Session.Busy) break; // Replaced during the dialog.
                // Progress<double> captures the UI synchronization context when it is built here,
                // so every report updates the status line on the UI thread.
                var job = new BlissBoxPakBackupJob(new Progress<double>(p =>
                    _viewModel.SetStatus(string.Format(culture, s.Status_PakReading_Format, p), false)));
                port.Session.Enqueue(job);
                port.Wake();
                var result = await job.Completion;
                if (!result.Ok)
                {
                    _viewModel.SetStatus(JobErrorText(result), true);
                    break;
                }

                // The pak read has already finished at this point. A failed write is reported as
                // an error status, and the data read from the pak is not kept.
                try
                {
                    // WriteAllBytesAsync creates the file or overwrites an existing one.
                    await System.IO.File.WriteAllBytesAsync(dialog.FileName, result.Data);
                    _viewModel.SetStatus(string.Format(culture, s.Status_PakSaved_Format,
                        System.IO.Path.GetFileName(dialog.FileName)), false);
                }
                catch (Exception ex)
                {
                    // Any exception from the write is reported with its message, not only I/O
                    // ones.
                    _viewModel.SetStatus(string.Format(culture, s.Status_PakFileFailed_Format, ex.Message), true);
                }

                break;
            }
            case BlissBoxAction.PakRestore:
            {
                if (port.Session.Busy) break; // Unreachable with the command enabled; defensive.
                var dialog = new OpenFileDialog { Filter = s.BlissBoxPak_FileFilter };
                if (dialog.ShowDialog(this) != true) break;
                byte[] image;
                try
                {
                    // The whole file is read before its size is checked.
                    image = await System.IO.File.ReadAllBytesAsync(dialog.FileName);
                }
                catch (Exception ex)
                {
                    _viewModel.SetStatus(string.Format(culture, s.Status_PakFileFailed_Format, ex.Message), true);
                    break;
                }

                // Only an image of exactly 32768 bytes is accepted. A 32767- or 65536-byte file is
                // refused here, before the confirmation, and its actual length goes into the
                // status.
                if (image.Length != 32768)
                {
                    _viewModel.SetStatus(string.Format(culture, s.Status_PakWrongSize_Format, image.Length), true);
                    break;
                }

                // Every restore is confirmed: the whole pak is replaced.
                if (!ConfirmDialog.Show(this, s.BlissBoxPak_RestoreTitle,
                        string.Format(culture, s.BlissBoxPak_RestoreMessage_Format, port.Session.Player),
                        s.BlissBoxPak_RestoreAction,
                        System.IO.Path.GetFileName(dialog.FileName)))
                    break;
                // The image was read before the confirmation, so the file is written as it was at
                // that read.
                if (port.Replaced || port.Session.Busy) break; // Replaced during the dialog.
                var job = new BlissBoxPakRestoreJob(image, new Progress<double>(p =>
                    _viewModel.SetStatus(string.Format(culture, s.Status_PakWriting_Format, p), false)));
                port.Session.Enqueue(job);
                port.Wake();
                var result = await job.Completion;
                if (result.Ok)
                {
                    _viewModel.SetStatus(string.Format(culture, s.Status_PakRestored_Format,
                        System.IO.Path.GetFileName(dialog.FileName)), false);
                }
                else
                {
                    _viewModel.SetStatus(JobErrorText(result), true);
                }

                break;
            }
            // This case queues no job, so it has no Busy check. The value is read from the row
            // when the action runs.
            case BlissBoxAction.NativeArrows:
                // Screen data only: no job.
                var native = row.BlissBoxNativeArrows;
                _inputService!.DreamcastScreen.Update(port.InstanceGuid, data =>
                    data.NativeDirectional = native);
                _settingsService?.MarkDirty();
                break;
        }
    }

    /// <summary>
    /// The port's configuration record, found by its instance GUID.
    /// </summary>
    private static UserDevice? FindUserDeviceForBlissBox(Guid instanceGuid)
    {
        var devices = SettingsManager.UserDevices;
        if (devices == null) return null;
        // The list is enumerated under its SyncRoot lock. A null list or null entries give no
        // match, and the first matching GUID wins.
        lock (devices.SyncRoot)
        {
            foreach (var device in devices.Items)
                if (device != null && device.InstanceGuid == instanceGuid)
                    return device;
            return null;
        }
    }

    /// <summary>
    /// BlissBox jobs fail with a status line, never a dialog.
    /// </summary>
    internal static string JobErrorText(BlissBoxJobResult result)
    {
        var s = Strings.Strings.Instance;
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // Only BadBlock and TooManyErrors put the block number into the text. Any error value not
        // listed here maps to the no-reply text.
        return result.Error switch
        {
            BlissBoxJobError.SessionClosed => s.BlissBoxJob_Closed,
            BlissBoxJobError.WrongController => s.BlissBoxJob_WrongController,
            BlissBoxJobError.NoPak => s.BlissBoxJob_NoPak,
            BlissBoxJobError.RumblePak => s.BlissBoxJob_RumblePak,
            BlissBoxJobError.BadBlock => string.Format(culture, s.BlissBoxJob_BadBlock_Format, result.Block),
            BlissBoxJobError.TooManyErrors => string.Format(culture, s.BlissBoxJob_TooManyErrors_Format, result.Block),
            BlissBoxJobError.OldFirmware => s.BlissBoxJob_OldFirmware,
            BlissBoxJobError.PlayerUnchanged => s.BlissBoxJob_PlayerUnchanged,
            _ => s.BlissBoxJob_NoReply,
        };
    }

    // Wires the Falcon settings commands and the Devices-page calibration button.
    private void WireFalcon()
    {
        var settings = _viewModel.Settings;
        settings.PickFalconLibraryRequested += (_, _) =>
        {
            var dialog = new OpenFileDialog { Filter = Strings.Strings.Instance.Falcon_LibraryFilter };
            if (dialog.ShowDialog(this) != true) return;
            // The path is stored in the form MakeStoredPath gives, not as the raw dialog path.
            // Marking the settings dirty makes sure the choice is saved.
            settings.FalconLibraryPath = IconPackageManager.MakeStoredPath(dialog.FileName);
            _settingsService!.MarkDirty();
            _viewModel.SetStatus(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                Strings.Strings.Instance.Status_FalconLibraryPicked_Format,
                System.IO.Path.GetFileName(dialog.FileName)), false);
        };
        settings.InstallFalconDriverRequested += async (_, _) =>
        {
            // The package is read at click time, before the install starts.
            string package = FalconRuntime.Status.DriverPackage;
            await RunDriverOperationAsync(
                Strings.Strings.Instance.Status_InstallingFalconDriver,
                () => DriverInstaller.InstallFalconDriver(package),
                () => { });
        };
        settings.OpenFalconDownloadRequested += (_, _) =>
        {
            try
            {
                ShellLaunch.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = FalconSdkDownloadUrl,
                    UseShellExecute = true,
                });
            }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
            {
                _viewModel.SetStatus(ex.Message, false);
            }
        };
        _viewModel.Devices.FalconCalibrateRequested += (_, _) =>
        {
            // With no selected device the request is ignored.
            if (_viewModel.Devices.SelectedDevice is { } row)
                CalibrateFalcon(row);
        };
    }

    // Starts a calibration pass on the attached Falcon behind the card.
    private void CalibrateFalcon(DeviceRowViewModel row)
    {
        var s = Strings.Strings.Instance;
        var guid = row.InstanceGuid;
        if (guid == Guid.Empty)
            return;                      // No device behind the card: nothing measurable.
        var falcon = _inputService?.FindFalcon(guid);
        if (falcon == null || !falcon.IsAttached)
        {
            row.FalconCalibrationStatus = s.Falcon_Calibrate_NotOpen;
            return;
        }
        // The result callback can arrive off the UI thread, so it is posted to the dispatcher.
        // When BeginCalibration returns false, no pass starts and the row's status is left as it
        // was.
        if (!falcon.BeginCalibration(result => Dispatcher.BeginInvoke(new Action(
                () => FalconCalibrated(row, guid, falcon, result)))))
        {
            return;
        }
        // Running is set only after BeginCalibration accepts. The result callback is queued with
        // BeginInvoke, so even an immediate result runs after this line and Running never
        // overwrites it.
        row.FalconCalibrationStatus = s.Falcon_Calibrate_Running;
    }

    // Reports the calibration result and persists any measured reach on the UserDevice.
    private void FalconCalibrated(DeviceRowViewModel row, Guid guid, FalconDevice falcon,
        FalconCalibration result)
    {
        var s = Strings.Strings.Instance;
        // Example: if X and Y are measured but Z is not, any is true and full is false. The reach
        // is then saved and the partial message is shown.
        bool any = result.MeasuredX || result.MeasuredY || result.MeasuredZ;
        bool full = result.MeasuredX && result.MeasuredY && result.MeasuredZ;
        string message = InputService.FalconReachLine(result.Reach);
        // Reach is saved whenever at least one axis was measured, including a partial pass. If no
        // axis was measured, the stored calibration stays unchanged.
        if (any)
        {
            var config = SettingsManager.FindDeviceByInstanceGuid(guid);
            // With no matching config the result is still shown, but nothing is persisted.
            if (config != null)
            {
                config.FalconCalibration = FalconDevice.FormatReach(result.Reach);
                _settingsService!.MarkDirty();
            }
        }
        // Done needs all three axes and Partial at least one. With none measured, the TooSmall
        // text shows while the device is still attached, and the Closed text otherwise.
        row.FalconCalibrationStatus = full
            ? string.Format(System.Globalization.CultureInfo.CurrentCulture, s.Falcon_Calibrate_Done_Format, message)
            : any
                ? string.Format(System.Globalization.CultureInfo.CurrentCulture, s.Falcon_Calibrate_Partial_Format, message)
                : falcon.IsAttached ? s.Falcon_Calibrate_TooSmall : s.Falcon_Calibrate_Closed;
    }

    // Screen-library commands: keyboard screens, overlay screen picking and the Strike 7 library.
    private void WireKeyboardScreens()
    {
        _viewModel.Devices.KeyboardScreenRequested += (_, _) =>
        {
            var result = KeyboardMapDialog.Show(this);
            // Testing Committed == true also covers a null result, so a closed dialog does
            // nothing.
            if (result?.Committed == true)
                _viewModel.Hid.NavigateScreenExtractorCommand.Execute(result.RootPath);
        };
        _viewModel.Dashboard.ChooseScreenOverlayContentRequested += (_, item) =>
        {
            var result = KeyboardMapDialog.ShowOverlayScreenPicker(
                this, item.OverlayScreenFolder, Strings.Strings.Instance.Dashboard_ChooseScreen_DialogTitle);
            if (result?.Committed == true)
                item.SetOverlayScreenAfterPick(result.RootPath);
        };
        _viewModel.Settings.DownloadStrike7LibraryRequested += async (_, _) =>
        {
            var path = Strings.Strings.Instance.Strike7Library_GitHub;
            try
            {
                ShellLaunch.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = path,
                    UseShellExecute = true,
                });
            }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
            {
                _viewModel.SetStatus(ex.Message, false);
            }
        };
        _viewModel.Settings.PickStrike7LibraryRequested += (_, _) =>
        {
            // The picker opens at the saved library folder when it still resolves.
            var settings = SettingsManager.Settings;
            // When the saved root does not resolve, the picker starts at ResolvedFolder().
            if (!SettingsManager.TryResolveStrike7Display(
                    settings.KeyboardMapRoot, out _, out var root, out var libraryDir, out var dll, out _))
                root = ResolvedFolder();
            var dialog = new PadForge.Views.OpenFolderDialog
            {
                Title = Strings.Strings.Instance.Keyboard_DialogTitle,
                InitialDirectory = root,
            };
            // The start folder is chosen in this order. With a library folder: the last-used
            // library file's resolved location when no DLL was found, otherwise the library
            // folder's parent. With only a DLL: the DLL's folder. Otherwise: root.
            if (libraryDir != null)
            {
                dialog.InitialDirectory = dll == null && SettingsManager.TryResolveKeyboardMap(
                    settings.KeyboardMapLastUse, ListFilter.Strike7LibraryFile, out var last, out _)
                    ? last
                    : System.IO.Path.GetDirectoryName(libraryDir);
            }
            else if (dll != null)
                dialog.InitialDirectory = System.IO.Path.GetDirectoryName(dll);
            if (dialog.ShowDialog(this) != true) return;
            var picked = dialog.FolderName;
            // A confirmed dialog with an empty folder name changes nothing.
            if (string.IsNullOrEmpty(picked)) return;
            // A folder with no library leaves the saved root unchanged and reports this as a plain
            // status.
            if (SettingsManager.FindStrike7Library(picked, out _, out _, out _) == null)
            {
                var s = Strings.Strings.Instance;
                _viewModel.SetStatus(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                    s.Status_Strike7Folder_NoDll_Format, picked), false);
                return;
            }
            // The root is saved only after the library check, in stored-path form, and the
            // settings are then marked dirty.
            settings.KeyboardMapRoot = SettingsManager.MakeKeyboardMapStoredPath(picked);
            _settingsService!.MarkDirty();
            SettingsManager.DeviceProfileChanged?.Invoke(null, EventArgs.Empty); // Refresh the resolved-folders line.
            _viewModel.Settings.SetColorKeyboardStatusToStrike7();
            _inputService?.KeyboardScreens.Strike7LibraryPicked();
            // Last-use is resolved again after the root changes, and only a path that resolves is
            // passed on.
            if (SettingsManager.TryResolveKeyboardMap(
                    SettingsManager.Settings.KeyboardMapLastUse, ListFilter.Strike7LibraryFile, out var lastUse, out _))
                _viewModel.OnKeyboardMapLastUseChanged(lastUse);
        };
        _viewModel.Settings.InstallVc2008RuntimeRequested += async (_, _) =>
        {
            // The package is captured at click time, before the install awaits.
            var package = InputService.Strike7RuntimePackage;
            await RunDriverOperationAsync(
                Strings.Strings.Instance.Status_InstallingStrike7Runtime,
                () => DriverInstaller.InstallStrike7Runtime(package),
                () => { });
        };
    }
    #endregion
}
