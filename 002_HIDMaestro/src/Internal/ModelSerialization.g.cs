#pragma warning disable CS0162 // Unreachable code
#pragma warning disable CS0219 // Variable is assigned but never used
#pragma warning disable CS0612 // Member is obsolete
#pragma warning disable CS0618 // Member is obsolete
#pragma warning disable CS0649 // Field is never assigned to
#pragma warning disable CS0659 // Type overrides Object.Equals(object o) but does not override Object.GetHashCode()
#pragma warning disable CS0693 // Type parameter has the same name as the type parameter from outer type
#pragma warning disable CS8019 // Unnecessary using directive
#pragma warning disable CS8321 // Local function is declared but never used
#pragma warning disable CS8600 // Converting null literal or possible null value to non-nullable type
#pragma warning disable CS8601 // Possible null reference assignment
#pragma warning disable CS8602 // Dereference of a possibly null reference
#pragma warning disable CS8603 // Possible null reference return
#pragma warning disable CS8604 // Possible null reference argument for parameter
#pragma warning disable CS8605 // Unboxing a possibly null value
#pragma warning disable CS8607 // A possible null value may not be assigned to a non-nullable type
#pragma warning disable CS8610 // Nullability of type argument doesn't match overridden member (possibly because of nullability attributes).
#pragma warning disable CS8613 // Nullability of reference types in return type doesn't match overridden member, possibly because of nullability attributes
#pragma warning disable CS8614 // Nullability of reference types in type of parameter doesn't match implicitly implemented member, possibly because of nullability attributes.
#pragma warning disable CS8615 // Nullability of reference types in type of parameter doesn't match implicitly implemented member, possibly because of nullability attributes.
#pragma warning disable CS8616 // Corresponding parameter to the overridden member has nullability constraints that are not matched by the overriding member.
#pragma warning disable CS8618 // Non-nullable property/field must contain a non-null value when exiting constructor.
#pragma warning disable CS8619 // Nullability of reference types in value doesn't match target type.
#pragma warning disable CS8620 // Argument cannot be used for parameter due to differences in the nullability of reference types.
#pragma warning disable CS8621 // Nullability of reference types in return type doesn't match the target delegate.
#pragma warning disable CS8622 // Nullability of reference types in type of parameter doesn't match the target delegate.
#pragma warning disable CS8625 // Cannot convert null literal to non-nullable reference type.
#pragma warning disable CS8631 // The type cannot be used as type parameter in the generic type or method. Nullability of type argument doesn't match constraint type.
#nullable enable annotations

namespace HIDMaestro.Internal {
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.IO;
    using global::System.Reflection;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
    using global::System.Threading.Tasks;

    /// <summary>
    /// Provides metadata about the members of the <see cref="global::HIDMaestro.Internal.ReadSpec"/> type.
    /// </summary>
    /// <remarks>
    /// Type defines the following constructors:
    /// <list type="bullet">
    /// <item><see cref="global::HIDMaestro.Internal.ReadSpec()"/> (Accessibility: <see cref="global::System.Reflection.MethodAttributes.Public"/>)</item>
    /// </list>
    /// Type contains the following properties:
    /// <list type="bullet">
    /// <item><see cref="global::HIDMaestro.Internal.ReadSpec.Bit"/> (Type: <see cref="global::System.Nullable{T}"/>, ReturnType: <see cref="global::System.Nullable{T}"/>)</item>
    /// <item><see cref="global::HIDMaestro.Internal.ReadSpec.Bits"/> (Type: <see cref="global::System.Nullable{T}"/>, ReturnType: <see cref="global::System.Nullable{T}"/>)</item>
    /// <item><see cref="global::HIDMaestro.Internal.ReadSpec.Byte"/> (Type: <see cref="global::System.Nullable{T}"/>, ReturnType: <see cref="global::System.Nullable{T}"/>)</item>
    /// <item><see cref="global::HIDMaestro.Internal.ReadSpec.Order"/> (Type: System.String, ReturnType: System.String)</item>
    /// <item><see cref="global::HIDMaestro.Internal.ReadSpec.Word"/> (Type: <see cref="global::System.Nullable{T}"/>, ReturnType: <see cref="global::System.Nullable{T}"/>)</item>
    /// </list>
    /// </remarks>
    internal sealed partial class ModelJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.ReadSpec> ReadSpec
        {
            get => _ReadSpec ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.ReadSpec>)Options.GetTypeInfo(typeof(global::HIDMaestro.Internal.ReadSpec));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.ReadSpec> Create_ReadSpec(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.Internal.ReadSpec>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.ReadSpec>? jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::HIDMaestro.Internal.ReadSpec> objectInfo = new()
                {
                    ObjectCreator = static () => new global::HIDMaestro.Internal.ReadSpec(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => ReadSpecPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ReadSpec).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = ReadSpecSerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::HIDMaestro.Internal.ReadSpec>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ReadSpecPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            const int PropCount = 5;
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[PropCount];

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?> info0 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.ReadSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.ReadSpec)obj).Bit,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.ReadSpec)obj).Bit = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Bit",
                JsonPropertyName = "bit",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ReadSpec).GetProperty("Bit", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(int?), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int?>(options, info0);

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?> info1 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.ReadSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.ReadSpec)obj).Bits,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.ReadSpec)obj).Bits = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Bits",
                JsonPropertyName = "bits",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ReadSpec).GetProperty("Bits", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(int?), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int?>(options, info1);

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?> info2 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.ReadSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.ReadSpec)obj).Byte,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.ReadSpec)obj).Byte = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Byte",
                JsonPropertyName = "byte",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ReadSpec).GetProperty("Byte", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(int?), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int?>(options, info2);

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?> info3 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.ReadSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.ReadSpec)obj).Word,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.ReadSpec)obj).Word = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Word",
                JsonPropertyName = "word",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ReadSpec).GetProperty("Word", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(int?), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int?>(options, info3);

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info4 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.ReadSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.ReadSpec)obj).Order,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.ReadSpec)obj).Order = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Order",
                JsonPropertyName = "order",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.ReadSpec).GetProperty("Order", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info4);


            return properties;
        }

        private void ReadSpecSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::HIDMaestro.Internal.ReadSpec? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            global::System.Nullable<int> __value_Bit = value.Bit;
            if (__value_Bit is not null)
            {
                writer.WritePropertyName(PropName_bit);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Bit, NullableInt32);
            }
            global::System.Nullable<int> __value_Bits = value.Bits;
            if (__value_Bits is not null)
            {
                writer.WritePropertyName(PropName_bits);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Bits, NullableInt32);
            }
            global::System.Nullable<int> __value_Byte = value.Byte;
            if (__value_Byte is not null)
            {
                writer.WritePropertyName(PropName_byte);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Byte, NullableInt32);
            }
            global::System.Nullable<int> __value_Word = value.Word;
            if (__value_Word is not null)
            {
                writer.WritePropertyName(PropName_word);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Word, NullableInt32);
            }
            string? __value_Order = value.Order;
            if (__value_Order is not null)
            {
                writer.WriteString(PropName_order, __value_Order);
            }

            writer.WriteEndObject();
        }
    }
}
namespace HIDMaestro.Internal {
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.IO;
    using global::System.Reflection;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
    using global::System.Threading.Tasks;

