/*
 * Keeps one event source per managed watcher object for each of five watcher events, and supplies
 * marshaling helpers plus wrapper factories for two projected enumeration classes. Each event has
 * a lazily created ConditionalWeakTable keyed by the managed object. A Get_*2 call looks up or
 * builds the source for that object, so repeated calls for the same object and event reach the
 * same source, and the entry goes away once the object is collected. The structs convert between
 * managed instances and raw ABI pointers, turning null into null or IntPtr.Zero, and the attribute
 * classes wrap a received inspectable's object reference in the projected class.
 */
namespace ABI.Windows.Devices.Midi2.Enumeration
{
    #nullable enable
    internal static partial class IMidiEndpointDeviceWatcherMethods
    {
        /// <summary>
        /// Slow path of _Added, reached only while the backing field is null, and it may be entered
        /// by several threads at once.
        /// </summary>
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceWatcher, global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceInformationAddedEventArgs>>> MakeAddedTable()
        {
            // CompareExchange stores the fresh table only if the field is still null, so in a race
            // one table wins and the others are dropped. Its result is discarded because the next
            // line rereads the field, which gives every caller the winning instance and not the
            // table it just built.
            _ = global::System.Threading.Interlocked.CompareExchange(ref _Added_, new global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceWatcher, global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceInformationAddedEventArgs>>>(), null);
            return _Added_;
        }
        /// <summary>
        /// The fast path reads the field directly and calls MakeAddedTable only when it is null, so
        /// after first use no interlocked operation is made.
        /// </summary>
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceWatcher, global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceInformationAddedEventArgs>>> _Added => _Added_ ?? MakeAddedTable();
        
        /// <summary>
        /// Returns the Added event source for the managed object _thisObj, creating it on first
        /// request. The table holds _thisObj weakly, so the entry lives only as long as that
        /// object. Under a race GetValue may run the factory more than once, but only one result is
        /// stored and returned to all callers.
        /// </summary>
        internal static ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceWatcher, global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceInformationAddedEventArgs>> Get_Added2(global::WinRT.IObjectReference _obj, object _thisObj)
        {
            // The lambda ignores its key and captures _obj. The source is therefore bound to the
            // object reference given on the first call for this _thisObj, and later calls with a
            // different _obj still get the cached source.
            return _Added.GetValue(_thisObj, (key) =>
            {
                // The integer passed with _obj is fixed for this event, differs in each of the
                // five getters, and is forwarded unchanged to the generated event-source type.
                return new global::WinRT._EventSource_global__Windows_Foundation_TypedEventHandler_global__Windows_Devices_Midi2_Enumeration_MidiEndpointDeviceWatcher__global__Windows_Devices_Midi2_Enumeration_MidiEndpointDeviceInformationAddedEventArgs_(_obj, 10);
            });
        }
        /// <summary>
        /// Uses the same publish-once scheme as MakeAddedTable, for a table whose handler takes a
        /// plain object as its second argument instead of a dedicated event-args type.
        /// </summary>
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceWatcher, object>>> MakeEnumerationCompletedTable()
        {
            _ = global::System.Threading.Interlocked.CompareExchange(ref _EnumerationCompleted_, new global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceWatcher, object>>>(), null);
            return _EnumerationCompleted_;
        }
        /// <summary>
        /// The backing field is checked first, so the interlocked path runs only while no table has
        /// been published.
        /// </summary>
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceWatcher, object>>> _EnumerationCompleted => _EnumerationCompleted_ ?? MakeEnumerationCompletedTable();
        
        /// <summary>
        /// Gives the per-object EnumerationCompleted source. This getter and Get_Stopped2 build the
        /// same generated event-source class, and only their constants and separate tables keep the
        /// two events apart.
        /// </summary>
        internal static ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceWatcher, object>> Get_EnumerationCompleted2(global::WinRT.IObjectReference _obj, object _thisObj)
        {
            return _EnumerationCompleted.GetValue(_thisObj, (key) =>
            {
                // The constant 16 here and 18 in Get_Stopped2 are the only difference between the
                // two constructions; swapping them would swap the events the sources are bound to.
                return new global::WinRT._EventSource_global__Windows_Foundation_TypedEventHandler_global__Windows_Devices_Midi2_Enumeration_MidiEndpointDeviceWatcher__object_(_obj, 16);
            });
        }
        /// <summary>
        /// Publishes the Removed table once under races, in the same way as the other Make*Table
        /// methods.
        /// </summary>
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceWatcher, global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceInformationRemovedEventArgs>>> MakeRemovedTable()
        {
            _ = global::System.Threading.Interlocked.CompareExchange(ref _Removed_, new global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceWatcher, global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceInformationRemovedEventArgs>>>(), null);
            return _Removed_;
        }
        /// <summary>
        /// The lazy accessor keeps the Removed table unallocated until a Removed source is first
        /// requested.
        /// </summary>
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceWatcher, global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceInformationRemovedEventArgs>>> _Removed => _Removed_ ?? MakeRemovedTable();
        
