using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Zalsabex.DbSchema.Codegen;
using Sqlite.Declaration.Model;
using Sqlite.Declaration.Schema;
using Sqlite.Schema;

namespace Sqlite.Declaration.Emit;

/// <summary>
/// A hash of the model's SQLite mapping — which tables, columns and indexes those nodes promote
/// into.
/// 
/// It names each column's storage, so adding a field the promoted set carries, or moving a member
/// between promoted and struct-folded storage, changes the digest.
/// </summary>
public static class PromotedSetDigest
{
    /// <summary>The digest of the model's SQLite mapping.</summary>
    public static string Current() => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Canonical()))).ToLowerInvariant();

    /// <summary>
    /// The mapping the digest covers, rendered in a fixed order.
    /// </summary>
    public static string Canonical() => Canonical(DdlEmitter.EmittedTypes.Select(n => ModelCatalog.ByName[n]));

    /// <summary>
    /// Renders one node at a time in a fixed line order, so the same model always yields the same
    /// text and therefore the same digest.
    /// </summary>
    public static string Canonical(IEnumerable<NodeSchema> model)
    {
        var sb = new StringBuilder();

        // Nodes are sorted by name with ordinal comparison, so the digest does not depend on the
        // order the model lists them in or on the current culture.
        foreach (var node in model.OrderBy(n => n.Name, StringComparer.Ordinal))
        {
            sb.Append("table ").Append(node.Table).Append('\n');

            // The SQL type comes from the emitter's own mapping, so a change in that mapping
            // changes the digest even when the model itself is unchanged.
            var (idType, _) = DdlEmitter.MapType(node, node.Id);
            sb.Append("  pk ").Append(node.Id.Name).Append(' ').Append(node.Id.Type).Append(' ').Append(idType).Append('\n');

            foreach (var field in node.Fields)
            {
                var (ct, nullable) = DdlEmitter.MapType(node, field);
                sb.Append("  col ").Append(field.Name).Append(' ').Append(field.Type).Append(' ').Append(ct)
                  .Append(nullable ? " NULL" : " NOTNULL");
                // A declared default is in a column's DEFAULT clause, so two schemas differing only
                // there must not share one digest.
                if (field.Default != null)
                    sb.Append(" capture-default=").Append(field.Default);
                sb.Append('\n');
            }

            foreach (var fk in node.ForeignKeys)
            {
                // A foreign key is mapped as if it were a base field of its id type, so its column
                // type and nullability follow the same rules as an ordinary column.
                var (ct, nullable) = DdlEmitter.MapType(node, new FieldDef(fk.Name, fk.IdType, FieldClass.Base));
                sb.Append("  fk ").Append(fk.Name).Append(" -> ").Append(fk.Target).Append(' ').Append(fk.IdType)
                  .Append(' ').Append(ct).Append(nullable ? " NULL" : " NOTNULL").Append('\n');
            }

            // Index columns keep their declared order, because column order in an index is part of
            // its definition.
            foreach (var ix in node.Indexes)
                sb.Append("  index ").Append(ix.Name).Append(ix.Unique ? " UNIQUE" : "").Append(" (")
                  .Append(string.Join(",", ix.Columns)).Append(')')
                  .Append(ix.Where is { } where ? " WHERE " + where : "").Append('\n');

            // A stored node is described by its child tables and dictionaries alone; it never gets
            // a blob line.
            if (node.Promotion is { Kind: PromotionKind.Stored } promotion)
            {
                sb.Append("  stored ").Append(promotion.Type).Append('\n');
                AppendStoredLists(sb, node);
            }
            else
            {
                // This line makes a node whose promoted set covers every field hash differently
                // from a partially promoted node with the same columns.
                if (node.CoversEveryField) sb.Append("  storage Rows\n");

                AppendMembers(sb, node);

                // A node with a side blob table names that table; any other node names its own blob column.
                if (node.HasBlobTable) AppendSideBlob(sb, node);
                else sb.Append("  blob ").Append("Blob").Append(' ').Append(ColumnType.Blob).Append(" NOTNULL").Append('\n');
            }
        }

        // Every line ends in a newline and fields within a line are separated by spaces, so
        // neighbouring values cannot run together into an identical text.
        return sb.ToString();
    }

    /// <summary>
    /// Each struct-folded column, then each promoted child table, in the order the emitter yields them.
    /// </summary>
    private static void AppendMembers(StringBuilder sb, NodeSchema node)
    {
        // A presence column is always written as NULL, whatever the member's own nullability.
        foreach (var m in DdlEmitter.StructColumns(node))
            if (m.IsPresence)
                sb.Append("  presence ").Append(m.Name).Append(' ').Append(m.Value.MessageType).Append(' ')
                  .Append(DdlEmitter.MapType(node, m.Member).Item1).Append(" NULL\n");
            else
                sb.Append("  struct ").Append(m.Name).Append(' ').Append(m.Value.MessageType).Append('.').Append(m.Member.Name)
                  .Append(' ').Append(m.Member.Type).Append(' ').Append(DdlEmitter.MapType(node, m.Member).Item1)
                  .Append(m.Nullable ? " NULL" : " NOTNULL").Append('\n');

        foreach (var child in DdlEmitter.ChildTables(node))
        {
            var (name, list, parent) = child;
            sb.Append("  child ").Append(name).Append(' ');
            // A child table without a parent writes no parent marker, so the two cases produce
            // different text.
            if (parent is not null) sb.Append("parent ").Append(parent).Append(' ');
            switch (list.Element)
            {
                // Element kinds other than these two write nothing after the name.
                case ListElement.Scalar s:
                    sb.Append("value").Append(' ').Append(s.Type);
                    break;
                case ListElement.OfValue ov:
                    sb.Append(ov.Value.MessageType).Append(' ')
                      .Append(string.Join(",", ov.Value.Fields.Select(f => f.Name + ":" + f.Type)));
                    break;
            }
            sb.Append('\n');
        }
    }

    /// <summary>
    /// Each stored list as its child table, plus the shared dictionary each interned field references.
    /// </summary>
    private static void AppendStoredLists(StringBuilder sb, NodeSchema node)
    {
        foreach (var list in node.StoredLists)
        {
            // The child table name is derived from the node's table and the list name, so renaming
            // either changes the digest.
            sb.Append("  child ").Append(RowsNames.ChildTable(node.Table, list.Name)).Append(' ');
            if (list.Element is ListElement.OfValue ov)
                sb.Append(ov.Value.MessageType).Append(' ')
                  .Append(string.Join(",", ov.Value.Fields.Select(f => f.Name + ":" + f.Type + (f.Interned is null ? "" : ":interned=" + f.Interned))));
            sb.Append('\n');
        }
        // Each dictionary is listed once, in first-seen order, even when several fields across
        // several lists intern into it.
        foreach (var p in node.StoredLists.SelectMany(l => l.Element is ListElement.OfValue ov ? ov.Value.Fields : []).Where(f => f.Interned is not null).Select(f => f.Interned!).Distinct(StringComparer.Ordinal))
            sb.Append("  dict ").Append(p).Append('\n');
    }

    /// <summary>The node's side blob table.</summary>
    private static void AppendSideBlob(StringBuilder sb, NodeSchema node) =>
        sb.Append("  sideblob ").Append(DdlEmitter.BlobTable(node)).Append(' ').Append("Blob").Append(' ')
          .Append(ColumnType.Blob).Append(" NOTNULL\n");
}
