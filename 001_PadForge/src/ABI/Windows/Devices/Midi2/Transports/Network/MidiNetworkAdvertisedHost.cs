/*
 * Converts MidiNetworkAdvertisedHost objects between their managed form and native interface
 * pointers, one at a time or as arrays, and provides the matching cleanup calls. The marshal
 * methods use the IID from IMidiNetworkAdvertisedHostMethods, FromAbi delegates to the projected
 * class, and an attribute tells the runtime how to wrap a native object in that class.
 */
namespace ABI.Windows.Devices.Midi2.Transports.Network
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public struct MidiNetworkAdvertisedHost
    {
        /// <summary>
        /// A null host gives a null reference instead of an error. Any other host is marshaled as
        /// its advertised-host interface, using that interface's IID.
        /// </summary>
        public static global::WinRT.IObjectReference CreateMarshaler(global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHost obj) => obj is not null ? global::WinRT.MarshalInspectable<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHost>.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(obj, ABI.Windows.Devices.Midi2.Transports.Network.IMidiNetworkAdvertisedHostMethods.IID, true) : null;
        /// <summary>
        /// Unlike CreateMarshaler, this method does no null check of its own and passes the object
        /// straight to the library helper.
        /// </summary>
        public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHost obj) => global::WinRT.MarshalInspectable<object>.CreateMarshaler2(obj, ABI.Windows.Devices.Midi2.Transports.Network.IMidiNetworkAdvertisedHostMethods.IID, true);

        /// <summary>
        /// A null reference maps to a zero pointer.
        /// </summary>
        public static nint GetAbi(global::WinRT.IObjectReference value) => value is not null ? global::WinRT.MarshalInterfaceHelper<object>.GetAbi(value) : default;

        /// <summary>
        /// Delegates to the projected class's FromAbi.
        /// </summary>
        public static global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHost FromAbi(nint thisPtr) => global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHost.FromAbi(thisPtr);

        /// <summary>
        /// A null host gives a zero pointer. Otherwise Detach takes the raw pointer out of the
        /// marshaler value, so it is no longer tied to that value. DisposeAbi is the matching
        /// release call.
        /// </summary>
        public static nint FromManaged(global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHost obj) => obj is not null ? CreateMarshaler2(obj).Detach() : default;

        /// <summary>
        /// Builds an array marshaler by running CreateMarshaler2 on each element. Release it with
        /// DisposeMarshalerArray.
        /// </summary>
        public static unsafe global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHost>.MarshalerArray CreateMarshalerArray(global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHost[] array) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHost>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        public static unsafe (int length, nint data) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHost>.GetAbiArray(box);
        /// <summary>
        /// Turns each native element back into a managed host through FromAbi.
        /// </summary>
        public static unsafe global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHost[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHost>.FromAbiArray(box, FromAbi);
        public static unsafe void CopyAbiArray(global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHost[] array, object box) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHost>.CopyAbiArray(array, box, FromAbi);
        /// <summary>
        /// Each element goes through FromManaged, so null entries become zero pointers, and the
        /// result is a length plus a data pointer.
        /// </summary>
        public static unsafe (int length, nint data) FromManagedArray(global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHost[] array) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHost>.FromManagedArray(array, (o) => FromManaged(o));

        /// <summary>
        /// Releases a marshaler made by CreateMarshaler.
        /// </summary>
        public static unsafe void DisposeMarshaler(global::WinRT.IObjectReference value) => global::WinRT.MarshalInspectable<object>.DisposeMarshaler(value);
        public static unsafe void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHost>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHost>.DisposeMarshalerArray(array);

        /// <summary>
        /// Releases a pointer returned by FromManaged. DisposeAbiArray does the same for a boxed
        /// native array.
        /// </summary>
        public static unsafe void DisposeAbi(nint abi) => global::WinRT.MarshalInspectable<object>.DisposeAbi(abi);
        public static unsafe void DisposeAbiArray(object box) => global::WinRT.MarshalInspectable<object>.DisposeAbiArray(box);
    }

    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class MidiNetworkAdvertisedHostRcwFactoryAttribute : global::WinRT.WinRTImplementationTypeRcwFactoryAttribute
    {
        /// <summary>
        /// Wraps the inspectable's object reference in a new managed MidiNetworkAdvertisedHost.
        /// </summary>
        public override object CreateInstance(global::WinRT.IInspectable inspectable) => new global::Windows.Devices.Midi2.Transports.Network.MidiNetworkAdvertisedHost(inspectable.ObjRef);
    }
}
