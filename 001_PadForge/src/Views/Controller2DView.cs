using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using PadForge.Controls;
using PadForge.Engine.Data;
using PadForge.Models2D;
using PadForge.Services;
using PadForge.ViewModels;

namespace PadForge.Views;

/// <summary>
/// The pad page's 2D controller view: the slot's controller picture
/// (<see cref="ControllerLayout2D"/>) showing the slot's output as the engine last mapped it. Each
/// overlay is its image (from the compiled resources, <see cref="EmbeddedBitmaps"/>) with its
/// outline (<see cref="OverlayElement.HitPath"/>, or its box), filled while the control is pressed;
/// a click on a control that has a mapping row raises <see cref="ControllerElementRecordRequested"/>.
/// Shown while <see cref="Enabled"/> (the <c>Use2DControllerView</c> setting) is on and the slot is
/// a gamepad.
/// </summary>
public sealed class Controller2DView : UserControl
{
    /// <summary>Raised with the target of the control clicked.</summary>
    public event EventHandler<string>? ControllerElementRecordRequested;

    private readonly Canvas _canvas = new();
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromMilliseconds(50) };
    private readonly List<(OverlayElement Overlay, FrameworkElement Layer, UIElement Image, Shape Pressed)> _layers = new();
    private PadViewModel? _vm;
    private ControllerLayout2D? _layout;
    private bool _enabled;

    public Controller2DView()
    {
        Content = new Viewbox { Child = _canvas, Stretch = Stretch.Uniform };
        Visibility = Visibility.Collapsed;
        _timer.Tick += (_, _) => Paint();
        DataContextChanged += (_, _) => Attach(DataContext as PadViewModel);
        Loaded += (_, _) => { Attach(DataContext as PadViewModel); _timer.Start(); };
        Unloaded += (_, _) => { _timer.Stop(); Attach(null); };
    }

    /// <summary>Whether the 2D view is chosen (the <c>Use2DControllerView</c> setting).</summary>
    public bool Enabled
    {
        get => _enabled;
        set { _enabled = value; Rebuild(); }
    }

    private void Attach(PadViewModel? vm)
    {
        if (_vm != null) _vm.PropertyChanged -= OnPadPropertyChanged;
        _vm = vm;
        if (_vm != null) _vm.PropertyChanged += OnPadPropertyChanged;
        Rebuild();
    }

    private void OnPadPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(PadViewModel.OutputType) or nameof(PadViewModel.ProfileId) or null or "")
            Dispatcher.BeginInvoke(Rebuild);
    }

    private void Rebuild()
    {
        _canvas.Children.Clear();
        _layers.Clear();
        _layout = _enabled && _vm != null ? ControllerLayout2D.For(_vm.OutputType, _vm.ProfileId) : null;
        Visibility = _layout != null ? Visibility.Visible : Visibility.Collapsed;
        if (_layout == null) return;

        _canvas.Width = _layout.BaseWidth;
        _canvas.Height = _layout.BaseHeight;
        _canvas.Children.Add(new DecorativeImage
        {
            Source = EmbeddedBitmaps.Load(_layout.BasePath), Width = _layout.BaseWidth, Height = _layout.BaseHeight, Stretch = Stretch.Fill,
        });
        foreach (var overlay in _layout.Overlays)
        {
            var layer = new Canvas { Width = overlay.Width, Height = overlay.Height, RenderTransform = new TranslateTransform() };
            Canvas.SetLeft(layer, overlay.X);
            Canvas.SetTop(layer, overlay.Y);
            var image = new DecorativeImage
            {
                Source = string.IsNullOrEmpty(overlay.ImageFile) ? null : EmbeddedBitmaps.Load(_layout.Folder + overlay.ImageFile),
                Width = overlay.Width, Height = overlay.Height, Stretch = Stretch.Fill,
            };
            // The pressed fill under the outline: shown by how far the control is pressed.
            Shape pressed = Outline(overlay);
            pressed.SetResourceReference(Shape.FillProperty, "SystemAccentColorPrimaryBrush");
            Shape outline = Outline(overlay);
            outline.SetResourceReference(Shape.StrokeProperty, "TextFillColorTertiaryBrush");
            outline.StrokeThickness = 2;
            layer.Children.Add(image);
            layer.Children.Add(pressed);
            layer.Children.Add(outline);
            if (PadSetting.MappingTargets.Contains(overlay.TargetName))
            {
                string target = overlay.TargetName;
                layer.Cursor = Cursors.Hand;
                layer.Background = Brushes.Transparent;
                AutomationProperties.SetName(layer, MappingItem.LabelOf(target));
                layer.MouseLeftButtonDown += (_, e) =>
                {
                    ControllerElementRecordRequested?.Invoke(this, target);
                    e.Handled = true;
                };
            }
            _layers.Add((overlay, layer, image, pressed));
            _canvas.Children.Add(layer);
        }
        Paint();
    }

    /// <summary>The overlay's outline: its hit path's points, fractions of its box, else the box.</summary>
    private static Shape Outline(OverlayElement overlay)
    {
        if (string.IsNullOrEmpty(overlay.HitPath))
            return new Rectangle { Width = overlay.Width, Height = overlay.Height };
        var points = new PointCollection();
        foreach (var pair in overlay.HitPath.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            var xy = pair.Split(',');
            points.Add(new Point(double.Parse(xy[0], System.Globalization.CultureInfo.InvariantCulture) * overlay.Width,
                double.Parse(xy[1], System.Globalization.CultureInfo.InvariantCulture) * overlay.Height));
        }
        return new Polygon { Points = points };
    }

    /// <summary>Shows the slot's output of the engine's last poll (a resting pad while the engine is stopped).</summary>
    private void Paint()
    {
        if (_layout == null || _vm == null || !IsVisible) return;
        var engine = PadPage.InputService?.Engine;
        var pose = DisplayPose.FromGamepad(engine != null ? engine.GetOutputState(_vm.PadIndex) : default);
        foreach (var (overlay, layer, image, pressed) in _layers)
        {
            var (amount, dx, dy) = _layout.Show(overlay, pose);
            var move = (TranslateTransform)layer.RenderTransform;
            move.X = dx;
            move.Y = dy;
            // A pressed layer (a button, a trigger's pressed image, a stick's click layer) shows by
            // how far it is pressed; a base, a ring or a decal always shows.
            bool pressedLayer = overlay.ElementType is OverlayElementType.Button or OverlayElementType.Trigger or OverlayElementType.StickClick;
            image.Opacity = pressedLayer ? amount : 1;
            pressed.Opacity = pressedLayer ? amount : 0;
        }
    }
}
