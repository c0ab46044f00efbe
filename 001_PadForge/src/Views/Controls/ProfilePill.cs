using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace PadForge.Views.Controls;

/// <summary>
/// The status bar's profile pill: a rounded label with the active profile's name. Clicking it
/// (or Space/Enter) raises <see cref="Clicked"/>; <see cref="Flare"/> makes it glow briefly, to
/// show that the profile was switched automatically.
/// </summary>
public sealed class ProfilePill : PadForge.Controls.ClickBorder
{
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(ProfilePill),
            new PropertyMetadata(string.Empty, (d, e) => ((ProfilePill)d)._label.Text = (string)e.NewValue));

    /// <summary>The glow's colour: the ember orange.</summary>
    private static readonly Color FlareColor = Color.FromRgb(0xFF, 0x6B, 0x2C);

    private readonly TextBlock _label;
    private readonly DropShadowEffect _glow;

    public ProfilePill()
    {
        _label = new TextBlock { VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
        Child = _label;
        CornerRadius = new CornerRadius(10);
        Padding = new Thickness(10, 2, 10, 2);
        BorderThickness = new Thickness(1);
        SetResourceReference(BorderBrushProperty, "ControlStrokeColorDefaultBrush");
        Cursor = Cursors.Hand;
        ClearValue(FocusVisualStyleProperty);
        Click += (_, _) => Clicked?.Invoke(this, EventArgs.Empty);
        _glow = new DropShadowEffect { Color = FlareColor, ShadowDepth = 0, BlurRadius = 14, Opacity = 0 };
        Effect = _glow;
    }

    /// <summary>The profile name the pill shows.</summary>
    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    /// <summary>Raised when the pill is clicked or activated from the keyboard.</summary>
    public event EventHandler? Clicked;

    /// <summary>
    /// A short glow: up in 150 ms, down over 900 ms. Skipped when the system turns client-area
    /// animations off.
    /// </summary>
    public void Flare()
    {
        if (!SystemParameters.ClientAreaAnimation) return;
        var glow = new DoubleAnimationUsingKeyFrames
        {
            KeyFrames =
            {
                new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)),
                new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(150))),
                new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(1050)), new CubicEase { EasingMode = EasingMode.EaseOut }),
            }
        };
        _glow.BeginAnimation(DropShadowEffect.OpacityProperty, glow);
    }

    protected override AutomationPeer OnCreateAutomationPeer() => new ProfilePillAutomationPeer(this);

    private sealed class ProfilePillAutomationPeer(ProfilePill owner) : FrameworkElementAutomationPeer(owner), IInvokeProvider
    {
        protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Button;

        protected override string GetClassNameCore() => nameof(ProfilePill);

        protected override string GetNameCore() => ((ProfilePill)Owner).Text;

        protected override bool IsKeyboardFocusableCore() => true;

        public override object? GetPattern(PatternInterface patternInterface) =>
            patternInterface == PatternInterface.Invoke ? this : base.GetPattern(patternInterface);

        public void Invoke() => ((ProfilePill)Owner).RaiseClick();
    }
}
