#pragma warning disable CS0219

namespace HIDMaestro.Internal
{
    internal sealed partial class ModelJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ProtocolInputSpecPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.ProtocolInputSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.ProtocolInputSpec)obj).Endpoint,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.ProtocolInputSpec)obj).Endpoint = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Endpoint",
                JsonPropertyName = "endpoint",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ProtocolInputSpec).GetProperty("Endpoint", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::HIDMaestro.Internal.ConditionText>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.ProtocolInputSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.ProtocolInputSpec)obj).While,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.ProtocolInputSpec)obj).While = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "While",
                JsonPropertyName = "while",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ProtocolInputSpec).GetProperty("While", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::HIDMaestro.Internal.ConditionText), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::HIDMaestro.Internal.ProtocolClockSpec?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.ProtocolInputSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.ProtocolInputSpec)obj).Clock,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.ProtocolInputSpec)obj).Clock = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Clock",
                JsonPropertyName = "clock",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ProtocolInputSpec).GetProperty("Clock", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::HIDMaestro.Internal.ProtocolClockSpec), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            return properties;
        }

        private void ProtocolInputSpecSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::HIDMaestro.Internal.ProtocolInputSpec? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            var valueEndpoint = value.Endpoint;
            if (valueEndpoint != null)
            {
                writer.WriteString(PropName_endpoint, valueEndpoint);
            }

            var valueWhile = value.While;
            if (valueWhile is not null)
            {
                writer.WritePropertyName(PropName_while);
                global::System.Text.Json.JsonSerializer.Serialize(writer, valueWhile, this.ConditionText);
            }

            var valueClock = value.Clock;
            if (valueClock != null)
            {
                writer.WritePropertyName(PropName_clock);
                ProtocolClockSpecSerializeHandler(writer, valueClock);
            }

            writer.WriteEndObject();
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.ProtocolPollRuleSpec> ProtocolPollRuleSpec
        {
            get => _ProtocolPollRuleSpec ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.ProtocolPollRuleSpec>)Options.GetTypeInfo(typeof(global::HIDMaestro.Internal.ProtocolPollRuleSpec));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.ProtocolPollRuleSpec> Create_ProtocolPollRuleSpec(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.Internal.ProtocolPollRuleSpec>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.ProtocolPollRuleSpec>? jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::HIDMaestro.Internal.ProtocolPollRuleSpec>
                {
                    ObjectCreator = static () => new global::HIDMaestro.Internal.ProtocolPollRuleSpec(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => ProtocolPollRuleSpecPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ProtocolPollRuleSpec).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = ProtocolPollRuleSpecSerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::HIDMaestro.Internal.ProtocolPollRuleSpec>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ProtocolPollRuleSpecPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<int>?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.ProtocolPollRuleSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.ProtocolPollRuleSpec)obj).PortsConnected,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.ProtocolPollRuleSpec)obj).PortsConnected = value,
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "PortsConnected",
                JsonPropertyName = "portsConnected",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ProtocolPollRuleSpec).GetProperty("PortsConnected", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.List<int>), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.ProtocolPollRuleSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.ProtocolPollRuleSpec)obj).PeriodMs,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.ProtocolPollRuleSpec)obj).PeriodMs = value,
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "PeriodMs",
                JsonPropertyName = "periodMs",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ProtocolPollRuleSpec).GetProperty("PeriodMs", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            return properties;
        }

        private void ProtocolPollRuleSpecSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::HIDMaestro.Internal.ProtocolPollRuleSpec? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            var valuePortsConnected = value.PortsConnected;
            if (valuePortsConnected != null)
            {
                writer.WritePropertyName(PropName_portsConnected);
                ListInt32SerializeHandler(writer, valuePortsConnected);
            }

            writer.WriteNumber(PropName_periodMs, value.PeriodMs);

            writer.WriteEndObject();
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.ProtocolRepliesSpec> ProtocolRepliesSpec
        {
            get => _ProtocolRepliesSpec ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.ProtocolRepliesSpec>)Options.GetTypeInfo(typeof(global::HIDMaestro.Internal.ProtocolRepliesSpec));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.ProtocolRepliesSpec> Create_ProtocolRepliesSpec(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.Internal.ProtocolRepliesSpec>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.ProtocolRepliesSpec>? jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::HIDMaestro.Internal.ProtocolRepliesSpec>
                {
                    ObjectCreator = static () => new global::HIDMaestro.Internal.ProtocolRepliesSpec(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => ProtocolRepliesSpecPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ProtocolRepliesSpec).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = ProtocolRepliesSpecSerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::HIDMaestro.Internal.ProtocolRepliesSpec>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ProtocolRepliesSpecPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.ProtocolRepliesSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.ProtocolRepliesSpec)obj).Channel,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.ProtocolRepliesSpec)obj).Channel = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Channel",
                JsonPropertyName = "channel",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ProtocolRepliesSpec).GetProperty("Channel", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.ProtocolRepliesSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.ProtocolRepliesSpec)obj).Endpoint,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.ProtocolRepliesSpec)obj).Endpoint = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Endpoint",
                JsonPropertyName = "endpoint",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ProtocolRepliesSpec).GetProperty("Endpoint", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.ProtocolRepliesSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.ProtocolRepliesSpec)obj).Pending,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.ProtocolRepliesSpec)obj).Pending = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Pending",
                JsonPropertyName = "pending",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ProtocolRepliesSpec).GetProperty("Pending", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int?), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.ProtocolRepliesSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.ProtocolRepliesSpec)obj).Overflow,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.ProtocolRepliesSpec)obj).Overflow = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Overflow",
                JsonPropertyName = "overflow",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ProtocolRepliesSpec).GetProperty("Overflow", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
            return properties;
        }

        private void ProtocolRepliesSpecSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::HIDMaestro.Internal.ProtocolRepliesSpec? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            var valueChannel = value.Channel;
            if (valueChannel != null)
            {
                writer.WriteString(PropName_channel, valueChannel);
            }

            var valueEndpoint = value.Endpoint;
            if (valueEndpoint != null)
            {
                writer.WriteString(PropName_endpoint, valueEndpoint);
            }

            var valuePending = value.Pending;
            if (valuePending != null)
            {
                writer.WritePropertyName(PropName_pending);
                global::System.Text.Json.JsonSerializer.Serialize(writer, valuePending, NullableInt32);
            }

            var valueOverflow = value.Overflow;
            if (valueOverflow != null)
            {
                writer.WriteString(PropName_overflow, valueOverflow);
            }

            writer.WriteEndObject();
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.ProtocolRuleSpec> ProtocolRuleSpec
        {
            get => _ProtocolRuleSpec ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.ProtocolRuleSpec>)Options.GetTypeInfo(typeof(global::HIDMaestro.Internal.ProtocolRuleSpec));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.ProtocolRuleSpec> Create_ProtocolRuleSpec(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.Internal.ProtocolRuleSpec>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.ProtocolRuleSpec>? jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::HIDMaestro.Internal.ProtocolRuleSpec>
                {
                    ObjectCreator = static () => new global::HIDMaestro.Internal.ProtocolRuleSpec(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => ProtocolRuleSpecPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ProtocolRuleSpec).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = ProtocolRuleSpecSerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::HIDMaestro.Internal.ProtocolRuleSpec>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore CS0219
