/*
 * Connects the projected MidiCapabilityInquiryDeviceResponder class to its native interface for
 * WinRT interop. A static helper keeps one lazily created weak table of MessageReceived event
 * sources. Each managed wrapper object therefore gets exactly one event source, bound to its
 * native object reference. A marshaling struct converts single objects and arrays between managed
 * wrappers and native interface pointers, mostly by delegating to MarshalInspectable and
 * MarshalInterfaceHelper. An attribute supplies the factory that wraps an incoming inspectable
 * object in the managed class.
 */
namespace ABI.Windows.Devices.Midi2.CapabilityInquiry
{
    using global::System;
    using global::System.ComponentModel;
    using global::System.Runtime.CompilerServices;
    using global::System.Runtime.InteropServices;
    using global::System.Threading;
    using global::ABI.WinRT.Interop;
    using global::WinRT;


    internal static partial class IMidiCapabilityInquiryDeviceResponderMethods
    {
        /// <summary>
        /// Stores a new table in _MessageReceived_ only if the field is still null. When two
        /// threads race, the losing thread's table is dropped and both return the one that was
        /// stored, so every caller shares a single table.
        /// </summary>
        private static ConditionalWeakTable<object, EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryDeviceResponder, global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryMessageReceivedEventArgs>>> MakeMessageReceivedTable()
        {
            Interlocked.CompareExchange(ref _MessageReceived_, new(), null);
            return _MessageReceived_;
        }

        /// <summary>
        /// The fast path reads the field directly and only enters the atomic creation path while
        /// the field is still null.
        /// </summary>
        private static ConditionalWeakTable<object, EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryDeviceResponder, global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryMessageReceivedEventArgs>>> _MessageReceived => _MessageReceived_ ?? MakeMessageReceivedTable();

        /// <summary>
        /// Returns the event source tied to _thisObj and builds it from _obj the first time it is
        /// asked for. Later calls for the same object get the stored source, so adding and removing
        /// handlers reach the same instance. The table holds keys weakly, so an entry does not keep
        /// the wrapper object alive.
        /// </summary>
        internal static EventSource<global::Windows.Foundation.TypedEventHandler<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryDeviceResponder, global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryMessageReceivedEventArgs>> Get_MessageReceived2(IObjectReference _obj, object _thisObj) =>
            _MessageReceived.GetValue(_thisObj, (key) => new global::WinRT._EventSource_global__Windows_Foundation_TypedEventHandler_global__Windows_Devices_Midi2_CapabilityInquiry_MidiCapabilityInquiryDeviceResponder__global__Windows_Devices_Midi2_CapabilityInquiry_MidiCapabilityInquiryMessageReceivedEventArgs_(_obj, 31));
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public struct MidiCapabilityInquiryDeviceResponder
    {
        /// <summary>
        /// A null object gives a null reference instead of a marshaler. Otherwise the object is
        /// marshaled through the IID declared on the helper class.
        /// </summary>
        public static IObjectReference CreateMarshaler(global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryDeviceResponder obj) => obj is not null ? MarshalInspectable<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryDeviceResponder>.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(obj, IMidiCapabilityInquiryDeviceResponderMethods.IID, true) : null;
        public static ObjectReferenceValue CreateMarshaler2(global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryDeviceResponder obj) => MarshalInspectable<object>.CreateMarshaler2(obj, IMidiCapabilityInquiryDeviceResponderMethods.IID);
        /// <summary>
        /// A null reference maps to IntPtr.Zero rather than being passed to the helper.
        /// </summary>
        public static IntPtr GetAbi(IObjectReference value) => value is not null ? MarshalInterfaceHelper<object>.GetAbi(value) : IntPtr.Zero;
        public static global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryDeviceResponder FromAbi(IntPtr thisPtr) => global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryDeviceResponder.FromAbi(thisPtr);
        /// <summary>
        /// Detach takes the raw pointer out of the marshaler, so the marshaler no longer owns the
        /// returned reference. DisposeAbi is the matching release. A null object maps to a zero
        /// pointer.
        /// </summary>
        public static IntPtr FromManaged(global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryDeviceResponder obj) => obj is not null ? CreateMarshaler2(obj).Detach() : (IntPtr)0;
        /// <summary>
        /// Marshals each array element through CreateMarshaler2. DisposeMarshalerArray below
        /// releases the resulting MarshalerArray.
        /// </summary>
        public static MarshalInterfaceHelper<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryDeviceResponder>.MarshalerArray CreateMarshalerArray(global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryDeviceResponder[] array) => MarshalInterfaceHelper<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryDeviceResponder>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        public static (int length, IntPtr data) GetAbiArray(object box) => MarshalInterfaceHelper<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryDeviceResponder>.GetAbiArray(box);
        /// <summary>
        /// Rebuilds managed wrappers one element at a time through FromAbi, which in turn calls the
        /// projected class's own FromAbi.
        /// </summary>
        public static global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryDeviceResponder[] FromAbiArray(object box) => MarshalInterfaceHelper<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryDeviceResponder>.FromAbiArray(box, FromAbi);
        public static void CopyAbiArray(global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryDeviceResponder[] array, object box) => MarshalInterfaceHelper<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryDeviceResponder>.CopyAbiArray(array, box, FromAbi);
        /// <summary>
        /// Each element goes through FromManaged, so null entries become zero pointers and non-null
        /// entries become detached references.
        /// </summary>
        public static (int length, IntPtr data) FromManagedArray(global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryDeviceResponder[] array) => MarshalInterfaceHelper<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryDeviceResponder>.FromManagedArray(array, (o) => FromManaged(o));
        public static void DisposeMarshaler(IObjectReference value) => MarshalInspectable<object>.DisposeMarshaler(value);
        public static void DisposeMarshalerArray(MarshalInterfaceHelper<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryDeviceResponder>.MarshalerArray array) => MarshalInterfaceHelper<global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryDeviceResponder>.DisposeMarshalerArray(array);
        public static void DisposeAbi(IntPtr abi) => MarshalInspectable<object>.DisposeAbi(abi);
        public static unsafe void DisposeAbiArray(object box) => MarshalInspectable<object>.DisposeAbiArray(box);
    }

    /// <summary>
    /// Factory attribute whose CreateInstance wraps the ObjRef of the given inspectable in a new
    /// MidiCapabilityInquiryDeviceResponder. The managed object it returns is backed by that same
    /// native reference.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal sealed class MidiCapabilityInquiryDeviceResponderRcwFactoryAttribute : WinRTImplementationTypeRcwFactoryAttribute
    {
        public override object CreateInstance(IInspectable inspectable) => new global::Windows.Devices.Midi2.CapabilityInquiry.MidiCapabilityInquiryDeviceResponder(inspectable.ObjRef);
    }
}
