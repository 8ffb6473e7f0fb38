using Base;

namespace Zalsabex.BitsManagement.Editor;

/// <summary>Reads the service's wire payloads back into the editor's values.</summary>
/// <remarks>
/// <para>
/// The manifest is the path-keyed list of declared bits; a state is the value the service is holding
/// and the provenance of that value.
/// </para>
/// <para>
/// Every reader checks the type as well as the presence of a key, so a field of an unexpected type
/// reads as absent instead of throwing.
/// </para>
/// </remarks>
public static class BitsWireDecode
{
	/// <summary>One manifest entry, or null when the dictionary carries no path.</summary>
	public static BitsManifestEntry? ManifestEntry(JDictionary? encoded)
	{
		if (encoded is null) return null;
		string? path = String(encoded, "path");
		// A missing, non-string or empty path drops the entry; every other field is optional.
		if (string.IsNullOrEmpty(path)) return null;

		(double? min, double? max) = Bounds(encoded, "range");
		(double? low, double? high) = Bounds(encoded, "clamp");
		return new BitsManifestEntry(
			path,
			String(encoded, "type") ?? "",
			String(encoded, "description") ?? "",
			String(encoded, "unit"),
			DefaultJson(encoded),
			Older(encoded),
			min,
			max,
			low,
			high,
			Number(encoded, "step"),
			Nested(encoded, "clamp", "sentinel"),
			Values(encoded),
			Bool(encoded, "restart_required"));
	}

	/// <summary>The whole manifest, in the order the service sent it; an unreadable entry is skipped.</summary>
	public static IReadOnlyList<BitsManifestEntry> Manifest(JList? encoded)
	{
		List<BitsManifestEntry> decoded = [];
		if (encoded is null) return decoded;
		foreach (object? entry in encoded)
		{
			if (ManifestEntry(entry as JDictionary) is { } bit) decoded.Add(bit);
		}

		return decoded;
	}

	/// <summary>One bit state, or null when the dictionary is malformed.</summary>
	public static BitsRemoteState? State(JDictionary? encoded)
	{
		if (encoded is null) return null;
		string? path = String(encoded, "path");
		if (string.IsNullOrEmpty(path)) return null;

		var bit = new BitState(
			path,
			encoded.TryGetValue("value", out object? value) ? value : null,
			Provenance(String(encoded, "provenance")),
			Overridden: false,
			Layers: Layers(encoded),
			RestartPending: Bool(encoded, "restart_pending"));
		return new BitsRemoteState(bit, Bool(encoded, "overridden"));
	}

	/// <summary>Every state the reply carried, in order; a malformed one is skipped.</summary>
	public static IReadOnlyList<BitsRemoteState> StateList(JList? encoded)
	{
		List<BitsRemoteState> decoded = [];
		if (encoded is null) return decoded;
		foreach (object? entry in encoded)
		{
			if (State(entry as JDictionary) is { } state) decoded.Add(state);
		}

		return decoded;
	}

	/// <summary>The layer, by its wire name; anything unrecognised falls back to cloud.</summary>
	public static BitProvenance Provenance(string? name) => name switch
	{
		"commandline" => BitProvenance.CommandLine,
		"override" => BitProvenance.Override,
		"cloud" => BitProvenance.Cloud,
		"default" => BitProvenance.Default,
		_ => BitProvenance.Cloud,
	};

	private static string? String(JDictionary encoded, string key) =>
		encoded.TryGetValue(key, out object? value) ? value as string : null;

	/// <summary>
	/// Only a boxed true counts; a string "true" or the number 1 reads as false.
	/// </summary>
	private static bool Bool(JDictionary encoded, string key) =>
		encoded.TryGetValue(key, out object? value) && value is true;

	private static double? Number(JDictionary encoded, string key)
	{
		if (!encoded.TryGetValue(key, out object? value)) return null;
		// Any other boxed type, a numeric string included, reads as absent rather than throwing.
		return value switch
		{
			double number => number,
			int whole => whole,
			long large => large,
			float small => small,
			_ => null,
		};
	}

	private static double? Nested(JDictionary encoded, string key, string inner) =>
		encoded.TryGetValue(key, out object? value) && value is JDictionary dictionary
			? Number(dictionary, inner)
			: null;

	private static (double? Min, double? Max) Bounds(JDictionary encoded, string key) =>
		encoded.TryGetValue(key, out object? value) && value is JDictionary dictionary
			? (Number(dictionary, "min"), Number(dictionary, "max"))
			: (null, null);

	private static string? DefaultJson(JDictionary encoded)
	{
		if (!encoded.TryGetValue("default", out object? value)) return null;
		// A key present with JSON null becomes the text "null", kept apart from a missing key,
		// which returns null.
		return value is null ? "null" : BitsValueJson.Encode(value);
	}

	private static List<string>? Values(JDictionary encoded)
	{
		if (!encoded.TryGetValue("values", out object? value) || value is not JList list) return null;

		List<string> names = new(list.Count);
		foreach (object? entry in list)
		{
			// Non-string entries are dropped silently rather than failing the whole list.
			if (entry is string name) names.Add(name);
		}

		// An empty list and a list with no usable names both read as absent.
		return names.Count > 0 ? names : null;
	}

	private static List<KeyValuePair<BitProvenance, object?>>? Layers(JDictionary encoded)
	{
		if (!encoded.TryGetValue("layers", out object? value) || value is not JList list) return null;

		List<KeyValuePair<BitProvenance, object?>> layers = new(list.Count);
		foreach (object? entry in list)
		{
			if (entry is not JDictionary dictionary) continue;
			// A layer without a "value" key keeps a null value but still records its provenance.
			object? layered = dictionary.TryGetValue("value", out object? v) ? v : null;
			layers.Add(new KeyValuePair<BitProvenance, object?>(Provenance(String(dictionary, "provenance")), layered));
		}

		return layers.Count > 0 ? layers : null;
	}

	private static List<BitGeneration>? Older(JDictionary encoded)
	{
		if (!encoded.TryGetValue("older", out object? value) || value is not JList list) return null;

		List<BitGeneration> older = new(list.Count);
		foreach (object? entry in list)
		{
			if (entry is not JDictionary dictionary) continue;
			string? path = String(dictionary, "path");
			// Generations with no path are skipped; a missing reason becomes empty text and the
			// tag may stay null.
			if (string.IsNullOrEmpty(path)) continue;
			older.Add(new BitGeneration(path, Tag: String(dictionary, "tag"), Reason: String(dictionary, "reason") ?? ""));
		}

		return older.Count > 0 ? older : null;
	}
}
