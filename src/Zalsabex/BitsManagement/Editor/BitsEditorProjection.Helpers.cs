using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Editor;

public static class BitsEditorProjection
{
    /// <summary>
    /// Pair the two scopes' snapshots into one row per manifest path, ordered
    /// by path. A row a scope did not read is null in that scope's cell; with
    /// no appliance read at all every row carries only the remote column.
    /// </summary>
    public static IReadOnlyList<BitsEditorRow> Rows(
        BitsScopeSnapshot remote,
        BitsScopeSnapshot? appliance)
    {
        ArgumentNullException.ThrowIfNull(remote);
        // Ordinal keys match the ordinal sort, so paths differing only in case stay separate rows.
        var props = new Dictionary<string, BitsManifestEntry>(StringComparer.Ordinal);
        if (appliance is not null)
        {
            foreach (var p in appliance.Manifest)
            {
                props[p.Path] = p;
            }
        }
        // Remote entries overwrite appliance ones, so a path both scopes know takes the remote
        // props; appliance-only paths keep theirs.
        foreach (var p in remote.Manifest) // the remote read leads the merge
        {
            props[p.Path] = p;
        }

        // Ordinal order puts uppercase first: "Zoom" sorts before "alpha".
        return props.Values
            .OrderBy(p => p.Path, StringComparer.Ordinal)
            .Select(p => new BitsEditorRow(
                p.Path, p.Type, p.Description, p.Unit, p.DefaultJson,
                p.RangeMin, p.RangeMax, p.ClampMin, p.ClampMax, p.Step, p.ClampSentinel,
                p.Values, p.RestartRequired,
                remote.Cell(p.Path), appliance?.Cell(p.Path)))
            .ToList();
    }

    public static BitsOverrideCounts Counts(BitsScopeSnapshot remote, BitsScopeSnapshot? appliance)
    {
        ArgumentNullException.ThrowIfNull(remote);
        // A null appliance count stays null rather than 0, so "not read" differs from "no
        // overrides".
        return new BitsOverrideCounts(remote.OverrideCount, appliance?.OverrideCount);
    }
}
