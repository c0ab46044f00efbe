using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using PadForge.Common;

namespace PadForge.Controls;

/// <summary>
/// A one-line label that runs its text across, at a fixed speed, when
/// <see cref="Active"/> is set and the text is wider than the label. Otherwise
/// the text is shown trimmed with an ellipsis.
/// </summary>
public sealed class MarqueeLabel : Grid
{
    /// Pause at the start of each run.
    private const double StartPauseSeconds = 0.6d;

    /// Pause at the end of each run.
    private const double EndPauseSeconds = 1.5d;

    private readonly TextBlock _rest;
    /// <summary>
    /// A Canvas measures its child at unbounded size, so _run keeps its full width instead of being
    /// trimmed.
    /// </summary>
    private readonly Canvas _track;
    private readonly TextBlock _run;
    private readonly TranslateTransform _shift = new();

    public MarqueeLabel()
    {
        _rest = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center };
        _run = new TextBlock { RenderTransform = _shift };
        // ClipToBounds keeps the moving text inside the label.
        _track = new Canvas { ClipToBounds = true, Visibility = Visibility.Hidden };
        _track.Children.Add(_run);
        Children.Add(_rest);
        Children.Add(_track);
        // Overflow depends on ActualWidth, so a resize rebuilds the animation for the new
        // distance.
        SizeChanged += (_, _) => { if (Active) Restart(); };
        Loaded += (_, _) => { if (Active) Restart(); };
        // The animation repeats forever; this ends it while the label is off screen.
        Unloaded += (_, _) => Stop();
    }

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(MarqueeLabel),
            new PropertyMetadata(string.Empty, OnTextChanged));

    public static readonly DependencyProperty ActiveProperty =
        DependencyProperty.Register(nameof(Active), typeof(bool), typeof(MarqueeLabel),
            new PropertyMetadata(false, OnActiveChanged));

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

    public bool Active { get => (bool)GetValue(ActiveProperty); set => SetValue(ActiveProperty, value); }

    private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var label = (MarqueeLabel)d;
        var text = e.NewValue as string ?? string.Empty;
        label._rest.Text = text;
        label._run.Text = text;
        // The tooltip carries the full text as well.
        label.ToolTip = text.Length > 0 ? text : null;
        if (label.Active) label.Restart();
    }

    private static void OnActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if ((bool)e.NewValue) ((MarqueeLabel)d).Restart();
        else ((MarqueeLabel)d).Stop();
    }

    private void Restart()
    {
        // Stop runs first, so every early return below leaves the trimmed text showing.
        Stop();
        // Skipped when system animations are off or before layout; Loaded or SizeChanged calls
        // back later.
        if (!SystemParameters.ClientAreaAnimation || !IsLoaded || ActualWidth <= 0) return;

        _run.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        var overflow = _run.DesiredSize.Width - ActualWidth;
        if (overflow < 1) return; // already fits: the trimmed text stays

        Canvas.SetTop(_run, Math.Max(0, (ActualHeight - _run.DesiredSize.Height) / 2));
        _rest.Visibility = Visibility.Hidden;
        _track.Visibility = Visibility.Visible;
        MarqueeBehavior.SetEdgeFade(_track, true);
        // BitmapCache spares re-rendering the text on every animation frame.
        _run.CacheMode ??= new BitmapCache();

        // Pause, scroll to the end at 40 px/s, pause, scroll back, repeat.
        var seconds = overflow / 40d;
        // Example: 300 px text in a 200 px label gives overflow 100, seconds 2.5, scrollStart 3.1,
        // scrollEnd 4.6, a 7.1 s cycle.
        var scrollStart = StartPauseSeconds + seconds;
        var scrollEnd = scrollStart + EndPauseSeconds;
        // The last key frame returns to 0, matching the first, so repeats start without a jump.
        _shift.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimationUsingKeyFrames
        {
            RepeatBehavior = RepeatBehavior.Forever,
            KeyFrames =
            {
                new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)),
                new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(StartPauseSeconds))),
                new LinearDoubleKeyFrame(-overflow, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(scrollStart))),
                new LinearDoubleKeyFrame(-overflow, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(scrollEnd))),
                new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(scrollEnd + seconds)))
            }
        });
    }

    private void Stop()
    {
        _shift.BeginAnimation(TranslateTransform.XProperty, null);
        // Resets the base value so the next run starts from the left edge.
        _shift.X = 0;
        MarqueeBehavior.SetEdgeFade(_track, false);
        _track.Visibility = Visibility.Hidden;
        _rest.Visibility = Visibility.Visible;
    }
}
