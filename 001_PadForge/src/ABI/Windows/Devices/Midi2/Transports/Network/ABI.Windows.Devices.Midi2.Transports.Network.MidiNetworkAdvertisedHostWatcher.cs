/*
 * Lazily creates and caches one event-source wrapper per watcher object for each of five watcher
 * events: host added, host removed, host updated, enumeration completed and stopped. Each event
 * follows the same three-step pattern: a Make…Table method installs a shared ConditionalWeakTable
 * with a thread-safe compare-and-swap, a private property returns that table and creates it on
 * first use, and a Get_…2 method looks up or builds the event source for the given watcher.
 * Because the tables are keyed weakly on the managed watcher object, a cached event source is
 * released once its watcher is collected.
 */
namespace ABI.Windows.Devices.Midi2.Transports.Network
{
    internal static partial class IMidiNetworkAdvertisedHostWatcherMethods
    {
        /// <summary>
        /// Two threads can both find _Added_ null and each build a table. CompareExchange stores a
        /// new table only while the field is still null, so one table is kept and the other is
        /// dropped. Returning the field instead of the local new instance means both threads get
        /// the same table.
        /// </summary>
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostWatcher, global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostAddedEventArgs>>> MakeAddedTable()
        {
           global::System.Threading.Interlocked.CompareExchange(ref _Added_, new global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostWatcher, global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostAddedEventArgs>>>(), null);
           return _Added_;
        }
        /// <summary>
        /// The property checks the field first, so after the first call no new table is built and
        /// no interlocked operation runs.
        /// </summary>
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostWatcher, global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostAddedEventArgs>>> _Added
        {
            get
            {
                return _Added_ ?? MakeAddedTable();
            }
        }

        /// <summary>
        /// Returns the same event source every time it is called for the same _thisObj, so adding
        /// and removing handlers through it always acts on one shared subscription state. GetValue
        /// runs the factory only when no entry exists for that key, and it stores one result per
        /// key even if two threads race. _obj is read only when a new entry is created.
        /// </summary>
        internal static ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostWatcher, global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostAddedEventArgs>> Get_Added2(global::WinRT.IObjectReference _obj, object _thisObj)
        {
            return _Added.GetValue(_thisObj, (key) =>
            {
                // The integer passed to the event source is fixed for this event. Each of the five
                // events passes a different value: 10, 12, 14, 16 or 18.
                return new global::WinRT._EventSource_global__Windows_Foundation_TypedEventHandler_global__Windows_Devices_Midi2_Transports_Network_MidiNetworkAdvertisedHostWatcher__global__Windows_Devices_Midi2_Transports_Network_MidiNetworkAdvertisedHostAddedEventArgs_(_obj, 10);
            });
        }
        /// <summary>
        /// Same lazy, race-tolerant setup as the Added table, for the enumeration-completed event.
        /// Its handler's second type argument is plain object instead of an event-args class.
        /// </summary>
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostWatcher, object>>> MakeEnumerationCompletedTable()
        {
           global::System.Threading.Interlocked.CompareExchange(ref _EnumerationCompleted_, new global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostWatcher, object>>>(), null);
           return _EnumerationCompleted_;
        }
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostWatcher, object>>> _EnumerationCompleted
        {
            get
            {
                return _EnumerationCompleted_ ?? MakeEnumerationCompletedTable();
            }
        }

