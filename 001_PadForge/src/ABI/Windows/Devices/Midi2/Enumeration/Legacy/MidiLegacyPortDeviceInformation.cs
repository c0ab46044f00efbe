/*
 * Converts MidiLegacyPortDeviceInformation objects between managed code and native interface
 * pointers. The attribute class wraps an incoming inspectable object in the managed class. The
 * struct's static helpers turn managed values and arrays into native references and back, using
 * the interface IID of IMidiLegacyPortDeviceInformationMethods. Matching Dispose methods release
 * the native references those helpers produced.
 */
using global::System.Runtime.InteropServices;

#pragma warning disable 0169 // The field 'xxx' is never used
#pragma warning disable 0649 // Field 'xxx' is never assigned to, and will always have its default value 'yyy'
#nullable enable
namespace ABI.Windows.Devices.Midi2.Enumeration.Legacy
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class MidiLegacyPortDeviceInformationRcwFactoryAttribute : global::WinRT.WinRTImplementationTypeRcwFactoryAttribute
    {
        /// <summary>
        /// Wraps the object reference held by the incoming inspectable in a new managed instance.
        /// </summary>
        public override object CreateInstance(global::WinRT.IInspectable inspectable) => new global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformation(inspectable.ObjRef);
    }
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public struct MidiLegacyPortDeviceInformation
    {
        /// <summary>
        /// A null object gives a null reference instead of calling the marshaler.
        /// </summary>
        public static global::WinRT.IObjectReference CreateMarshaler(global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformation obj) => obj is not null ? global::WinRT.MarshalInspectable<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformation>.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(obj, global::ABI.Windows.Devices.Midi2.Enumeration.Legacy.IMidiLegacyPortDeviceInformationMethods.IID, true) : null;
        /// <summary>
        /// Unlike CreateMarshaler, this form does no null check of its own and passes obj straight
        /// to the helper.
        /// </summary>
        public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformation obj) => global::WinRT.MarshalInspectable<object>.CreateMarshaler2(obj, global::ABI.Windows.Devices.Midi2.Enumeration.Legacy.IMidiLegacyPortDeviceInformationMethods.IID, true);
        /// <summary>
        /// A null reference maps to a zero pointer.
        /// </summary>
        public static nint GetAbi(global::WinRT.IObjectReference value) => value is not null ? global::WinRT.MarshalInterfaceHelper<object>.GetAbi(value) : (nint)0;
        public static global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformation FromAbi(nint thisPtr) => global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformation.FromAbi(thisPtr);
        
        /// <summary>
        /// Detach takes the pointer out of the ObjectReferenceValue so it is not released here. The
        /// caller then owns it and must release it, for example with DisposeAbi. A null object
        /// gives zero.
        /// </summary>
        public static nint FromManaged(global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformation obj) => obj is not null ? CreateMarshaler2(obj).Detach() : (nint)0;
        /// <summary>
        /// Marshals each element through CreateMarshaler2. The result is released with
        /// DisposeMarshalerArray.
        /// </summary>
        public static global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformation>.MarshalerArray CreateMarshalerArray(global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformation[] array) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformation>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        public static (int length, nint data) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformation>.GetAbiArray(box);
        /// <summary>
        /// Converts each native element through FromAbi.
        /// </summary>
        public static global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformation[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformation>.FromAbiArray(box, FromAbi);
        public static void CopyAbiArray(global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformation[] array, object box) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformation>.CopyAbiArray(array, box, FromAbi);
        /// <summary>
        /// Marshals each element through FromManaged, so every element pointer carries a reference
        /// that must be released later.
        /// </summary>
        public static (int length, nint data) FromManagedArray(global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformation[] array) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformation>.FromManagedArray(array, (o) => FromManaged(o));
        /// <summary>
        /// Releases a reference made by CreateMarshaler.
        /// </summary>
        public static void DisposeMarshaler(global::WinRT.IObjectReference value) => global::WinRT.MarshalInspectable<object>.DisposeMarshaler(value);
        public static void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformation>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::Windows.Devices.Midi2.Enumeration.Legacy.MidiLegacyPortDeviceInformation>.DisposeMarshalerArray(array);
        /// <summary>
        /// Releases a raw pointer such as one returned by FromManaged.
        /// </summary>
        public static void DisposeAbi(nint abi) => global::WinRT.MarshalInspectable<object>.DisposeAbi(abi);
        public static void DisposeAbiArray(object box) => global::WinRT.MarshalInspectable<object>.DisposeAbiArray(box);
    }
}
#pragma warning restore 0169
#pragma warning restore 0649
