#pragma warning disable CS1591

namespace HIDMaestro.Internal
{
    internal sealed partial class HMJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Writes a rotary encoder list as a JSON array, one element per item in enumeration order.
        /// A null list is written as JSON null rather than as an empty array, so null and empty
        /// stay distinct in the output.
        /// </summary>
        private void IReadOnlyListHMRotaryEncoderSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMRotaryEncoder> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            // Each element goes straight to the encoder handler instead of through a converter
            // lookup, so how a null element is written is decided by that handler, not here.
            foreach (global::HIDMaestro.HMRotaryEncoder elementValue in value)
            {
                HMRotaryEncoderSerializeHandler(writer, elementValue);
            }

            // An empty list still writes both brackets, giving [].
            writer.WriteEndArray();
        }

        /// <summary>
        /// Cached on first read, and later reads return that same instance. The lookup goes through
        /// Options rather than calling Create_IReadOnlyListHMShifter directly, so a resolver or
        /// converter configured on the options can supply this metadata instead.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMShifter>> IReadOnlyListHMShifter
        {
            get => _IReadOnlyListHMShifter ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMShifter>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMShifter>));
        }

        /// <summary>
        /// Builds the metadata for a read-only list of shifters. If the options carry a converter
        /// registered at runtime for this exact list type, that converter's type info is returned
        /// and none of the values below are attached.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMShifter>> Create_IReadOnlyListHMShifter(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMShifter>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMShifter>> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMShifter>>
                {
                    // No creator is given because the declared type is an interface with no
                    // constructor. Any instance built when reading comes from the library, not
                    // from this context.
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListHMShifterSerializeHandler
                };
                // CreateIEnumerableInfo is used, not CreateListInfo, because the declared type is
                // a read-only interface that offers no Add.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMShifter>, global::HIDMaestro.HMShifter>(options, objectInfo);
                // A null value means no per-type override, so the number handling set on the
                // options applies to these elements.
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }

            // Set on both paths, including when a runtime converter won. The returned metadata
            // therefore always records this context as its source.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Null list becomes JSON null, and an empty list becomes []. Shifters are written in the
        /// order the list enumerates them.
        /// </summary>
        private void IReadOnlyListHMShifterSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMShifter> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::HIDMaestro.HMShifter elementValue in value)
            {
                // Elements go directly to the shifter handler, which also decides how a null
                // element is written.
                HMShifterSerializeHandler(writer, elementValue);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Cached like the other list accessors. It resolves through Options so that converters
        /// registered there take precedence.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMShifterKind>> IReadOnlyListHMShifterKind
        {
            get => _IReadOnlyListHMShifterKind ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMShifterKind>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMShifterKind>));
        }

        /// <summary>
        /// Same build pattern as the shifter list: a runtime converter for this list type wins,
        /// otherwise interface metadata without a creator is built.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMShifterKind>> Create_IReadOnlyListHMShifterKind(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMShifterKind>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMShifterKind>> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMShifterKind>>
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListHMShifterKindSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMShifterKind>, global::HIDMaestro.HMShifterKind>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Null list becomes JSON null; otherwise the kinds are written as an array in enumeration
        /// order.
        /// </summary>
        private void IReadOnlyListHMShifterKindSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMShifterKind> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::HIDMaestro.HMShifterKind elementValue in value)
            {
                // Shifter kind elements are written through JsonSerializer with their own type
                // info, not a direct handler. Their converter and the options therefore decide
                // each element's written form.
                global::System.Text.Json.JsonSerializer.Serialize<global::HIDMaestro.HMShifterKind>(writer, elementValue, this.HMShifterKind);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Lazily cached on first read. It resolves through Options, so a converter configured
        /// there replaces this context's metadata.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMStick>> IReadOnlyListHMStick
        {
            get => _IReadOnlyListHMStick ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMStick>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMStick>));
        }

        /// <summary>
        /// A runtime converter for a read-only stick list takes precedence. Otherwise a
        /// creator-less interface description is built, since the interface cannot be constructed.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMStick>> Create_IReadOnlyListHMStick(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMStick>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMStick>> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMStick>>
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListHMStickSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMStick>, global::HIDMaestro.HMStick>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Null list becomes JSON null, and an empty list becomes []. Sticks keep their enumeration
        /// order.
        /// </summary>
        private void IReadOnlyListHMStickSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMStick> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::HIDMaestro.HMStick elementValue in value)
            {
                // How a null stick element is written is left to the stick handler.
                HMStickSerializeHandler(writer, elementValue);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Cached after the first read, resolving through Options like the other accessors.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMTrigger>> IReadOnlyListHMTrigger
        {
            get => _IReadOnlyListHMTrigger ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMTrigger>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMTrigger>));
        }

        /// <summary>
        /// Same precedence rule applies: a converter registered at runtime for this list type wins
        /// over the metadata built here.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMTrigger>> Create_IReadOnlyListHMTrigger(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMTrigger>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMTrigger>> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMTrigger>>
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListHMTriggerSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMTrigger>, global::HIDMaestro.HMTrigger>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Null list becomes JSON null. Otherwise triggers are written in enumeration order, each
        /// by the trigger handler.
        /// </summary>
        private void IReadOnlyListHMTriggerSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::HIDMaestro.HMTrigger> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::HIDMaestro.HMTrigger elementValue in value)
            {
                HMTriggerSerializeHandler(writer, elementValue);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Cached on first read. It resolves through Options, so a byte-list converter on the
        /// options would change the written form.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<byte>> ListByte
        {
            get => _ListByte ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<byte>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<byte>));
        }

        /// <summary>
        /// A concrete List can be constructed and added to. Reading can therefore fill a fresh
        /// list, unlike the interface-typed lists above.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<byte>> Create_ListByte(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<byte>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<byte>> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<byte>>
                {
                    // Each read starts from a new empty list. Its capacity grows as elements
                    // arrive.
                    ObjectCreator = static () => new global::System.Collections.Generic.List<byte>(),
                    SerializeHandler = ListByteSerializeHandler
                };
                // CreateListInfo is used because List<byte> is concrete and mutable. The element
                // type is given separately so each byte gets its own number metadata.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<byte>, byte>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Null list becomes JSON null, and an empty list becomes [].
        /// </summary>
        private void ListByteSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<byte> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            // The index loop reads Count on every pass and walks the list front to back.
            for (int i = 0; i < value.Count; i++)
            {
                // Each byte is widened to int and written as a plain JSON number. A list holding 5
                // and 255 therefore becomes [5,255], not the base64 string a byte[] gets by
                // default.
                writer.WriteNumberValue((int)value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Cached on first read and resolved through Options, so a configured converter takes
        /// precedence.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.AnswerPatchSpec>> ListAnswerPatchSpec
        {
            get => _ListAnswerPatchSpec ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.AnswerPatchSpec>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::HIDMaestro.Internal.AnswerPatchSpec>));
        }

        /// <summary>
        /// Same build rule as the other concrete lists: a runtime converter wins, otherwise a list
        /// description with a creator is built.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.AnswerPatchSpec>> Create_ListAnswerPatchSpec(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::HIDMaestro.Internal.AnswerPatchSpec>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.AnswerPatchSpec>> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::HIDMaestro.Internal.AnswerPatchSpec>>
                {
                    // Reading fills a new empty list of patch specs.
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::HIDMaestro.Internal.AnswerPatchSpec>(),
                    SerializeHandler = ListAnswerPatchSpecSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.AnswerPatchSpec>, global::HIDMaestro.Internal.AnswerPatchSpec>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Null list becomes JSON null. Otherwise the specs are written by index, in list order.
        /// </summary>
        private void ListAnswerPatchSpecSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::HIDMaestro.Internal.AnswerPatchSpec> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                // A null element is passed through as is; how it is written is the spec handler's
                // job.
                AnswerPatchSpecSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Cached after the first read, resolving through Options.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.ArmTrigger>> ListArmTrigger
        {
            get => _ListArmTrigger ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.ArmTrigger>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::HIDMaestro.Internal.ArmTrigger>));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.ArmTrigger>> Create_ListArmTrigger(global::System.Text.Json.JsonSerializerOptions options)
        {
            // A runtime converter for the trigger list wins; otherwise a creatable list
            // description is built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::HIDMaestro.Internal.ArmTrigger>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.ArmTrigger>> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::HIDMaestro.Internal.ArmTrigger>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::HIDMaestro.Internal.ArmTrigger>(),
                    SerializeHandler = ListArmTriggerSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.ArmTrigger>, global::HIDMaestro.Internal.ArmTrigger>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Null list becomes JSON null, and an empty list becomes []. Triggers are written in index
        /// order.
        /// </summary>
        private void ListArmTriggerSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::HIDMaestro.Internal.ArmTrigger> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                ArmTriggerSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Cached on first read and resolved through Options, so a registered converter takes
        /// precedence.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.FeatureStubReport>> ListFeatureStubReport
        {
            get => _ListFeatureStubReport ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.FeatureStubReport>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::HIDMaestro.Internal.FeatureStubReport>));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.FeatureStubReport>> Create_ListFeatureStubReport(global::System.Text.Json.JsonSerializerOptions options)
        {
            // A runtime converter for this list type wins; otherwise a list description with a
            // creator is built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::HIDMaestro.Internal.FeatureStubReport>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.FeatureStubReport>> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::HIDMaestro.Internal.FeatureStubReport>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::HIDMaestro.Internal.FeatureStubReport>(),
                    SerializeHandler = ListFeatureStubReportSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.FeatureStubReport>, global::HIDMaestro.Internal.FeatureStubReport>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Null list becomes JSON null; otherwise reports are written by index.
        /// </summary>
        private void ListFeatureStubReportSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::HIDMaestro.Internal.FeatureStubReport> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                // Report elements go through JsonSerializer with their own type info rather than a
                // direct handler. Their converter and the options decide each element's form.
                global::System.Text.Json.JsonSerializer.Serialize<global::HIDMaestro.Internal.FeatureStubReport>(writer, value[i], this.FeatureStubReport);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Cached after the first read, resolving through Options.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.FieldSpec>> ListFieldSpec
        {
            get => _ListFieldSpec ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.FieldSpec>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::HIDMaestro.Internal.FieldSpec>));
        }

        /// <summary>
        /// A runtime converter for the field spec list takes precedence over the metadata built
        /// here.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.FieldSpec>> Create_ListFieldSpec(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::HIDMaestro.Internal.FieldSpec>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.FieldSpec>> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::HIDMaestro.Internal.FieldSpec>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::HIDMaestro.Internal.FieldSpec>(),
                    SerializeHandler = ListFieldSpecSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.FieldSpec>, global::HIDMaestro.Internal.FieldSpec>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Null list becomes JSON null, and an empty list becomes []. Field specs keep their index
        /// order.
        /// </summary>
        private void ListFieldSpecSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::HIDMaestro.Internal.FieldSpec> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                FieldSpecSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Cached on first read and resolved through Options, like the other list accessors.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.IdentityDefaultEntry>> ListIdentityDefaultEntry
        {
            get => _ListIdentityDefaultEntry ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.IdentityDefaultEntry>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::HIDMaestro.Internal.IdentityDefaultEntry>));
        }

        /// <summary>
        /// A runtime converter wins; otherwise a creatable list description for identity entries is
        /// built.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.IdentityDefaultEntry>> Create_ListIdentityDefaultEntry(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::HIDMaestro.Internal.IdentityDefaultEntry>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.IdentityDefaultEntry>> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::HIDMaestro.Internal.IdentityDefaultEntry>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::HIDMaestro.Internal.IdentityDefaultEntry>(),
                    SerializeHandler = ListIdentityDefaultEntrySerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.IdentityDefaultEntry>, global::HIDMaestro.Internal.IdentityDefaultEntry>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Null list becomes JSON null. Otherwise entries are written in index order, each by the
        /// entry handler.
        /// </summary>
        private void ListIdentityDefaultEntrySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::HIDMaestro.Internal.IdentityDefaultEntry> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                IdentityDefaultEntrySerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Cached on first read, resolving through Options so a configured converter takes
        /// precedence.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.InputBytePatch>> ListInputBytePatch
        {
            get => _ListInputBytePatch ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.InputBytePatch>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::HIDMaestro.Internal.InputBytePatch>));
        }

        /// <summary>
        /// A runtime converter for the patch list wins; otherwise a creatable list description is
        /// built.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.InputBytePatch>> Create_ListInputBytePatch(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::HIDMaestro.Internal.InputBytePatch>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.InputBytePatch>> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::HIDMaestro.Internal.InputBytePatch>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::HIDMaestro.Internal.InputBytePatch>(),
                    SerializeHandler = ListInputBytePatchSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.InputBytePatch>, global::HIDMaestro.Internal.InputBytePatch>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Null list becomes JSON null, and an empty list becomes []. Patches are written in index
        /// order, so their order in the JSON matches the list.
        /// </summary>
        private void ListInputBytePatchSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::HIDMaestro.Internal.InputBytePatch> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                InputBytePatchSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Same lazy cache as the other accessors. The metadata is fetched from Options on first
        /// read and reused afterwards.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.PackedPartSpec>> ListPackedPartSpec
        {
            get => _ListPackedPartSpec ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::HIDMaestro.Internal.PackedPartSpec>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::HIDMaestro.Internal.PackedPartSpec>));
        }
    }
}