        /// <summary>
        /// Returns the one Removed source stored for _thisObj. Its handler carries the
        /// removed-event arguments type, so it cannot share a table with Added or Updated.
        /// </summary>
        internal static ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceWatcher, global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceInformationRemovedEventArgs>> Get_Removed2(global::WinRT.IObjectReference _obj, object _thisObj)
        {
            return _Removed.GetValue(_thisObj, (key) =>
            {
                // The source is created with the _obj of the first request and the Removed
                // constant 12.
                return new global::WinRT._EventSource_global__Windows_Foundation_TypedEventHandler_global__Windows_Devices_Midi2_Enumeration_MidiEndpointDeviceWatcher__global__Windows_Devices_Midi2_Enumeration_MidiEndpointDeviceInformationRemovedEventArgs_(_obj, 12);
            });
        }
        /// <summary>
        /// Publishes the Stopped table. Its value type matches the EnumerationCompleted table, but
        /// it is a separate static table.
        /// </summary>
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceWatcher, object>>> MakeStoppedTable()
        {
            _ = global::System.Threading.Interlocked.CompareExchange(ref _Stopped_, new global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceWatcher, object>>>(), null);
            return _Stopped_;
        }
        /// <summary>
        /// Falls back to MakeStoppedTable only while the field is null.
        /// </summary>
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceWatcher, object>>> _Stopped => _Stopped_ ?? MakeStoppedTable();
        
        /// <summary>
        /// Kept in its own table even though the value type matches EnumerationCompleted, so a
        /// Stopped source and an EnumerationCompleted source for the same watcher never replace
        /// each other.
        /// </summary>
        internal static ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceWatcher, object>> Get_Stopped2(global::WinRT.IObjectReference _obj, object _thisObj)
        {
            return _Stopped.GetValue(_thisObj, (key) =>
            {
                return new global::WinRT._EventSource_global__Windows_Foundation_TypedEventHandler_global__Windows_Devices_Midi2_Enumeration_MidiEndpointDeviceWatcher__object_(_obj, 18);
            });
        }
        /// <summary>
        /// Publishes the Updated table once, with the losing table of any race discarded.
        /// </summary>
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceWatcher, global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceInformationUpdatedEventArgs>>> MakeUpdatedTable()
        {
            _ = global::System.Threading.Interlocked.CompareExchange(ref _Updated_, new global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceWatcher, global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceInformationUpdatedEventArgs>>>(), null);
            return _Updated_;
        }
        /// <summary>
        /// Avoids the interlocked call after the first Updated request.
        /// </summary>
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceWatcher, global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceInformationUpdatedEventArgs>>> _Updated => _Updated_ ?? MakeUpdatedTable();
        
