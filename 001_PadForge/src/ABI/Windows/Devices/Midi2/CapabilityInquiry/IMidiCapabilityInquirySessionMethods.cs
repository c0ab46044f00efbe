/*
 * Provides per-object event sources for four events of the projected MidiCapabilityInquirySession:
 * MessageReceived, ProfileStateChanged, PropertySubscriptionUpdated and ResponderFound. Each event
 * follows the same three-step pattern. A static field holds a weak table, a creation method
 * installs that table atomically on first use, and a getter looks up or builds the event source
 * for a wrapper object from its native object reference. The four tables are independent, so
 * subscribing to one event creates no state for another. Entries can be collected once the wrapper
 * object they are keyed on is gone.
 */
namespace ABI.Windows.Devices.Midi2.CapabilityInquiry
{
    using global::System;
    using global::System.Runtime.CompilerServices;
    using global::System.Runtime.InteropServices;
    using global::System.Threading;
    using global::ABI.WinRT.Interop;
    using global::WinRT;


    internal static partial class IMidiCapabilityInquirySessionMethods
    {
        /// <summary>
        /// The compare-and-swap against null means only the first table stored is ever kept. A
        /// thread that built its own table at the same time discards it and returns the shared one.
        /// </summary>
        private static ConditionalWeakTable<object, EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquirySession, global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryMessageReceivedEventArgs>>> MakeMessageReceivedTable()
        {
            Interlocked.CompareExchange(ref _MessageReceived_, new(), null);
            return _MessageReceived_;
        }

        /// <summary>
        /// Returns the existing table directly; the creation method runs only while the field is
        /// still null.
        /// </summary>
        private static ConditionalWeakTable<object, EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquirySession, global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryMessageReceivedEventArgs>>> _MessageReceived => _MessageReceived_ ?? MakeMessageReceivedTable();

        /// <summary>
        /// Looks up the MessageReceived source for _thisObj and builds one from _obj only if none
        /// is stored yet. Repeated add and remove calls on the same wrapper therefore reach one
        /// source.
        /// </summary>
        internal static EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquirySession, global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryMessageReceivedEventArgs>> Get_MessageReceived2(IObjectReference _obj, object _thisObj) =>
            _MessageReceived.GetValue(_thisObj, (key) => new global::WinRT._EventSource_global__Windows_Foundation_TypedEventHandler_global__Windows_Devices_Midi2_CapabilityInquiry_MidiCapabilityInquirySession__global__Windows_Devices_Midi2_CapabilityInquiry_MidiCapabilityInquiryMessageReceivedEventArgs_(_obj, 42));
        /// <summary>
        /// Uses the same atomic lazy creation as the MessageReceived table but a separate field, so
        /// profile state notifications keep their own per-object sources.
        /// </summary>
        private static ConditionalWeakTable<object, EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquirySession, global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryMessageReceivedEventArgs>>> MakeProfileStateChangedTable()
        {
            Interlocked.CompareExchange(ref _ProfileStateChanged_, new(), null);
            return _ProfileStateChanged_;
        }

        private static ConditionalWeakTable<object, EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquirySession, global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryMessageReceivedEventArgs>>> _ProfileStateChanged => _ProfileStateChanged_ ?? MakeProfileStateChangedTable();

        /// <summary>
        /// ProfileStateChanged uses the same argument type as MessageReceived,
        /// MidiCapabilityInquiryMessageReceivedEventArgs. It is still kept in its own table, and
        /// its source is built with a different integer argument, so the two events never share
        /// subscriptions.
        /// </summary>
        internal static EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquirySession, global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryMessageReceivedEventArgs>> Get_ProfileStateChanged2(IObjectReference _obj, object _thisObj) =>
            _ProfileStateChanged.GetValue(_thisObj, (key) => new global::WinRT._EventSource_global__Windows_Foundation_TypedEventHandler_global__Windows_Devices_Midi2_CapabilityInquiry_MidiCapabilityInquirySession__global__Windows_Devices_Midi2_CapabilityInquiry_MidiCapabilityInquiryMessageReceivedEventArgs_(_obj, 36));
        /// <summary>
        /// Lazily and atomically creates the table for property subscription updates. This is the
        /// only event here whose arguments are MidiPropertySubscriptionUpdatedEventArgs.
        /// </summary>
        private static ConditionalWeakTable<object, EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquirySession, global::Windows.Devices.Midi2.CapabilityInquiry.MidiPropertySubscriptionUpdatedEventArgs>>> MakePropertySubscriptionUpdatedTable()
        {
            Interlocked.CompareExchange(ref _PropertySubscriptionUpdated_, new(), null);
            return _PropertySubscriptionUpdated_;
        }

        private static ConditionalWeakTable<object, EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquirySession, global::Windows.Devices.Midi2.CapabilityInquiry.MidiPropertySubscriptionUpdatedEventArgs>>> _PropertySubscriptionUpdated => _PropertySubscriptionUpdated_ ?? MakePropertySubscriptionUpdatedTable();

        /// <summary>
        /// Returns the per-object source for subscription updates, built once from _obj and then
        /// reused for as long as _thisObj stays in the table.
        /// </summary>
        internal static EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquirySession, global::Windows.Devices.Midi2.CapabilityInquiry.MidiPropertySubscriptionUpdatedEventArgs>> Get_PropertySubscriptionUpdated2(IObjectReference _obj, object _thisObj) =>
            _PropertySubscriptionUpdated.GetValue(_thisObj, (key) => new global::WinRT._EventSource_global__Windows_Foundation_TypedEventHandler_global__Windows_Devices_Midi2_CapabilityInquiry_MidiCapabilityInquirySession__global__Windows_Devices_Midi2_CapabilityInquiry_MidiPropertySubscriptionUpdatedEventArgs_(_obj, 40));
        /// <summary>
        /// Creates the ResponderFound table on first use. Unlike the other three events, its
        /// handler receives a MidiCapabilityInquiryResponder as the event argument rather than an
        /// event-args object.
        /// </summary>
        private static ConditionalWeakTable<object, EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquirySession, global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryResponder>>> MakeResponderFoundTable()
        {
            Interlocked.CompareExchange(ref _ResponderFound_, new(), null);
            return _ResponderFound_;
        }

        private static ConditionalWeakTable<object, EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquirySession, global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryResponder>>> _ResponderFound => _ResponderFound_ ?? MakeResponderFoundTable();

        /// <summary>
        /// Returns the ResponderFound source for _thisObj and builds it from _obj on the first
        /// request. Because the key is weak, a session wrapper that is no longer referenced
        /// elsewhere does not stay alive through this table.
        /// </summary>
        internal static EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquirySession, global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryResponder>> Get_ResponderFound2(IObjectReference _obj, object _thisObj) =>
            _ResponderFound.GetValue(_thisObj, (key) => new global::WinRT._EventSource_global__Windows_Foundation_TypedEventHandler_global__Windows_Devices_Midi2_CapabilityInquiry_MidiCapabilityInquirySession__global__Windows_Devices_Midi2_CapabilityInquiry_MidiCapabilityInquiryResponder_(_obj, 38));
    }
}