        /// <summary>
        /// The EnumerationCompleted and Stopped events use the same event-source class and differ
        /// only in the integer they pass. Their separate tables keep the two events' caches from
        /// mixing even for one watcher.
        /// </summary>
        internal static ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostWatcher, object>> Get_EnumerationCompleted2(global::WinRT.IObjectReference _obj, object _thisObj)
        {
            return _EnumerationCompleted.GetValue(_thisObj, (key) =>
            {
                return new global::WinRT._EventSource_global__Windows_Foundation_TypedEventHandler_global__Windows_Devices_Midi2_Transports_Network_MidiNetworkAdvertisedHostWatcher__object_(_obj, 16);
            });
        }
        /// <summary>
        /// Lazily installs the shared table for the Removed event, with the same compare-and-swap
        /// rule as the other tables.
        /// </summary>
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostWatcher, global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostRemovedEventArgs>>> MakeRemovedTable()
        {
           global::System.Threading.Interlocked.CompareExchange(ref _Removed_, new global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostWatcher, global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostRemovedEventArgs>>>(), null);
           return _Removed_;
        }
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostWatcher, global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostRemovedEventArgs>>> _Removed
        {
            get
            {
                return _Removed_ ?? MakeRemovedTable();
            }
        }

        /// <summary>
        /// Returns one cached Removed event source per watcher, built from _obj the first time the
        /// watcher is seen.
        /// </summary>
        internal static ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostWatcher, global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostRemovedEventArgs>> Get_Removed2(global::WinRT.IObjectReference _obj, object _thisObj)
        {
            return _Removed.GetValue(_thisObj, (key) =>
            {
                return new global::WinRT._EventSource_global__Windows_Foundation_TypedEventHandler_global__Windows_Devices_Midi2_Transports_Network_MidiNetworkAdvertisedHostWatcher__global__Windows_Devices_Midi2_Transports_Network_MidiNetworkAdvertisedHostRemovedEventArgs_(_obj, 12);
            });
        }
        /// <summary>
        /// Lazily installs the shared table for the Stopped event. A race between threads still
        /// leaves one table in the field.
        /// </summary>
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostWatcher, object>>> MakeStoppedTable()
        {
           global::System.Threading.Interlocked.CompareExchange(ref _Stopped_, new global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostWatcher, object>>>(), null);
           return _Stopped_;
        }
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostWatcher, object>>> _Stopped
        {
            get
            {
                return _Stopped_ ?? MakeStoppedTable();
            }
        }

        /// <summary>
        /// Shares its event-source class with EnumerationCompleted but passes 18 instead of 16, so
        /// the two events stay distinct.
        /// </summary>
        internal static ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostWatcher, object>> Get_Stopped2(global::WinRT.IObjectReference _obj, object _thisObj)
        {
            return _Stopped.GetValue(_thisObj, (key) =>
            {
                return new global::WinRT._EventSource_global__Windows_Foundation_TypedEventHandler_global__Windows_Devices_Midi2_Transports_Network_MidiNetworkAdvertisedHostWatcher__object_(_obj, 18);
            });
        }
        /// <summary>
        /// Lazily installs the shared table for the Updated event, in the same way as the other
        /// four tables.
        /// </summary>
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostWatcher, global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostUpdatedEventArgs>>> MakeUpdatedTable()
        {
           global::System.Threading.Interlocked.CompareExchange(ref _Updated_, new global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostWatcher, global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostUpdatedEventArgs>>>(), null);
           return _Updated_;
        }
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostWatcher, global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostUpdatedEventArgs>>> _Updated
        {
            get
            {
                return _Updated_ ?? MakeUpdatedTable();
            }
        }

        /// <summary>
        /// Returns one cached Updated event source per watcher. It follows the same
        /// lookup-or-create rule as the other Get_…2 methods.
        /// </summary>
        internal static ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostWatcher, global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHostUpdatedEventArgs>> Get_Updated2(global::WinRT.IObjectReference _obj, object _thisObj)
        {
            return _Updated.GetValue(_thisObj, (key) =>
            {
                return new global::WinRT._EventSource_global__Windows_Foundation_TypedEventHandler_global__Windows_Devices_Midi2_Transports_Network_MidiNetworkAdvertisedHostWatcher__global__Windows_Devices_Midi2_Transports_Network_MidiNetworkAdvertisedHostUpdatedEventArgs_(_obj, 14);
            });
        }
    }
}
