/*
 * Supplies System.Text.Json metadata for PortStatusSpec, ScaleSpec, StreamPeriodRegisterSpec,
 * StreamSpec and TriggerThresholdSpec as part of the partial HMJsonContext. Each public property
 * caches a JsonTypeInfo obtained through Options.GetTypeInfo, which builds it with the matching
 * Create_ method. Each Create_ method first yields to any converter registered at runtime in the
 * options. Otherwise it builds object metadata from a parameterless creator, a lazily run property
 * initializer listing each JSON property with its getter and setter, and a direct serialize
 * handler. ScaleSpec instead goes through its own converter. The handlers call one another for
 * nested values and write keys from shared PropName_ fields.
 */
#pragma warning disable CS0067
using System.Text.Json.Serialization;
using System.Text.Json;
namespace HIDMaestro.Internal
{
internal sealed partial class HMJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
{
    /// <summary>
    /// Builds the contract for PortStatusSpec. Reading creates an empty instance and fills Byte,
    /// Connections and Flags through setters. Writing can use PortStatusSpecSerializeHandler.
    /// </summary>
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.PortStatusSpec> Create_PortStatusSpec(global::System.Text.Json.JsonSerializerOptions options)
    {
        // If the options carry a converter for PortStatusSpec, this returns true with
        // converter-based metadata, and none of the object metadata below is built for it.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.Internal.PortStatusSpec>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.PortStatusSpec> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::HIDMaestro.Internal.PortStatusSpec> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::HIDMaestro.Internal.PortStatusSpec>
            {
                // Deserialization needs a public or private parameterless constructor, so no
                // constructor-parameter metadata is supplied and every property is bound after
                // construction through its setter.
                ObjectCreator = static () => new global::HIDMaestro.Internal.PortStatusSpec(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => PortStatusSpecPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.PortStatusSpec).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                SerializeHandler = PortStatusSpecSerializeHandler,
            };
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::HIDMaestro.Internal.PortStatusSpec>(options, objectInfo);
            // Null number handling means the type takes whatever number handling the options
            // specify rather than overriding it.
            jsonTypeInfo.NumberHandling = null;
        }
        // Set on both branches, so even converter-based metadata reports this context as the
        // resolver that produced it.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] PortStatusSpecPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        // The length matches the three entries filled below, at indexes 0 to 2.
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];
        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
        {
            // Metadata for the int property Byte. Its JSON key is "byte", so a document using
            // "Byte" binds only when the options allow case-insensitive matching. With no
            // converter given, the options supply the int converter.
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::HIDMaestro.Internal.PortStatusSpec),
            Converter = null,
            Getter = static obj => ((global::HIDMaestro.Internal.PortStatusSpec)obj).Byte,
            Setter = static (obj, value) => ((global::HIDMaestro.Internal.PortStatusSpec)obj).Byte = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Byte",
            JsonPropertyName = "byte",
            AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.PortStatusSpec).GetProperty("Byte", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(int), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        // CreatePropertyInfo binds the values to these options. The getter and setter lambdas cast
        // the untyped object to PortStatusSpec, so they only work on that type.
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info1);
        var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::HIDMaestro.Internal.PortConnectionSpec>>
        {
            // Metadata for Connections, a List of PortConnectionSpec read and written under the
            // key "connections".
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::HIDMaestro.Internal.PortStatusSpec),
            Converter = null,
            Getter = static obj => ((global::HIDMaestro.Internal.PortStatusSpec)obj).Connections,
            Setter = static (obj, value) => ((global::HIDMaestro.Internal.PortStatusSpec)obj).Connections = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Connections",
            JsonPropertyName = "connections",
            AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.PortStatusSpec).GetProperty("Connections", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::System.Collections.Generic.List<global::HIDMaestro.Internal.PortConnectionSpec>), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.PortConnectionSpec>>(options, info2);
        // Both flags mark Connections as non-nullable. When the options enforce nullable
        // annotations, writing a null list or reading a JSON null into it raises a JsonException.
        // Otherwise the flags change nothing. Flags below is left nullable.
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;
        var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::HIDMaestro.Internal.PortFlagSpec>>
        {
            // Metadata for Flags, a List of PortFlagSpec under the key "flags". Unlike
            // Connections, it carries no non-null marking.
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::HIDMaestro.Internal.PortStatusSpec),
            Converter = null,
            Getter = static obj => ((global::HIDMaestro.Internal.PortStatusSpec)obj).Flags,
            Setter = static (obj, value) => ((global::HIDMaestro.Internal.PortStatusSpec)obj).Flags = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Flags",
            JsonPropertyName = "flags",
            AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.PortStatusSpec).GetProperty("Flags", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::System.Collections.Generic.List<global::HIDMaestro.Internal.PortFlagSpec>), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.PortFlagSpec>>(options, info3);
        return properties;
    }
    /// <summary>
    /// Writes PortStatusSpec as a JSON object with keys in the fixed order byte, connections,
    /// flags. For example, Byte = 3 begins the object as {"byte":3,"connections":...}.
    /// </summary>
    private void PortStatusSpecSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::HIDMaestro.Internal.PortStatusSpec? value)
    {
        // A null instance becomes the literal null rather than an empty object, and nothing else
        // is written.
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }
        writer.WriteStartObject();
        // Byte goes out as a bare JSON number using the pre-encoded key, so the key is not escaped
        // again on each call.
        writer.WriteNumber(PropName_byte, value.Byte);
        writer.WritePropertyName(PropName_connections);
        // The list is handed to its own handler rather than looked up by type, so each element's
        // shape is decided by ListPortConnectionSpecSerializeHandler.
        ListPortConnectionSpecSerializeHandler(writer, value.Connections);
        writer.WritePropertyName(PropName_flags);
        // Flags follows the same path through ListPortFlagSpecSerializeHandler. The object is
        // closed only after both lists are fully written.
        ListPortFlagSpecSerializeHandler(writer, value.Flags);
        writer.WriteEndObject();
    }
