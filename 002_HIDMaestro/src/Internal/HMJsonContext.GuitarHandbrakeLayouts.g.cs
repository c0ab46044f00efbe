#nullable enable
#pragma warning disable
using global::System;
using global::System.Buffers;
using global::System.Collections.Generic;
using global::System.Globalization;
using global::System.IO;
using global::System.Text.Encodings.Web;
using global::System.Text.Json;
using global::System.Text.Json.Serialization;
using global::System.Text.Json.Serialization.Converters;
using global::System.Text.Json.Serialization.Metadata;
using HIDMaestro.Internal;

namespace HIDMaestro.Internal
{
    internal sealed partial class HMJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private JsonTypeInfo<global::HIDMaestro.HMGuitarLayout> Create_HMGuitarLayout(JsonSerializerOptions options)
        {
            // If the options carry a converter registered at runtime for this type, that
            // converter's type info is used instead. None of the metadata below, including the
            // fast serialize handler, is installed in that case.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.HMGuitarLayout>(options, out JsonTypeInfo<global::HIDMaestro.HMGuitarLayout> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::HIDMaestro.HMGuitarLayout> objectInfo = new JsonObjectInfoValues<global::HIDMaestro.HMGuitarLayout>
                {
                    // ObjectCreator is null, so reading always builds the layout through this
                    // creator. Each args slot must line up with the Position in
                    // HMGuitarLayoutCtorParamInit: Frets 0, SoloFrets 1, Strum 2, WhammyAxis 3,
                    // TiltButton 4, SystemButtons 5, Source 6. Reordering one side without the
                    // other casts values into the wrong property. Kind has no slot and no setter,
                    // so a "kind" value in the input can never change it.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::HIDMaestro.HMGuitarLayout() { Frets = (global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMButtonBinding>)args[0], SoloFrets = (global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMButtonBinding>)args[1], Strum = (global::HIDMaestro.HMDpad)args[2], WhammyAxis = (global::HIDMaestro.HMAxis?)args[3], TiltButton = (int?)args[4], SystemButtons = (global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMButtonBinding>)args[5], Source = (string)args[6] },
                    PropertyMetadataInitializer = _ => HMGuitarLayoutPropInit(options),
                    ConstructorParameterMetadataInitializer = HMGuitarLayoutCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.HMGuitarLayout).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = HMGuitarLayoutSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::HIDMaestro.HMGuitarLayout>(options, objectInfo);
                // A null value here means number handling falls back to whatever the options
                // specify, rather than being fixed per type.
                jsonTypeInfo.NumberHandling = null;
            }

            // This is set in both branches, so the type info is always tagged as coming from this
            // context, even when a runtime converter supplied it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static JsonPropertyInfo[] HMGuitarLayoutPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[9];
            // The array has 9 entries: six guitar members, Source, and Kind listed twice. Kind
            // appears once as the virtual member on HMGuitarLayout (index 0) and once as the base
            // HMLayout member (index 7). Adding or removing a member means changing both the array
            // size and the AddProperty calls.
            AddProperty0(out properties[0]);
            AddProperty1(out properties[1]);
            AddProperty2(out properties[2]);
            AddProperty3(out properties[3]);
            AddProperty4(out properties[4]);
            AddProperty5(out properties[5]);
            AddProperty6(out properties[6]);
            AddProperty7(out properties[7]);
            AddProperty8(out properties[8]);
            return properties;

