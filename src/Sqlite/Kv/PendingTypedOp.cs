using Zalsabex.Kv;

namespace Sqlite.Kv;

/// <summary>
/// The column-separated typed write a backend stages inside a write batch, held until Commit reaches SQLite.
/// </summary>
/// <param name="Key">The record fkey.</param>
/// <param name="Kind">Upsert replaces the row and its children; PartialUpsert keeps children and touches only the present columns.</param>
/// <param name="Columns">Every column, in physical declaration order, Upsert included.</param>
public readonly record struct PendingTypedOp(byte[] Key, PendingTypedKind Kind, KeyValuePair<string, object>[] Columns);

/// <summary>
/// The stored-shape write a backend stages inside a write batch: the typed columns itself, plus the
/// interned-id mappings and child rows the shape's nested members produced. Replaying the mappings makes
/// the staged ids the ids the statements wrote.
/// </summary>
public readonly record struct PendingStoredRowsOp(
  byte[] Key,
  PendingTypedKind Kind,
  KeyValuePair<string, object>[] Columns,
  StoredChildRows[] Children);

/// <summary>A scalar member interned into a dictionary table as an id.</summary>
public sealed record InternedColumn(string IdColumn, string DictionaryTable);

/// <summary>
/// A vector nested member, tagged with the storage it maps to: each row carries the interned ids before
/// its ordinal.
/// </summary>
public sealed record StoredChildRows(
  string Table,
  string KeyColumn,
  string OrdColumn,
  IReadOnlyList<InternedColumn> Interned,
  IReadOnlyList<KeyValuePair<string, object>[]> Rows);

/// <summary>
/// A vector nested member, tagged with the standard child storage it maps to: each row carries its own
/// record key before its ordinal.
/// </summary>
public sealed record ChildRows(
  string Table,
  string KeyColumn,
  string OrdColumn,
  string CountColumn,
  IReadOnlyList<KeyValuePair<string, object>[]> Rows);
