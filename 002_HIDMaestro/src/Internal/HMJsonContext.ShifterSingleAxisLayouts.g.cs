using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace HIDMaestro.Internal;

internal sealed partial class HMJsonContext : JsonSerializerContext
{
    /// <summary>
    /// Builds the member list for HMShifterLayout. Each array slot pairs a property name with a
    /// getter. Init-only values get a throwing setter because they can only be assigned while the
    /// object is being created.
    /// </summary>
    private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[]
        HMShifterLayoutPropInit(System.Text.Json.JsonSerializerOptions options)
    {
        // The size must equal the number of slots filled below (0 to 6). A new member means
        // raising it.
        var properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[7];

        // Kind has no setter and no constructor parameter, so a "Kind" value in incoming JSON
        // cannot change it. It is output only.
        var info0 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<HMLayoutKind>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(HMShifterLayout),
            Converter = null,
            Getter = static obj => ((HMShifterLayout)obj).Kind,
            Setter = null,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Kind",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(HMShifterLayout).GetProperty(
                "Kind",
                System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.NonPublic,
                null, typeof(HMLayoutKind), System.Type.EmptyTypes, null)
        };
        properties[0] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<HMLayoutKind>(options, info0);

        // The throwing setter is the rule for every init-only member here. Modes and the members
        // after it reach the object only through the constructor-parameter list further down.
        var info1 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<IReadOnlyList<HMShifterKind>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(HMShifterLayout),
            Converter = null,
            Getter = static obj => ((HMShifterLayout)obj).Modes,
            Setter = static (obj, value) => throw new System.InvalidOperationException(
                "Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Modes",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(HMShifterLayout).GetProperty(
                "Modes",
                System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.NonPublic,
                null, typeof(IReadOnlyList<HMShifterKind>), System.Type.EmptyTypes, null)
        };
        properties[1] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<IReadOnlyList<HMShifterKind>>(options, info1);
        // With both flags false, and nullable annotations enforced by the options, a JSON null for
        // Modes is rejected on read and a null Modes is rejected on write. Without that option the
        // flags have no effect.
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;

        var info2 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<IReadOnlyDictionary<string, HMButtonBinding>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(HMShifterLayout),
            Converter = null,
            Getter = static obj => ((HMShifterLayout)obj).HPatternGears,
            Setter = static (obj, value) => throw new System.InvalidOperationException(
                "Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "HPatternGears",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(HMShifterLayout).GetProperty(
                "HPatternGears",
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                null, typeof(IReadOnlyDictionary<string, HMButtonBinding>), System.Type.EmptyTypes, null)
        };
        properties[2] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<IReadOnlyDictionary<string, HMButtonBinding>>(options, info2);

        var info3 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(HMShifterLayout),
            Converter = null,
            Getter = static obj => ((HMShifterLayout)obj).SequentialUpButton,
            Setter = static (obj, value) => throw new System.InvalidOperationException(
                "Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "SequentialUpButton",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(HMShifterLayout).GetProperty(
                "SequentialUpButton",
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                null, typeof(int?), System.Type.EmptyTypes, null)
        };
        properties[3] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int?>(options, info3);

        var info4 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(HMShifterLayout),
            Converter = null,
            Getter = static obj => ((HMShifterLayout)obj).SequentialDownButton,
            Setter = static (obj, value) => throw new System.InvalidOperationException(
                "Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "SequentialDownButton",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(HMShifterLayout).GetProperty(
                "SequentialDownButton",
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                null, typeof(int?), System.Type.EmptyTypes, null)
        };
        properties[4] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int?>(options, info4);

        // This slot lists Kind a second time, declared on HMLayout. The serialize handler below
        // still writes only one "Kind", taken from value.Kind.
        var info5 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<HMLayoutKind>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(HMLayout),
            Converter = null,
            Getter = static obj => ((HMLayout)obj).Kind,
            Setter = null,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Kind",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(HMLayout).GetProperty(
                "Kind",
                System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.NonPublic,
                null, typeof(HMLayoutKind), System.Type.EmptyTypes, null)
        };
        properties[5] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<HMLayoutKind>(options, info5);

        var info6 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(HMLayout),
            Converter = null,
            Getter = static obj => ((HMLayout)obj).Source,
            Setter = static (obj, value) => throw new System.InvalidOperationException(
                "Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Source",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(HMLayout).GetProperty(
                "Source",
                System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.NonPublic,
                null, typeof(string), System.Type.EmptyTypes, null)
        };
        properties[6] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info6);

        return properties;
    }

    /// <summary>
    /// Fast-path writer. It takes its names from the PropName_ fields, not from the metadata above,
    /// so renaming a member means changing both places.
    /// </summary>
    private void HMShifterLayoutSerializeHandler(
        System.Text.Json.Utf8JsonWriter writer, HMShifterLayout value)
    {
        // A null layout becomes a JSON null, not an empty object.
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        // The fixed order is Kind, Modes, HPatternGears, SequentialUpButton, SequentialDownButton,
        // Source. Kind always comes first.
        writer.WritePropertyName(PropName_kind);
        System.Text.Json.JsonSerializer.Serialize(writer, value.Kind, this.HMLayoutKind);
        writer.WritePropertyName(PropName_modes);
        IReadOnlyListHMShifterKindSerializeHandler(writer, value.Modes);
        writer.WritePropertyName(PropName_hPatternGears);
        IReadOnlyDictionaryStringHMButtonBindingSerializeHandler(writer, value.HPatternGears);
        writer.WritePropertyName(PropName_sequentialUpButton);
        // Going through NullableInt32 writes an absent button as "SequentialUpButton": null. The
        // key is kept, not dropped.
        System.Text.Json.JsonSerializer.Serialize(writer, value.SequentialUpButton, NullableInt32);
        writer.WritePropertyName(PropName_sequentialDownButton);
        System.Text.Json.JsonSerializer.Serialize(writer, value.SequentialDownButton, NullableInt32);
        // WriteString writes a null Source as the JSON null literal.
        writer.WriteString(PropName_source, value.Source);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Positions index the args array passed to the object creator, so reordering entries here
    /// changes which value lands in which member. IsMemberInitializer marks each one as an
    /// init-only property set in an object initializer, not a real constructor argument.
    /// </summary>
    private static System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        HMShifterLayoutCtorParamInit()
    {
        return new System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // Only Modes is non-nullable. HPatternGears, both sequential buttons and Source
                // may come in as null.
                Name = "Modes",
                ParameterType = typeof(IReadOnlyList<HMShifterKind>),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "HPatternGears",
                ParameterType = typeof(IReadOnlyDictionary<string, HMButtonBinding>),
                Position = 1,
                IsNullable = true,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "SequentialUpButton",
                ParameterType = typeof(int?),
                Position = 2,
                IsNullable = true,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "SequentialDownButton",
                ParameterType = typeof(int?),
                Position = 3,
                IsNullable = true,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Source",
                ParameterType = typeof(string),
                Position = 4,
                IsNullable = true,
                IsMemberInitializer = true
            },
        };
    }

    /// <summary>
    /// Resolved through Options on first access and kept in the backing field afterwards. The cast
    /// holds because the type info is requested for exactly HMSingleAxisAccessoryLayout.
    /// </summary>
    public System.Text.Json.Serialization.Metadata.JsonTypeInfo<HMSingleAxisAccessoryLayout>
        HMSingleAxisAccessoryLayout =>
        _HMSingleAxisAccessoryLayout ??=
            (System.Text.Json.Serialization.Metadata.JsonTypeInfo<HMSingleAxisAccessoryLayout>)Options.GetTypeInfo(typeof(HMSingleAxisAccessoryLayout));

    /// <summary>
    /// Builds the type info for HMSingleAxisAccessoryLayout. When the options already carry a
    /// converter for this type, that converter's info is used and none of the generated metadata
    /// applies.
    /// </summary>
    private System.Text.Json.Serialization.Metadata.JsonTypeInfo<HMSingleAxisAccessoryLayout>
        Create_HMSingleAxisAccessoryLayout(System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<HMSingleAxisAccessoryLayout>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<HMSingleAxisAccessoryLayout> jsonTypeInfo))
        {
            // ObjectCreator is null, so an instance is only ever made through the parameterized
            // creator. Its args[0], args[1] and args[2] must line up with Positions 0, 1 and 2 in
            // HMSingleAxisAccessoryLayoutCtorParamInit, or the casts fail. The attribute lookup
            // asks for the parameterless constructor because the creator uses an object
            // initializer.
            System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<HMSingleAxisAccessoryLayout> objectInfo = new System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<HMSingleAxisAccessoryLayout>
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static (object[] args) => new HMSingleAxisAccessoryLayout
                {
                    Axis = (HMAxis)args[0],
                    Role = (HMAxisRole)args[1],
                    Source = (string)args[2]
                },
                PropertyMetadataInitializer = (System.Text.Json.Serialization.JsonSerializerContext _) => HMSingleAxisAccessoryLayoutPropInit(options),
                ConstructorParameterMetadataInitializer = HMSingleAxisAccessoryLayoutCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(HMSingleAxisAccessoryLayout).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, System.Type.EmptyTypes, null),
                SerializeHandler = HMSingleAxisAccessoryLayoutSerializeHandler
            };
            jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<HMSingleAxisAccessoryLayout>(options, objectInfo);
            // Null means number handling falls back to what the options specify.
            jsonTypeInfo.NumberHandling = null;
        }

        // Set on both branches, including a type info that came from a runtime converter, so it
        // reports this context as its source.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Member list for HMSingleAxisAccessoryLayout. It follows the same rules as the shifter list:
    /// Kind is getter-only, and the other members are init-only with throwing setters.
    /// </summary>
    private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[]
        HMSingleAxisAccessoryLayoutPropInit(System.Text.Json.JsonSerializerOptions options)
    {
        // The size must match the five slots filled below.
        var properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[5];

        // Read-only here, with no constructor parameter, so Kind is never taken from input JSON.
        var info0 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<HMLayoutKind>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(HMSingleAxisAccessoryLayout),
            Converter = null,
            Getter = static obj => ((HMSingleAxisAccessoryLayout)obj).Kind,
            Setter = null,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Kind",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(HMSingleAxisAccessoryLayout).GetProperty("Kind", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(HMLayoutKind), System.Type.EmptyTypes, null)
        };
        properties[0] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

        var info1 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<HMAxis>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(HMSingleAxisAccessoryLayout),
            Converter = null,
            Getter = static obj => ((HMSingleAxisAccessoryLayout)obj).Axis,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Axis",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(HMSingleAxisAccessoryLayout).GetProperty("Axis", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(HMAxis), System.Type.EmptyTypes, null)
        };
        properties[1] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

        var info2 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<HMAxisRole>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(HMSingleAxisAccessoryLayout),
            Converter = null,
            Getter = static obj => ((HMSingleAxisAccessoryLayout)obj).Role,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Role",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(HMSingleAxisAccessoryLayout).GetProperty("Role", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(HMAxisRole), System.Type.EmptyTypes, null)
        };
        properties[2] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

        // Kind is listed again as declared on HMLayout. The handler below writes it once.
        var info3 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<HMLayoutKind>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(HMLayout),
            Converter = null,
            Getter = static obj => ((HMLayout)obj).Kind,
            Setter = null,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Kind",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(HMLayout).GetProperty("Kind", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(HMLayoutKind), System.Type.EmptyTypes, null)
        };
        properties[3] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);

        var info4 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(HMLayout),
            Converter = null,
            Getter = static obj => ((HMLayout)obj).Source,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Source",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(HMLayout).GetProperty("Source", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(string), System.Type.EmptyTypes, null)
        };
        properties[4] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);

        return properties;
    }

    /// <summary>
    /// Fast-path writer. The names come from the PropName_ fields, and a null layout is written as
    /// a JSON null.
    /// </summary>
    private void HMSingleAxisAccessoryLayoutSerializeHandler(System.Text.Json.Utf8JsonWriter writer, HMSingleAxisAccessoryLayout value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        // The output order is Kind, Axis, Role, Source. Enum members go through their own type
        // infos, so their text or number form follows whatever those type infos use.
        writer.WritePropertyName(PropName_kind);
        System.Text.Json.JsonSerializer.Serialize(writer, value.Kind, this.HMLayoutKind);
        writer.WritePropertyName(PropName_axis);
        System.Text.Json.JsonSerializer.Serialize(writer, value.Axis, this.HMAxis);
        writer.WritePropertyName(PropName_role);
        System.Text.Json.JsonSerializer.Serialize(writer, value.Role, this.HMAxisRole);
        // A null Source is written as "Source": null, not left out.
        writer.WriteString(PropName_source, value.Source);

        writer.WriteEndObject();
    }

    /// <summary>
    /// Entry order and Position must match the args indices in the creator above. Source is the
    /// only nullable entry.
    /// </summary>
    private static System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] HMSingleAxisAccessoryLayoutCtorParamInit()
    {
        return new[]
        {
            new System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                // Axis and Role are value-type enums and marked non-nullable, so a JSON null for
                // either cannot be stored in them.
                Name = "Axis",
                ParameterType = typeof(HMAxis),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Role",
                ParameterType = typeof(HMAxisRole),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Source",
                ParameterType = typeof(string),
                Position = 2,
                IsNullable = true,
                IsMemberInitializer = true
            }
        };
    }
}
