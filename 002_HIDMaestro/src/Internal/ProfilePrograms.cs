using System.Text.Json;
using HIDMaestro.Internal.Programs;

namespace HIDMaestro.Internal;

// The reader of the protocol file (.hmprotocol.json): the device
// model groups at the root of the document.
internal static class ProfilePrograms
{
    // The keys of the four device model groups, in their canonical
    // order. A root key matching one of them only case-insensitively
    // is a form error naming it.
    public static readonly string[] GroupKeys =
    [
        "protocol", "stateBlock", "inputReports", "liveFeatureReports"
    ];

    // The document options: // line and /* */ comments skipped
    // before parsing, and a trailing comma accepted wherever a value
    // may sit.
    public static readonly JsonDocumentOptions DocumentOptions = new()
    {
        CommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
    };

    // A .hmprotocol.json file's bytes, read: the DOM parse (with its
    // comments and trailing commas), then each model group's keys and
    // shapes through the source-generated converters.
    public static DeviceModelGroups Read(ReadOnlyMemory<byte> utf8)
    {
        // The mark goes before the parse, so a file saved with it reads like one without.
        utf8 = WithoutBom(utf8);
        JsonDocument document;
        try { document = JsonDocument.Parse(utf8, DocumentOptions); }
        catch (JsonException ex)
        {
            // A syntax error belongs to the whole file, so it names the root and keeps the
            // parser's full message.
            throw new FormException("$",
                "the file does not parse: " + ex.Message);
        }
        // The document is disposed only after each group is deserialized into its own objects.
        using (document) return Read(document.RootElement);
    }

    // A root element, read the same way as the bytes above. A model
    // group key under another spelling, a duplicated group key and a
    // protocol key inside usbConfiguration are form errors naming it;
    // other keys are skipped.
    public static DeviceModelGroups Read(JsonElement root)
    {
        var model = new DeviceModelGroups();
        // A root that is not an object gives a model with every group at its default, not an
        // error.
        if (root.ValueKind != JsonValueKind.Object) return model;
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (JsonProperty member in root.EnumerateObject())
        {
            string name = member.Name;
            // Any casing of usbConfiguration counts, but only an object value is searched; either
            // way the key is then skipped.
            if (string.Equals(name, "usbConfiguration",
                StringComparison.OrdinalIgnoreCase)
                && member.Value.ValueKind == JsonValueKind.Object)
            {
                // The protocol is the root key "protocol"; a nested
                // protocol key names the right place.
                foreach (JsonProperty inner in member.Value.EnumerateObject())
                    if (string.Equals(inner.Name, "protocol", StringComparison.OrdinalIgnoreCase))
                        throw new FormException($"$.{name}.{inner.Name}",
                            "the protocol is the root key \"protocol\" since v2.0.0, beside usbConfiguration");
                continue;
            }
            if (Array.IndexOf(GroupKeys, name) < 0)
            {
                // A root key of a known model group under another
                // spelling.
                foreach (string known in GroupKeys)
                    if (string.Equals(name, known, StringComparison.OrdinalIgnoreCase))
                        throw new FormException($"$.{name}",
                            $"the key is spelled \"{name}\", and the model group is \"{known}\"");
                // Root keys unlike any group are ignored; only inside a group are unknown keys
                // rejected.
                continue;
            }
            // The DOM keeps both copies of a repeated key, so root duplicates are caught here;
            // inside a group the context rejects them.
            if (!seen.Add(name))
                throw new FormException($"$.{name}",
                    $"the key is written twice");
            try
            {
                switch (name)
                {
                    case "protocol":
                        model.Protocol = JsonSerializer.Deserialize(member.Value, ModelJsonContext.Default.ProtocolSpec);
                        break;
                    case "stateBlock":
                        model.StateBlock = JsonSerializer.Deserialize(member.Value, ModelJsonContext.Default.StateBlockSpec);
                        break;
                    case "inputReports":
                        model.InputReports = JsonSerializer.Deserialize(member.Value, ModelJsonContext.Default.ListInputReportSpec);
                        break;
                    case "liveFeatureReports":
                        model.LiveFeatureReports = JsonSerializer.Deserialize(member.Value, ModelJsonContext.Default.ListLiveFeatureReportSpec);
                        break;
                }
            }
            catch (JsonException ex)
            {
                // JsonException.Path is relative to the member's value
                // ("$..."); its "$" is dropped and the rest appended to
                // the member's own path.
                string innerPath = ex.Path is { Length: > 1 } p ? p[1..] : "";
                // For example, Path "$.buttons[2]" under protocol gives "$.protocol.buttons[2]"; a
                // bare "$" gives "$.protocol".
                throw new FormException($"$.{name}{innerPath}", FirstLine(ex.Message));
            }
        }
        return model;
    }

    // The UTF-8 byte-order mark, skipped when present.
    public static ReadOnlyMemory<byte> WithoutBom(ReadOnlyMemory<byte> utf8) =>
        utf8.Length >= 3 && utf8.Span[0] == 0xEF && utf8.Span[1] == 0xBB && utf8.Span[2] == 0xBF
            ? utf8.Slice(3) : utf8;

    private static string FirstLine(string message)
    {
        // The path is already in the FormException, so the message is cut before " Path: "; with
        // no marker it stays whole.
        int i = message.IndexOf(" Path: ", StringComparison.Ordinal);
        return i > 0 ? message.Substring(0, i) : message;
    }
}