    /// <summary>
    /// Provides metadata about the members of the <see cref="global::HIDMaestro.Internal.RecordCountSpec"/> type.
    /// </summary>
    /// <remarks>
    /// Type defines the following constructors:
    /// <list type="bullet">
    /// <item><see cref="global::HIDMaestro.Internal.RecordCountSpec()"/> (Accessibility: <see cref="global::System.Reflection.MethodAttributes.Public"/>)</item>
    /// </list>
    /// Type contains the following properties:
    /// <list type="bullet">
    /// <item><see cref="global::HIDMaestro.Internal.RecordCountSpec.Byte"/> (Type: System.Int32, ReturnType: System.Int32)</item>
    /// <item><see cref="global::HIDMaestro.Internal.RecordCountSpec.DivideBy"/> (Type: <see cref="global::System.Nullable{T}"/>, ReturnType: <see cref="global::System.Nullable{T}"/>)</item>
    /// </list>
    /// </remarks>
    internal sealed partial class ModelJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.RecordCountSpec> RecordCountSpec
        {
            get => _RecordCountSpec ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.RecordCountSpec>)Options.GetTypeInfo(typeof(global::HIDMaestro.Internal.RecordCountSpec));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.RecordCountSpec> Create_RecordCountSpec(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.Internal.RecordCountSpec>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.RecordCountSpec>? jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::HIDMaestro.Internal.RecordCountSpec> objectInfo = new()
                {
                    ObjectCreator = static () => new global::HIDMaestro.Internal.RecordCountSpec(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => RecordCountSpecPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.RecordCountSpec).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = RecordCountSpecSerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::HIDMaestro.Internal.RecordCountSpec>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] RecordCountSpecPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            const int PropCount = 2;
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[PropCount];

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int> info0 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.RecordCountSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.RecordCountSpec)obj).Byte,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.RecordCountSpec)obj).Byte = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Byte",
                JsonPropertyName = "byte",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.RecordCountSpec).GetProperty("Byte", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(int), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info0);

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?> info1 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.RecordCountSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.RecordCountSpec)obj).DivideBy,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.RecordCountSpec)obj).DivideBy = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DivideBy",
                JsonPropertyName = "divideBy",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.RecordCountSpec).GetProperty("DivideBy", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(int?), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int?>(options, info1);


            return properties;
        }

        private void RecordCountSpecSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::HIDMaestro.Internal.RecordCountSpec? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteNumber(PropName_byte, value.Byte);
            global::System.Nullable<int> __value_DivideBy = value.DivideBy;
            if (__value_DivideBy is not null)
            {
                writer.WritePropertyName(PropName_divideBy);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_DivideBy, NullableInt32);
            }

            writer.WriteEndObject();
        }
    }
}
namespace HIDMaestro.Internal {
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.IO;
    using global::System.Reflection;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
    using global::System.Threading.Tasks;

