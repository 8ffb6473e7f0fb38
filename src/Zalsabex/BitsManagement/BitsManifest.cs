namespace Zalsabex.BitsManagement;

/// <summary>
/// One generation of a renamed or retired path, carried on the bit it now belongs to.
///
/// <para>Renames keep <i>two</i> deprecation edges (<see cref="BitsManifestEntry.Older"/>): old values flow to
/// the new path, and values on the new path flow back to older consumers. That back edge is why the old path
/// must stay in the manifest at all — it is how a client still writing the old name gets its value into the
/// shared bit instead of into a private key nothing reads.</para>
/// </summary>
/// <param name="Path">An older path of the same bit.</param>
/// <param name="Reason">Why the path moved — shown in the serve GUI so an operator can see what the tree still remembers.</param>
/// <param name="Tag">
/// The tag that introduced or retired this path, for the serve GUI's per-generation markings. It is
/// <i>informational</i>: a tag is a label on a version of the contract, not a version of the path set, so
/// nothing version-gates on it — it exists so an operator can see which release a path belongs to. Null when
/// unrecorded, for bits added before tags were tracked.
/// </param>
public readonly record struct BitGeneration(string Path, string Reason, string? Tag = null);

/// <summary>
/// <para>
/// One bit, as the server publishes it: its canonical path, type, default, bounds, and the older paths that
/// now feed it.
/// </para>
///
/// <para>
/// This is the server's vocabulary and the server's alone — the client yields it to the core and does not own
/// the shape of what it declared.
/// </para>
///
/// <para>
/// <b>Declared values are not clamped.</b> If a core's native applier rejects an inbound value the manifest
/// maps to a bit, the manifest needs updating on <i>both</i> sides — typically a wider bound here and the
/// same bound over there — because the binder assumes what the manifest declares applies cleanly.
/// </para>
/// </summary>
/// <param name="Path">The bit's canonical path, e.g. <c>audio.volume_normalization.target_lufs</c>.</param>
/// <param name="Type">
/// <c>"bool"</c>, <c>"int"</c>, <c>"double"</c>, <c>"string"</c>, or one of the core's losslessly encodable
/// containers — <c>"array"</c> (an ordered sequence) or <c>"map"</c> (string keys mapping to scalars). Nested
/// containers are out.
/// <para>
/// A container bit with a declared default is reset to a <i>copy</i> of it per client, never that client's
/// seen value: with a shared container, one core's mutation would land in every other core's base on its next push.
/// </para>
/// </param>
/// <param name="Unit">
/// Presentation unit the serve GUI shows beside the value — e.g. <c>"LUFS"</c>, <c>"%"</c>, <c>"dB"</c> —
/// disclosing what the bound and clamp figures mean. Null prints no unit, for genuinely unitless bits.
/// </param>
/// <param name="DefaultJson">
/// The declared default as seeded: a JSON scalar, OR a JSON array / object for a container bit.
///
/// <para><b>Containers travel as data.</b> A container's bounds are per-element, so its Min/Max apply to
/// each element of this JSON rather than to the container as a whole.</para>
/// </param>
/// <param name="Older">
/// Older paths of this bit, serialised to <c>"older": [{"path": ..., "reason": ..., "tag": ...}]</c>. Names
/// sent here are deprecated copies of <em>this</em> bit's contract — nothing new is declared.
/// </param>
/// <param name="RangeMin">
/// Serve-GUI display bounds: the native control's span. Distinct from <see cref="ClampMin"/>.
/// Declared values are NOT clamped server-side: a value above the declared RangeMax still takes, but the
/// declared figures must not LIE about where the native span actually ends.
/// </param>
/// <param name="RangeMax">See <see cref="RangeMin"/>.</param>
/// <param name="ClampMin">
/// The bounds the core's native applier actually accepts: past them the core's own validation rejects the
/// value.
/// </param>
/// <param name="ClampMax">See <see cref="ClampMin"/>.</param>
/// <param name="Step">
/// The increment the serve GUI's numeric control steps by.
/// </param>
/// <param name="Values">
/// Closed value set for a string bit. When non-empty, the serve GUI offers the bit as a choice among these.
/// An absent or empty set leaves a plain free-form string.
/// </param>
/// <param name="RestartRequired">
/// The core holds this value at construction — a write takes, but nothing re-reads it until the next launch.
/// The serve GUI surfaces the flag next to the path.
/// </param>
public readonly record struct BitsManifestEntry(string Path, string Type, string Description,
    string? Unit, string? DefaultJson, IReadOnlyList<BitGeneration>? Older = null,
    double? RangeMin = null, double? RangeMax = null,
    double? ClampMin = null, double? ClampMax = null,
    double? Step = null,
    double? ClampSentinel = null,
    IReadOnlyList<string>? Values = null,
    bool RestartRequired = false)
{
    /// <summary>
    /// Every older generation's path, in declared order, then the canonical path last. With no
    /// older generations this yields only the canonical path, so callers can always map any known
    /// name back to this bit.
    /// </summary>
    public IEnumerable<string> AllPaths => (Older ?? Array.Empty<BitGeneration>()).Select(g => g.Path).Append(Path);

    /// <summary>Whether this bit declares older paths at all.</summary>
    public bool HasOlderGenerations => Older is { Count: > 0 };
}
