/*
 * Presents a Button to UI Automation as a selectable radio item whose selected state comes from
 * the IsSelected dependency property. A change to IsSelected passes through the change callback to
 * the button's automation peer. That peer raises the selection property-changed event and, on
 * selection, the element-selected event. When an automation client calls Select, it is turned into
 * an ordinary button click, so whatever handles the click decides the new state; the peer itself
 * never writes IsSelected.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace PadForge.Controls;

/// <summary>
/// Custom segment button for segmented control groups.
/// Renders as Button but reports to UIA as RadioButton so Narrator announces
/// "Selected" / "Not selected" on activation.
/// </summary>
public sealed class SegmentButton : Button
{
    #region IsSelected DependencyProperty

    /// <summary>
    /// Defaults to false. The change callback is what keeps automation clients in step with the
    /// visual selected state.
    /// </summary>
    public static readonly DependencyProperty IsSelectedProperty =
        DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(SegmentButton),
            new PropertyMetadata(false, OnIsSelectedChanged));

    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // FromElement returns only a peer that already exists, so nothing is raised until an
        // automation client has asked for this element.
        if (UIElementAutomationPeer.FromElement((UIElement)d) is SegmentButtonAutomationPeer peer)
        {
            peer.RaiseIsSelectedChanged((bool)e.OldValue, (bool)e.NewValue);
        }
    }
    #endregion

    protected override void OnInitialized(EventArgs e)
    {
        // Called before the base method, so it runs before the Initialized event is raised.
        BaseStyle.Take(this, typeof(Button));
        base.OnInitialized(e);
    }

    protected override AutomationPeer OnCreateAutomationPeer() =>
        new SegmentButtonAutomationPeer(this);

    /// <summary>
    /// Automation peer: reports class name "RadioButton", ControlType.RadioButton
    /// and ISelectionItemProvider.
    /// </summary>
    private sealed class SegmentButtonAutomationPeer : ButtonBaseAutomationPeer, ISelectionItemProvider
    {
        public SegmentButtonAutomationPeer(SegmentButton owner) : base(owner) { }
        private SegmentButton Segment => (SegmentButton)Owner;

        protected override string GetClassNameCore() => "RadioButton";
        protected override AutomationControlType GetAutomationControlTypeCore() =>
            AutomationControlType.RadioButton;

        public override object? GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.SelectionItem) return this;
            return base.GetPattern(patternInterface);
        }

        void ISelectionItemProvider.Select()
        {
            // Select acts like a user click. A disabled segment rejects it, and an already
            // selected segment is left alone so the click handler does not run again.
            if (!IsEnabled()) throw new ElementNotEnabledException();
            if (!Segment.IsSelected)
            {
                ((IInvokeProvider)new ButtonAutomationPeer(Segment)).Invoke();
            }
        }

        void ISelectionItemProvider.AddToSelection()
        {
            // A single segment cannot join or leave a multi-selection. AddToSelection succeeds
            // only when the segment is already selected, and RemoveFromSelection only when it is
            // not, so neither call ever changes state.
            if (!Segment.IsSelected) throw new InvalidOperationException();
        }

        void ISelectionItemProvider.RemoveFromSelection()
        {
            if (Segment.IsSelected) throw new InvalidOperationException();
        }

        bool ISelectionItemProvider.IsSelected => Segment.IsSelected;

        IRawElementProviderSimple ISelectionItemProvider.SelectionContainer => null!;

        internal void RaiseIsSelectedChanged(bool oldValue, bool newValue)
        {
            RaisePropertyChangedEvent(SelectionItemPatternIdentifiers.IsSelectedProperty, oldValue, newValue);
            // Deselection raises only the property change. The element-selected event fires only
            // when the segment becomes selected.
            if (newValue) RaiseAutomationEvent(AutomationEvents.SelectionItemPatternOnElementSelected);
        }
    }
}
