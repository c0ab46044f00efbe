using System;
using System.Threading;
using System.Windows.Automation;
using PadForge.Engine;

namespace PadForge.Common.Input.OnScreenKeyboard;

/// <summary>
/// Watches which desktop control holds Windows keyboard focus via UI Automation and reports,
/// through the callback (on a background thread), whether that control is a text-entry field.
/// The subscription is held only while the wanted check returns true.
/// </summary>
internal sealed class OskTextFocusWatcher : IDisposable
{
    private readonly Func<bool> _wanted;
    private readonly Action<bool> _report;

    public OskTextFocusWatcher(Func<bool> wanted, Action<bool> report)
        : this(wanted, report, FocusedNow, SubscribeFocusChanged)
    {
    }

    private readonly object _lastGate = new();
    private readonly ManualResetEventSlim _stop = new(false);

    // Constructor seam for tests: substitutes the UIA focus query and the subscription (a focus change
    // reported as the focused element's id and whether it takes text; it hands back its unsubscribe step),
    // so the watcher lifecycle can be exercised without a live UIA provider. It names no UIA type.
    internal OskTextFocusWatcher(
        Func<bool> wanted,
        Action<bool> report,
        Func<(int[] Id, bool Editable)> focusNow,
        Func<Action<int[], bool>, Action> subscribe)
    {
        _wanted = wanted;
        _report = report;
        _focusNow = focusNow;
        _subscribe = subscribe;

        _thread = new Thread(Run) { IsBackground = true, Name = "PadForge text focus" };
        _thread.TrySetApartmentState(ApartmentState.MTA); // off Windows a thread has no COM apartment
        _thread.Start();
    }

    private readonly Func<(int[] Id, bool Editable)> _focusNow;
    private readonly Func<Action<int[], bool>, Action> _subscribe;

    // The thread is started last in the constructor so every field it touches is already set.
    private readonly Thread _thread;
    private Action<int[], bool> _handler;
    private Action _unsubscribe;
    private int[] _lastId;
    private bool _lastEditable;
    private bool _hasLast;
    private bool _disposed;

    private void Run()
    {
        try
        {
            // Checks the wanted callback every 500 ms. Wait returns true once Dispose sets _stop,
            // which ends the loop.
            while (!_stop.Wait(500))
            {
                try
                {
                    bool wanted = _wanted();
                    if (wanted && _handler == null) Subscribe();
                    else if (!wanted && _handler != null) Unsubscribe();
                }
                catch (Exception ex) when (!IsCritical(ex))
                {
                    // One failed pass is logged and the loop carries on.
                    SdlDiagLog.WriteLine("OSK text focus watcher pass failed: " + ex.GetType().Name + " " + ex.Message);
                }
            }
        }
        catch (ObjectDisposedException)
        {
            // _stop was disposed after Dispose's bounded join gave up waiting.
        }
        finally
        {
            // Dropping the subscription as the thread exits keeps a focus handler from staying
            // attached after the loop stops.
            if (_handler != null) { try { Unsubscribe(); } catch (Exception ex) when (!IsCritical(ex)) { } }
        }
    }

    /// <summary>
    /// These exceptions are never swallowed by the filters below.
    /// </summary>
    private static bool IsCritical(Exception ex) =>
        ex is OutOfMemoryException or AccessViolationException or ThreadAbortException;

    // Focus is read directly once after subscribing; later changes arrive through the handler.
    private void Subscribe()
    {
        _handler = OnFocusChanged;
        try
        {
            _unsubscribe = _subscribe(_handler);
        }
        catch (Exception ex)
        {
            // Clearing the handler makes the next pass try to subscribe again.
            _handler = null;
            SdlDiagLog.WriteLine("OSK text focus subscribe failed: " + ex.GetType().Name + " " + ex.Message);
            return;
        }
        var initial = _focusNow();
        Report(initial.Id, initial.Editable);
    }

    private static Action SubscribeFocusChanged(Action<int[], bool> changed)
    {
        AutomationFocusChangedEventHandler handler = (sender, _) =>
        {
            var element = sender as AutomationElement;
            changed(RuntimeIdOf(element), IsTextBox(element));
        };
        Automation.AddAutomationFocusChangedEventHandler(handler);
        return () => Automation.RemoveAutomationFocusChangedEventHandler(handler);
    }

    private static (int[] Id, bool Editable) FocusedNow()
    {
        AutomationElement element = null;
        try { element = AutomationElement.FocusedElement; } catch { /* nothing has focus yet */ }
        return (RuntimeIdOf(element), IsTextBox(element));
    }

    private static int[] RuntimeIdOf(AutomationElement element)
    {
        if (element == null) return null;
        try { return element.GetRuntimeId(); }
        catch (Exception ex) when (!IsCritical(ex)) { return null; }
    }

    // Coalesces per element AND editability rather than per element: a non-focusable parent reports the
    // same id as its focused child, so an id-only gate would swallow the transition onto the box itself.
    // The lock serializes handler- and subscribe-driven reports.
    internal void Report(int[] id, bool editable)
    {
        lock (_lastGate)
        {
            // The first report after a reset always goes through. A null id on either side also
            // always reports, since there is nothing to compare.
            if (_hasLast && id != null && _lastId != null && editable == _lastEditable
                && id.AsSpan().SequenceEqual(_lastId))
                return;
            _hasLast = true;
            _lastId = id;
            _lastEditable = editable;
            _report(editable);
        }
    }

    private void Unsubscribe()
    {
        var unsubscribe = _unsubscribe;
        _handler = null;
        _unsubscribe = null;

        try { unsubscribe?.Invoke(); } catch { /* subscription is being dropped anyway */ }
        // Forget the last report so the next subscription reports afresh, and report no text box.
        lock (_lastGate)
        {
            _hasLast = false;
            _lastId = null;
            // Reporting no text box under the same lock keeps it ordered against a handler report
            // racing it.
            _report(false);
        }
    }

    // Fires on UIA's own background thread for every focus change.
    private void OnFocusChanged(int[] id, bool editable)
    {
        // A focus event arriving after Unsubscribe has cleared the handler is dropped.
        if (_handler == null) return;

        Report(id, editable);
    }

    // Does this control take typed text?
    internal static bool IsTextBox(AutomationElement element)
    {
        if (element == null) return false;
        try
        {
            var ct = element.Current.ControlType;
            bool edit = ct == ControlType.Edit;
            // Only Edit and Document controls can count as text boxes.
            if (!edit && ct != ControlType.Document) return false;

            // Confirm it is actually editable -- a read-only Edit/Document must not trigger the keyboard.
            if (element.TryGetCurrentPattern(ValuePattern.Pattern, out object vpObj) && vpObj is ValuePattern vp)
                return !vp.Current.IsReadOnly;
            if (element.TryGetCurrentPattern(TextPattern.Pattern, out object tpObj) && tpObj is TextPattern tp)
                return tp.DocumentRange.GetAttributeValue(TextPattern.IsReadOnlyAttribute) is false;
            // An Edit exposing neither pattern is taken as editable, and a Document without them
            // is not.
            return edit;
        }
        catch (Exception ex) when (!IsCritical(ex)) { return false; }
    }

    public void Dispose()
    {
        // Repeated calls return at once.
        if (_disposed) return;
        _disposed = true;
        _stop.Set();
        // The join is bounded. If the thread is still running, disposing _stop makes its Wait
        // throw ObjectDisposedException, which Run catches.
        _thread.Join(2000);
        _stop.Dispose();
    }
}
