namespace Zalsabex.BitsManagement;

/// <summary>
/// One bit's state, as the server reports it and as the binder assembles it: the value, where the winning
/// value came from, and the lower layers behind it for the GUI's per-layer disclosure. Single source for the
/// state document's bit shape — the server serialises from this, the binder builds it, and having two
/// vocabularies is how an old-named field ships.
/// </summary>
/// <param name="Value">JSON value.</param>
/// <param name="Layers">Every layer underneath the winner, most local first.</param>
/// <param name="RestartPending">
/// This install differs from what the running core was launched with, and the manifest declares this
/// bit RestartRequired. Surfaced for the serve GUI, read-path-only — never a write lock, can't feed back.
/// </param>
public readonly record struct BitState(string Path, object? Value, BitProvenance Source,
    bool Overridden = false,
    IReadOnlyList<KeyValuePair<BitProvenance, object?>>? Layers = null,
    bool RestartPending = false);

/// <summary>
/// An immutable ROUTED VIEW of one client's install — not a store of its own:
/// <see cref="BitsStore.SnapshotFor"/> builds one per client per round. Published by reference, so a reader
/// never observes a half-written map. <see cref="Version"/> is the store's version WHEN this view was built —
/// a change counter, NOT a protocol/schema version number.
/// </summary>
internal sealed class BitsSnapshot
{
    /// <summary>
    /// Owned by this snapshot after construction, and never mutated through it, which is what lets
    /// a reader hold the reference without locking.
    /// </summary>
    readonly Dictionary<string, object?> _values;

    /// <summary>
    /// The dictionary is taken as given, not copied, so the caller must not touch it after handing
    /// it over.
    /// </summary>
    internal BitsSnapshot(Dictionary<string, object?> values, long version)
    {
        _values = values;
        Version = version;
    }

    /// <summary>
    /// Only comparable against other versions from the same store. Zero belongs to the shared empty
    /// view.
    /// </summary>
    internal long Version { get; }

    /// <summary>
    /// Lookup follows the dictionary's own comparer; the empty view uses ordinal, so names
    /// differing only in case are distinct there.
    /// </summary>
    internal bool TryGet(string name, out object? value) => _values.TryGetValue(name, out value);

    internal int Count => _values.Count;

    /// <summary>
    /// Shared by every caller, so it must stay empty: version zero, no values, ordinal keys.
    /// </summary>
    internal static readonly BitsSnapshot Empty =
        new(new Dictionary<string, object?>(StringComparer.Ordinal), 0);
}
