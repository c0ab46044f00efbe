/*
 * Edits how one screen is driven (mode, picture, pan, zoom, lightbar slot and profile picture) and
 * shows a live preview of the result. The settings live in private fields, and every control
 * handler updates them and then calls Refresh. Refresh shows or hides the matching rows, clamps
 * the pan to the picture's limits, builds a KeyboardScreenData and renders it through the service.
 * Overlay screens get a scaled overlay preview plus zoom and slot controls, while other kinds get
 * a bitmap sized from their format. Show runs the dialog modally and returns a Result built from
 * the fields only after Save was pressed.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using PadForge.Common;
using PadForge.Common.Input.KeyboardScreens;
using PadForge.Services;

namespace PadForge.Views;

/// <summary>
/// Configures what a keyboard screen, or a controller's own screen as an overlay, shows,
/// with a live preview of the result.
/// </summary>
public partial class KeyboardScreenDialog : Wpf.Ui.Controls.FluentWindow
{
    private readonly KeyboardScreenService _service;
    private readonly KeyboardScreenInfo _screen;
    private readonly KeyboardScreenKind _kind;
    private readonly bool _overlay;

    /// <summary>The overlay's output size; 320 by 240 when none was given.</summary>
    private readonly Size _overlaySize;

    /// <summary>
    /// Zoom in percent. ReadBoxes keeps a typed value within 100 to 2000, and 100 is the reset
    /// value, at which an overlay picture cannot be panned.
    /// </summary>
    private int _zoom;

    /// <summary>
    /// Stored as the slot box's index minus one, so index 0 gives -1 and the constructor selects
    /// index _lightbarSlot + 1.
    /// </summary>
    private int _lightbarSlot;

    /// <summary>The shown profile's name.</summary>
    private readonly string _profileName;

    /// <summary>The Profile Picture this work would use right now.</summary>
    private string? _profilePicture;

    private KeyboardScreenMode _mode;
    private string? _picture;
    private int _panX;
    private int _panY;
    /// <summary>
    /// Set only by SaveButton_Click; closing the window any other way leaves it false, so Show
    /// returns null.
    /// </summary>
    private bool _saved;

    /// <summary>
    /// Changing the selection raises ModeBox_SelectionChanged, which stores the mode and refreshes,
    /// so no explicit Refresh is needed here.
    /// </summary>
    private void ResetMode_Click(object sender, RoutedEventArgs e) => ModeBox.SelectedIndex = 8;

    /// <summary>
    /// The pan is reset along with the picture because its limits depend on the picture's size.
    /// </summary>
    private void ResetPicture_Click(object sender, RoutedEventArgs e)
    {
        _picture = null;
        _panX = _panY = 0;
        Refresh();
    }

    private void ResetPan_Click(object sender, RoutedEventArgs e)
    {
        _panX = _panY = 0;
        Refresh();
    }

    /// <summary>
    /// Index 0 maps back to slot -1 through LightbarSlotBox_SelectionChanged.
    /// </summary>
    private void ResetLightbarSlot_Click(object sender, RoutedEventArgs e) => LightbarSlotBox.SelectedIndex = 0;

    /// <summary>
    /// The pan is zeroed because at 100% an overlay picture has no pan row and its limits shrink.
    /// </summary>
    private void ResetZoom_Click(object sender, RoutedEventArgs e)
    {
        _zoom = 100;
        _panX = _panY = 0;
        Refresh();
    }

    private KeyboardScreenDialog(KeyboardScreenService service, KeyboardScreenInfo screen,
        KeyboardScreenData? current, string profileName, string? profilePicture, string? detail,
        Size? overlaySize)
    {
        InitializeComponent();

        // DragMove throws when the left button is no longer pressed; that exception is swallowed
        // so a click never crashes the dialog.
        MouseLeftButtonDown += (_, _) => { try { DragMove(); } catch { } };

        _service = service;
        _screen = screen;
        _kind = screen.Kind;

        _profileName = profileName ?? string.Empty;
        // With no saved settings the defaults are Lightbar mode, no picture, zero pan, 100% zoom
        // and slot -1.
        _mode = current?.Mode ?? KeyboardScreenMode.Lightbar;
        _picture = current?.Picture;
        _panX = current?.PanX ?? 0;
        _panY = current?.PanY ?? 0;
        _zoom = current?.Zoom ?? 100;
        _lightbarSlot = current?.LightbarSlot ?? -1;
        _profilePicture = profilePicture;

        var s = PadForge.Resources.Strings.Strings.Instance;
        var culture = CultureInfo.CurrentCulture;
        Title = KeyboardScreenService.ScreenName(screen);
        TitleText.Text = Title;
        DetailText.Text = detail ?? string.Empty;
        DetailText.Visibility = string.IsNullOrEmpty(detail) ? Visibility.Collapsed : Visibility.Visible;

        var pictureLabel = string.Format(culture, s.DreamcastScreen_ChooseProfilePicture_Format, _profileName);
        // A TextBlock is used as the content so a long profile name is trimmed with an ellipsis,
        // and the tooltip keeps the full text.
        ChooseProfilePictureButton.Content = new TextBlock { Text = pictureLabel, TextTrimming = TextTrimming.CharacterEllipsis };
        ChooseProfilePictureButton.ToolTip = pictureLabel;

        _overlay = _kind == KeyboardScreenKind.Overlay;
        if (_overlay)
        {
            var size = _overlaySize = overlaySize ?? new Size(320, 240);
            // Fits the output size into a 480 by 270 area while keeping its aspect ratio: for 320
            // by 240, min(1.5, 1.125) = 1.125, giving a 360 by 270 preview.
            var scale = Math.Min(480.0 / size.Width, 270.0 / size.Height);
            OverlayPreview.Width = size.Width * scale;
            OverlayPreview.Height = size.Height * scale;
            OverlayPreview.Visibility = Visibility.Visible;
            PreviewImage.Visibility = Visibility.Collapsed;

            // -1 is "Lowest"; anything else is a real slot, 1 to 16.
            LightbarSlotBox.Items.Add(new ComboBoxItem { Content = s.KeyboardScreen_LightbarSlot_Lowest });
            for (var slot = 1; slot <= 16; slot++)
                LightbarSlotBox.Items.Add(new ComboBoxItem { Content = slot.ToString(culture) });
            // Selecting here raises LightbarSlotBox_SelectionChanged, which sets the same slot
            // back again and refreshes.
            LightbarSlotBox.SelectedIndex = _lightbarSlot + 1;
        }
        else
        {
            var (sourceWidth, sourceHeight) = KeyboardScreenFormats.SizeOf(_kind);
            // A monochrome screen is always shown at double size. Others are only shrunk to at
            // most 480 wide and never enlarged: 960 wide gives 0.5, 240 wide gives 1.
            var zoom = KeyboardScreenFormats.IsMonochrome(_kind)
                ? 2.0
                : Math.Min(1, 480.0 / sourceWidth);
            PreviewImage.Width = sourceWidth * zoom;
            PreviewImage.Height = sourceHeight * zoom;
            // Nearest-neighbour scaling keeps each doubled monochrome pixel a sharp block, while
            // colour pictures are smoothed.
            RenderOptions.SetBitmapScalingMode(PreviewImage,
                KeyboardScreenFormats.IsMonochrome(_kind)
                    ? BitmapScalingMode.NearestNeighbor : BitmapScalingMode.HighQuality);

            if (KeyboardScreenFormats.IsMonochrome(_kind))
            {
                PreviewFrame.Background = new SolidColorBrush(Color.FromRgb(191, 208, 180));
            }
        }

        foreach (KeyboardScreenMode mode in Enum.GetValues(typeof(KeyboardScreenMode)))
        {
            ModeBox.Items.Add(new ComboBoxItem
            {
                Content = KeyboardScreenService.ModeName(mode),
                Tag = mode
            });
        }
        // The index equals the enum value only because items were added in Enum.GetValues order
        // and the values run from zero without gaps.
        ModeBox.SelectedIndex = (int)_mode;
        // Called here as well so the preview is drawn even if setting the index raised no
        // selection change.
        Refresh();
    }

    /// <summary>Shows the dialog and returns the chosen settings, or <c>null</c> if it was cancelled.</summary>
    /// <param name="profilePicture">The shown profile's Profile Picture, or <c>null</c> if it has none.</param>
    /// <param name="overlaySize">An overlay screen's output size. Not needed for other screens.</param>
    internal static Result? Show(Window? owner, KeyboardScreenService service, KeyboardScreenInfo screen,
        KeyboardScreenData? current, string profileName, string? profilePicture, string? detail,
        Size? overlaySize = null)
    {
        var dialog = new KeyboardScreenDialog(service, screen, current, profileName, profilePicture, detail, overlaySize);
        if (owner != null) dialog.Owner = owner;
        else dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        dialog.ShowDialog();

        // The Result is read from the fields after the dialog has closed, so it carries the values
        // as last clamped by ReadBoxes and Refresh.
        return dialog._saved
            ? new Result(dialog._mode, dialog._picture, dialog._panX, dialog._panY,
                dialog._profilePicture, dialog._zoom, dialog._lightbarSlot)
            : null;
    }

    private static string ModeHint(KeyboardScreenMode mode)
    {
        var s = PadForge.Resources.Strings.Strings.Instance;
        // Any mode not listed, and Off, falls back to the Off hint.
        return mode switch
        {
            KeyboardScreenMode.ProfileName => s.KeyboardScreen_Hint_ProfileName,
            KeyboardScreenMode.ProfileNumber => s.KeyboardScreen_Hint_ProfileNumber,
            KeyboardScreenMode.ProfilePicture => s.KeyboardScreen_Hint_ProfilePicture,
            KeyboardScreenMode.Clock => s.KeyboardScreen_Hint_Clock,
            KeyboardScreenMode.PlayTime => s.KeyboardScreen_Hint_PlayTime,
            KeyboardScreenMode.Picture => s.KeyboardScreen_Hint_Picture,
            KeyboardScreenMode.Stopwatch => s.KeyboardScreen_Hint_Stopwatch,
            KeyboardScreenMode.Lightbar => s.KeyboardScreen_Hint_Lightbar,
            _ => s.KeyboardScreen_Hint_Off
        };
    }

    /// <summary>The same modes' hints for an overlay screen.</summary>
    private static string OverlayHint(KeyboardScreenMode mode)
    {
        var s = PadForge.Resources.Strings.Strings.Instance;
        return mode switch
        {
            KeyboardScreenMode.ProfileName => s.KeyboardScreen_Hint_ProfileName_Overlay,
            KeyboardScreenMode.ProfileNumber => s.KeyboardScreen_Hint_ProfileNumber_Overlay,
            KeyboardScreenMode.ProfilePicture => s.KeyboardScreen_Hint_ProfilePicture_Overlay,
            KeyboardScreenMode.Clock => s.KeyboardScreen_Hint_Clock_Overlay,
            KeyboardScreenMode.PlayTime => s.KeyboardScreen_Hint_PlayTime_Overlay,
            KeyboardScreenMode.Picture => s.KeyboardScreen_Hint_Picture_Overlay,
            KeyboardScreenMode.Stopwatch => s.KeyboardScreen_Hint_Stopwatch_Overlay,
            KeyboardScreenMode.Lightbar => s.KeyboardScreen_Hint_Lightbar_Overlay,
            _ => s.KeyboardScreen_Hint_Off_Overlay
        };
    }

    private void ModeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // This ignores a missing selection or an item without a mode tag.
        if (ModeBox.SelectedItem is not ComboBoxItem { Tag: KeyboardScreenMode mode }) return;
        _mode = mode;
        Refresh();
    }

    /// <summary>
    /// Rebuilds the whole UI state and preview from the fields. Every handler ends here, so the
    /// visible state never lags behind the fields.
    /// </summary>
    private void Refresh()
    {
        HintText.Text = _overlay ? OverlayHint(_mode) : ModeHint(_mode);

        var isPicture = _mode == KeyboardScreenMode.Picture;
        ChoosePictureButton.Visibility = isPicture ? Visibility.Visible : Visibility.Collapsed;
        var hasPicture = isPicture && !string.IsNullOrEmpty(_picture);

        // Zoom applies only to an overlay that shows a chosen picture.
        ZoomRow.Visibility = _overlay && hasPicture ? Visibility.Visible : Visibility.Collapsed;

        // An overlay picture is only panned once it is zoomed in.
        PanRow.Visibility = hasPicture && (!_overlay || _zoom > 100)
            ? Visibility.Visible : Visibility.Collapsed;

        ZoomBox.Text = _zoom.ToString(CultureInfo.CurrentCulture);

        LightbarSlotRow.Visibility = _overlay && _mode == KeyboardScreenMode.Lightbar
            ? Visibility.Visible : Visibility.Collapsed;

        var isProfilePicture = _mode == KeyboardScreenMode.ProfilePicture;
        ChooseProfilePictureButton.Visibility = isProfilePicture ? Visibility.Visible : Visibility.Collapsed;
        RemoveProfilePictureButton.Visibility = isProfilePicture && !string.IsNullOrEmpty(_profilePicture)
            ? Visibility.Visible : Visibility.Collapsed;

        // LoadPicture may return null when the file cannot be read; the pan is then left
        // unclamped.
        var picture = isPicture ? KeyboardScreenRenderer.LoadPicture(_picture) : null;
        if (picture != null)
        {
            int maxX, maxY;
            if (!_overlay)
                (maxX, maxY) = KeyboardScreenRenderer.PanLimits(picture, _kind);
            else
                (maxX, maxY) = ScreenOverlayContentView.PanLimits(
                    picture.PixelWidth, picture.PixelHeight, _zoom, _overlaySize);

            // This keeps the pan within 0 and the picture's limit, so a limit of 40 turns a pan of
            // 55 into 40. It runs before the boxes are written, so they show the clamped value.
            _panX = Math.Clamp(_panX, 0, maxX);
            _panY = Math.Clamp(_panY, 0, maxY);
        }
        PanXBox.Text = _panX.ToString(CultureInfo.CurrentCulture);
        PanYBox.Text = _panY.ToString(CultureInfo.CurrentCulture);

        // A fresh settings object is built on each refresh, with the device written as the row's
        // GUID in hyphenated "D" form.
        var settings = new KeyboardScreenData
        {
            Device = _screen.RowGuid.ToString("D"),
            Mode = _mode,
            Picture = _picture,
            PanX = _panX,
            PanY = _panY,
            Zoom = _zoom,
            LightbarSlot = _lightbarSlot
        };

        if (_overlay)
        {
            // Overlay screens render through the service's overlay preview, which is given the
            // current profile picture and name.
            OverlayPreview.Show(_service.OverlayPreview(settings, _profilePicture, _profileName));
        }
        else
        {
            // Other screens get a frame from the service, which ToBitmap turns into an image for
            // this screen kind.
            PreviewImage.Source = KeyboardScreenRenderer.ToBitmap(
                _service.Preview(_screen, settings, _profilePicture, _profileName), _kind);
        }
    }

    /// <summary>A picture, imported next to the rest of the user's data, or <c>null</c> if none was chosen.</summary>
    private string? PickPicture()
    {
        var dialog = new OpenFileDialog { Filter = PadForge.Resources.Strings.Strings.Instance.KeyboardScreen_PictureFilter };
        if (dialog.ShowDialog(this) != true) return null;

        // The chosen file is loaded back through its stored path. If that fails, a warning is
        // shown and null is returned, so the caller leaves its state unchanged.
        var stored = IconPackageManager.MakeStoredPath(dialog.FileName);
        if (KeyboardScreenRenderer.LoadPicture(stored) == null)
        {
            MessageBox.Show(this, PadForge.Resources.Strings.Strings.Instance.DreamcastScreen_ImportFailed,
                Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            return null;
        }
        return stored;
    }

    private void ChoosePicture_Click(object sender, RoutedEventArgs e)
    {
        var picked = PickPicture();
        if (picked == null) return;
        _picture = picked;
        // A new picture starts at pan 0, since the old offsets belonged to the previous picture.
        _panX = _panY = 0;
        Refresh();
    }

    private void ChooseProfilePicture_Click(object sender, RoutedEventArgs e)
    {
        var picked = PickPicture();
        if (picked == null) return;
        // Unlike ChoosePicture_Click, the pan is kept, because it applies to the Picture mode's
        // own picture.
        _profilePicture = picked;
        Refresh();
    }

    private void RemoveProfilePicture_Click(object sender, RoutedEventArgs e)
    {
        _profilePicture = null;
        Refresh();
    }

    private void PanBox_LostFocus(object sender, RoutedEventArgs e) => ReadBoxes();

    /// <summary>The zoom and pan boxes, read once a value has been entered rather than per key.</summary>
    private void ReadBoxes()
    {
        // Text that does not parse leaves the field unchanged, and the Refresh at the end rewrites
        // the box, so bad input reverts. A zoom of 50 becomes 100, and one of 5000 becomes 2000.
        if (int.TryParse(ZoomBox.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out var zoom))
            _zoom = Math.Clamp(zoom, 100, 2000);
        // Only the lower bound of 0 is applied here; Refresh applies the upper limit for the
        // current picture and zoom.
        if (int.TryParse(PanXBox.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out var panX))
            _panX = Math.Max(0, panX);
        if (int.TryParse(PanYBox.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out var panY))
            _panY = Math.Max(0, panY);
        Refresh();
    }

    private void LightbarSlotBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The first item, slot -1, is "Lowest"; anything after it is a slot.
        if (LightbarSlotBox.SelectedIndex < 0) return;
        // For example, index 0 gives -1 and index 3 gives 2.
        _lightbarSlot = LightbarSlotBox.SelectedIndex - 1;
        Refresh();
    }

    private void ZoomBox_LostFocus(object sender, RoutedEventArgs e) => ReadBoxes();

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        // Picks up anything typed into a box that still has focus.
        ReadBoxes();
        // _saved is set before DialogResult because setting DialogResult closes the modal dialog.
        _saved = true;
        DialogResult = true;
    }

    /// <summary>What was chosen in the dialog.</summary>
    public sealed record Result(
        KeyboardScreenMode Mode,
        string? Picture,
        int PanX,
        int PanY,
        string? ProfilePicture,
        int Zoom,
        int LightbarSlot);
}
