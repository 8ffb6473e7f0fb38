namespace Sqlite.Declaration.Schema;

/// <summary>
/// A synthesized foreign key edge: it declares which table an edge's value points at, so
/// cross-table joins are possible.
/// </summary>
public sealed record ForeignKeyDef(string Name, string Target, string IdType);
