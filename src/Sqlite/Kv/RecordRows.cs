namespace Sqlite.Kv;

/// <summary>
/// One record's worth of put rows: the parent row, then its children, each a list of value
/// arrays with the key columns folded in, in their declared column order.
/// </summary>
public sealed record RecordRows(object[] Parent, List<object[]>[] Children);