    /// <summary>
    /// Provides metadata about the members of the <see cref="global::HIDMaestro.Internal.RecordFieldSpec"/> type.
    /// </summary>
    /// <remarks>
    /// Type defines the following constructors:
    /// <list type="bullet">
    /// <item><see cref="global::HIDMaestro.Internal.RecordFieldSpec()"/> (Accessibility: <see cref="global::System.Reflection.MethodAttributes.Public"/>)</item>
    /// </list>
    /// Type contains the following properties:
    /// <list type="bullet">
    /// <item><see cref="global::HIDMaestro.Internal.RecordFieldSpec.Bytes"/> (Type: <see cref="global::System.Nullable{T}"/>, ReturnType: <see cref="global::System.Nullable{T}"/>)</item>
    /// <item><see cref="global::HIDMaestro.Internal.RecordFieldSpec.Offset"/> (Type: System.Int32, ReturnType: System.Int32)</item>
    /// <item><see cref="global::HIDMaestro.Internal.RecordFieldSpec.Order"/> (Type: System.String, ReturnType: System.String)</item>
    /// </list>
    /// </remarks>
    internal sealed partial class ModelJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.RecordFieldSpec> RecordFieldSpec
        {
            get => _RecordFieldSpec ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.RecordFieldSpec>)Options.GetTypeInfo(typeof(global::HIDMaestro.Internal.RecordFieldSpec));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.RecordFieldSpec> Create_RecordFieldSpec(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.Internal.RecordFieldSpec>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.RecordFieldSpec>? jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::HIDMaestro.Internal.RecordFieldSpec> objectInfo = new()
                {
                    ObjectCreator = static () => new global::HIDMaestro.Internal.RecordFieldSpec(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => RecordFieldSpecPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.RecordFieldSpec).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = RecordFieldSpecSerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::HIDMaestro.Internal.RecordFieldSpec>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] RecordFieldSpecPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            const int PropCount = 3;
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[PropCount];

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int> info0 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.RecordFieldSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.RecordFieldSpec)obj).Offset,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.RecordFieldSpec)obj).Offset = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Offset",
                JsonPropertyName = "offset",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.RecordFieldSpec).GetProperty("Offset", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(int), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info0);

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?> info1 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.RecordFieldSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.RecordFieldSpec)obj).Bytes,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.RecordFieldSpec)obj).Bytes = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Bytes",
                JsonPropertyName = "bytes",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.RecordFieldSpec).GetProperty("Bytes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(int?), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int?>(options, info1);

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info2 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::HIDMaestro.Internal.RecordFieldSpec),
                Converter = null,
                Getter = static obj => ((global::HIDMaestro.Internal.RecordFieldSpec)obj).Order,
                Setter = static (obj, value) => ((global::HIDMaestro.Internal.RecordFieldSpec)obj).Order = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Order",
                JsonPropertyName = "order",
                AttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.RecordFieldSpec).GetProperty("Order", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);


            return properties;
        }

        private void RecordFieldSpecSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::HIDMaestro.Internal.RecordFieldSpec? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteNumber(PropName_offset, value.Offset);
            global::System.Nullable<int> __value_Bytes = value.Bytes;
            if (__value_Bytes is not null)
            {
                writer.WritePropertyName(PropName_bytes);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Bytes, NullableInt32);
            }
            string? __value_Order = value.Order;
            if (__value_Order is not null)
            {
                writer.WriteString(PropName_order, __value_Order);
            }

            writer.WriteEndObject();
        }
    }
}
namespace HIDMaestro.Internal {
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.IO;
    using global::System.Reflection;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
    using global::System.Threading.Tasks;

    /// <summary>
    /// Provides metadata about the members of the <see cref="global::HIDMaestro.Internal.RecordKeySpec"/> type.
    /// </summary>
    /// <remarks>
    /// Type defines the following constructors:
    /// <list type="bullet">
    /// <item><see cref="global::HIDMaestro.Internal.RecordKeySpec()"/> (Accessibility: <see cref="global::System.Reflection.MethodAttributes.Public"/>)</item>
    /// </list>
    /// </remarks>
    internal sealed partial class ModelJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.RecordKeySpec> RecordKeySpec
        {
            get => _RecordKeySpec ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.RecordKeySpec>)Options.GetTypeInfo(typeof(global::HIDMaestro.Internal.RecordKeySpec));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.RecordKeySpec> Create_RecordKeySpec(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::HIDMaestro.Internal.RecordKeySpec>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::HIDMaestro.Internal.RecordKeySpec>? jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::HIDMaestro.Internal.RecordKeySpec> objectInfo = new()
                {
                    ObjectCreator = static () => new global::HIDMaestro.Internal.RecordKeySpec(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => RecordKeySpecPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::HIDMaestro.Internal.RecordKeySpec).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = RecordKeySpecSerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::HIDMaestro.Internal.RecordKeySpec>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
