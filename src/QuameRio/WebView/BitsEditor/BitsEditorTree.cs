/*
 * Turns a list of editor rows into the immutable group-and-bit tree of BitsEditorState, and
 * patches one bit or the notice without a full rebuild. Build feeds each row into a mutable
 * Builder that makes a group the first time a segment name appears, then Freeze converts that
 * builder recursively into EquatableArrays. WithBit walks the finished tree by segment names
 * through _Replace and copies only the nodes along that path. Both Build and WithBit make bits
 * through _Bit, so the same row yields equal bits either way.
 */
using System;
using System.Collections.Generic;
using Zalsabex.BitsManagement;
using Zalsabex.BitsManagement.Editor;

using Zendazo;
namespace QuameRio.WebView.BitsEditor;
/// <summary>
/// Projects the editor rows into the tree the panel renders. The rows arrive sorted by path,
/// so one pass rebuilds the hierarchy.
/// </summary>
public static class BitsEditorTree
{
    /// <summary>
    /// Builds the panel state from the rows, which must be ordered by <see cref="BitsEditorRow.Path"/>.
    /// </summary>
    public static BitsEditorState Build(
        IReadOnlyList<BitsEditorRow> rows,
        BitsOverrideCounts counts,
        bool hasAppliance,
        long revision,
        string? notice = null)
    {
        ArgumentNullException.ThrowIfNull(rows);

        // The root has an empty path, so top-level groups get their bare name as path rather than
        // a leading dot.
        var root = new Builder(path: "", name: "");
        foreach (BitsEditorRow row in rows)
            root.Add(row, depth: 0);
        (EquatableArray<BitsGroup> groups, EquatableArray<BitsBit> bits) = root.Freeze();

        // ApplianceOverrides becomes 0 when counts.Appliance has no value; restart counts, restart
        // flags, presets and answered writes keep their defaults here.
        return new BitsEditorState
        {
            Groups = groups,
            Bits = bits,
            HasAppliance = hasAppliance,
            RemoteOverrides = counts.Remote,
            ApplianceOverrides = counts.Appliance.GetValueOrDefault(),
            Notice = notice,
            Revision = revision,
        };
    }

    /// <summary>
    /// Swaps one bit in for its old self, instead of rebuilding the whole tree.
    /// </summary>
    public static BitsEditorState WithBit(BitsEditorState state, BitsEditorRow row)
    {
        ArgumentNullException.ThrowIfNull(state);
        ArgumentNullException.ThrowIfNull(row);

        IReadOnlyList<string> segments = row.Segments;
        // When the path is not found or the bit already equals the new one, _Replace reports false
        // and the same state instance comes back.
        if (!_Replace(state.Groups, state.Bits, segments, depth: 0, _Bit(row), out var groups, out var bits))
            return state;
        return state with { Groups = groups, Bits = bits };
    }

    /// <summary>The same state with its notice replaced.</summary>
    public static BitsEditorState WithNotice(BitsEditorState state, string? notice)
    {
        ArgumentNullException.ThrowIfNull(state);
        // Returning the original instance when the notice is unchanged avoids a new record that
        // would compare equal anyway.
        return state.Notice == notice ? state : state with { Notice = notice };
    }

    private static bool _Replace(
        EquatableArray<BitsGroup> groups,
        EquatableArray<BitsBit> bits,
        IReadOnlyList<string> segments,
        int depth,
        BitsBit next,
        out EquatableArray<BitsGroup> outGroups,
        out EquatableArray<BitsBit> outBits)
    {
        // The outputs start as the inputs, so every false return leaves the caller with its arrays
        // untouched.
        outGroups = groups;
        outBits = bits;

        // The final segment names the bit inside this node's own list; the rest walk down groups.
        if (depth == segments.Count - 1)
        {
            // At the leaf the bit is matched by its full Path, while groups above are matched by
            // Name segment.
            int i = bits.FindIndex(b => string.Equals(b.Path, next.Path, StringComparison.Ordinal));
            if (i < 0)
                return false;
            // Record equality compares every field, including the EquatableArray lists by content,
            // so an unchanged row causes no copy.
            if (bits[i] == next)
                return false;
            outBits = bits.SetItem(i, next);
            return true;
        }

        // For Path "a.b.c" with segments [a, b, c], depth 0 finds group "a", depth 1 finds "b",
        // and depth 2 looks up the bit "a.b.c" in b's own bits.
        int g = groups.FindIndex(g2 => string.Equals(g2.Name, segments[depth], StringComparison.Ordinal));
        if (g < 0)
            return false;

        BitsGroup group = groups[g];
        if (!_Replace(group.Groups, group.Bits, segments, depth + 1, next, out EquatableArray<BitsGroup> childGroups, out EquatableArray<BitsBit> childBits))
            return false;
        // Only this group is rebuilt with its new children; its siblings are reused as they are,
        // and each level above does the same on the way back up.
        outGroups = groups.SetItem(g, group with { Groups = childGroups, Bits = childBits });
        return true;
    }

