using HIDMaestro.Profiles;
using HIDMaestro.Virtual.XInput;

namespace HIDMaestro.Internal;

internal sealed partial class HMJsonContext : System.Text.Json.Serialization.JsonSerializerContext,
    System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
    /// <summary>
    /// Retrieves or creates metadata for the <see cref="HMStick"/> type using the provided options.
    /// </summary>
    public System.Text.Json.Serialization.Metadata.JsonTypeInfo<HMStick> HMStick
    {
        // The cast is needed because GetTypeInfo returns the non-generic JsonTypeInfo. The first
        // read resolves through Options and stores the result, so later reads reuse that instance.
        get => this._HMStick ?? (this._HMStick = (System.Text.Json.Serialization.Metadata.JsonTypeInfo<HMStick>)Options.GetTypeInfo(typeof(HMStick)));
    }

    private System.Text.Json.Serialization.Metadata.JsonTypeInfo<HMStick> Create_HMStick(System.Text.Json.JsonSerializerOptions options)
    {
        // A converter for HMStick registered in the options takes precedence. In that case the
        // object metadata below is skipped and only the resolver tag is applied.
        if (!TryGetTypeInfoForRuntimeCustomConverter<HMStick>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<HMStick> jsonTypeInfo))
        {
            // Reading never calls a parameterless constructor, because ObjectCreator is null. The
            // reader collects every value into an array first, and this delegate then builds the
            // object in one object initializer. That is the only way to set the init-only
            // properties. Each args index must equal the Position given in HMStickCtorParamInit.
            // Swapping positions 1 and 2 would silently exchange XAxis and YAxis, since both are
            // HMAxis, while moving Side would make its cast fail.
            System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<HMStick> objectInfo = new()
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new HMStick() { Side = (HMStickSide)args[0], XAxis = (HMAxis)args[1], YAxis = (HMAxis)args[2], ClickButton = (int?)args[3] },
                PropertyMetadataInitializer = _ => HMStickPropInit(options),
                ConstructorParameterMetadataInitializer = HMStickCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(HMStick).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, System.Array.Empty<System.Type>(), null),
                SerializeHandler = HMStickSerializeHandler
            };

            jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<HMStick>(options, objectInfo);
            // No number-handling setting is applied at the type level for HMStick.
            jsonTypeInfo.NumberHandling = default;
        }

        // Set on both branches so metadata coming from a runtime converter is also tagged as
        // coming from this context.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] HMStickPropInit(System.Text.Json.JsonSerializerOptions options)
    {
        // The length must equal the number of property blocks that fill it, and each index sets
        // that property's place in the metadata order.
        var properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];

        // The setter throws because Side is init-only. Reading never reaches it, since values
        // enter through the constructor delegate instead.
        System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<HMStickSide> info0 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(HMStick),
            Converter = null,
            Getter = static obj => ((HMStick)obj).Side,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Side",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(HMStick).GetProperty("Side", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(HMStickSide), System.Array.Empty<System.Type>(), null),
        };

        properties[0] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<HMStickSide>(options, info0);

        System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<HMAxis> info1 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(HMStick),
            Converter = null,
            Getter = static obj => ((HMStick)obj).XAxis,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "XAxis",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(HMStick).GetProperty("XAxis", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(HMAxis), System.Array.Empty<System.Type>(), null),
        };

        properties[1] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<HMAxis>(options, info1);

        System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<HMAxis> info2 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(HMStick),
            Converter = null,
            Getter = static obj => ((HMStick)obj).YAxis,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "YAxis",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(HMStick).GetProperty("YAxis", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(HMAxis), System.Array.Empty<System.Type>(), null),
        };

        properties[2] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<HMAxis>(options, info2);

        // ClickButton is the only stick member typed int?, so it is the only one that can
        // round-trip as null.
        System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?> info3 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(HMStick),
            Converter = null,
            Getter = static obj => ((HMStick)obj).ClickButton,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "ClickButton",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(HMStick).GetProperty("ClickButton", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(int?), System.Array.Empty<System.Type>(), null),
        };

        properties[3] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int?>(options, info3);

        return properties;
    }

    /// <summary>
    /// Fast path for writing. All four properties are always written, so a ClickButton without a
    /// value comes out as an explicit null rather than being left out. The PropName_ fields are
    /// shared: PropName_side also names HMTrigger.Side, so changing it changes both outputs.
    /// </summary>
    private void HMStickSerializeHandler(System.Text.Json.Utf8JsonWriter writer, HMStick value)
    {
        // The cast to object makes this a plain reference check that no == operator on HMStick can
        // change. A null stick is written as JSON null.
        if ((object)value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        writer.WritePropertyName(PropName_side);
        // Each nested value goes through its own type info. So the enum converter picked in
        // Create_HMStickSide, or a custom one from the options, decides how Side is written.
        System.Text.Json.JsonSerializer.Serialize(writer, value.Side, this.HMStickSide);
        writer.WritePropertyName(PropName_xAxis);
        System.Text.Json.JsonSerializer.Serialize(writer, value.XAxis, this.HMAxis);
        writer.WritePropertyName(PropName_yAxis);
        System.Text.Json.JsonSerializer.Serialize(writer, value.YAxis, this.HMAxis);
        writer.WritePropertyName(PropName_clickButton);
        // Serialized through the shared NullableInt32 type info, so null and numbers both go
        // through one converter.
        System.Text.Json.JsonSerializer.Serialize(writer, value.ClickButton, this.NullableInt32);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Names and positions here must line up with the args indexes used by the creator delegate in
    /// Create_HMStick. IsMemberInitializer marks each value as an object-initializer assignment
    /// rather than a constructor argument. ClickButton is the only one that may be null.
    /// </summary>
    private static System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] HMStickCtorParamInit() =>
        [
            new()
            {
                Name = "Side",
                ParameterType = typeof(HMStickSide),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "XAxis",
                ParameterType = typeof(HMAxis),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "YAxis",
                ParameterType = typeof(HMAxis),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "ClickButton",
                ParameterType = typeof(int?),
                Position = 3,
                IsNullable = true,
                IsMemberInitializer = true
            }
        ];

    /// <summary>
    /// Gets the serialization metadata for the HMStickSide enumeration type using the specified options.
    /// </summary>
    /// <remarks>The metadata is used to configure how instances of the HMStickSide enumeration are serialized and
    /// deserialized. The returned metadata reflects the current serialization options provided.</remarks>
    public System.Text.Json.Serialization.Metadata.JsonTypeInfo<HMStickSide> HMStickSide
    {
        // Same cached lookup as HMStick; the first read ends in Create_HMStickSide through
        // Options.
        get => this._HMStickSide ?? (this._HMStickSide = (System.Text.Json.Serialization.Metadata.JsonTypeInfo<HMStickSide>)Options.GetTypeInfo(typeof(HMStickSide)));
    }

    private System.Text.Json.Serialization.Metadata.JsonTypeInfo<HMStickSide> Create_HMStickSide(System.Text.Json.JsonSerializerOptions options)
    {
        // Without a custom converter in the options, the enum uses the library's built-in enum
        // converter for these options.
        if (!TryGetTypeInfoForRuntimeCustomConverter<HMStickSide>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<HMStickSide> jsonTypeInfo))
        {
            jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<HMStickSide>(
                options,
                System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetEnumConverter<HMStickSide>(options));
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Retrieves or creates metadata for the HMTrigger type using the specified serialization options.
    /// </summary>
    public System.Text.Json.Serialization.Metadata.JsonTypeInfo<HMTrigger> HMTrigger
    {
        get => this._HMTrigger ?? (this._HMTrigger = (System.Text.Json.Serialization.Metadata.JsonTypeInfo<HMTrigger>)Options.GetTypeInfo(typeof(HMTrigger)));
    }

    private System.Text.Json.Serialization.Metadata.JsonTypeInfo<HMTrigger> Create_HMTrigger(System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<HMTrigger>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<HMTrigger> jsonTypeInfo))
        {
            // Same construction rule as HMStick: ObjectCreator is null and the args indexes follow
            // HMTriggerCtorParamInit, so Axis is args[0], Side args[1], Kind args[2] and Stages
            // args[3].
            System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<HMTrigger> objectInfo = new()
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new HMTrigger() { Axis = (HMAxis)args[0], Side = (HMTriggerSide)args[1], Kind = (HMTriggerKind)args[2], Stages = (int?)args[3] },
                PropertyMetadataInitializer = _ => HMTriggerPropInit(options),
                ConstructorParameterMetadataInitializer = HMTriggerCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(HMTrigger).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, System.Array.Empty<System.Type>(), null),
                SerializeHandler = HMTriggerSerializeHandler
            };

            jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<HMTrigger>(options, objectInfo);
            // No number-handling setting is applied at the type level for HMTrigger.
            jsonTypeInfo.NumberHandling = default;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] HMTriggerPropInit(System.Text.Json.JsonSerializerOptions options)
    {
        var properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];

        System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<HMAxis> info0 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(HMTrigger),
            Converter = null,
            Getter = static obj => ((HMTrigger)obj).Axis,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Axis",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(HMTrigger).GetProperty("Axis", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(HMAxis), System.Array.Empty<System.Type>(), null),
        };

        properties[0] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<HMAxis>(options, info0);

        System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<HMTriggerSide> info1 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(HMTrigger),
            Converter = null,
            Getter = static obj => ((HMTrigger)obj).Side,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Side",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(HMTrigger).GetProperty("Side", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(HMTriggerSide), System.Array.Empty<System.Type>(), null),
        };

        properties[1] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<HMTriggerSide>(options, info1);

        // Kind is an enum like Side, so it is written through its own type info in the serialize
        // handler rather than inline.
        System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<HMTriggerKind> info2 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(HMTrigger),
            Converter = null,
            Getter = static obj => ((HMTrigger)obj).Kind,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Kind",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(HMTrigger).GetProperty("Kind", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(HMTriggerKind), System.Array.Empty<System.Type>(), null),
        };

        properties[2] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<HMTriggerKind>(options, info2);

        // Stages is int? here, while HMTriggerButton.Stages is int. Keep the two apart when moving
        // values between them.
        System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?> info3 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(HMTrigger),
            Converter = null,
            Getter = static obj => ((HMTrigger)obj).Stages,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Stages",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(HMTrigger).GetProperty("Stages", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(int?), System.Array.Empty<System.Type>(), null),
        };

        properties[3] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int?>(options, info3);

        return properties;
    }

    private void HMTriggerSerializeHandler(System.Text.Json.Utf8JsonWriter writer, HMTrigger value)
    {
        if ((object)value == null)
        {
            writer.WriteNullValue();
            return;
        }

        // Properties are written in the order Axis, Side, Kind, Stages, which matches the
        // constructor positions. Readers match by name, though, so the order is only cosmetic.
        writer.WriteStartObject();
        writer.WritePropertyName(PropName_axis);
        System.Text.Json.JsonSerializer.Serialize(writer, value.Axis, this.HMAxis);
        writer.WritePropertyName(PropName_side);
        System.Text.Json.JsonSerializer.Serialize(writer, value.Side, this.HMTriggerSide);
        writer.WritePropertyName(PropName_kind);
        System.Text.Json.JsonSerializer.Serialize(writer, value.Kind, this.HMTriggerKind);
        // A null Stages is written as JSON null; the key is never left out.
        writer.WritePropertyName(PropName_stages);
        System.Text.Json.JsonSerializer.Serialize(writer, value.Stages, this.NullableInt32);
        writer.WriteEndObject();
    }

    private static System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] HMTriggerCtorParamInit() =>
        [
            new()
            {
                Name = "Axis",
                ParameterType = typeof(HMAxis),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Side",
                ParameterType = typeof(HMTriggerSide),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Kind",
                ParameterType = typeof(HMTriggerKind),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Stages",
                ParameterType = typeof(int?),
                Position = 3,
                IsNullable = true,
                IsMemberInitializer = true
            }
        ];

    /// <summary>
    /// Gets the metadata information for the HMTriggerButton type.
    /// </summary>
    /// <remarks>The metadata provided is essential for ensuring that the HMTriggerButton type is serialized and
    /// deserialized correctly according to the specified options.</remarks>
    public System.Text.Json.Serialization.Metadata.JsonTypeInfo<HMTriggerButton> HMTriggerButton
    {
        // Same cached lookup as the other type-info properties; the first read ends in
        // Create_HMTriggerButton through Options.
        get => this._HMTriggerButton ?? (this._HMTriggerButton = (System.Text.Json.Serialization.Metadata.JsonTypeInfo<HMTriggerButton>)Options.GetTypeInfo(typeof(HMTriggerButton)));
    }

    private System.Text.Json.Serialization.Metadata.JsonTypeInfo<HMTriggerButton> Create_HMTriggerButton(System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<HMTriggerButton>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<HMTriggerButton> jsonTypeInfo))
        {
            // Both values here are plain int, so unlike HMTrigger.Stages this Stages can't hold
            // null. The casts unbox, so the slots must hold boxed ints in the order ButtonIndex,
            // Stages.
            System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<HMTriggerButton> objectInfo = new()
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new HMTriggerButton() { ButtonIndex = (int)args[0], Stages = (int)args[1] },
                PropertyMetadataInitializer = _ => HMTriggerButtonPropInit(options),
                ConstructorParameterMetadataInitializer = HMTriggerButtonCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(HMTriggerButton).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, System.Array.Empty<System.Type>(), null),
                SerializeHandler = HMTriggerButtonSerializeHandler
            };

            // Built only when no custom converter for HMTriggerButton is registered in the
            // options; otherwise the converter's metadata is kept.
            jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<HMTriggerButton>(options, objectInfo);
            jsonTypeInfo.NumberHandling = default;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}
