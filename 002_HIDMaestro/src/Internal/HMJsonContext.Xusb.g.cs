#pragma warning disable
namespace HIDMaestro.Internal
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Runtime.InteropServices;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
    internal sealed partial class HMJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private void XInputSpecSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::HIDMaestro.Internal.XInputSpec value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }


            writer.WriteStartObject();
            writer.WriteString(PropName_via, value.Via);
            writer.WriteString(PropName_subType, value.SubType);
            writer.WritePropertyName(PropName_flags);
            this.ListStringSerializeHandler(writer, value.Flags);
            writer.WritePropertyName(PropName_battery);
            this.XInputBatterySpecSerializeHandler(writer, value.Battery);
            writer.WritePropertyName(PropName_information);
            this.XInputIdSpecSerializeHandler(writer, value.Information);
            writer.WritePropertyName(PropName_capabilities);
            this.XInputCapabilitiesSpecSerializeHandler(writer, value.Capabilities);
            writer.WriteEndObject();
        }


        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::XusbAnswerSpec> XusbAnswerSpec
        {
            get => this._XusbAnswerSpec ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::XusbAnswerSpec>)Options.GetTypeInfo(typeof(global::XusbAnswerSpec));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::XusbAnswerSpec> Create_XusbAnswerSpec(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::XusbAnswerSpec>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::XusbAnswerSpec> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::XusbAnswerSpec>
                {
                    ObjectCreator = static () => new global::XusbAnswerSpec(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => XusbAnswerSpecPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::XusbAnswerSpec).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = XusbAnswerSpecSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::XusbAnswerSpec>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] XusbAnswerSpecPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[7];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::XusbAnswerSpec),
                Converter = null,
                Getter = static obj => ((global::XusbAnswerSpec)obj).Name,
                Setter = static (obj, value) => ((global::XusbAnswerSpec)obj).Name = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Name",
                JsonPropertyName = "name",
                AttributeProviderFactory = static () => typeof(global::XusbAnswerSpec).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.String), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };

            var property0 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String?>(options, info0);

            properties[0] = property0;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::XusbAnswerSpec),
                Converter = null,
                Getter = static obj => ((global::XusbAnswerSpec)obj).Ioctl,
                Setter = static (obj, value) => ((global::XusbAnswerSpec)obj).Ioctl = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Ioctl",
                JsonPropertyName = "ioctl",
                AttributeProviderFactory = static () => typeof(global::XusbAnswerSpec).GetProperty("Ioctl", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.String), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };

            var property1 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String?>(options, info1);

            properties[1] = property1;

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::XusbAnswerSpec),
                Converter = null,
                Getter = static obj => ((global::XusbAnswerSpec)obj).MinOutput,
                Setter = static (obj, value) => ((global::XusbAnswerSpec)obj).MinOutput = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "MinOutput",
                JsonPropertyName = "minOutput",
                AttributeProviderFactory = static () => typeof(global::XusbAnswerSpec).GetProperty("MinOutput", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.Int32), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };

            var property2 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Int32>(options, info2);

            properties[2] = property2;

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::XusbAnswerSpec),
                Converter = null,
                Getter = static obj => ((global::XusbAnswerSpec)obj).Mode,
                Setter = static (obj, value) => ((global::XusbAnswerSpec)obj).Mode = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Mode",
                JsonPropertyName = "mode",
                AttributeProviderFactory = static () => typeof(global::XusbAnswerSpec).GetProperty("Mode", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.String), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };

            var property3 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String?>(options, info3);

            properties[3] = property3;

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::XusbAnswerSpec),
                Converter = null,
                Getter = static obj => ((global::XusbAnswerSpec)obj).Bytes,
                Setter = static (obj, value) => ((global::XusbAnswerSpec)obj).Bytes = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Bytes",
                JsonPropertyName = "bytes",
                AttributeProviderFactory = static () => typeof(global::XusbAnswerSpec).GetProperty("Bytes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.String), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };

            var property4 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String?>(options, info4);

            properties[4] = property4;

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::XusbAnswerSpec),
                Converter = null,
                Getter = static obj => ((global::XusbAnswerSpec)obj).Size,
                Setter = static (obj, value) => ((global::XusbAnswerSpec)obj).Size = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Size",
                JsonPropertyName = "size",
                AttributeProviderFactory = static () => typeof(global::XusbAnswerSpec).GetProperty("Size", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.Nullable<global::System.Int32>), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };

            var property5 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Int32?>(options, info5);

            properties[5] = property5;

            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::XusbFieldSpec>?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::XusbAnswerSpec),
                Converter = null,
                Getter = static obj => ((global::XusbAnswerSpec)obj).Fields,
                Setter = static (obj, value) => ((global::XusbAnswerSpec)obj).Fields = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Fields",
                JsonPropertyName = "fields",
                AttributeProviderFactory = static () => typeof(global::XusbAnswerSpec).GetProperty("Fields", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.Collections.Generic.List<global::XusbFieldSpec>), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };

            var property6 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::XusbFieldSpec>?>(options, info6);

            properties[6] = property6;
            return properties;
        }

        private void XusbAnswerSpecSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::XusbAnswerSpec value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }


            writer.WriteStartObject();
            writer.WriteString(PropName_name, value.Name);
            writer.WriteString(PropName_ioctl, value.Ioctl);
            writer.WriteNumber(PropName_minOutput, value.MinOutput);
            writer.WriteString(PropName_mode, value.Mode);
            writer.WriteString(PropName_bytes, value.Bytes);
            writer.WritePropertyName(PropName_size);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Size, this.NullableInt32);
            writer.WritePropertyName(PropName_fields);
            this.ListXusbFieldSpecSerializeHandler(writer, value.Fields);
            writer.WriteEndObject();
        }


        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::XusbFieldSpec> XusbFieldSpec
        {
            get => this._XusbFieldSpec ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::XusbFieldSpec>)Options.GetTypeInfo(typeof(global::XusbFieldSpec));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::XusbFieldSpec> Create_XusbFieldSpec(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::XusbFieldSpec>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::XusbFieldSpec> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::XusbFieldSpec>
                {
                    ObjectCreator = static () => new global::XusbFieldSpec(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => XusbFieldSpecPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::XusbFieldSpec).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = XusbFieldSpecSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::XusbFieldSpec>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] XusbFieldSpecPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::XusbFieldSpec),
                Converter = null,
                Getter = static obj => ((global::XusbFieldSpec)obj).At,
                Setter = static (obj, value) => ((global::XusbFieldSpec)obj).At = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "At",
                JsonPropertyName = "at",
                AttributeProviderFactory = static () => typeof(global::XusbFieldSpec).GetProperty("At", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.Int32), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };

            var property0 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Int32>(options, info0);

            properties[0] = property0;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::XusbFieldSpec),
                Converter = null,
                Getter = static obj => ((global::XusbFieldSpec)obj).Value,
                Setter = static (obj, value) => ((global::XusbFieldSpec)obj).Value = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Value",
                JsonPropertyName = "value",
                AttributeProviderFactory = static () => typeof(global::XusbFieldSpec).GetProperty("Value", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.String), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };

            var property1 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String?>(options, info1);

            properties[1] = property1;
            return properties;
        }

        private void XusbFieldSpecSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::XusbFieldSpec value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }


            writer.WriteStartObject();
            writer.WriteNumber(PropName_at, value.At);
            writer.WriteString(PropName_value, value.Value);
            writer.WriteEndObject();
        }


        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::XusbModelSpec> XusbModelSpec
        {
            get => this._XusbModelSpec ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::XusbModelSpec>)Options.GetTypeInfo(typeof(global::XusbModelSpec));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::XusbModelSpec> Create_XusbModelSpec(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::XusbModelSpec>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::XusbModelSpec> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::XusbModelSpec>
                {
                    ObjectCreator = static () => new global::XusbModelSpec(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => XusbModelSpecPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::XusbModelSpec).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = XusbModelSpecSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::XusbModelSpec>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore
