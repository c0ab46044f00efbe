// Stands in for the WPF-UI control library: a circular progress indicator.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Wpf.Ui.Controls;

/// <summary>
/// A progress bar drawn as a ring: the arc covers the part of the range that <see cref="RangeBase.Value"/>
/// has reached, or, when <see cref="ProgressBar.IsIndeterminate"/>, a quarter arc spins.
/// </summary>
[TemplatePart(Name = ArcPartName, Type = typeof(Path))]
public class ProgressRing : ProgressBar
{
    private const string ArcPartName = "PART_Arc";
    private const double IndeterminateSweep = 0.25;

    private Path? _arc;
    private readonly RotateTransform _spin = new();
    private bool _spinning;

    static ProgressRing()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressRing), new FrameworkPropertyMetadata(typeof(ProgressRing)));
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _arc = GetTemplateChild(ArcPartName) as Path;
        if (_arc != null)
        {
            _arc.RenderTransformOrigin = new Point(0.5, 0.5);
            _arc.RenderTransform = _spin;
        }
        UpdateArc();
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (e.Property == ValueProperty || e.Property == MinimumProperty || e.Property == MaximumProperty
            || e.Property == IsIndeterminateProperty)
            UpdateArc();
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        UpdateArc();
    }

    private void UpdateArc()
    {
        if (_arc == null)
            return;

        double size = Math.Min(ActualWidth, ActualHeight);
        double thickness = Math.Max(2, size / 10);
        _arc.StrokeThickness = thickness;

        double range = Maximum - Minimum;
        double fraction = IsIndeterminate
            ? IndeterminateSweep
            : range > 0 ? Math.Clamp((Value - Minimum) / range, 0, 1) : 0;
        _arc.Data = size > thickness ? ArcGeometry(size, thickness, fraction) : null;

        if (IsIndeterminate && !_spinning)
        {
            _spinning = true;
            var turn = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1.2)) { RepeatBehavior = RepeatBehavior.Forever };
            _spin.BeginAnimation(RotateTransform.AngleProperty, turn);
        }
        else if (!IsIndeterminate && _spinning)
        {
            _spinning = false;
            _spin.BeginAnimation(RotateTransform.AngleProperty, null);
            _spin.Angle = 0;
        }
    }

    /// <summary>An arc from twelve o'clock clockwise over <paramref name="fraction"/> of the circle.</summary>
    private static Geometry? ArcGeometry(double size, double thickness, double fraction)
    {
        double radius = (size - thickness) / 2;
        var center = new Point(size / 2, size / 2);
        if (fraction <= 0)
            return null;
        if (fraction >= 1)
            return new EllipseGeometry(center, radius, radius);

        double angle = fraction * 2 * Math.PI;
        var start = new Point(center.X, center.Y - radius);
        var end = new Point(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle));
        var geometry = new StreamGeometry();
        using (var context = geometry.Open())
        {
            context.BeginFigure(start, false, false);
            context.ArcTo(end, new Size(radius, radius), 0, fraction > 0.5, SweepDirection.Clockwise, true, false);
        }
        geometry.Freeze();
        return geometry;
    }
}
