namespace Sqlite.Kv;

/// <summary>
/// A one-to-many leg. <tt>Sql</tt> takes the parent key as its first parameter and lists the
/// child table's own columns (<tt>Columns</tt> of them, the key included). <tt>CountIndex</tt>
/// is the parent row's column holding the number of child rows; a known zero count makes the
/// reader return an empty child without running <tt>Sql</tt>.
/// </summary>
public sealed record ChildQuery(string Sql, int Columns, int CountIndex);