            void AddProperty0(out JsonPropertyInfo prop)
            {
                var propInfo = new JsonPropertyInfoValues<global::HIDMaestro.HMLayoutKind>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = true,
                    DeclaringType = typeof(global::HIDMaestro.HMGuitarLayout),
                    Converter = null,
                    Getter = static obj => ((global::HIDMaestro.HMGuitarLayout)obj).Kind,
                    Setter = null,
                    IgnoreCondition = default(JsonIgnoreCondition?),
                    NumberHandling = default(JsonNumberHandling?),
                    PropertyName = "Kind",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::HIDMaestro.HMGuitarLayout).GetProperty("Kind", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::HIDMaestro.HMLayoutKind), global::System.Array.Empty<global::System.Type>(), null),
                };

                prop = JsonMetadataServices.CreatePropertyInfo<global::HIDMaestro.HMLayoutKind>(options, propInfo);
            }

            void AddProperty1(out JsonPropertyInfo prop)
            {
                var propInfo = new JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMButtonBinding>>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::HIDMaestro.HMGuitarLayout),
                    Converter = null,
                    Getter = static obj => ((global::HIDMaestro.HMGuitarLayout)obj).Frets,
                    Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                    IgnoreCondition = default(JsonIgnoreCondition?),
                    NumberHandling = default(JsonNumberHandling?),
                    PropertyName = "Frets",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::HIDMaestro.HMGuitarLayout).GetProperty("Frets", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMButtonBinding>), global::System.Array.Empty<global::System.Type>(), null),
                };

                prop = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMButtonBinding>>(options, propInfo);
                // These flags mark Frets as non-nullable for reading and writing. When the options
                // enable RespectNullableAnnotations, a null list is rejected instead of being
                // written or stored. SoloFrets and SystemButtons are marked the same way.
                prop.IsGetNullable = false;
                prop.IsSetNullable = false;
            }

            void AddProperty2(out JsonPropertyInfo prop)
            {
                var propInfo = new JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMButtonBinding>>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::HIDMaestro.HMGuitarLayout),
                    Converter = null,
                    Getter = static obj => ((global::HIDMaestro.HMGuitarLayout)obj).SoloFrets,
                    Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                    IgnoreCondition = default(JsonIgnoreCondition?),
                    NumberHandling = default(JsonNumberHandling?),
                    PropertyName = "SoloFrets",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::HIDMaestro.HMGuitarLayout).GetProperty("SoloFrets", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMButtonBinding>), global::System.Array.Empty<global::System.Type>(), null),
                };

                prop = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMButtonBinding>>(options, propInfo);
                prop.IsGetNullable = false;
                prop.IsSetNullable = false;
            }

            void AddProperty3(out JsonPropertyInfo prop)
            {
                var propInfo = new JsonPropertyInfoValues<global::HIDMaestro.HMDpad>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::HIDMaestro.HMGuitarLayout),
                    Converter = null,
                    Getter = static obj => ((global::HIDMaestro.HMGuitarLayout)obj).Strum,
                    Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                    IgnoreCondition = default(JsonIgnoreCondition?),
                    NumberHandling = default(JsonNumberHandling?),
                    PropertyName = "Strum",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::HIDMaestro.HMGuitarLayout).GetProperty("Strum", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::HIDMaestro.HMDpad), global::System.Array.Empty<global::System.Type>(), null),
                };

                prop = JsonMetadataServices.CreatePropertyInfo<global::HIDMaestro.HMDpad>(options, propInfo);
            }

            void AddProperty4(out JsonPropertyInfo prop)
            {
                var propInfo = new JsonPropertyInfoValues<global::HIDMaestro.HMAxis?>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::HIDMaestro.HMGuitarLayout),
                    Converter = null,
                    Getter = static obj => ((global::HIDMaestro.HMGuitarLayout)obj).WhammyAxis,
                    Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                    IgnoreCondition = default(JsonIgnoreCondition?),
                    NumberHandling = default(JsonNumberHandling?),
                    PropertyName = "WhammyAxis",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::HIDMaestro.HMGuitarLayout).GetProperty("WhammyAxis", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::HIDMaestro.HMAxis?), global::System.Array.Empty<global::System.Type>(), null),
                };

                prop = JsonMetadataServices.CreatePropertyInfo<global::HIDMaestro.HMAxis?>(options, propInfo);
            }

            void AddProperty5(out JsonPropertyInfo prop)
            {
                var propInfo = new JsonPropertyInfoValues<int?>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::HIDMaestro.HMGuitarLayout),
                    Converter = null,
                    Getter = static obj => ((global::HIDMaestro.HMGuitarLayout)obj).TiltButton,
                    Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                    IgnoreCondition = default(JsonIgnoreCondition?),
                    NumberHandling = default(JsonNumberHandling?),
                    PropertyName = "TiltButton",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::HIDMaestro.HMGuitarLayout).GetProperty("TiltButton", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int?), global::System.Array.Empty<global::System.Type>(), null),
                };

                prop = JsonMetadataServices.CreatePropertyInfo<int?>(options, propInfo);
            }

            void AddProperty6(out JsonPropertyInfo prop)
            {
                var propInfo = new JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMButtonBinding>>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::HIDMaestro.HMGuitarLayout),
                    Converter = null,
                    Getter = static obj => ((global::HIDMaestro.HMGuitarLayout)obj).SystemButtons,
                    Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                    IgnoreCondition = default(JsonIgnoreCondition?),
                    NumberHandling = default(JsonNumberHandling?),
                    PropertyName = "SystemButtons",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::HIDMaestro.HMGuitarLayout).GetProperty("SystemButtons", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMButtonBinding>), global::System.Array.Empty<global::System.Type>(), null),
                };

                prop = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMButtonBinding>>(options, propInfo);
                prop.IsGetNullable = false;
                prop.IsSetNullable = false;
            }

            void AddProperty7(out JsonPropertyInfo prop)
            {
                var propInfo = new JsonPropertyInfoValues<global::HIDMaestro.HMLayoutKind>
                {
                    // Base-class Kind is virtual and read-only, like the entry at index 0. The
                    // serialize handler writes "kind" only once.
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = true,
                    DeclaringType = typeof(global::HIDMaestro.HMLayout),
                    Converter = null,
                    Getter = static obj => ((global::HIDMaestro.HMLayout)obj).Kind,
                    Setter = null,
                    IgnoreCondition = default(JsonIgnoreCondition?),
                    NumberHandling = default(JsonNumberHandling?),
                    PropertyName = "Kind",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::HIDMaestro.HMLayout).GetProperty("Kind", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::HIDMaestro.HMLayoutKind), global::System.Array.Empty<global::System.Type>(), null),
                };

                prop = JsonMetadataServices.CreatePropertyInfo<global::HIDMaestro.HMLayoutKind>(options, propInfo);
            }

            void AddProperty8(out JsonPropertyInfo prop)
            {
                var propInfo = new JsonPropertyInfoValues<string>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::HIDMaestro.HMLayout),
                    Converter = null,
                    Getter = static obj => ((global::HIDMaestro.HMLayout)obj).Source,
                    Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                    IgnoreCondition = default(JsonIgnoreCondition?),
                    NumberHandling = default(JsonNumberHandling?),
                    PropertyName = "Source",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::HIDMaestro.HMLayout).GetProperty("Source", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
                };

                prop = JsonMetadataServices.CreatePropertyInfo<string>(options, propInfo);
            }
        }

        /// <summary>
        /// This is the fast write path. It emits members in a fixed order, and null members are
        /// still written as JSON null rather than skipped. It does not consult the per-property
        /// metadata above, so a rename or ignore there does not affect output from this path.
        /// </summary>
        private void HMGuitarLayoutSerializeHandler(Utf8JsonWriter writer, global::HIDMaestro.HMGuitarLayout value)
        {
            // A null layout becomes a bare JSON null, not an empty object.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // The PropName_* names are the written JSON names (camel case). PropertyName in the
            // metadata holds the CLR name. Both must change together if a member is renamed.
            writer.WritePropertyName(PropName_kind);
            JsonSerializer.Serialize(writer, value.Kind, this.HMLayoutKind);
            writer.WritePropertyName(PropName_frets);
            // Frets, SoloFrets and SystemButtons share one list handler, so the list format
            // changes for all three at once.
            IReadOnlyListHMButtonBindingSerializeHandler(writer, value.Frets);
            writer.WritePropertyName(PropName_soloFrets);
            IReadOnlyListHMButtonBindingSerializeHandler(writer, value.SoloFrets);
            writer.WritePropertyName(PropName_strum);
            HMDpadSerializeHandler(writer, value.Strum);
            writer.WritePropertyName(PropName_whammyAxis);
            // Nullable values go through their own type infos, so a missing whammy axis or tilt
            // button is written as null rather than omitted.
            JsonSerializer.Serialize(writer, value.WhammyAxis, NullableHMAxis);
            writer.WritePropertyName(PropName_tiltButton);
            JsonSerializer.Serialize(writer, value.TiltButton, NullableInt32);
            writer.WritePropertyName(PropName_systemButtons);
            IReadOnlyListHMButtonBindingSerializeHandler(writer, value.SystemButtons);
            // WriteString writes both the name and the value, which is why Source has no separate
            // WritePropertyName. A null Source is written as JSON null.
            writer.WriteString(PropName_source, value.Source);
            writer.WriteEndObject();
        }
        private static JsonParameterInfoValues[] HMGuitarLayoutCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                // IsMemberInitializer says these are init-only members fed through the object
                // initializer, not real constructor parameters. IsNullable follows the member's
                // annotation: the three lists are false, and the rest are true.
                Name = "Frets",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMButtonBinding>),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "SoloFrets",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMButtonBinding>),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Strum",
                ParameterType = typeof(global::HIDMaestro.HMDpad),
                Position = 2,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "WhammyAxis",
                ParameterType = typeof(global::HIDMaestro.HMAxis?),
                Position = 3,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "TiltButton",
                ParameterType = typeof(int?),
                Position = 4,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "SystemButtons",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMButtonBinding>),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Source",
                ParameterType = typeof(string),
                Position = 6,
                IsNullable = true,
                IsMemberInitializer = true,
            },
        };
        public JsonTypeInfo<global::HIDMaestro.HMHandbrakeLayout> HMHandbrakeLayout
        {
            // The type info is cached in the field after the first lookup. Going through
            // Options.GetTypeInfo rather than calling Create_HMHandbrakeLayout directly means
            // runtime converters and resolver modifiers registered on the options still apply.
            get => _HMHandbrakeLayout ?? (_HMHandbrakeLayout = (JsonTypeInfo<global::HIDMaestro.HMHandbrakeLayout>)Options.GetTypeInfo(typeof(global::HIDMaestro.HMHandbrakeLayout)));
        }
        private JsonTypeInfo<global::HIDMaestro.HMHandbrakeLayout> Create_HMHandbrakeLayout(JsonSerializerOptions options)
        {
            // This follows the same runtime-converter check as the guitar layout. When a converter
            // is registered, the handbrake metadata and fast handler below are bypassed.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.HMHandbrakeLayout>(options, out JsonTypeInfo<global::HIDMaestro.HMHandbrakeLayout> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::HIDMaestro.HMHandbrakeLayout> objectInfo = new JsonObjectInfoValues<global::HIDMaestro.HMHandbrakeLayout>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::HIDMaestro.HMHandbrakeLayout() { Axis = (global::HIDMaestro.HMAxis)args[0], Source = (string)args[1] },
                    PropertyMetadataInitializer = _ => HMHandbrakeLayoutPropInit(options),
                    ConstructorParameterMetadataInitializer = HMHandbrakeLayoutCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.HMHandbrakeLayout).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = HMHandbrakeLayoutSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::HIDMaestro.HMHandbrakeLayout>(options, objectInfo);
                // A null value means number handling is inherited from the options.
                jsonTypeInfo.NumberHandling = null;
            }

            // This tags the type info as coming from this context whichever branch produced it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
