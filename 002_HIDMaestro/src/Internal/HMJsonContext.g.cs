#nullable disable annotations
#nullable enable warnings
namespace HIDMaestro.Internal
{
  internal sealed partial class HMJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
  {
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.ExtendedReportSpec> Create_ExtendedReportSpec(global::System.Text.Json.JsonSerializerOptions options)
    {
      if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.Internal.ExtendedReportSpec>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.ExtendedReportSpec> jsonTypeInfo))
      {
        global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::HIDMaestro.Internal.ExtendedReportSpec> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::HIDMaestro.Internal.ExtendedReportSpec>
        {
          ObjectCreator = static () => new global::HIDMaestro.Internal.ExtendedReportSpec(),
          ObjectWithParameterizedConstructorCreator = null,
          PropertyMetadataInitializer = _ => ExtendedReportSpecPropInit(options),
          ConstructorParameterMetadataInitializer = null,
          ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ExtendedReportSpec).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
          SerializeHandler = ExtendedReportSpecSerializeHandler
        };

        jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::HIDMaestro.Internal.ExtendedReportSpec>(options, objectInfo);
        jsonTypeInfo.NumberHandling = null;
      }

      jsonTypeInfo.OriginatingResolver = this;
      return jsonTypeInfo;
    }
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ExtendedReportSpecPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
      global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[10];

      var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::HIDMaestro.Internal.ExtendedReportSpec),
        Converter = null,
        Getter = static obj => ((global::HIDMaestro.Internal.ExtendedReportSpec)obj).ReportId,
        Setter = static (obj, value) => ((global::HIDMaestro.Internal.ExtendedReportSpec)obj).ReportId = value!,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "ReportId",
        JsonPropertyName = "reportId",
        AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ExtendedReportSpec).GetProperty("ReportId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
      };

      properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
      properties[0].IsGetNullable = false;
      properties[0].IsSetNullable = false;

      var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::HIDMaestro.Internal.ExtendedReportSpec),
        Converter = null,
        Getter = static obj => ((global::HIDMaestro.Internal.ExtendedReportSpec)obj).Size,
        Setter = static (obj, value) => ((global::HIDMaestro.Internal.ExtendedReportSpec)obj).Size = value!,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "Size",
        JsonPropertyName = "size",
        AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ExtendedReportSpec).GetProperty("Size", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(int), global::System.Array.Empty<global::System.Type>(), modifiers: null),
      };

      properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info1);

      var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::HIDMaestro.Internal.ArmTrigger>>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::HIDMaestro.Internal.ExtendedReportSpec),
        Converter = null,
        Getter = static obj => ((global::HIDMaestro.Internal.ExtendedReportSpec)obj).ArmOn,
        Setter = static (obj, value) => ((global::HIDMaestro.Internal.ExtendedReportSpec)obj).ArmOn = value!,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "ArmOn",
        JsonPropertyName = "armOn",
        AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ExtendedReportSpec).GetProperty("ArmOn", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::System.Collections.Generic.List<global::HIDMaestro.Internal.ArmTrigger>), global::System.Array.Empty<global::System.Type>(), modifiers: null),
      };

      properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.ArmTrigger>>(options, info2);

      var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::HIDMaestro.Internal.ExtendedReportSpec),
        Converter = null,
        Getter = static obj => ((global::HIDMaestro.Internal.ExtendedReportSpec)obj).AlwaysArmed,
        Setter = static (obj, value) => ((global::HIDMaestro.Internal.ExtendedReportSpec)obj).AlwaysArmed = value!,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "AlwaysArmed",
        JsonPropertyName = "alwaysArmed",
        AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ExtendedReportSpec).GetProperty("AlwaysArmed", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(bool), global::System.Array.Empty<global::System.Type>(), modifiers: null),
      };

      properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info3);

      var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::HIDMaestro.Internal.ExtendedReportSpec),
        Converter = null,
        Getter = static obj => ((global::HIDMaestro.Internal.ExtendedReportSpec)obj).IdleFrameIntervalMs,
        Setter = static (obj, value) => ((global::HIDMaestro.Internal.ExtendedReportSpec)obj).IdleFrameIntervalMs = value!,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "IdleFrameIntervalMs",
        JsonPropertyName = "idleFrameIntervalMs",
        AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ExtendedReportSpec).GetProperty("IdleFrameIntervalMs", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(int), global::System.Array.Empty<global::System.Type>(), modifiers: null),
      };

      properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info4);

      var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::HIDMaestro.Internal.ExtendedReportSpec),
        Converter = null,
        Getter = static obj => ((global::HIDMaestro.Internal.ExtendedReportSpec)obj).Send,
        Setter = static (obj, value) => ((global::HIDMaestro.Internal.ExtendedReportSpec)obj).Send = value!,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "Send",
        JsonPropertyName = "send",
        AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ExtendedReportSpec).GetProperty("Send", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
      };

      properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info5);

      var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::HIDMaestro.Internal.FieldSpec>>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::HIDMaestro.Internal.ExtendedReportSpec),
        Converter = null,
        Getter = static obj => ((global::HIDMaestro.Internal.ExtendedReportSpec)obj).Fields,
        Setter = static (obj, value) => ((global::HIDMaestro.Internal.ExtendedReportSpec)obj).Fields = value!,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "Fields",
        JsonPropertyName = "fields",
        AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ExtendedReportSpec).GetProperty("Fields", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::System.Collections.Generic.List<global::HIDMaestro.Internal.FieldSpec>), global::System.Array.Empty<global::System.Type>(), modifiers: null),
      };

      properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.FieldSpec>>(options, info6);
      properties[6].IsGetNullable = false;
      properties[6].IsSetNullable = false;

      var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::HIDMaestro.Internal.PortsSpec>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::HIDMaestro.Internal.ExtendedReportSpec),
        Converter = null,
        Getter = static obj => ((global::HIDMaestro.Internal.ExtendedReportSpec)obj).Ports,
        Setter = static (obj, value) => ((global::HIDMaestro.Internal.ExtendedReportSpec)obj).Ports = value!,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "Ports",
        JsonPropertyName = "ports",
        AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ExtendedReportSpec).GetProperty("Ports", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::HIDMaestro.Internal.PortsSpec), global::System.Array.Empty<global::System.Type>(), modifiers: null),
      };

      properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::HIDMaestro.Internal.PortsSpec>(options, info7);

      var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::HIDMaestro.Internal.ExtendedReportSpec),
        Converter = null,
        Getter = static obj => ((global::HIDMaestro.Internal.ExtendedReportSpec)obj).Comment,
        Setter = static (obj, value) => ((global::HIDMaestro.Internal.ExtendedReportSpec)obj).Comment = value!,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "Comment",
        JsonPropertyName = "comment",
        AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ExtendedReportSpec).GetProperty("Comment", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
      };

      properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info8);

      var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<byte>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::HIDMaestro.Internal.ExtendedReportSpec),
        Converter = null,
        Getter = null,
        Setter = null,
        IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.Always,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "ReportIdByte",
        JsonPropertyName = null,
        AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ExtendedReportSpec).GetProperty("ReportIdByte", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(byte), global::System.Array.Empty<global::System.Type>(), modifiers: null),
      };

      properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<byte>(options, info9);


      return properties;
    }

    private void ExtendedReportSpecSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::HIDMaestro.Internal.ExtendedReportSpec? value)
    {
      if (value == null)
      {
        writer.WriteNullValue();
        return;
      }

      writer.WriteStartObject();

      writer.WriteString(PropName_reportId, value.ReportId);
      writer.WriteNumber(PropName_size, value.Size);
      writer.WritePropertyName(PropName_armOn);
      ListArmTriggerSerializeHandler(writer, value.ArmOn);
      writer.WriteBoolean(PropName_alwaysArmed, value.AlwaysArmed);
      writer.WriteNumber(PropName_idleFrameIntervalMs, value.IdleFrameIntervalMs);
      writer.WriteString(PropName_send, value.Send);
      writer.WritePropertyName(PropName_fields);
      ListFieldSpecSerializeHandler(writer, value.Fields);
      writer.WritePropertyName(PropName_ports);
      PortsSpecSerializeHandler(writer, value.Ports);
      writer.WriteString(PropName_comment, value.Comment);

      writer.WriteEndObject();
    }

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.FeatureStubReport> FeatureStubReport
    {
      get => _FeatureStubReport ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.FeatureStubReport>)Options.GetTypeInfo(typeof(global::HIDMaestro.Internal.FeatureStubReport));
    }

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.FeatureStubReport> Create_FeatureStubReport(global::System.Text.Json.JsonSerializerOptions options)
    {
      if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.Internal.FeatureStubReport>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.FeatureStubReport> jsonTypeInfo))
      {
        global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::HIDMaestro.Internal.FeatureStubReport> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::HIDMaestro.Internal.FeatureStubReport>
        {
          ObjectCreator = static () => new global::HIDMaestro.Internal.FeatureStubReport(),
          ObjectWithParameterizedConstructorCreator = null,
          PropertyMetadataInitializer = _ => FeatureStubReportPropInit(options),
          ConstructorParameterMetadataInitializer = null,
          ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.FeatureStubReport).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
          SerializeHandler = null
        };

        jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::HIDMaestro.Internal.FeatureStubReport>(options, objectInfo);
        jsonTypeInfo.NumberHandling = null;
      }

      jsonTypeInfo.OriginatingResolver = this;
      return jsonTypeInfo;
    }
  }
}
#nullable restore
