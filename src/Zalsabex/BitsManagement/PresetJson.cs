using Base;

namespace Zalsabex.BitsManagement;

/// <summary>
/// Reads a preset file: a small JSON document naming an ordered map of paths to
/// values. A null value is an explicit clear for that path.
/// Reading never touches a store.
/// </summary>
public static class PresetJson
{
    /// <param name="json">The file's UTF-8 contents.</param>
    /// <param name="preset">
    /// The parsed preset; <c>null</c> when the method declines.
    /// </param>
    /// <param name="error">
    /// Why the method declined; <c>null</c> when it succeeded.
    /// </param>
    /// <returns>
    /// <c>true</c> when the preset was read; <c>false</c> otherwise.
    /// </returns>
    public static bool TryRead(string json, out Preset? preset, out string? error)
    {
        // Both outs are reset first so every early return leaves preset null and, on failure,
        // exactly one error set.
        preset = null;
        error = null;

        // Whitespace-only input is refused here with a readable message rather than surfacing as a
        // parse exception.
        if (string.IsNullOrWhiteSpace(json))
        {
            error = "the preset file is empty";
            return false;
        }

        try
        {
            // Trailing commas and comments are accepted because presets are edited by hand; the
            // document must be disposed, hence the using.
            using var document = System.Text.Json.JsonDocument.Parse(
                json,
                new System.Text.Json.JsonDocumentOptions
                {
                    AllowTrailingCommas = true,
                    CommentHandling = System.Text.Json.JsonCommentHandling.Skip
                });

            var root = document.RootElement;
            if (root.ValueKind != System.Text.Json.JsonValueKind.Object)
            {
                error = "a preset must be a JSON object with 'name' and 'overrides'";
                return false;
            }

            // A missing or non-string name falls back to an empty string, so the single length
            // check below covers absent, null, numeric and empty names alike.
            var name = root.TryGetProperty("name", out var nameElement)
                       && nameElement.ValueKind == System.Text.Json.JsonValueKind.String
                ? nameElement.GetString()
                : "";
            if (name!.Length == 0)
            {
                error = "the preset needs a non-empty 'name'";
                return false;
            }

            if (!root.TryGetProperty("overrides", out var overrides)
                || overrides.ValueKind != System.Text.Json.JsonValueKind.Object)
            {
                error = "the preset needs an 'overrides' object mapping paths to values";
                return false;
            }

            var entries = new System.Collections.Generic.List<PresetEntry>();
            // Ordinal comparison: paths differing only in case count as distinct, so "a.b" and
            // "A.b" are both kept.
            var seen = new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal);
            foreach (var property in overrides.EnumerateObject())
            {
                // JsonDocument keeps repeated property names, so duplicates must be caught by
                // hand; otherwise the later entry would silently win at apply time.
                if (!seen.Add(property.Name))
                {
                    error = $"'{property.Name}' appears more than once; a preset must state each path at most once";
                    return false;
                }

                if (!TryReadValue(property.Value, out var value, out var valueError))
                {
                    error = $"'{property.Name}': {valueError}";
                    return false;
                }

                // Entries are kept in file order because that is the order they are applied in.
                entries.Add(new PresetEntry(property.Name, value));
            }

            preset = new Preset(name, entries);
            return true;
        }
        catch (System.Text.Json.JsonException exception)
        {
            // Only malformed JSON reaches here; its message becomes the error instead of an
            // exception escaping.
            error = exception.Message;
            return false;
        }
    }

    private static bool TryReadValue(System.Text.Json.JsonElement element, out object? value, out string? error)
    {
        error = null;

        switch (element.ValueKind)
        {
            case System.Text.Json.JsonValueKind.Null:
                value = null;
                return true;

            case System.Text.Json.JsonValueKind.True:
            case System.Text.Json.JsonValueKind.False:
                value = element.GetBoolean();
                return true;

            case System.Text.Json.JsonValueKind.String:
                value = element.GetString();
                return true;

            case System.Text.Json.JsonValueKind.Number:
                // Whole numbers are kept whole. TryGetInt32 first, because a value such
                // as 30 must be written back as an integer and not as 30.0.
                if (element.TryGetInt32(out var integer32))
                {
                    value = integer32;
                    return true;
                }

                // Numbers outside Int32 but within Int64 stay integral, e.g. 3000000000 becomes a
                // long.
                if (element.TryGetInt64(out var integer64))
                {
                    value = integer64;
                    return true;
                }

                // Anything with a fraction or exponent, or beyond Int64, becomes a double, so 1.5
                // and 1e3 both read as doubles.
                value = element.GetDouble();
                return true;

            case System.Text.Json.JsonValueKind.Array:
                value = element.ToJList();
                return true;

            case System.Text.Json.JsonValueKind.Object:
                value = element.ToJDictionary();
                return true;

            default:
                // Reached only for kinds such as Undefined, which parsed property values do not
                // normally produce.
                value = null;
                error = $"unsupported value kind {element.ValueKind}";
                return false;
        }
    }
}
