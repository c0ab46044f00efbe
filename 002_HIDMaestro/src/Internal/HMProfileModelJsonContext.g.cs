namespace HIDMaestro.Internal
{
    /// <remarks>
    /// Source-generated JSON serialization context for the controller profile and layout schema loads.
    /// </remarks>
    internal sealed partial class HMJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] HMPedalPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

            var info0Values = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::HIDMaestro.HMAxis>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.HMPedal),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.HMPedal)obj).Axis,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Axis",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.HMPedal).GetProperty("Axis", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::HIDMaestro.HMAxis), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::HIDMaestro.HMAxis>(options, info0Values);

            var info1Values = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::HIDMaestro.HMAxisRole>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.HMPedal),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.HMPedal)obj).Role,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Role",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.HMPedal).GetProperty("Role", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::HIDMaestro.HMAxisRole), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::HIDMaestro.HMAxisRole>(options, info1Values);

            var info2Values = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::HIDMaestro.HMPedalType>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.HMPedal),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.HMPedal)obj).Type,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Type",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.HMPedal).GetProperty("Type", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::HIDMaestro.HMPedalType), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::HIDMaestro.HMPedalType>(options, info2Values);

            return properties;
        }

        private void HMPedalSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::HIDMaestro.HMPedal? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WritePropertyName(PropName_axis);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Axis, HMAxis);
            writer.WritePropertyName(PropName_role);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Role, HMAxisRole);
            writer.WritePropertyName(PropName_type);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Type, HMPedalType);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] HMPedalCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues()
            {
                Name = "Axis",
                ParameterType = typeof(global::HIDMaestro.HMAxis),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues()
            {
                Name = "Role",
                ParameterType = typeof(global::HIDMaestro.HMAxisRole),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues()
            {
                Name = "Type",
                ParameterType = typeof(global::HIDMaestro.HMPedalType),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.HMPedalsLayout> HMPedalsLayout
        {
            get => _HMPedalsLayout ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.HMPedalsLayout>)Options.GetTypeInfo(typeof(global::HIDMaestro.HMPedalsLayout));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.HMPedalsLayout> Create_HMPedalsLayout(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.HMPedalsLayout>(options, out var jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::HIDMaestro.HMPedalsLayout>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::HIDMaestro.HMPedalsLayout() { Pedals = (global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMPedal>)args[0], Source = (string?)args[1] },
                    PropertyMetadataInitializer = _ => HMPedalsLayoutPropInit(options),
                    ConstructorParameterMetadataInitializer = HMPedalsLayoutCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.HMPedalsLayout).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = HMPedalsLayoutSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::HIDMaestro.HMPedalsLayout>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] HMPedalsLayoutPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];

            var info0Values = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::HIDMaestro.HMLayoutKind>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::HIDMaestro.HMPedalsLayout),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.HMPedalsLayout)obj).Kind,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Kind",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.HMPedalsLayout).GetProperty("Kind", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::HIDMaestro.HMLayoutKind), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::HIDMaestro.HMLayoutKind>(options, info0Values);

            var info1Values = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMPedal>>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.HMPedalsLayout),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.HMPedalsLayout)obj).Pedals,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Pedals",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.HMPedalsLayout).GetProperty("Pedals", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMPedal>), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMPedal>>(options, info1Values);
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo property1 = properties[1];
            property1.IsGetNullable = false;
            property1.IsSetNullable = false;

            var info2Values = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::HIDMaestro.HMLayoutKind>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::HIDMaestro.HMLayout),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.HMLayout)obj).Kind,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Kind",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.HMLayout).GetProperty("Kind", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::HIDMaestro.HMLayoutKind), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::HIDMaestro.HMLayoutKind>(options, info2Values);

            var info3Values = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.HMLayout),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.HMLayout)obj).Source,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Source",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.HMLayout).GetProperty("Source", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info3Values);

            return properties;
        }

        private void HMPedalsLayoutSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::HIDMaestro.HMPedalsLayout? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WritePropertyName(PropName_kind);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Kind, HMLayoutKind);
            writer.WritePropertyName(PropName_pedals);
            IReadOnlyListHMPedalSerializeHandler(writer, value.Pedals);
            writer.WriteString(PropName_source, value.Source);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] HMPedalsLayoutCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues()
            {
                Name = "Pedals",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMPedal>),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues()
            {
                Name = "Source",
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = true,
                IsMemberInitializer = true,
            },
        };

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.HMPedalType> HMPedalType
        {
            get => _HMPedalType ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.HMPedalType>)Options.GetTypeInfo(typeof(global::HIDMaestro.HMPedalType));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.HMPedalType> Create_HMPedalType(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.HMPedalType>(options, out var jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::HIDMaestro.HMPedalType>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetEnumConverter<global::HIDMaestro.HMPedalType>(options));
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.HMRemoteLayout> HMRemoteLayout
        {
            get => _HMRemoteLayout ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.HMRemoteLayout>)Options.GetTypeInfo(typeof(global::HIDMaestro.HMRemoteLayout));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.HMRemoteLayout> Create_HMRemoteLayout(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.HMRemoteLayout>(options, out var jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::HIDMaestro.HMRemoteLayout>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::HIDMaestro.HMRemoteLayout() { Buttons = (global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMButtonBinding>)args[0], Source = (string?)args[1] },
                    PropertyMetadataInitializer = _ => HMRemoteLayoutPropInit(options),
                    ConstructorParameterMetadataInitializer = HMRemoteLayoutCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.HMRemoteLayout).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = HMRemoteLayoutSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::HIDMaestro.HMRemoteLayout>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
