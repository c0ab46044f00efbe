#pragma warning disable CS8618

namespace HIDMaestro.Internal
{
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
    using global::System.Diagnostics.CodeAnalysis;

    internal sealed partial class ModelJsonContext
        : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private JsonTypeInfo<global::HIDMaestro.Internal.MemorySegmentSpec> Create_MemorySegmentSpec(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.Internal.MemorySegmentSpec>(options, out JsonTypeInfo<global::HIDMaestro.Internal.MemorySegmentSpec> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::HIDMaestro.Internal.MemorySegmentSpec>
                {
                    ObjectCreator = static () => new global::HIDMaestro.Internal.MemorySegmentSpec(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => MemorySegmentSpecPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.MemorySegmentSpec).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = MemorySegmentSpecSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::HIDMaestro.Internal.MemorySegmentSpec>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] MemorySegmentSpecPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[6];

            var info0 = new JsonPropertyInfoValues<global::HIDMaestro.Internal.HexNumber>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.MemorySegmentSpec),
                Converter = null,
                Getter = static (obj) => ((global::HIDMaestro.Internal.MemorySegmentSpec)obj).At,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.MemorySegmentSpec)obj).At = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "At",
                JsonPropertyName = "at",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.MemorySegmentSpec).GetProperty("At", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::HIDMaestro.Internal.HexNumber), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

            var info1 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.MemorySegmentSpec),
                Converter = null,
                Getter = static (obj) => ((global::HIDMaestro.Internal.MemorySegmentSpec)obj).Hex,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.MemorySegmentSpec)obj).Hex = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Hex",
                JsonPropertyName = "hex",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.MemorySegmentSpec).GetProperty("Hex", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

            var info2 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.MemorySegmentSpec),
                Converter = null,
                Getter = static (obj) => ((global::HIDMaestro.Internal.MemorySegmentSpec)obj).Value,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.MemorySegmentSpec)obj).Value = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Value",
                JsonPropertyName = "value",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.MemorySegmentSpec).GetProperty("Value", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

            var info3 = new JsonPropertyInfoValues<global::System.Nullable<int>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.MemorySegmentSpec),
                Converter = null,
                Getter = static (obj) => ((global::HIDMaestro.Internal.MemorySegmentSpec)obj).Length,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.MemorySegmentSpec)obj).Length = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Length",
                JsonPropertyName = "length",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.MemorySegmentSpec).GetProperty("Length", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Nullable<int>), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);

            var info4 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.MemorySegmentSpec),
                Converter = null,
                Getter = static (obj) => ((global::HIDMaestro.Internal.MemorySegmentSpec)obj).Encoding,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.MemorySegmentSpec)obj).Encoding = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Encoding",
                JsonPropertyName = "encoding",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.MemorySegmentSpec).GetProperty("Encoding", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);

            var info5 = new JsonPropertyInfoValues<global::System.Nullable<int>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.MemorySegmentSpec),
                Converter = null,
                Getter = static (obj) => ((global::HIDMaestro.Internal.MemorySegmentSpec)obj).Add,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.MemorySegmentSpec)obj).Add = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Add",
                JsonPropertyName = "add",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.MemorySegmentSpec).GetProperty("Add", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Nullable<int>), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);

            return properties;
        }

        private void MemorySegmentSpecSerializeHandler(Utf8JsonWriter writer, global::HIDMaestro.Internal.MemorySegmentSpec? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WritePropertyName(PropName_at);
            JsonSerializer.Serialize(writer, value.At, HexNumber);

            global::System.String? valueHex = value.Hex;
            if (valueHex != null)
            {
                writer.WriteString(PropName_hex, valueHex);
            }

            global::System.String? valueValue = value.Value;
            if (valueValue != null)
            {
                writer.WriteString(PropName_value, valueValue);
            }

            global::System.Nullable<int> valueLength = value.Length;
            if (valueLength.HasValue)
            {
                writer.WritePropertyName(PropName_length);
                JsonSerializer.Serialize(writer, valueLength, NullableInt32);
            }

            global::System.String? valueEncoding = value.Encoding;
            if (valueEncoding != null)
            {
                writer.WriteString(PropName_encoding, valueEncoding);
            }

            global::System.Nullable<int> valueAdd = value.Add;
            if (valueAdd.HasValue)
            {
                writer.WritePropertyName(PropName_add);
                JsonSerializer.Serialize(writer, valueAdd, NullableInt32);
            }

            writer.WriteEndObject();
        }
        /// <summary>
        /// Gets the <see cref="JsonTypeInfo{T}"/> for <see cref="global::HIDMaestro.Internal.MemorySpec"/>.
        /// </summary>
        public JsonTypeInfo<global::HIDMaestro.Internal.MemorySpec> MemorySpec
        {
            get => _MemorySpec ??= (JsonTypeInfo<global::HIDMaestro.Internal.MemorySpec>)Options.GetTypeInfo(typeof(global::HIDMaestro.Internal.MemorySpec));
        }

        private JsonTypeInfo<global::HIDMaestro.Internal.MemorySpec> Create_MemorySpec(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.Internal.MemorySpec>(options, out JsonTypeInfo<global::HIDMaestro.Internal.MemorySpec> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::HIDMaestro.Internal.MemorySpec>
                {
                    ObjectCreator = static () => new global::HIDMaestro.Internal.MemorySpec(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => MemorySpecPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.MemorySpec).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = MemorySpecSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::HIDMaestro.Internal.MemorySpec>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] MemorySpecPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[4];

            var info0 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.MemorySpec),
                Converter = null,
                Getter = static (obj) => ((global::HIDMaestro.Internal.MemorySpec)obj).Name,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.MemorySpec)obj).Name = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = "name",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.MemorySpec).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new JsonPropertyInfoValues<global::HIDMaestro.Internal.HexSize>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.MemorySpec),
                Converter = null,
                Getter = static (obj) => ((global::HIDMaestro.Internal.MemorySpec)obj).Size,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.MemorySpec)obj).Size = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Size",
                JsonPropertyName = "size",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.MemorySpec).GetProperty("Size", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::HIDMaestro.Internal.HexSize), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

            var info2 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.MemorySpec),
                Converter = null,
                Getter = static (obj) => ((global::HIDMaestro.Internal.MemorySpec)obj).Fill,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.MemorySpec)obj).Fill = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Fill",
                JsonPropertyName = "fill",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.MemorySpec).GetProperty("Fill", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

            var info3 = new JsonPropertyInfoValues<global::System.Collections.Generic.List<global::HIDMaestro.Internal.MemorySegmentSpec>?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.MemorySpec),
                Converter = null,
                Getter = static (obj) => ((global::HIDMaestro.Internal.MemorySpec)obj).Segments,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.MemorySpec)obj).Segments = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Segments",
                JsonPropertyName = "segments",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.MemorySpec).GetProperty("Segments", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Collections.Generic.List<global::HIDMaestro.Internal.MemorySegmentSpec>), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);

            return properties;
        }

        private void MemorySpecSerializeHandler(Utf8JsonWriter writer, global::HIDMaestro.Internal.MemorySpec? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            global::System.String? valueName = value.Name;
            if (valueName != null)
            {
                writer.WriteString(PropName_name, valueName);
            }

            writer.WritePropertyName(PropName_size);
            JsonSerializer.Serialize(writer, value.Size, HexSize);

            global::System.String? valueFill = value.Fill;
            if (valueFill != null)
            {
                writer.WriteString(PropName_fill, valueFill);
            }

            global::System.Collections.Generic.List<global::HIDMaestro.Internal.MemorySegmentSpec>? valueSegments = value.Segments;
            if (valueSegments != null)
            {
                writer.WritePropertyName(PropName_segments);
                ListMemorySegmentSpecSerializeHandler(writer, valueSegments);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Gets the <see cref="JsonTypeInfo{T}"/> for <see cref="global::HIDMaestro.Internal.MemoryWriteSpec"/>.
        /// </summary>
        public JsonTypeInfo<global::HIDMaestro.Internal.MemoryWriteSpec> MemoryWriteSpec
        {
            get => _MemoryWriteSpec ??= (JsonTypeInfo<global::HIDMaestro.Internal.MemoryWriteSpec>)Options.GetTypeInfo(typeof(global::HIDMaestro.Internal.MemoryWriteSpec));
        }

        private JsonTypeInfo<global::HIDMaestro.Internal.MemoryWriteSpec> Create_MemoryWriteSpec(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.Internal.MemoryWriteSpec>(options, out JsonTypeInfo<global::HIDMaestro.Internal.MemoryWriteSpec> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::HIDMaestro.Internal.MemoryWriteSpec>
                {
                    ObjectCreator = static () => new global::HIDMaestro.Internal.MemoryWriteSpec(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => MemoryWriteSpecPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.MemoryWriteSpec).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = MemoryWriteSpecSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::HIDMaestro.Internal.MemoryWriteSpec>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