    /// <summary>
    /// Builds the panel's view of one row; the bit's Name is the last path segment and each side's
    /// fields come from its cell, with false, null or empty when that cell is absent.
    /// </summary>
    private static BitsBit _Bit(BitsEditorRow row)
    {
        IReadOnlyList<string> segments = row.Segments;
        var bit = new BitsBit
        {
            Path = row.Path,
            Name = segments[^1],
            Type = row.Type,
            Description = row.Description,
            Unit = row.Unit,
            DefaultJson = row.DefaultJson,
            RangeMin = row.RangeMin,
            RangeMax = row.RangeMax,
            ClampMin = row.ClampMin,
            ClampMax = row.ClampMax,
            ClampSentinel = row.ClampSentinel,
            Step = row.Step,
            Values = row.Values is null || row.Values.Count == 0
            ? EquatableArray<string>.Empty
            : new EquatableArray<string>(row.Values),
            RestartRequired = row.RestartRequired,
            RemoteDeclared = row.Remote is not null,
            RemoteValueJson = row.Remote?.ValueJson,
            RemoteProvenance = _Provenance(row.Remote),
            RemoteOverridden = row.Remote?.Overridden ?? false,
            RemoteLayers = _Layers(row.Remote),
            RemoteRestartPending = row.Remote?.RestartPending ?? false,
            ApplianceDeclared = row.Appliance is not null,
            ApplianceValueJson = row.Appliance?.ValueJson,
            ApplianceProvenance = _Provenance(row.Appliance),
            ApplianceOverridden = row.Appliance?.Overridden ?? false,
            ApplianceLayers = _Layers(row.Appliance),
            ApplianceRestartPending = row.Appliance?.RestartPending ?? false,
            Divergent = row.Divergent,
            Overridden = row.Overridden,
            RestartPending = row.RestartPending,
            CommandLinePinned = row.CommandLinePinned,
        };
        return bit;
    }

    // The cell's layers as data, in the order the cell lists them.
    private static EquatableArray<BitsLayer> _Layers(BitsEditorCell? cell)
    {
        IReadOnlyList<KeyValuePair<BitProvenance, string>>? layers = cell?.Layers;
        // A missing cell and a cell with no layers both give an empty list.
        if (layers is null || layers.Count <= 0)
            return EquatableArray<BitsLayer>.Empty;

        var out_ = new BitsLayer[layers.Count];
        for (int i = 0; i < layers.Count; i++)
        {
            // Each layer keeps its position and carries its provenance as the wire name from
            // BitsWire.
            out_[i] = new BitsLayer
            {
                Provenance = BitsWire.ProvenanceName(layers[i].Key),
                ValueJson = layers[i].Value,
            };
        }
        return new EquatableArray<BitsLayer>(out_);
    }

    // An absent cell has no source to read, so it reports the default.
    private static string _Provenance(BitsEditorCell? cell)
        => cell is null ? "default" : BitsWire.ProvenanceName(cell.Value.Source);

    /// <summary>Tree under construction; frozen once the sorted pass is over.</summary>
    private sealed class Builder
    {
        /// <summary>
        /// The dotted path from the root to this group; empty for the root.
        /// </summary>
        private readonly string _path;
        private readonly string _name;
        private readonly List<Builder> _groups = [];
        /// <summary>
        /// The dictionary finds a child by name, while _groups keeps the children in first-seen
        /// order for Freeze.
        /// </summary>
        private readonly Dictionary<string, Builder> _byName = new(StringComparer.Ordinal);
        private readonly List<BitsBit> _bits = [];

        public Builder(string path, string name)
        {
            _path = path;
            _name = name;
        }

        public void Add(BitsEditorRow row, int depth)
        {
            IReadOnlyList<string> segments = row.Segments;

            // The last segment is the bit itself; everything before it names groups on the way down.
            // Dictionary keeps the lookup O(path length) per row instead of a scan of each group's siblings.
            if (depth == segments.Count - 1)
            {
                // Bits are kept in the order their rows arrive.
                _bits.Add(_Bit(row));
                return;
            }

            string name = segments[depth];
            if (!_byName.TryGetValue(name, out Builder? group))
            {
                // Under a parent with path "a", child "b" gets path "a.b"; under the root it gets
                // just "b".
                group = new Builder(_path.Length == 0 ? name : _path + "." + name, name);
                _byName[name] = group;
                _groups.Add(group);
            }
            group.Add(row, depth + 1);
        }

        public (EquatableArray<BitsGroup> Groups, EquatableArray<BitsBit> Bits) Freeze()
        {
            var groups = new BitsGroup[_groups.Count];
            for (int i = 0; i < _groups.Count; i++)
            {
                (EquatableArray<BitsGroup> childGroups, EquatableArray<BitsBit> childBits) = _groups[i].Freeze();
                // Each child is frozen depth-first before its own group record is made, so a group
                // always holds finished children.
                groups[i] = new BitsGroup
                {
                    Path = _groups[i]._path,
                    Name = _groups[i]._name,
                    Groups = childGroups,
                    Bits = childBits,
                };
            }
            // ToArray copies the list, so the returned bits stay the same if this builder gets
            // more rows later.
            return (new EquatableArray<BitsGroup>(groups), new EquatableArray<BitsBit>(_bits.ToArray()));
        }
    }
}
