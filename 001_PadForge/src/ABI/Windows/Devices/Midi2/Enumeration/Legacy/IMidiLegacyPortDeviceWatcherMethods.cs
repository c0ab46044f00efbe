/*
 * Keeps one event source per watcher wrapper object for each of the five watcher events: Added,
 * EnumerationCompleted, Removed, Stopped and Updated. Each event has its own static
 * ConditionalWeakTable, built on first use through a property, and a Get_…2 method that looks up
 * or creates the event source for a given wrapper. The table holds its key weakly, so an entry
 * lasts only as long as the wrapper object it belongs to. Repeated subscribe and unsubscribe calls
 * on the same wrapper reach the same event source and so share one handler list.
 */
#pragma warning disable 0169 // The field 'xxx' is never used
#pragma warning disable 0649 // Field 'xxx' is never assigned to, and will always have its default value 'yyy'
#nullable enable
namespace ABI.Windows.Devices.Midi2.Enumeration.Legacy
{
    internal static partial class IMidiLegacyPortDeviceWatcherMethods
    {
        /// <summary>
        /// Builds the Added table without a lock. CompareExchange stores the new table only if
        /// _Added_ is still null and returns the field's earlier value. If this thread won, that
        /// value is null and the ?? rereads _Added_, which now holds the new table. If another
        /// thread got there first, its table is returned and the fresh one is discarded. Either way
        /// every caller ends up with the same instance.
        /// </summary>
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceWatcher, global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformationAddedEventArgs>>> MakeAddedTable() =>
            global::System.Threading.Interlocked.CompareExchange(ref _Added_, new(), null) ?? _Added_!;
        /// <summary>
        /// Fast path: once _Added_ is set, it is returned without touching Interlocked.
        /// </summary>
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceWatcher, global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformationAddedEventArgs>>> _Added => _Added_ ?? MakeAddedTable();
        /// <summary>
        /// GetValue runs the factory only when _thisObj has no entry yet. The _obj reference is
        /// captured only at that moment, so later calls for the same _thisObj get the existing
        /// event source even if they pass a different _obj. Each event passes its own constant to
        /// its event source constructor.
        /// </summary>
        internal static WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceWatcher, global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformationAddedEventArgs>> Get_Added2(global::WinRT.IObjectReference _obj,
            object _thisObj) => _Added.GetValue(_thisObj, (key) => new global::WinRT._EventSource_global__Windows_Foundation_TypedEventHandler_global__Windows_Devices_Midi2_Enumeration_Legacy_MidiLegacyPortDeviceWatcher__global__Windows_Devices_Midi2_Enumeration_Legacy_MidiLegacyPortDeviceInformationAddedEventArgs_(_obj, 10));
        /// <summary>
        /// Same lock-free, build-once scheme as the Added table, here for EnumerationCompleted.
        /// </summary>
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceWatcher, object>>> MakeEnumerationCompletedTable() =>
            global::System.Threading.Interlocked.CompareExchange(ref _EnumerationCompleted_, new(), null) ?? _EnumerationCompleted_!;
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceWatcher, object>>> _EnumerationCompleted => _EnumerationCompleted_ ?? MakeEnumerationCompletedTable();
        /// <summary>
        /// EnumerationCompleted and Stopped both use handlers with plain object arguments and the
        /// same event source class. They are told apart only by their separate tables and the
        /// constant given to the constructor.
        /// </summary>
        internal static WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceWatcher, object>> Get_EnumerationCompleted2(global::WinRT.IObjectReference _obj,
            object _thisObj) => _EnumerationCompleted.GetValue(_thisObj, (key) => new global::WinRT._EventSource_global__Windows_Foundation_TypedEventHandler_global__Windows_Devices_Midi2_Enumeration_Legacy_MidiLegacyPortDeviceWatcher__object_(_obj, 16));
        /// <summary>
        /// Same lock-free, build-once scheme for the Removed table.
        /// </summary>
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceWatcher, global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformationRemovedEventArgs>>> MakeRemovedTable() =>
            global::System.Threading.Interlocked.CompareExchange(ref _Removed_, new(), null) ?? _Removed_!;
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceWatcher, global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformationRemovedEventArgs>>> _Removed => _Removed_ ?? MakeRemovedTable();
        /// <summary>
        /// One Removed event source per wrapper, created from the _obj given on that wrapper's
        /// first call.
        /// </summary>
        internal static WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceWatcher, global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformationRemovedEventArgs>> Get_Removed2(global::WinRT.IObjectReference _obj,
            object _thisObj) => _Removed.GetValue(_thisObj, (key) => new global::WinRT._EventSource_global__Windows_Foundation_TypedEventHandler_global__Windows_Devices_Midi2_Enumeration_Legacy_MidiLegacyPortDeviceWatcher__global__Windows_Devices_Midi2_Enumeration_Legacy_MidiLegacyPortDeviceInformationRemovedEventArgs_(_obj, 14));
        /// <summary>
        /// Same lock-free, build-once scheme for the Stopped table, kept separate from
        /// EnumerationCompleted even though the handler type is the same.
        /// </summary>
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceWatcher, object>>> MakeStoppedTable() =>
            global::System.Threading.Interlocked.CompareExchange(ref _Stopped_, new(), null) ?? _Stopped_!;
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceWatcher, object>>> _Stopped => _Stopped_ ?? MakeStoppedTable();
        internal static WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceWatcher, object>> Get_Stopped2(global::WinRT.IObjectReference _obj,
            object _thisObj) => _Stopped.GetValue(_thisObj, (key) => new global::WinRT._EventSource_global__Windows_Foundation_TypedEventHandler_global__Windows_Devices_Midi2_Enumeration_Legacy_MidiLegacyPortDeviceWatcher__object_(_obj, 18));
        /// <summary>
        /// Same lock-free, build-once scheme for the Updated table.
        /// </summary>
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceWatcher, global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformationUpdatedEventArgs>>> MakeUpdatedTable() =>
            global::System.Threading.Interlocked.CompareExchange(ref _Updated_, new(), null) ?? _Updated_!;
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceWatcher, global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformationUpdatedEventArgs>>> _Updated => _Updated_ ?? MakeUpdatedTable();
        /// <summary>
        /// One Updated event source per wrapper, created from the _obj given on that wrapper's
        /// first call.
        /// </summary>
        internal static WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceWatcher, global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformationUpdatedEventArgs>> Get_Updated2(global::WinRT.IObjectReference _obj,
            object _thisObj) => _Updated.GetValue(_thisObj, (key) => new global::WinRT._EventSource_global__Windows_Foundation_TypedEventHandler_global__Windows_Devices_Midi2_Enumeration_Legacy_MidiLegacyPortDeviceWatcher__global__Windows_Devices_Midi2_Enumeration_Legacy_MidiLegacyPortDeviceInformationUpdatedEventArgs_(_obj, 12));
    }
}
#pragma warning restore 0169
#pragma warning restore 0649
