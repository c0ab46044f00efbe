#pragma warning disable 1591

namespace HIDMaestro.Internal;

using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

internal sealed partial class HMJsonContext
    : global::System.Text.Json.Serialization.JsonSerializerContext
    , IJsonTypeInfoResolver
{
        /// <summary>
        /// Builds the read/write metadata for UsbAudioControlSpec's eight properties. A property's
        /// array index fixes its key order when the metadata path writes JSON. That order matches
        /// the fast handler below: unitId, controlInterface, function, muteCur, then the four
        /// volume values.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] UsbAudioControlSpecPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The length must equal the number of slots assigned below, 0 through 7.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[8];

                // UnitId is a byte, so reading accepts only whole JSON numbers from 0 to 255. A
                // value such as 256 or -1 fails with a JsonException instead of wrapping.
                // NumberHandling is null here, so a quoted "5" is accepted only if the options
                // allow reading numbers from strings.
                var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<byte>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::HIDMaestro.Internal.UsbAudioControlSpec),
                    Converter = null,
                    Getter = static obj => ((global::HIDMaestro.Internal.UsbAudioControlSpec)obj).UnitId,
                    Setter = static (obj, value) => ((global::HIDMaestro.Internal.UsbAudioControlSpec)obj).UnitId = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "UnitId",
                    JsonPropertyName = "unitId",
                    AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.UsbAudioControlSpec).GetProperty("UnitId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(byte), global::System.Array.Empty<global::System.Type>(), modifiers: null),
                };
                properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<byte>(options, info0);
                var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<byte>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::HIDMaestro.Internal.UsbAudioControlSpec),
                    Converter = null,
                    Getter = static obj => ((global::HIDMaestro.Internal.UsbAudioControlSpec)obj).ControlInterface,
                    Setter = static (obj, value) => ((global::HIDMaestro.Internal.UsbAudioControlSpec)obj).ControlInterface = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "ControlInterface",
                    JsonPropertyName = "controlInterface",
                    AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.UsbAudioControlSpec).GetProperty("ControlInterface", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(byte), global::System.Array.Empty<global::System.Type>(), modifiers: null),
                };
                properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<byte>(options, info1);
                var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::HIDMaestro.Internal.UsbAudioControlSpec),
                    Converter = null,
                    Getter = static obj => ((global::HIDMaestro.Internal.UsbAudioControlSpec)obj).Function,
                    Setter = static (obj, value) => ((global::HIDMaestro.Internal.UsbAudioControlSpec)obj).Function = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "Function",
                    JsonPropertyName = "function",
                    AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.UsbAudioControlSpec).GetProperty("Function", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
                };
                properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
                // Function is declared as a non-nullable string. When the options enable
                // RespectNullableAnnotations, writing a null Function or reading "function": null
                // throws. Otherwise these two flags have no effect and null passes through.
                properties[2].IsGetNullable = false;
                properties[2].IsSetNullable = false;
                var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<byte>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::HIDMaestro.Internal.UsbAudioControlSpec),
                    Converter = null,
                    Getter = static obj => ((global::HIDMaestro.Internal.UsbAudioControlSpec)obj).MuteCur,
                    Setter = static (obj, value) => ((global::HIDMaestro.Internal.UsbAudioControlSpec)obj).MuteCur = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "MuteCur",
                    JsonPropertyName = "muteCur",
                    AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.UsbAudioControlSpec).GetProperty("MuteCur", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(byte), global::System.Array.Empty<global::System.Type>(), modifiers: null),
                };
                properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<byte>(options, info3);
                // VolumeMinRaw, VolumeMaxRaw, VolumeResRaw and VolumeCurRaw are shorts, so each
                // JSON value must lie between -32768 and 32767. For example, 40000 is rejected on
                // read rather than truncated.
                var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<short>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::HIDMaestro.Internal.UsbAudioControlSpec),
                    Converter = null,
                    Getter = static obj => ((global::HIDMaestro.Internal.UsbAudioControlSpec)obj).VolumeMinRaw,
                    Setter = static (obj, value) => ((global::HIDMaestro.Internal.UsbAudioControlSpec)obj).VolumeMinRaw = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "VolumeMinRaw",
                    JsonPropertyName = "volumeMinRaw",
                    AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.UsbAudioControlSpec).GetProperty("VolumeMinRaw", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(short), global::System.Array.Empty<global::System.Type>(), modifiers: null),
                };
                properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<short>(options, info4);
                var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<short>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::HIDMaestro.Internal.UsbAudioControlSpec),
                    Converter = null,
                    Getter = static obj => ((global::HIDMaestro.Internal.UsbAudioControlSpec)obj).VolumeMaxRaw,
                    Setter = static (obj, value) => ((global::HIDMaestro.Internal.UsbAudioControlSpec)obj).VolumeMaxRaw = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "VolumeMaxRaw",
                    JsonPropertyName = "volumeMaxRaw",
                    AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.UsbAudioControlSpec).GetProperty("VolumeMaxRaw", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(short), global::System.Array.Empty<global::System.Type>(), modifiers: null),
                };
                properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<short>(options, info5);
                var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<short>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::HIDMaestro.Internal.UsbAudioControlSpec),
                    Converter = null,
                    Getter = static obj => ((global::HIDMaestro.Internal.UsbAudioControlSpec)obj).VolumeResRaw,
                    Setter = static (obj, value) => ((global::HIDMaestro.Internal.UsbAudioControlSpec)obj).VolumeResRaw = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "VolumeResRaw",
                    JsonPropertyName = "volumeResRaw",
                    AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.UsbAudioControlSpec).GetProperty("VolumeResRaw", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(short), global::System.Array.Empty<global::System.Type>(), modifiers: null),
                };
                properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<short>(options, info6);
                var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<short>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::HIDMaestro.Internal.UsbAudioControlSpec),
                    Converter = null,
                    Getter = static obj => ((global::HIDMaestro.Internal.UsbAudioControlSpec)obj).VolumeCurRaw,
                    Setter = static (obj, value) => ((global::HIDMaestro.Internal.UsbAudioControlSpec)obj).VolumeCurRaw = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "VolumeCurRaw",
                    JsonPropertyName = "volumeCurRaw",
                    AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.UsbAudioControlSpec).GetProperty("VolumeCurRaw", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(short), global::System.Array.Empty<global::System.Type>(), modifiers: null),
                };
                properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<short>(options, info7);

            return properties;
        }

        /// <summary>
        /// Writer used in place of the metadata-driven path when the options allow it. It emits the
        /// same eight keys in the same order as UsbAudioControlSpecPropInit, so the output does not
        /// depend on which path runs. Adding or renaming a property means changing both.
        /// </summary>
        private void UsbAudioControlSpecSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::HIDMaestro.Internal.UsbAudioControlSpec? value)
        {
            // A null spec becomes a JSON null, not an empty object or an exception.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();


            writer.WriteNumber(PropName_unitId, value.UnitId);
            writer.WriteNumber(PropName_controlInterface, value.ControlInterface);
            // When the string is null, Utf8JsonWriter.WriteString writes a JSON null, so a null
            // Function comes out as "function": null.
            writer.WriteString(PropName_function, value.Function);
            writer.WriteNumber(PropName_muteCur, value.MuteCur);
            writer.WriteNumber(PropName_volumeMinRaw, value.VolumeMinRaw);
            writer.WriteNumber(PropName_volumeMaxRaw, value.VolumeMaxRaw);
            writer.WriteNumber(PropName_volumeResRaw, value.VolumeResRaw);
            writer.WriteNumber(PropName_volumeCurRaw, value.VolumeCurRaw);

            writer.WriteEndObject();
        }