        /// <summary>
        /// Returns the Updated source for _thisObj. Like the other getters, it is created only on
        /// first request and then reused until _thisObj is collected.
        /// </summary>
        internal static ABI.WinRT.Interop.EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceWatcher, global::Windows.Devices.Midi2.Enumeration.MidiEndpointDeviceInformationUpdatedEventArgs>> Get_Updated2(global::WinRT.IObjectReference _obj, object _thisObj)
        {
            return _Updated.GetValue(_thisObj, (key) =>
            {
                // Built from the captured _obj and the Updated constant 14. The key argument is
                // unused here as in the other factories.
                return new global::WinRT._EventSource_global__Windows_Foundation_TypedEventHandler_global__Windows_Devices_Midi2_Enumeration_MidiEndpointDeviceWatcher__global__Windows_Devices_Midi2_Enumeration_MidiEndpointDeviceInformationUpdatedEventArgs_(_obj, 14);
            });
        }
    }
}
namespace ABI.Windows.Devices.Midi2.Enumeration
{
    /// <summary>
    /// Holds static marshaling helpers for the projected Midi1PortNameTableEntry class and no
    /// instance state, and is hidden from editor completion. Single values and arrays each get
    /// create, convert and dispose members. Single-value conversions go through CreateMarshaler2 or
    /// the class's own FromAbi.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public struct Midi1PortNameTableEntry
    {
        /// <summary>
        /// A null input gives null and no marshaler. Otherwise obj is wrapped for the interface
        /// identified by IMidi1PortNameTableEntryMethods.IID.
        /// </summary>
        public static global::WinRT.IObjectReference CreateMarshaler(global::Windows.Devices.Midi2.Enumeration.Midi1PortNameTableEntry obj) => obj is not null ? global::WinRT.MarshalInspectable<global::Windows.Devices.Midi2.Enumeration.Midi1PortNameTableEntry>.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(obj, IMidi1PortNameTableEntryMethods.IID, true /* boxed */) : null;
        /// <summary>
        /// Has no null check of its own. FromManaged filters null before calling it, and
        /// CreateMarshalerArray calls it for each element.
        /// </summary>
        public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::Windows.Devices.Midi2.Enumeration.Midi1PortNameTableEntry obj) => global::WinRT.MarshalInspectable<object>.CreateMarshaler2(obj, IMidi1PortNameTableEntryMethods.IID, true /* boxed */);
        /// <summary>
        /// A null reference yields IntPtr.Zero, the ABI form of null.
        /// </summary>
        public static nint GetAbi(global::WinRT.IObjectReference value) => value is not null ? global::WinRT.MarshalInterfaceHelper<object>.GetAbi(value) : global::System.IntPtr.Zero;
        /// <summary>
        /// Passes the pointer unchanged to the projected class's static FromAbi.
        /// </summary>
        public static global::Windows.Devices.Midi2.Enumeration.Midi1PortNameTableEntry FromAbi(nint thisPtr) => global::Windows.Devices.Midi2.Enumeration.Midi1PortNameTableEntry.FromAbi(thisPtr);
        /// <summary>
        /// Detach takes the raw pointer out of the marshaler, so the returned reference belongs to
        /// the caller, who can release it through DisposeAbi. Null becomes IntPtr.Zero without
        /// creating a marshaler.
        /// </summary>
        public static nint FromManaged(global::Windows.Devices.Midi2.Enumeration.Midi1PortNameTableEntry obj) => obj is not null ? CreateMarshaler2(obj).Detach() : global::System.IntPtr.Zero;
        /// <summary>
        /// Converts each element with CreateMarshaler2, so array elements use the same IID and
        /// boxing flag as single values. The result is released with DisposeMarshalerArray.
        /// </summary>
        public static global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.Midi1PortNameTableEntry>.MarshalerArray CreateMarshalerArray(global::Windows.Devices.Midi2.Enumeration.Midi1PortNameTableEntry[] array) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.Midi1PortNameTableEntry>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        public static (int length, nint data) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.Midi1PortNameTableEntry>.GetAbiArray(box);
        /// <summary>
        /// Converts elements back with this struct's FromAbi, the same path used for a single
        /// pointer, and CopyAbiArray does the same.
        /// </summary>
        public static global::Windows.Devices.Midi2.Enumeration.Midi1PortNameTableEntry[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.Midi1PortNameTableEntry>.FromAbiArray(box, FromAbi);
        public static void CopyAbiArray(global::Windows.Devices.Midi2.Enumeration.Midi1PortNameTableEntry[] array, object box) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.Midi1PortNameTableEntry>.CopyAbiArray(array, box, FromAbi);
        /// <summary>
        /// Uses FromManaged for each element, so null elements become IntPtr.Zero and non-null ones
        /// are detached references.
        /// </summary>
        public static (int length, nint data) FromManagedArray(global::Windows.Devices.Midi2.Enumeration.Midi1PortNameTableEntry[] array) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.Midi1PortNameTableEntry>.FromManagedArray(array, (o) => FromManaged(o));
        /// <summary>
        /// Disposal of single marshalers, ABI pointers and ABI arrays goes through
        /// MarshalInspectable&lt;object&gt;, the same instantiation that CreateMarshaler2 uses.
        /// </summary>
        public static void DisposeMarshaler(global::WinRT.IObjectReference value) =>  global::WinRT.MarshalInspectable<object>.DisposeMarshaler(value);
        public static void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.Midi1PortNameTableEntry>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.Midi1PortNameTableEntry>.DisposeMarshalerArray(array);
        public static void DisposeAbi(nint abi) => global::WinRT.MarshalInspectable<object>.DisposeAbi(abi);
        public static void DisposeAbiArray(object box) => global::WinRT.MarshalInspectable<object>.DisposeAbiArray(box);
    }
}
namespace ABI.Windows.Devices.Midi2.Enumeration
{
    /// <summary>
    /// Lets the runtime turn a received inspectable into a Midi1PortNameTableEntry instance.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class Midi1PortNameTableEntryRcwFactoryAttribute : global::WinRT.WinRTImplementationTypeRcwFactoryAttribute
    {
        /// <summary>
        /// The inspectable itself is not kept. Only its ObjRef is passed to the projected class
        /// constructor.
        /// </summary>
        public override object CreateInstance(global::WinRT.IInspectable inspectable)
        {
            return new global::Windows.Devices.Midi2.Enumeration.Midi1PortNameTableEntry(inspectable.ObjRef);
        }
    }
}
namespace ABI.Windows.Devices.Midi2.Enumeration
{
    /// <summary>
    /// Provides the same set of marshaling helpers as Midi1PortNameTableEntry, keyed to
    /// IMidiDeclaredDeviceIdentityMethods.IID, with pointers turned back into objects through
    /// MidiDeclaredDeviceIdentity.FromAbi.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public struct MidiDeclaredDeviceIdentity
    {
        /// <summary>
        /// Returns null rather than a marshaler when obj is null.
        /// </summary>
        public static global::WinRT.IObjectReference CreateMarshaler(global::Windows.Devices.Midi2.Enumeration.MidiDeclaredDeviceIdentity obj) => obj is not null ? global::WinRT.MarshalInspectable<global::Windows.Devices.Midi2.Enumeration.MidiDeclaredDeviceIdentity>.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(obj, IMidiDeclaredDeviceIdentityMethods.IID, true /* boxed */) : null;
        public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::Windows.Devices.Midi2.Enumeration.MidiDeclaredDeviceIdentity obj) => global::WinRT.MarshalInspectable<object>.CreateMarshaler2(obj, IMidiDeclaredDeviceIdentityMethods.IID, true /* boxed */);
        /// <summary>
        /// Gives IntPtr.Zero for a null reference instead of calling the helper.
        /// </summary>
        public static nint GetAbi(global::WinRT.IObjectReference value) => value is not null ? global::WinRT.MarshalInterfaceHelper<object>.GetAbi(value) : global::System.IntPtr.Zero;
        public static global::Windows.Devices.Midi2.Enumeration.MidiDeclaredDeviceIdentity FromAbi(nint thisPtr) => global::Windows.Devices.Midi2.Enumeration.MidiDeclaredDeviceIdentity.FromAbi(thisPtr);
        /// <summary>
        /// Non-null objects are detached into a caller-owned pointer, and null becomes IntPtr.Zero.
        /// </summary>
        public static nint FromManaged(global::Windows.Devices.Midi2.Enumeration.MidiDeclaredDeviceIdentity obj) => obj is not null ? CreateMarshaler2(obj).Detach() : global::System.IntPtr.Zero;
        /// <summary>
        /// Each element goes through CreateMarshaler2, matching the single-value IID and boxing.
        /// </summary>
        public static global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.MidiDeclaredDeviceIdentity>.MarshalerArray CreateMarshalerArray(global::Windows.Devices.Midi2.Enumeration.MidiDeclaredDeviceIdentity[] array) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.MidiDeclaredDeviceIdentity>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        public static (int length, nint data) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.MidiDeclaredDeviceIdentity>.GetAbiArray(box);
        public static global::Windows.Devices.Midi2.Enumeration.MidiDeclaredDeviceIdentity[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.MidiDeclaredDeviceIdentity>.FromAbiArray(box, FromAbi);
        public static void CopyAbiArray(global::Windows.Devices.Midi2.Enumeration.MidiDeclaredDeviceIdentity[] array, object box) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.MidiDeclaredDeviceIdentity>.CopyAbiArray(array, box, FromAbi);
        /// <summary>
        /// Elements go through FromManaged, so nulls in the array map to IntPtr.Zero.
        /// </summary>
        public static (int length, nint data) FromManagedArray(global::Windows.Devices.Midi2.Enumeration.MidiDeclaredDeviceIdentity[] array) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.MidiDeclaredDeviceIdentity>.FromManagedArray(array, (o) => FromManaged(o));
        /// <summary>
        /// Disposal pairs with creation: single marshalers and ABI values use
        /// MarshalInspectable&lt;object&gt;, and marshaler arrays use the typed
        /// MarshalInterfaceHelper.
        /// </summary>
        public static void DisposeMarshaler(global::WinRT.IObjectReference value) =>  global::WinRT.MarshalInspectable<object>.DisposeMarshaler(value);
        public static void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.MidiDeclaredDeviceIdentity>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.MidiDeclaredDeviceIdentity>.DisposeMarshalerArray(array);
        public static void DisposeAbi(nint abi) => global::WinRT.MarshalInspectable<object>.DisposeAbi(abi);
        public static void DisposeAbiArray(object box) => global::WinRT.MarshalInspectable<object>.DisposeAbiArray(box);
    }
}
namespace ABI.Windows.Devices.Midi2.Enumeration
{
    /// <summary>
    /// Builds a MidiDeclaredDeviceIdentity around an inspectable received from the runtime.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class MidiDeclaredDeviceIdentityRcwFactoryAttribute : global::WinRT.WinRTImplementationTypeRcwFactoryAttribute
    {
        /// <summary>
        /// Only the inspectable's ObjRef reaches the constructor. The returned object is the
        /// projected class and not the inspectable passed in.
        /// </summary>
        public override object CreateInstance(global::WinRT.IInspectable inspectable)
        {
            return new global::Windows.Devices.Midi2.Enumeration.MidiDeclaredDeviceIdentity(inspectable.ObjRef);
        }
    }
}
