// Stands in for the WPF-UI control library: the title bar of a window whose content fills the caption area.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Wpf.Ui.Controls;

/// <summary>
/// Title and caption buttons of the window it sits in. Dragging it moves the window and a double
/// click maximizes or restores it; its buttons minimize, maximize/restore and close the window.
/// <see cref="MaximizeClicked"/> and <see cref="CloseClicked"/> are raised before the window acts.
/// </summary>
[TemplatePart(Name = MinimizePartName, Type = typeof(TitleBarButton))]
[TemplatePart(Name = MaximizePartName, Type = typeof(TitleBarButton))]
[TemplatePart(Name = ClosePartName, Type = typeof(TitleBarButton))]
public class TitleBar : Control
{
    private const string MinimizePartName = "PART_MinimizeButton";
    private const string MaximizePartName = "PART_MaximizeButton";
    private const string ClosePartName = "PART_CloseButton";

    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(TitleBar), new FrameworkPropertyMetadata(string.Empty));

    public static readonly DependencyProperty ButtonsForegroundProperty = DependencyProperty.Register(
        nameof(ButtonsForeground), typeof(Brush), typeof(TitleBar),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly RoutedEvent MaximizeClickedEvent = EventManager.RegisterRoutedEvent(
        nameof(MaximizeClicked), RoutingStrategy.Direct, typeof(TypedEventHandler<TitleBar, RoutedEventArgs>), typeof(TitleBar));

    public static readonly RoutedEvent CloseClickedEvent = EventManager.RegisterRoutedEvent(
        nameof(CloseClicked), RoutingStrategy.Direct, typeof(TypedEventHandler<TitleBar, RoutedEventArgs>), typeof(TitleBar));

    private TitleBarButton? _minimize, _maximize, _close;
    private Window? _window;

    static TitleBar()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TitleBar), new FrameworkPropertyMetadata(typeof(TitleBar)));
    }

    public TitleBar()
    {
        Loaded += (_, _) => Attach(Window.GetWindow(this));
        Unloaded += (_, _) => Attach(null);
    }

    /// <summary>Text shown at the left of the bar.</summary>
    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    /// <summary>Brush of the caption buttons' glyphs.</summary>
    public Brush? ButtonsForeground
    {
        get => (Brush?)GetValue(ButtonsForegroundProperty);
        set => SetValue(ButtonsForegroundProperty, value);
    }

    /// <summary>Raised when the maximize/restore button is clicked or the bar double-clicked, before the window state changes.</summary>
    public event TypedEventHandler<TitleBar, RoutedEventArgs> MaximizeClicked
    {
        add => AddHandler(MaximizeClickedEvent, value);
        remove => RemoveHandler(MaximizeClickedEvent, value);
    }

    /// <summary>Raised when the close button is clicked, before the window is closed.</summary>
    public event TypedEventHandler<TitleBar, RoutedEventArgs> CloseClicked
    {
        add => AddHandler(CloseClickedEvent, value);
        remove => RemoveHandler(CloseClickedEvent, value);
    }

    public override void OnApplyTemplate()
    {
        if (_minimize != null) _minimize.Click -= OnMinimizeClick;
        if (_maximize != null) _maximize.Click -= OnMaximizeClick;
        if (_close != null) _close.Click -= OnCloseClick;

        base.OnApplyTemplate();

        _minimize = GetTemplateChild(MinimizePartName) as TitleBarButton;
        _maximize = GetTemplateChild(MaximizePartName) as TitleBarButton;
        _close = GetTemplateChild(ClosePartName) as TitleBarButton;

        if (_minimize != null) _minimize.Click += OnMinimizeClick;
        if (_maximize != null) _maximize.Click += OnMaximizeClick;
        if (_close != null) _close.Click += OnCloseClick;
        UpdateButtons();
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnMouseLeftButtonDown(e);
        if (_window == null || e.Handled)
            return;

        e.Handled = true;
        if (e.ClickCount == 2)
        {
            if (CanMaximize)
                Maximize();
        }
        else if (e.ButtonState == MouseButtonState.Pressed)
        {
            _window.DragMove();
        }
    }

    private bool CanMaximize => _window?.ResizeMode is ResizeMode.CanResize or ResizeMode.CanResizeWithGrip;

    private void Attach(Window? window)
    {
        if (_window != null)
        {
            _window.StateChanged -= OnWindowChanged;
        }
        _window = window;
        if (_window != null)
        {
            _window.StateChanged += OnWindowChanged;
        }
        UpdateButtons();
    }

    private void OnWindowChanged(object? sender, EventArgs e) => UpdateButtons();

    /// <summary>Shows the buttons the window's resize mode allows; the maximize button turns into restore while maximized.</summary>
    private void UpdateButtons()
    {
        if (_maximize != null)
        {
            _maximize.ButtonType = _window?.WindowState == WindowState.Maximized
                ? TitleBarButtonType.Restore
                : TitleBarButtonType.Maximize;
            _maximize.Visibility = _window == null || CanMaximize ? Visibility.Visible : Visibility.Collapsed;
        }
        if (_minimize != null)
            _minimize.Visibility = _window?.ResizeMode == ResizeMode.NoResize ? Visibility.Collapsed : Visibility.Visible;
    }

    private void OnMinimizeClick(object sender, RoutedEventArgs e)
    {
        if (_window != null)
            _window.WindowState = WindowState.Minimized;
    }

    private void OnMaximizeClick(object sender, RoutedEventArgs e) => Maximize();

    private void Maximize()
    {
        RaiseEvent(new RoutedEventArgs(MaximizeClickedEvent, this));
        if (_window != null)
            _window.WindowState = _window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        RaiseEvent(new RoutedEventArgs(CloseClickedEvent, this));
        _window?.Close();
    }
}
