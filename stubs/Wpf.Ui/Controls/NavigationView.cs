// Stands in for the WPF-UI control library: a navigation pane beside the page content.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Wpf.Ui.Controls;

/// <summary>
/// A pane listing <see cref="MenuItems"/> at the top and <see cref="FooterMenuItems"/> at the bottom,
/// beside its content (the page area). The pane is <see cref="OpenPaneLength"/> wide while
/// <see cref="IsPaneOpen"/>, else <see cref="CompactPaneLength"/> (the items' icon column).
/// Clicking a <see cref="NavigationViewItem"/> of either list makes it the <see cref="SelectedItem"/>
/// (raising <see cref="SelectionChanged"/> when that changes) and then raises <see cref="ItemInvoked"/>.
/// </summary>
[TemplatePart(Name = PanePartName, Type = typeof(FrameworkElement))]
[TemplatePart(Name = MenuItemsPartName, Type = typeof(ItemsControl))]
[TemplatePart(Name = FooterMenuItemsPartName, Type = typeof(ItemsControl))]
public class NavigationView : ContentControl
{
    private const string PanePartName = "PART_Pane";
    private const string MenuItemsPartName = "PART_MenuItems";
    private const string FooterMenuItemsPartName = "PART_FooterMenuItems";

    public static readonly DependencyProperty IsPaneOpenProperty = DependencyProperty.Register(
        nameof(IsPaneOpen), typeof(bool), typeof(NavigationView),
        new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (d, e) => ((NavigationView)d).OnIsPaneOpenChanged((bool)e.NewValue)));

    public static readonly DependencyProperty OpenPaneLengthProperty = DependencyProperty.Register(
        nameof(OpenPaneLength), typeof(double), typeof(NavigationView),
        new FrameworkPropertyMetadata(320.0, (d, _) => ((NavigationView)d).UpdatePaneWidth()));

    public static readonly DependencyProperty CompactPaneLengthProperty = DependencyProperty.Register(
        nameof(CompactPaneLength), typeof(double), typeof(NavigationView),
        new FrameworkPropertyMetadata(48.0, (d, _) => ((NavigationView)d).UpdatePaneWidth()));

    private static readonly DependencyPropertyKey SelectedItemPropertyKey = DependencyProperty.RegisterReadOnly(
        nameof(SelectedItem), typeof(object), typeof(NavigationView), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty SelectedItemProperty = SelectedItemPropertyKey.DependencyProperty;

    public static readonly RoutedEvent SelectionChangedEvent = RegisterEvent(nameof(SelectionChanged));
    public static readonly RoutedEvent ItemInvokedEvent = RegisterEvent(nameof(ItemInvoked));
    public static readonly RoutedEvent PaneOpenedEvent = RegisterEvent(nameof(PaneOpened));
    public static readonly RoutedEvent PaneClosedEvent = RegisterEvent(nameof(PaneClosed));

    private readonly ObservableCollection<object> _menuItems = new();
    private readonly ObservableCollection<object> _footerMenuItems = new();
    private readonly List<object> _logicalItems = new();
    private FrameworkElement? _pane;

    static NavigationView()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationView), new FrameworkPropertyMetadata(typeof(NavigationView)));
    }

    public NavigationView()
    {
        _menuItems.CollectionChanged += OnItemsChanged;
        _footerMenuItems.CollectionChanged += OnItemsChanged;
        AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnItemClick));
    }

    /// <summary>The entries at the top of the pane.</summary>
    public IList MenuItems => _menuItems;

    /// <summary>The entries at the bottom of the pane.</summary>
    public IList FooterMenuItems => _footerMenuItems;

    public bool IsPaneOpen
    {
        get => (bool)GetValue(IsPaneOpenProperty);
        set => SetValue(IsPaneOpenProperty, value);
    }

    /// <summary>Width of the pane while open.</summary>
    public double OpenPaneLength
    {
        get => (double)GetValue(OpenPaneLengthProperty);
        set => SetValue(OpenPaneLengthProperty, value);
    }

    /// <summary>Width of the pane while closed.</summary>
    public double CompactPaneLength
    {
        get => (double)GetValue(CompactPaneLengthProperty);
        set => SetValue(CompactPaneLengthProperty, value);
    }

    /// <summary>The item last selected by a click, or null once it has left the pane.</summary>
    public object? SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        private set => SetValue(SelectedItemPropertyKey, value);
    }

    public event TypedEventHandler<NavigationView, RoutedEventArgs> SelectionChanged
    {
        add => AddHandler(SelectionChangedEvent, value);
        remove => RemoveHandler(SelectionChangedEvent, value);
    }

    public event TypedEventHandler<NavigationView, RoutedEventArgs> ItemInvoked
    {
        add => AddHandler(ItemInvokedEvent, value);
        remove => RemoveHandler(ItemInvokedEvent, value);
    }

    public event TypedEventHandler<NavigationView, RoutedEventArgs> PaneOpened
    {
        add => AddHandler(PaneOpenedEvent, value);
        remove => RemoveHandler(PaneOpenedEvent, value);
    }

    public event TypedEventHandler<NavigationView, RoutedEventArgs> PaneClosed
    {
        add => AddHandler(PaneClosedEvent, value);
        remove => RemoveHandler(PaneClosedEvent, value);
    }

    // The items are logical children of the view, so names, resources and data context reach them
    // as they do the content.
    protected override IEnumerator LogicalChildren
    {
        get
        {
            var children = new List<object>();
            var inner = base.LogicalChildren;
            while (inner != null && inner.MoveNext())
                children.Add(inner.Current);
            children.AddRange(_logicalItems);
            return children.GetEnumerator();
        }
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _pane = GetTemplateChild(PanePartName) as FrameworkElement;
        if (GetTemplateChild(MenuItemsPartName) is ItemsControl menu)
            menu.ItemsSource = _menuItems;
        if (GetTemplateChild(FooterMenuItemsPartName) is ItemsControl footer)
            footer.ItemsSource = _footerMenuItems;
        UpdatePaneWidth();
    }

    private static RoutedEvent RegisterEvent(string name) => EventManager.RegisterRoutedEvent(
        name, RoutingStrategy.Direct, typeof(TypedEventHandler<NavigationView, RoutedEventArgs>), typeof(NavigationView));

    /// <summary>
    /// Keeps the logical children in step with the two lists and drops the selection when the
    /// selected item has left them.
    /// </summary>
    private void OnItemsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        foreach (var item in _logicalItems.ToList())
        {
            if (!_menuItems.Contains(item) && !_footerMenuItems.Contains(item))
            {
                _logicalItems.Remove(item);
                RemoveLogicalChild(item);
            }
        }
        foreach (var item in _menuItems.Concat(_footerMenuItems))
        {
            if (item is DependencyObject element && !_logicalItems.Contains(item) && LogicalTreeHelper.GetParent(element) == null)
            {
                _logicalItems.Add(item);
                AddLogicalChild(item);
            }
        }

        if (SelectedItem != null && !_menuItems.Contains(SelectedItem) && !_footerMenuItems.Contains(SelectedItem))
        {
            SelectedItem = null;
            RaiseEvent(new RoutedEventArgs(SelectionChangedEvent, this));
        }
    }

    private void OnItemClick(object sender, RoutedEventArgs e)
    {
        if (e.OriginalSource is not NavigationViewItem item
            || (!_menuItems.Contains(item) && !_footerMenuItems.Contains(item)))
            return;

        // The clicked item becomes the only active one, and the selected item.
        foreach (var other in _menuItems.Concat(_footerMenuItems).OfType<NavigationViewItem>())
            other.IsActive = ReferenceEquals(other, item);
        if (!ReferenceEquals(SelectedItem, item))
        {
            SelectedItem = item;
            RaiseEvent(new RoutedEventArgs(SelectionChangedEvent, this));
        }
        RaiseEvent(new RoutedEventArgs(ItemInvokedEvent, this));
    }

    private void OnIsPaneOpenChanged(bool open)
    {
        UpdatePaneWidth();
        RaiseEvent(new RoutedEventArgs(open ? PaneOpenedEvent : PaneClosedEvent, this));
    }

    private void UpdatePaneWidth()
    {
        if (_pane != null)
            _pane.Width = IsPaneOpen ? OpenPaneLength : CompactPaneLength;
    }
}
