#pragma warning disable CS0162
namespace HIDMaestro.Internal
{
    internal sealed partial class HMJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] PortFlagSpecPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];
            var info0Values = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.PortFlagSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.PortFlagSpec)obj).Name,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.PortFlagSpec)obj).Name = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = "name",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.PortFlagSpec).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0Values);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            var info1Values = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.PortFlagSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.PortFlagSpec)obj).Value,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.PortFlagSpec)obj).Value = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Value",
                JsonPropertyName = "value",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.PortFlagSpec).GetProperty("Value", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1Values);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            var info2Values = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.PortFlagSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.PortFlagSpec)obj).Default,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.PortFlagSpec)obj).Default = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Default",
                JsonPropertyName = "default",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.PortFlagSpec).GetProperty("Default", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info2Values);
            return properties;
        }

        private void PortFlagSpecSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::HIDMaestro.Internal.PortFlagSpec value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_name, value.Name);
            writer.WriteString(PropName_value, value.Value);
            writer.WriteBoolean(PropName_default, value.Default);

            writer.WriteEndObject();
        }
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
#pragma warning disable CA1216
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.PortSnapshotSpec> PortSnapshotSpec
#pragma warning restore CA1216
        {
            get => _PortSnapshotSpec ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.PortSnapshotSpec>)Options.GetTypeInfo(typeof(global::HIDMaestro.Internal.PortSnapshotSpec));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.PortSnapshotSpec> Create_PortSnapshotSpec(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.Internal.PortSnapshotSpec>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.PortSnapshotSpec> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::HIDMaestro.Internal.PortSnapshotSpec>
                {
                    ObjectCreator = static () => new global::HIDMaestro.Internal.PortSnapshotSpec(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => PortSnapshotSpecPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.PortSnapshotSpec).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = PortSnapshotSpecSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] PortSnapshotSpecPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];
            var info0Values = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.PortSnapshotSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.PortSnapshotSpec)obj).Name,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.PortSnapshotSpec)obj).Name = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = "name",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.PortSnapshotSpec).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0Values);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            var info1Values = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.PortSnapshotSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.PortSnapshotSpec)obj).On,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.PortSnapshotSpec)obj).On = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "On",
                JsonPropertyName = "on",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.PortSnapshotSpec).GetProperty("On", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1Values);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            return properties;
        }

        private void PortSnapshotSpecSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::HIDMaestro.Internal.PortSnapshotSpec value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_name, value.Name);
            writer.WriteString(PropName_on, value.On);

            writer.WriteEndObject();
        }
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
#pragma warning disable CA1216
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.PortsSpec> PortsSpec
#pragma warning restore CA1216
        {
            get => _PortsSpec ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.PortsSpec>)Options.GetTypeInfo(typeof(global::HIDMaestro.Internal.PortsSpec));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.PortsSpec> Create_PortsSpec(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.Internal.PortsSpec>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.PortsSpec> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::HIDMaestro.Internal.PortsSpec>
                {
                    ObjectCreator = static () => new global::HIDMaestro.Internal.PortsSpec(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => PortsSpecPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.PortsSpec).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = PortsSpecSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] PortsSpecPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[7];
            var info0Values = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.PortsSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.PortsSpec)obj).Count,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.PortsSpec)obj).Count = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Count",
                JsonPropertyName = "count",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.PortsSpec).GetProperty("Count", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info0Values);
            var info1Values = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.PortsSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.PortsSpec)obj).Offset,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.PortsSpec)obj).Offset = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Offset",
                JsonPropertyName = "offset",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.PortsSpec).GetProperty("Offset", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info1Values);
            var info2Values = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.PortsSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.PortsSpec)obj).Stride,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.PortsSpec)obj).Stride = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Stride",
                JsonPropertyName = "stride",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.PortsSpec).GetProperty("Stride", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info2Values);
            var info3Values = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::HIDMaestro.Internal.PortStatusSpec>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.PortsSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.PortsSpec)obj).Status,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.PortsSpec)obj).Status = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Status",
                JsonPropertyName = "status",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.PortsSpec).GetProperty("Status", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::HIDMaestro.Internal.PortStatusSpec), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::HIDMaestro.Internal.PortStatusSpec>(options, info3Values);
            var info4Values = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.PortsSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.PortsSpec)obj).Data,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.PortsSpec)obj).Data = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Data",
                JsonPropertyName = "data",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.PortsSpec).GetProperty("Data", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info4Values);
            var info5Values = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::HIDMaestro.Internal.PortSnapshotSpec>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.PortsSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.PortsSpec)obj).Snapshots,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.PortsSpec)obj).Snapshots = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Snapshots",
                JsonPropertyName = "snapshots",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.PortsSpec).GetProperty("Snapshots", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.List<global::HIDMaestro.Internal.PortSnapshotSpec>), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.PortSnapshotSpec>>(options, info5Values);
            var info6Values = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::HIDMaestro.Internal.FieldSpec>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.PortsSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.PortsSpec)obj).Fields,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.PortsSpec)obj).Fields = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Fields",
                JsonPropertyName = "fields",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.PortsSpec).GetProperty("Fields", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.List<global::HIDMaestro.Internal.FieldSpec>), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.FieldSpec>>(options, info6Values);
            properties[6].IsGetNullable = false;
            properties[6].IsSetNullable = false;
            return properties;
        }

        private void PortsSpecSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::HIDMaestro.Internal.PortsSpec value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteNumber(PropName_count, value.Count);
            writer.WriteNumber(PropName_offset, value.Offset);
            writer.WriteNumber(PropName_stride, value.Stride);
            writer.WritePropertyName(PropName_status);
            PortStatusSpecSerializeHandler(writer, value.Status);
            writer.WriteString(PropName_data, value.Data);
            writer.WritePropertyName(PropName_snapshots);
            ListPortSnapshotSpecSerializeHandler(writer, value.Snapshots);
            writer.WritePropertyName(PropName_fields);
            ListFieldSpecSerializeHandler(writer, value.Fields);

            writer.WriteEndObject();
        }
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
#pragma warning disable CA1216
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.PortStatusSpec> PortStatusSpec
#pragma warning restore CA1216
        {
            get => _PortStatusSpec ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.PortStatusSpec>)Options.GetTypeInfo(typeof(global::HIDMaestro.Internal.PortStatusSpec));
        }
    }
}
