/*
 * Holds one screen overlay's settings as bindable properties, together with its live running state
 * for display. Each persisted setting is set through a setter that clamps or bounds the value
 * where needed and calls the owner's ScreenOverlayEdited only when the stored value actually
 * changes. IsRunning and Blank together feed the computed Status text but do not notify the owner.
 * ToData and Load convert to and from ScreenOverlayData, and Load goes through the same setters.
 * Each command is created on first access and hands the item back to the owner for choose,
 * reset-position and remove.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.Input;
using PadForge.Resources.Strings;
using PadForge.Services;
using static PadForge.Services.KeyboardScreenService;

namespace PadForge.ViewModels;

/// <summary>
/// A keyboard screen overlay (a copy of a screen tile shown across the desktop) and its persisted
/// settings.
/// </summary>
public sealed class ScreenOverlayItem : FiniteObservableObject
{
    public const double DefaultOpacity = 0.8;
    public const double DefaultWidth = 320d;
    public const double DefaultHeight = 240d;
    public const double MinWidth = 80d;
    public const double MinHeight = 60d;

    private readonly DashboardViewModel _owner;

    private bool _enabled;
    private double _opacity = DefaultOpacity;
    private int _monitor;
    private double _left = -100000d;
    private double _top = -100000d;
    private double _width = DefaultWidth;
    private double _height = DefaultHeight;
    private bool _isRunning;
    private Blank _blank;
    private string _screenFolder = string.Empty;
    private RelayCommand? _resetEnabledCommand;
    private RelayCommand? _resetOpacityCommand;
    private RelayCommand? _resetPositionCommand;
    private RelayCommand? _chooseCommand;
    private RelayCommand? _removeCommand;

    /// <summary>
    /// The owner is kept to report edits, to read the overlay count for OneOfSeveral and to receive
    /// command requests; Number is fixed here and never reassigned.
    /// </summary>
    internal ScreenOverlayItem(DashboardViewModel owner, int number)
    {
        _owner = owner;

        Number = number;
    }

    /// <summary>
    /// Stable identity. Menu item ids derive from this rather than the item's position, so removing
    /// an overlay leaves the others' ids intact.
    /// </summary>
    public int Number { get; }

    /// <summary>
    /// OverlayName comes from the static import of KeyboardScreenService.
    /// </summary>
    public string Title => OverlayName(Number);

    /// <summary>True once there is more than one overlay.</summary>
    public bool OneOfSeveral => _owner.ScreenOverlays.Count > 1;

    public bool Enabled
    {
        get => _enabled;
        set
        {
            // SetProperty returns false when the value is unchanged, so setting the same value
            // twice reports only one edit.
            if (SetProperty(ref _enabled, value))
            {
                _owner.ScreenOverlayEdited();
            }
        }
    }

    public double Opacity
    {
        get => _opacity;
        set
        {
            // The value is clamped before the comparison, so 1.5 is stored as 1.0, and if the
            // stored value is already 1.0 no notification is raised.
            if (SetProperty(ref _opacity, Math.Clamp(value, 0d, 1d)))
            {
                // OpacityPercent has no field of its own, so its change notice is raised here.
                OnPropertyChanged(nameof(OpacityPercent));
                _owner.ScreenOverlayEdited();
            }
        }
    }

    public int OpacityPercent
    {
        // For example, 0.8 reads as 80 and 0.456 rounds to 46.
        get => (int)Math.Round(_opacity * 100d);
        // Setting 150 gives 1.5, which the Opacity setter clamps to 1.0, so the percentage then
        // reads 100.
        set => Opacity = value / 100d;
    }

    public int Monitor
    {
        get => _monitor;
        set
        {
            if (SetProperty(ref _monitor, value))
            {
                _owner.ScreenOverlayEdited();
            }
        }
    }

    public double Left
    {
        get => _left;
        set
        {
            if (SetProperty(ref _left, value))
            {
                _owner.ScreenOverlayEdited();
            }
        }
    }

    public double Top
    {
        get => _top;
        set
        {
            if (SetProperty(ref _top, value))
            {
                _owner.ScreenOverlayEdited();
            }
        }
    }

    public double Width
    {
        get => _width;
        set
        {
            // Values below the minimum are raised to it, for example 50 is stored as 80.
            if (SetProperty(ref _width, Math.Max(MinWidth, value)))
            {
                _owner.ScreenOverlayEdited();
            }
        }
    }

    public double Height
    {
        get => _height;
        set
        {
            if (SetProperty(ref _height, Math.Max(MinHeight, value)))
            {
                _owner.ScreenOverlayEdited();
            }
        }
    }

    /// <summary>The screen-library folder the overlay shows, as picked; empty when none was picked.</summary>
    public string OverlayScreenFolder => _screenFolder;

    /// <summary>Takes the folder the screen picker returned as the overlay's content.</summary>
    public void SetOverlayScreenAfterPick(string? folder)
    {
        // The property name is passed explicitly because the caller's name would otherwise be
        // SetOverlayScreenAfterPick; a null folder is stored as empty.
        if (SetProperty(ref _screenFolder, folder ?? string.Empty, nameof(OverlayScreenFolder)))
        {
            _owner.ScreenOverlayEdited();
        }
    }

    /// <summary>Drives the <see cref="Status"/> column.</summary>
    public bool IsRunning
    {
        get => _isRunning;
        set
        {
            // Running state is not part of ToData, so only Status is refreshed and the owner is
            // not told of an edit.
            if (SetProperty(ref _isRunning, value))
            {
                OnPropertyChanged(nameof(Status));
            }
        }
    }

    /// <summary>Set alongside <see cref="IsRunning"/>; drives the <see cref="Status"/> column.</summary>
    internal Blank Blank
    {
        get => _blank;
        set
        {
            // Only Status is raised on a change, because Blank has no binding of its own.
            if (_blank == value)
            {
                return;
            }

            _blank = value;
            OnPropertyChanged(nameof(Status));
        }
    }

    /// <summary>
    /// "Stopped" when not running; otherwise "Running", with a note when there is no lightbar or
    /// no picture to draw.
    /// </summary>
    public string Status
    {
        get
        {
            Strings strings = Strings.Instance;
            if (!_isRunning)
            {
                return strings.Common_Stopped;
            }

            // Any Blank value other than the two notes shows plain Running.
            return _blank switch
            {
                Blank.NoLightbar => string.Format(CultureInfo.CurrentCulture, strings.KeyboardScreens_Status_NoLightbar_Format, strings.Common_Running),
                Blank.NoPicture => string.Format(CultureInfo.CurrentCulture, strings.KeyboardScreens_Status_NoPicture_Format, strings.Common_Running),
                _ => strings.Common_Running,
            };
        }
    }

    public string EnableId => "ScreenOverlay_Enable_" + Number.ToString();
    public string OpacityId => "ScreenOverlay_Opacity_" + Number.ToString();
    public string ChooseId => "ScreenOverlay_Choose_" + Number.ToString();
    public string ResetPositionId => "ScreenOverlay_ResetPosition_" + Number.ToString();
    public string RemoveId => "ScreenOverlay_Remove_" + Number.ToString();

    /// <summary>
    /// Each command is built once and cached; resetting goes through the property setter, so the
    /// owner still hears of the change.
    /// </summary>
    public RelayCommand ResetEnabledCommand => _resetEnabledCommand ??= new RelayCommand(() => Enabled = false);

    public RelayCommand ResetOpacityCommand => _resetOpacityCommand ??= new RelayCommand(() => Opacity = DefaultOpacity);

    public RelayCommand ResetPositionCommand => _resetPositionCommand ??= new RelayCommand(() => _owner.RequestScreenOverlayResetPosition(this));

    public RelayCommand ChooseCommand => _chooseCommand ??= new RelayCommand(() => _owner.RequestScreenOverlayChoose(this));

    public RelayCommand RemoveCommand => _removeCommand ??= new RelayCommand(() => _owner.RemoveScreenOverlay(this));

    /// <summary>
    /// Number, the settings and the folder are copied; IsRunning and Blank are not saved.
    /// </summary>
    internal ScreenOverlayData ToData() => new()
    {
        Number = Number,
        Enabled = _enabled,
        Opacity = _opacity,
        Monitor = _monitor,
        Left = _left,
        Top = _top,
        Width = _width,
        Height = _height,
        ScreenFolder = _screenFolder,
    };

    /// <summary>
    /// Number is not loaded because it is fixed at construction; each setter may report an edit
    /// separately.
    /// </summary>
    internal void Load(ScreenOverlayData data)
    {
        Enabled = data.Enabled;
        Opacity = data.Opacity;
        Monitor = data.Monitor;
        Left = data.Left;
        Top = data.Top;
        // A saved width of 0 or less falls back to 320, while a positive width below 80 is raised
        // to 80 by the setter.
        Width = data.Width > 0 ? data.Width : DefaultWidth;
        Height = data.Height > 0 ? data.Height : DefaultHeight;
        SetOverlayScreenAfterPick(data.ScreenFolder);
    }

    internal void RefreshText()
    {
        // Both texts are computed from Strings.Instance, so raising them makes bindings reread the
        // current strings.
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(Status));
    }

    /// <summary>
    /// OneOfSeveral is read from the owner's collection and raises no notice when that collection
    /// changes; this call tells bindings to reread it.
    /// </summary>
    internal void RefreshOneOfSeveral() => OnPropertyChanged(nameof(OneOfSeveral));
}
