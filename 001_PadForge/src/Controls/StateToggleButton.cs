/*
 * Holds an on/off state for a Button in the IsOn dependency property and exposes it to UI
 * Automation through the Toggle pattern while still reporting a plain button. Setting IsOn runs
 * the change callback, which passes the old and new values to the automation peer so clients hear
 * the new toggle state. A Toggle call from an automation client performs a normal button click
 * instead of flipping IsOn, so the click handler stays responsible for the state.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace PadForge.Controls;

/// <summary>
/// Button with an on/off state driven by the IsOn property.
/// </summary>
public sealed class StateToggleButton : Button
{
    #region IsOn DependencyProperty

    public static readonly DependencyProperty IsOnProperty =
        DependencyProperty.Register(nameof(IsOn), typeof(bool), typeof(StateToggleButton),
            new PropertyMetadata(false, OnIsOnChanged));

    public bool IsOn
    {
        get => (bool)GetValue(IsOnProperty);
        set => SetValue(IsOnProperty, value);
    }

    private static void OnIsOnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only a peer that has already been created is found, so no event is raised before an
        // automation client has requested this element.
        if (UIElementAutomationPeer.FromElement((UIElement)d) is StateToggleButtonAutomationPeer peer)
        {
            peer.RaiseToggleStateChanged((bool)e.OldValue, (bool)e.NewValue);
        }
    }
    #endregion

    protected override void OnInitialized(EventArgs e)
    {
        BaseStyle.Take(this, typeof(Button));
        base.OnInitialized(e);
    }

    protected override AutomationPeer OnCreateAutomationPeer() =>
        new StateToggleButtonAutomationPeer(this);

    // Keeps the "Button" class name and control type while exposing the Toggle pattern.
    private sealed class StateToggleButtonAutomationPeer : ButtonBaseAutomationPeer, IToggleProvider
    {
        public StateToggleButtonAutomationPeer(StateToggleButton owner) : base(owner) { }
        private StateToggleButton Toggler => (StateToggleButton)Owner;

        protected override string GetClassNameCore() => "Button";
        protected override AutomationControlType GetAutomationControlTypeCore() =>
            AutomationControlType.Button;

        public override object? GetPattern(PatternInterface patternInterface)
        {
            // Only the Toggle pattern is added here. Every other pattern request falls through to
            // the base peer.
            if (patternInterface == PatternInterface.Toggle) return this;
            return base.GetPattern(patternInterface);
        }

        void IToggleProvider.Toggle()
        {
            // A separate ButtonAutomationPeer is created only to invoke a click on the owner. IsOn
            // changes only if the click handling sets it.
            if (!IsEnabled()) throw new ElementNotEnabledException();
            ((IInvokeProvider)new ButtonAutomationPeer(Toggler)).Invoke();
        }

        ToggleState IToggleProvider.ToggleState =>
            Toggler.IsOn ? ToggleState.On : ToggleState.Off;

        internal void RaiseToggleStateChanged(bool oldValue, bool newValue)
        {
            // Example: changing IsOn from false to true reports Off as the old value and On as the
            // new one. Equal values raise nothing.
            if (oldValue != newValue)
            {
                RaisePropertyChangedEvent(TogglePatternIdentifiers.ToggleStateProperty,
                    oldValue ? ToggleState.On : ToggleState.Off,
                    newValue ? ToggleState.On : ToggleState.Off);
            }
        }
    }
}
