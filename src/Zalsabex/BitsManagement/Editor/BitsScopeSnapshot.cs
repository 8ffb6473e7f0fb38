using System.Linq;
using Base;

namespace Zalsabex.BitsManagement.Editor;

/// <summary>The editor's reads for one scope, with the manifest around them.</summary>
/// <remarks>
/// <para>
/// Everything here is a read of what the service last reported; nothing mutates.
/// </para>
/// </remarks>
public sealed class BitsScopeSnapshot
{
	private readonly Dictionary<string, BitState> _byPath;
	private readonly HashSet<string> _declared;
	private readonly HashSet<string> _overridden;

	public BitsScopeSnapshot(
		IReadOnlyCollection<BitsManifestEntry> manifest,
		IReadOnlyCollection<BitState> state,
		IReadOnlyCollection<string> overridden)
	{
		ArgumentNullException.ThrowIfNull(manifest);
		ArgumentNullException.ThrowIfNull(state);
		ArgumentNullException.ThrowIfNull(overridden);

		Manifest = manifest;
		_byPath = new Dictionary<string, BitState>(StringComparer.Ordinal);
		// Later states for the same path replace earlier ones, so on duplicates the last reported
		// state wins.
		foreach (BitState bit in state) _byPath[bit.Path] = bit;
		// Only manifest paths count as declared; a reported state or override whose path the
		// manifest lacks is never surfaced through Cell or OverrideCount.
		_declared = new HashSet<string>(manifest.Select(static e => e.Path), StringComparer.Ordinal);
		_overridden = new HashSet<string>(overridden, StringComparer.Ordinal);
	}

	/// <summary>The manifest exactly as the service declared it, in its own order.</summary>
	public IReadOnlyCollection<BitsManifestEntry> Manifest { get; }

	/// <summary>How many declared bits hold an override.</summary>
	public int OverrideCount => Manifest.Count(e => _overridden.Contains(e.Path));

	/// <summary>The cell for one <i>declared</i> bit, or null when the manifest does not declare it.</summary>
	/// <remarks>
	/// A declared bit the service never reported gets a cell with no value and default provenance.
	/// </remarks>
	public BitsEditorCell? Cell(string path)
	{
		ArgumentException.ThrowIfNullOrEmpty(path);
		// An undeclared path yields null even if the service reported a state for it.
		if (!_declared.Contains(path)) return null;

		bool overridden = _overridden.Contains(path);
		if (!_byPath.TryGetValue(path, out BitState bit))
		{
			// No reported state: the cell has a null value and no layers but still shows whether
			// an override is held.
			return new BitsEditorCell(null, BitProvenance.Default, overridden, null, false);
		}

		// Layer values are encoded in the order received, so the view keeps the service's layer
		// order.
		KeyValuePair<BitProvenance, string>[]? layers = bit.Layers is { } raw
			? raw.Select(l => new KeyValuePair<BitProvenance, string>(l.Key, BitsValueJson.Encode(l.Value))).ToArray()
			: null;

		return new BitsEditorCell(
			BitsValueJson.Encode(bit.Value),
			bit.Source,
			overridden,
			layers,
			bit.RestartPending);
	}
}

/// <summary>JSON text for the editor's read-only view of a bit value.</summary>
public static class BitsValueJson
{
	/// <summary>Encodes an engine value; null in, null out so the view can say <i>no value</i>.</summary>
	public static string? Encode(object? value) => value is null ? null : JSON.JsonEncode(value, true, false);
}