/// <summary>
/// Fetches the UsbAudioStreamSpec metadata from Options on first use and keeps it in the field. The
/// ??= takes no lock, so two threads racing on first use may both call GetTypeInfo, and the later
/// assignment wins.
/// </summary>
public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.UsbAudioStreamSpec> UsbAudioStreamSpec
        {
            // The cast holds because GetTypeInfo returns metadata built for the exact type
            // requested.
            get => _UsbAudioStreamSpec ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.UsbAudioStreamSpec>)Options.GetTypeInfo(typeof(global::HIDMaestro.Internal.UsbAudioStreamSpec));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.UsbAudioStreamSpec> Create_UsbAudioStreamSpec(global::System.Text.Json.JsonSerializerOptions options)
        {
            // If the options carry a converter for UsbAudioStreamSpec added at run time, that
            // converter wins and the generated object metadata below is skipped entirely.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.Internal.UsbAudioStreamSpec>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.UsbAudioStreamSpec> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::HIDMaestro.Internal.UsbAudioStreamSpec>
                {
                    // Reading always starts from the parameterless constructor, so keys missing
                    // from the JSON leave whatever defaults that constructor sets.
                    ObjectCreator = static () => new global::HIDMaestro.Internal.UsbAudioStreamSpec(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => UsbAudioStreamSpecPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.UsbAudioStreamSpec).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = UsbAudioStreamSpecSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::HIDMaestro.Internal.UsbAudioStreamSpec>(options, objectInfo);
                // Null means no type-level override, so number handling comes from the options.
                jsonTypeInfo.NumberHandling = null;
            }

            // This is set on both paths, including the custom-converter one, so the returned
            // metadata always names this context as its resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] UsbAudioStreamSpecPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // Five slots, filled 0 through 4. Index order is also the key order on write.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[5];

                // Channels, BitsPerSample, SampleRateHz and ChannelConfig are ints, so each
                // accepts only whole numbers in Int32 range. For example, 2147483648 or 44.1 fails
                // to read.
                var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::HIDMaestro.Internal.UsbAudioStreamSpec),
                    Converter = null,
                    Getter = static obj => ((global::HIDMaestro.Internal.UsbAudioStreamSpec)obj).Channels,
                    Setter = static (obj, value) => ((global::HIDMaestro.Internal.UsbAudioStreamSpec)obj).Channels = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "Channels",
                    JsonPropertyName = "channels",
                    AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.UsbAudioStreamSpec).GetProperty("Channels", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(int), global::System.Array.Empty<global::System.Type>(), modifiers: null),
                };
                properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info0);
                var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::HIDMaestro.Internal.UsbAudioStreamSpec),
                    Converter = null,
                    Getter = static obj => ((global::HIDMaestro.Internal.UsbAudioStreamSpec)obj).BitsPerSample,
                    Setter = static (obj, value) => ((global::HIDMaestro.Internal.UsbAudioStreamSpec)obj).BitsPerSample = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "BitsPerSample",
                    JsonPropertyName = "bitsPerSample",
                    AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.UsbAudioStreamSpec).GetProperty("BitsPerSample", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(int), global::System.Array.Empty<global::System.Type>(), modifiers: null),
                };
                properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info1);
                var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::HIDMaestro.Internal.UsbAudioStreamSpec),
                    Converter = null,
                    Getter = static obj => ((global::HIDMaestro.Internal.UsbAudioStreamSpec)obj).SampleRateHz,
                    Setter = static (obj, value) => ((global::HIDMaestro.Internal.UsbAudioStreamSpec)obj).SampleRateHz = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "SampleRateHz",
                    JsonPropertyName = "sampleRateHz",
                    AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.UsbAudioStreamSpec).GetProperty("SampleRateHz", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(int), global::System.Array.Empty<global::System.Type>(), modifiers: null),
                };
                properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info2);
                var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::HIDMaestro.Internal.UsbAudioStreamSpec),
                    Converter = null,
                    Getter = static obj => ((global::HIDMaestro.Internal.UsbAudioStreamSpec)obj).ChannelConfig,
                    Setter = static (obj, value) => ((global::HIDMaestro.Internal.UsbAudioStreamSpec)obj).ChannelConfig = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "ChannelConfig",
                    JsonPropertyName = "channelConfig",
                    AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.UsbAudioStreamSpec).GetProperty("ChannelConfig", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(int), global::System.Array.Empty<global::System.Type>(), modifiers: null),
                };
                properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info3);
                // ChannelRoles maps a JSON array of strings to a List<string>.
                var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<string>>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::HIDMaestro.Internal.UsbAudioStreamSpec),
                    Converter = null,
                    Getter = static obj => ((global::HIDMaestro.Internal.UsbAudioStreamSpec)obj).ChannelRoles,
                    Setter = static (obj, value) => ((global::HIDMaestro.Internal.UsbAudioStreamSpec)obj).ChannelRoles = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "ChannelRoles",
                    JsonPropertyName = "channelRoles",
                    AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.UsbAudioStreamSpec).GetProperty("ChannelRoles", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Collections.Generic.List<string>), global::System.Array.Empty<global::System.Type>(), modifiers: null),
                };
                properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<string>>(options, info4);
                // Like Function, this list is declared non-nullable. Under
                // RespectNullableAnnotations, a null list on write or "channelRoles": null on read
                // throws. Otherwise null passes through.
                properties[4].IsGetNullable = false;
                properties[4].IsSetNullable = false;

            return properties;
        }

        /// <summary>
        /// Writer used in place of the metadata path for UsbAudioStreamSpec. It uses the same five
        /// keys in the same order as UsbAudioStreamSpecPropInit, and both must change together.
        /// </summary>
        private void UsbAudioStreamSpecSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::HIDMaestro.Internal.UsbAudioStreamSpec? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();


            writer.WriteNumber(PropName_channels, value.Channels);
            writer.WriteNumber(PropName_bitsPerSample, value.BitsPerSample);
            writer.WriteNumber(PropName_sampleRateHz, value.SampleRateHz);
            writer.WriteNumber(PropName_channelConfig, value.ChannelConfig);
            // The key must be written first because the list handler writes only the array value.
            // Utf8JsonWriter rejects a bare value inside an object unless validation is turned
            // off.
            writer.WritePropertyName(PropName_channelRoles);
            ListStringSerializeHandler(writer, value.ChannelRoles);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Same first-use, unlocked caching as UsbAudioStreamSpec above.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.UsbConfigurationSpec> UsbConfigurationSpec
        {
            get => _UsbConfigurationSpec ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.UsbConfigurationSpec>)Options.GetTypeInfo(typeof(global::HIDMaestro.Internal.UsbConfigurationSpec));
        }
}
#pragma warning restore 1591
