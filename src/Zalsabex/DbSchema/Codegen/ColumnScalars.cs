namespace Zalsabex.DbSchema.Codegen;

/// <summary>The closed vocabulary of decl column scalar <c>type</c> strings (the CSharp names the
/// materializers read, decl.schema.md). One source of truth: the decl validator gates a column's
/// declared type against <see cref="Names"/>, and the row reprojection input schema derives its
/// per-type <c>scalar_*</c> tables from the same list — so the two cannot drift.</summary>
public static class ColumnScalars
{
    /// <summary>
    /// Order carries no meaning for Contains; "System.Byte[]" must be written exactly so, since the
    /// lookup is an exact ordinal match.
    /// </summary>
    public static readonly string[] Names =
        ["long", "int", "string", "double", "bool", "System.Guid", "System.Sooid", "System.Byte[]"];

    /// <summary>Is <paramref name="declared"/> a known ordinary scalar — named, or a <c>?</c> nullable
    /// of one?</summary>
    public static bool Contains(string declared)
    {
        // Only one trailing "?" is stripped, so "int??" reduces to "int?" and is rejected;
        // matching is ordinal and case-sensitive, so "Int" is not a scalar.
        var core = declared.EndsWith("?", System.StringComparison.Ordinal)
            ? declared[..^1]
            : declared;
        return System.Array.IndexOf(Names, core) >= 0;
    }
}
