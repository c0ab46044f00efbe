namespace HIDMaestro.Internal
{
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.Collections.Immutable;
    using global::System.Globalization;
    using global::System.IO;
    using global::System.Runtime.CompilerServices;
    using global::System.Text.Encodings.Web;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Converters;
    using global::System.Text.Json.Serialization.Metadata;

    internal sealed partial class ModelJsonContext
    {
        private JsonTypeInfo<global::HIDMaestro.Internal.InputReportSpec> Create_InputReportSpec(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.Internal.InputReportSpec>(options, out JsonTypeInfo<global::HIDMaestro.Internal.InputReportSpec> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::HIDMaestro.Internal.InputReportSpec> objectInfo = new JsonObjectInfoValues<global::HIDMaestro.Internal.InputReportSpec>
                {
                    ObjectCreator = static () => new global::HIDMaestro.Internal.InputReportSpec(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => ModelJsonContext.InputReportSpecPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.InputReportSpec).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Type.EmptyTypes, modifiers: null),
                    SerializeHandler = InputReportSpecSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static JsonPropertyInfo[] InputReportSpecPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[6];
            JsonPropertyInfoValues<string> info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.InputReportSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.InputReportSpec)obj).Name,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.InputReportSpec)obj).Name = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = "name",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.InputReportSpec).GetProperty("Name", System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            JsonPropertyInfoValues<string> info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.InputReportSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.InputReportSpec)obj).ReportId,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.InputReportSpec)obj).ReportId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ReportId",
                JsonPropertyName = "reportId",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.InputReportSpec).GetProperty("ReportId", System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

            JsonPropertyInfoValues<int> info2 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.InputReportSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.InputReportSpec)obj).Size,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.InputReportSpec)obj).Size = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Size",
                JsonPropertyName = "size",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.InputReportSpec).GetProperty("Size", System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(int), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

            JsonPropertyInfoValues<global::HIDMaestro.Internal.ConditionText> info3 = new JsonPropertyInfoValues<global::HIDMaestro.Internal.ConditionText>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.InputReportSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.InputReportSpec)obj).While,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.InputReportSpec)obj).While = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "While",
                JsonPropertyName = "while",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.InputReportSpec).GetProperty("While", System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::HIDMaestro.Internal.ConditionText), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);

            JsonPropertyInfoValues<string> info4 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.InputReportSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.InputReportSpec)obj).Send,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.InputReportSpec)obj).Send = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Send",
                JsonPropertyName = "send",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.InputReportSpec).GetProperty("Send", System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);

            JsonPropertyInfoValues<global::System.Collections.Generic.List<global::HIDMaestro.Internal.ProgramOpSpec>> info5 = new JsonPropertyInfoValues<global::System.Collections.Generic.List<global::HIDMaestro.Internal.ProgramOpSpec>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.InputReportSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.InputReportSpec)obj).Program,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.InputReportSpec)obj).Program = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Program",
                JsonPropertyName = "program",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.InputReportSpec).GetProperty("Program", System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Collections.Generic.List<global::HIDMaestro.Internal.ProgramOpSpec>), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);
            properties[5].IsGetNullable = false;
            properties[5].IsSetNullable = false;

            return properties;
        }

        private void InputReportSpecSerializeHandler(Utf8JsonWriter writer, global::HIDMaestro.Internal.InputReportSpec? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            string? nameValue = value.Name;
            if (nameValue != null)
            {
                writer.WriteString(PropName_name, nameValue);
            }

            string? reportIdValue = value.ReportId;
            if (reportIdValue != null)
            {
                writer.WriteString(PropName_reportId, reportIdValue);
            }

            writer.WriteNumber(PropName_size, value.Size);

            var whileValue = value.While;
            if (whileValue is not null)
            {
                writer.WritePropertyName(PropName_while);
                JsonSerializer.Serialize(writer, whileValue, this.ConditionText);
            }

            string? sendValue = value.Send;
            if (sendValue != null)
            {
                writer.WriteString(PropName_send, sendValue);
            }

            var programValue = value.Program;
            if (programValue != null)
            {
                writer.WritePropertyName(PropName_program);
                ListProgramOpSpecSerializeHandler(writer, programValue);
            }

            writer.WriteEndObject();
        }
        public JsonTypeInfo<global::HIDMaestro.Internal.LiveFeatureReportSpec> LiveFeatureReportSpec => _LiveFeatureReportSpec ?? (_LiveFeatureReportSpec = (JsonTypeInfo<global::HIDMaestro.Internal.LiveFeatureReportSpec>)Options.GetTypeInfo(typeof(global::HIDMaestro.Internal.LiveFeatureReportSpec)));

        private JsonTypeInfo<global::HIDMaestro.Internal.LiveFeatureReportSpec> Create_LiveFeatureReportSpec(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.Internal.LiveFeatureReportSpec>(options, out JsonTypeInfo<global::HIDMaestro.Internal.LiveFeatureReportSpec> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::HIDMaestro.Internal.LiveFeatureReportSpec> objectInfo = new JsonObjectInfoValues<global::HIDMaestro.Internal.LiveFeatureReportSpec>
                {
                    ObjectCreator = static () => new global::HIDMaestro.Internal.LiveFeatureReportSpec(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => ModelJsonContext.LiveFeatureReportSpecPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.LiveFeatureReportSpec).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Type.EmptyTypes, modifiers: null),
                    SerializeHandler = LiveFeatureReportSpecSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static JsonPropertyInfo[] LiveFeatureReportSpecPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[3];
            JsonPropertyInfoValues<string> info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.LiveFeatureReportSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.LiveFeatureReportSpec)obj).ReportId,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.LiveFeatureReportSpec)obj).ReportId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ReportId",
                JsonPropertyName = "reportId",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.LiveFeatureReportSpec).GetProperty("ReportId", System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            JsonPropertyInfoValues<int> info1 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.LiveFeatureReportSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.LiveFeatureReportSpec)obj).Size,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.LiveFeatureReportSpec)obj).Size = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Size",
                JsonPropertyName = "size",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.LiveFeatureReportSpec).GetProperty("Size", System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(int), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

            JsonPropertyInfoValues<global::System.Collections.Generic.List<global::HIDMaestro.Internal.ProgramOpSpec>> info2 = new JsonPropertyInfoValues<global::System.Collections.Generic.List<global::HIDMaestro.Internal.ProgramOpSpec>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.LiveFeatureReportSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.LiveFeatureReportSpec)obj).Program,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.LiveFeatureReportSpec)obj).Program = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Program",
                JsonPropertyName = "program",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.LiveFeatureReportSpec).GetProperty("Program", System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Collections.Generic.List<global::HIDMaestro.Internal.ProgramOpSpec>), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            return properties;
        }

        private void LiveFeatureReportSpecSerializeHandler(Utf8JsonWriter writer, global::HIDMaestro.Internal.LiveFeatureReportSpec? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            string? reportIdValue = value.ReportId;
            if (reportIdValue != null)
            {
                writer.WriteString(PropName_reportId, reportIdValue);
            }

            writer.WriteNumber(PropName_size, value.Size);

            var programValue = value.Program;
            if (programValue != null)
            {
                writer.WritePropertyName(PropName_program);
                ListProgramOpSpecSerializeHandler(writer, programValue);
            }

            writer.WriteEndObject();
        }
        public JsonTypeInfo<global::HIDMaestro.Internal.MaskedStoreSpec> MaskedStoreSpec => _MaskedStoreSpec ?? (_MaskedStoreSpec = (JsonTypeInfo<global::HIDMaestro.Internal.MaskedStoreSpec>)Options.GetTypeInfo(typeof(global::HIDMaestro.Internal.MaskedStoreSpec)));

        private JsonTypeInfo<global::HIDMaestro.Internal.MaskedStoreSpec> Create_MaskedStoreSpec(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.Internal.MaskedStoreSpec>(options, out JsonTypeInfo<global::HIDMaestro.Internal.MaskedStoreSpec> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::HIDMaestro.Internal.MaskedStoreSpec> objectInfo = new JsonObjectInfoValues<global::HIDMaestro.Internal.MaskedStoreSpec>
                {
                    ObjectCreator = static () => new global::HIDMaestro.Internal.MaskedStoreSpec(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => ModelJsonContext.MaskedStoreSpecPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.MaskedStoreSpec).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Type.EmptyTypes, modifiers: null),
                    SerializeHandler = MaskedStoreSpecSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static JsonPropertyInfo[] MaskedStoreSpecPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[2];
            JsonPropertyInfoValues<int> info0 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.MaskedStoreSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.MaskedStoreSpec)obj).Byte,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.MaskedStoreSpec)obj).Byte = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Byte",
                JsonPropertyName = "byte",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.MaskedStoreSpec).GetProperty("Byte", System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(int), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

            JsonPropertyInfoValues<string> info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.MaskedStoreSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.MaskedStoreSpec)obj).Mask,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.MaskedStoreSpec)obj).Mask = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Mask",
                JsonPropertyName = "mask",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.MaskedStoreSpec).GetProperty("Mask", System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            return properties;
        }

        private void MaskedStoreSpecSerializeHandler(Utf8JsonWriter writer, global::HIDMaestro.Internal.MaskedStoreSpec? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteNumber(PropName_byte, value.Byte);

            string? maskValue = value.Mask;
            if (maskValue != null)
            {
                writer.WriteString(PropName_mask, maskValue);
            }

            writer.WriteEndObject();
        }
        public JsonTypeInfo<global::HIDMaestro.Internal.MemorySegmentSpec> MemorySegmentSpec => _MemorySegmentSpec ?? (_MemorySegmentSpec = (JsonTypeInfo<global::HIDMaestro.Internal.MemorySegmentSpec>)Options.GetTypeInfo(typeof(global::HIDMaestro.Internal.MemorySegmentSpec)));
    }
}
