namespace Sqlite.Schema;

/// <summary>The package's one definition of how a name is spelled in SQL:
/// every generated identifier is double-quoted, because a bare name like
/// `GROUP` parses as an SQLite keyword.</summary>
internal static class Sql
{
    /// <summary>SQLite's own escape for an embedded quote is doubling it,
    /// so the wrapping character never appears unescaped inside.</summary>
    public static string Quote(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";
}
