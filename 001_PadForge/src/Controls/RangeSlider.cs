using System;
using System.Windows;
using System.Windows.Controls;

namespace PadForge.Controls;

/// <summary>
/// A slider with two thumbs that picks a range: <see cref="LowerValue"/> and
/// <see cref="UpperValue"/> within <see cref="Minimum"/>–<see cref="Maximum"/>. The thumbs
/// cannot cross: each stops at the other.
/// </summary>
public sealed class RangeSlider : Grid
{
    public static readonly DependencyProperty MinimumProperty =
        DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(RangeSlider),
            new PropertyMetadata(0d, OnRangeChanged));

    public static readonly DependencyProperty MaximumProperty =
        DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(RangeSlider),
            new PropertyMetadata(1d, OnRangeChanged));

    public static readonly DependencyProperty LowerValueProperty =
        DependencyProperty.Register(nameof(LowerValue), typeof(double), typeof(RangeSlider),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnValueChanged, CoerceLower));

    public static readonly DependencyProperty UpperValueProperty =
        DependencyProperty.Register(nameof(UpperValue), typeof(double), typeof(RangeSlider),
            new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnValueChanged, CoerceUpper));

    private readonly Slider _lower;
    private readonly Slider _upper;
    private bool _syncing;

    public RangeSlider()
    {
        // Both sliders span the whole track, the upper one on top. A press goes to the thumb
        // nearer the pointer: when that is the lower one, the upper slider lets the press through.
        _lower = new Slider { VerticalAlignment = VerticalAlignment.Center };
        _upper = new Slider { VerticalAlignment = VerticalAlignment.Center };
        Children.Add(_lower);
        Children.Add(_upper);
        _lower.ValueChanged += (_, e) => { if (!_syncing) LowerValue = e.NewValue; };
        _upper.ValueChanged += (_, e) => { if (!_syncing) UpperValue = e.NewValue; };
        Background = System.Windows.Media.Brushes.Transparent;
        PreviewMouseMove += (_, e) =>
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed || ActualWidth <= 0) return;
            double at = Minimum + (Maximum - Minimum) * e.GetPosition(this).X / ActualWidth;
            _upper.IsHitTestVisible = Math.Abs(at - UpperValue) <= Math.Abs(at - LowerValue);
        };
        Sync();
    }

    public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }

    public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

    public double LowerValue { get => (double)GetValue(LowerValueProperty); set => SetValue(LowerValueProperty, value); }

    public double UpperValue { get => (double)GetValue(UpperValueProperty); set => SetValue(UpperValueProperty, value); }

    private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        d.CoerceValue(LowerValueProperty);
        d.CoerceValue(UpperValueProperty);
        ((RangeSlider)d).Sync();
    }

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Moving one end may have to re-clamp the other.
        var slider = (RangeSlider)d;
        d.CoerceValue(e.Property == LowerValueProperty ? UpperValueProperty : LowerValueProperty);
        slider.Sync();
    }

    private static object CoerceLower(DependencyObject d, object value)
    {
        var s = (RangeSlider)d;
        return Math.Clamp((double)value, s.Minimum, Math.Max(s.Minimum, Math.Min(s.Maximum, s.UpperValue)));
    }

    private static object CoerceUpper(DependencyObject d, object value)
    {
        var s = (RangeSlider)d;
        return Math.Clamp((double)value, Math.Min(s.Maximum, Math.Max(s.Minimum, s.LowerValue)), Math.Max(s.Minimum, s.Maximum));
    }

    /// <summary>Pushes range and values into the two sliders without echoing them back.</summary>
    private void Sync()
    {
        _syncing = true;
        try
        {
            foreach (var slider in new[] { _lower, _upper })
            {
                slider.Minimum = Minimum;
                slider.Maximum = Math.Max(Minimum, Maximum);
            }
            _lower.Value = LowerValue;
            _upper.Value = UpperValue;
        }
        finally
        {
            _syncing = false;
        }
    }
}
