namespace Zalsabex.BitsManagement.Editor;

/// <summary>How a Reset of a scope is carried on the wire.</summary>
/// <remarks>
/// <para>
/// A bit reset names the bit's path; a subtree reset names the branch's path and covers everything
/// beneath it; a system reset has no path and covers every bit.
/// </para>
/// </remarks>
public readonly record struct BitsResetPlan(string Path, bool Subtree)
{
	/// <summary>
	/// The plan for a scope.
	/// </summary>
	public static BitsResetPlan For(BitsResetScope scope, string path) => scope switch
	{
		BitsResetScope.Bit => new BitsResetPlan(Require(path), false),
		BitsResetScope.Subtree => new BitsResetPlan(Require(path), true),
		BitsResetScope.System => new BitsResetPlan(string.Empty, true),
		_ => throw new ArgumentOutOfRangeException(nameof(scope), scope, "unknown reset scope"),
	};

	/// <summary>
	/// Rejects null as well as empty, so a bit or subtree plan always carries a non-empty path and
	/// only a system plan has an empty one.
	/// </summary>
	private static string Require(string path)
	{
		if (!string.IsNullOrEmpty(path)) return path;
		throw new ArgumentException("a bit or subtree reset needs a path; only a system reset has none", nameof(path));
	}

	/// <summary>
	/// Whether a candidate path lies inside this plan. <paramref name="candidate"/> is an exact manifest
	/// path, never a pattern, so nothing here expands one.
	/// </summary>
	public bool Covers(string candidate)
	{
		ArgumentNullException.ThrowIfNull(candidate);
		// A bit plan matches its path exactly; a descendant such as "a.b.c" under "a.b" is not
		// covered.
		if (!Subtree) return string.Equals(candidate, Path, StringComparison.Ordinal);
		// An empty path on a subtree plan is the system reset, which covers every candidate.
		if (Path.Length == 0) return true;
		// The dot guard keeps "a.b" from covering "a.bc": with Path "a.b", "a.b.c" matches but
		// "a.bc" does not.
		return string.Equals(candidate, Path, StringComparison.Ordinal)
			|| candidate.StartsWith(Path + ".", StringComparison.Ordinal);
	}
}