#pragma warning disable 0169

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.ScaleSpec> ScaleSpec
    {
        // The first read asks the options for the ScaleSpec metadata and stores it in _ScaleSpec,
        // so later reads skip the lookup. The cast holds because the options build that entry
        // through Create_ScaleSpec.
        get => _ScaleSpec ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.ScaleSpec>)Options.GetTypeInfo(typeof(global::HIDMaestro.Internal.ScaleSpec));
    }
    /// <summary>
    /// ScaleSpec has no property metadata or direct handler here. All its reading and writing is
    /// done by ScaleSpecJsonConverter.
    /// </summary>
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.ScaleSpec> Create_ScaleSpec(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.Internal.ScaleSpec>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.ScaleSpec> jsonTypeInfo))
        {
            // isValueType: true treats ScaleSpec as a struct. ExpandConverter resolves the new
            // ScaleSpecJsonConverter against the options, and the result is cast to the typed
            // converter that CreateValueInfo expects.
            var __converter = (global::System.Text.Json.Serialization.JsonConverter<global::HIDMaestro.Internal.ScaleSpec>)ExpandConverter(typeof(global::HIDMaestro.Internal.ScaleSpec), new global::HIDMaestro.Internal.ScaleSpecJsonConverter(), options, isValueType: true);
            // Value info wraps only the converter. Any converter placed in the options for
            // ScaleSpec still wins through the check above.
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::HIDMaestro.Internal.ScaleSpec>(options, __converter);
        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
#pragma warning restore 0169
    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.StreamPeriodRegisterSpec> StreamPeriodRegisterSpec
    {
        // Caches the StreamPeriodRegisterSpec metadata the same way: the options build it once,
        // and the field returns it afterwards.
        get => _StreamPeriodRegisterSpec ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.StreamPeriodRegisterSpec>)Options.GetTypeInfo(typeof(global::HIDMaestro.Internal.StreamPeriodRegisterSpec));
    }
    /// <summary>
    /// Builds the contract for StreamPeriodRegisterSpec, a two-property object with Name and
    /// UnitMs. It follows the same runtime-converter check, parameterless creation and direct
    /// handler as PortStatusSpec.
    /// </summary>
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.StreamPeriodRegisterSpec> Create_StreamPeriodRegisterSpec(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.Internal.StreamPeriodRegisterSpec>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.StreamPeriodRegisterSpec> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::HIDMaestro.Internal.StreamPeriodRegisterSpec> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::HIDMaestro.Internal.StreamPeriodRegisterSpec>
            {
                ObjectCreator = static () => new global::HIDMaestro.Internal.StreamPeriodRegisterSpec(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => StreamPeriodRegisterSpecPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.StreamPeriodRegisterSpec).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                SerializeHandler = StreamPeriodRegisterSpecSerializeHandler,
            };
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::HIDMaestro.Internal.StreamPeriodRegisterSpec>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] StreamPeriodRegisterSpecPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        // Two slots, for Name at index 0 and UnitMs at index 1.
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];
        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            // Metadata for the string Name under the key "name". The setter stores the value with
            // a null-forgiving operator, so a JSON null is assigned as is unless the marking below
            // rejects it.
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::HIDMaestro.Internal.StreamPeriodRegisterSpec),
            Converter = null,
            Getter = static obj => ((global::HIDMaestro.Internal.StreamPeriodRegisterSpec)obj).Name,
            Setter = static (obj, value) => ((global::HIDMaestro.Internal.StreamPeriodRegisterSpec)obj).Name = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Name",
            JsonPropertyName = "name",
            AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.StreamPeriodRegisterSpec).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
        // Marks Name as non-nullable, so options that enforce nullable annotations reject null on
        // both read and write. Other options let null through.
        properties[0].IsGetNullable = false;
        properties[0].IsSetNullable = false;
        var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
        {
            // Metadata for the double UnitMs under the key "unitMs". It has no number-handling
            // override, so the options decide whether quoted numbers or named literals are
            // accepted.
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::HIDMaestro.Internal.StreamPeriodRegisterSpec),
            Converter = null,
            Getter = static obj => ((global::HIDMaestro.Internal.StreamPeriodRegisterSpec)obj).UnitMs,
            Setter = static (obj, value) => ((global::HIDMaestro.Internal.StreamPeriodRegisterSpec)obj).UnitMs = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "UnitMs",
            JsonPropertyName = "unitMs",
            AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.StreamPeriodRegisterSpec).GetProperty("UnitMs", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(double), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info2);
        return properties;
    }
    /// <summary>
    /// Writes StreamPeriodRegisterSpec as {"name":...,"unitMs":...}. For example, Name "rate" and
    /// UnitMs 0.5 produce {"name":"rate","unitMs":0.5}.
    /// </summary>
    private void StreamPeriodRegisterSpecSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::HIDMaestro.Internal.StreamPeriodRegisterSpec? value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }
        writer.WriteStartObject();
        // A null Name is written as "name":null, because WriteString emits the null literal for a
        // null string.
        writer.WriteString(PropName_name, value.Name);
        // WriteNumber writes the double as a plain JSON number. An infinite or NaN UnitMs makes
        // the writer throw instead of producing output.
        writer.WriteNumber(PropName_unitMs, value.UnitMs);
        writer.WriteEndObject();
    }
    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.StreamSpec> StreamSpec
    {
        // Caches the StreamSpec metadata in _StreamSpec after the first lookup through the
        // options.
        get => _StreamSpec ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.StreamSpec>)Options.GetTypeInfo(typeof(global::HIDMaestro.Internal.StreamSpec));
    }
    /// <summary>
    /// Builds the contract for StreamSpec, whose four properties are PeriodMs, PeriodRegister,
    /// While and Timestamps. PeriodRegister reuses the StreamPeriodRegisterSpec contract above.
    /// </summary>
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.StreamSpec> Create_StreamSpec(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.Internal.StreamSpec>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.StreamSpec> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::HIDMaestro.Internal.StreamSpec> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::HIDMaestro.Internal.StreamSpec>
            {
                ObjectCreator = static () => new global::HIDMaestro.Internal.StreamSpec(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => StreamSpecPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.StreamSpec).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                SerializeHandler = StreamSpecSerializeHandler,
            };
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::HIDMaestro.Internal.StreamSpec>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] StreamSpecPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        // Four slots, in the order PeriodMs, PeriodRegister, While, Timestamps. None of them is
        // marked non-nullable below, so null is accepted for each.
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];
        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double?>
        {
            // Metadata for PeriodMs, a nullable double. An absent value round-trips as JSON null
            // rather than as 0.
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::HIDMaestro.Internal.StreamSpec),
            Converter = null,
            Getter = static obj => ((global::HIDMaestro.Internal.StreamSpec)obj).PeriodMs,
            Setter = static (obj, value) => ((global::HIDMaestro.Internal.StreamSpec)obj).PeriodMs = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "PeriodMs",
            JsonPropertyName = "periodMs",
            AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.StreamSpec).GetProperty("PeriodMs", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(double?), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double?>(options, info1);
        var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::HIDMaestro.Internal.StreamPeriodRegisterSpec?>
        {
            // Metadata for PeriodRegister. The reflection lookup names the plain
            // StreamPeriodRegisterSpec type because a nullable reference annotation is not a
            // separate runtime type.
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::HIDMaestro.Internal.StreamSpec),
            Converter = null,
            Getter = static obj => ((global::HIDMaestro.Internal.StreamSpec)obj).PeriodRegister,
            Setter = static (obj, value) => ((global::HIDMaestro.Internal.StreamSpec)obj).PeriodRegister = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "PeriodRegister",
            JsonPropertyName = "periodRegister",
            AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.StreamSpec).GetProperty("PeriodRegister", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::HIDMaestro.Internal.StreamPeriodRegisterSpec), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::HIDMaestro.Internal.StreamPeriodRegisterSpec?>(options, info2);
        var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::HIDMaestro.Internal.ConditionText>
        {
            // Metadata for While, of type ConditionText. How it reads and writes is decided by the
            // ConditionText metadata in the options.
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::HIDMaestro.Internal.StreamSpec),
            Converter = null,
            Getter = static obj => ((global::HIDMaestro.Internal.StreamSpec)obj).While,
            Setter = static (obj, value) => ((global::HIDMaestro.Internal.StreamSpec)obj).While = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "While",
            JsonPropertyName = "while",
            AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.StreamSpec).GetProperty("While", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::HIDMaestro.Internal.ConditionText), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::HIDMaestro.Internal.ConditionText>(options, info3);
        var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
        {
            // Metadata for the optional string Timestamps under the key "timestamps". Like the
            // reflection lookup above, it uses typeof(string) for the nullable annotation.
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::HIDMaestro.Internal.StreamSpec),
            Converter = null,
            Getter = static obj => ((global::HIDMaestro.Internal.StreamSpec)obj).Timestamps,
            Setter = static (obj, value) => ((global::HIDMaestro.Internal.StreamSpec)obj).Timestamps = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Timestamps",
            JsonPropertyName = "timestamps",
            AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.StreamSpec).GetProperty("Timestamps", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info4);
        return properties;
    }
    /// <summary>
    /// Writes StreamSpec with keys in the order periodMs, periodRegister, while, timestamps, and
    /// never omits a key for a null value. For example, PeriodMs null with PeriodRegister {Name
    /// "r", UnitMs 2} starts the object as
    /// {"periodMs":null,"periodRegister":{"name":"r","unitMs":2},...}.
    /// </summary>
    private void StreamSpecSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::HIDMaestro.Internal.StreamSpec? value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }
        writer.WriteStartObject();
        writer.WritePropertyName(PropName_periodMs);
        // Goes through the NullableDouble metadata, so a null PeriodMs is written as null and a
        // set value uses the options' double converter.
        global::System.Text.Json.JsonSerializer.Serialize(writer, value.PeriodMs, NullableDouble);
        writer.WritePropertyName(PropName_periodRegister);
        // The nested object is written by calling its handler directly, which writes null for a
        // missing register.
        StreamPeriodRegisterSpecSerializeHandler(writer, value.PeriodRegister);
        writer.WritePropertyName(PropName_while);
        // While is written with the ConditionText metadata, so its converter decides the JSON
        // shape, including for null.
        global::System.Text.Json.JsonSerializer.Serialize(writer, value.While, ConditionText);
        // A null Timestamps is written as "timestamps":null, and the closing brace follows the
        // fourth key.
        writer.WriteString(PropName_timestamps, value.Timestamps);
        writer.WriteEndObject();
    }
#pragma warning disable 0169

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.TriggerThresholdSpec> TriggerThresholdSpec
    {
        // Caches the TriggerThresholdSpec metadata in _TriggerThresholdSpec on first access, using
        // the same lookup through the options as the other properties.
        get => _TriggerThresholdSpec ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.TriggerThresholdSpec>)Options.GetTypeInfo(typeof(global::HIDMaestro.Internal.TriggerThresholdSpec));
    }
#pragma warning restore 0169
}
}
#pragma warning restore CS0067
