namespace Zalsabex.BitsManagement;

/// <summary>
/// Applies a preset through a pair of delegates. The delegates rather than the
/// registry is what keeps this usable against any registry: a preset
/// describes paths, and the caller already knows how to set a path on whichever
/// registry it holds.
/// </summary>
public static class PresetApplier
{
    /// <param name="preset">The preset to apply, in its file order.</param>
    /// <param name="declaredPaths">
    /// The paths the registry declares. Anything else is reported and skipped
    /// rather than handed to <paramref name="set"/>.
    /// </param>
    /// <param name="set">
    /// Sets a path to a value.
    /// </param>
    /// <param name="clear">Clears a path's override.</param>
    public static PresetResult Apply(
        Preset preset,
        System.Collections.Generic.IReadOnlyCollection<string> declaredPaths,
        System.Action<string, object?> set,
        System.Action<string> clear)
    {
        System.ArgumentNullException.ThrowIfNull(preset);
        System.ArgumentNullException.ThrowIfNull(declaredPaths);
        System.ArgumentNullException.ThrowIfNull(set);
        System.ArgumentNullException.ThrowIfNull(clear);

        // An incoming HashSet is reused with whatever comparer it was built with; any other
        // collection is copied into an ordinal set so each lookup stays constant time.
        var declared = declaredPaths as System.Collections.Generic.HashSet<string>
                       ?? new System.Collections.Generic.HashSet<string>(declaredPaths, System.StringComparer.Ordinal);

        var applied = new System.Collections.Generic.List<string>();
        var cleared = new System.Collections.Generic.List<string>();
        var undeclared = new System.Collections.Generic.List<string>();

        foreach (var entry in preset.Entries)
        {
            // Undeclared paths are recorded and skipped before any delegate runs, so set and clear
            // only ever see declared paths.
            if (!declared.Contains(entry.Path))
            {
                undeclared.Add(entry.Path);
                continue;
            }

            // A null value is an explicit clear, not a value: this is the only way
            // a preset can return a path to its default.
            if (entry.Value is null)
            {
                // A clear is passed on even when the path currently has no override; clear decides
                // what that means.
                clear(entry.Path);
                cleared.Add(entry.Path);
            }
            else
            {
                set(entry.Path, entry.Value);
                // A path is recorded only after its delegate returns, so if set or clear throws
                // the exception escapes and no result is returned.
                applied.Add(entry.Path);
            }
        }

        return new PresetResult(applied, cleared, undeclared);
    }
}
