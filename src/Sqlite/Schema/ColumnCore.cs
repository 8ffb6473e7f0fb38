using System;

namespace Sqlite.Schema;

/// <summary>
/// Record equivalent of <see cref="ColumnDefinition"/> for use in equality comparisons and as dictionary keys.
/// </summary>
/// <param name="Name">The name of the column.</param>
/// <param name="Type">The data type of the column.</param>
/// <param name="IsNullable">Whether the column can hold null values.</param>
/// <param name="ForeignKey">The foreign key reference, if this column is a foreign key.</param>
/// <remarks>
/// <para>
/// Records are immutable and suitable as dictionary keys or in equality-sensitive contexts.
/// Two <see cref="ColumnCore"/> values are equal when they have the same name (ignoring case), type,
/// nullability, and foreign key reference (table and column ignoring case, and the same actions).
/// </para>
/// <para>
/// Use <see cref="Of"/> to create a <see cref="ColumnCore"/> from a <see cref="ColumnDefinition"/>.
/// </para>
/// </remarks>
public sealed record ColumnCore(string Name, ColumnType Type, bool IsNullable, ForeignKeyRef ForeignKey)
{
    /// <summary>
    /// Creates a <see cref="ColumnCore"/> from a <see cref="ColumnDefinition"/>.
    /// </summary>
    /// <param name="c">The column definition to convert.</param>
    /// <returns>A <see cref="ColumnCore"/> representing the same column logically.</returns>
    public static ColumnCore Of(ColumnDefinition c) => new ColumnCore(c.Name, c.Type, c.IsNullable, c.ForeignKey);

    /// <summary>
    /// Determines whether this column is logically the same as <paramref name="other"/>.
    /// </summary>
    /// <param name="other">The column to compare with.</param>
    /// <returns><c>true</c> if both columns are logically equal; otherwise <c>false</c>.</returns>
    public bool Equals(ColumnCore other)
    {
        // This replaces the record's generated member-wise equality so that names compare ignoring
        // case: "UserId" and "userid" are the same column.
        return other is not null
            && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase)
            && Type == other.Type
            && IsNullable == other.IsNullable
            && SameForeignKey(ForeignKey, other.ForeignKey);
    }

    private static bool SameForeignKey(ForeignKeyRef a, ForeignKeyRef b)
    {
        if (a is null)
        {
            // Two columns without a foreign key are equal on that part; a key on only one side
            // makes them differ.
            return b is null;
        }

        // Table and column names ignore case like the column name, but the delete and update
        // actions must match exactly.
        return b is not null
            && string.Equals(a.Table, b.Table, StringComparison.OrdinalIgnoreCase)
            && string.Equals(a.Column, b.Column, StringComparison.OrdinalIgnoreCase)
            && a.OnDelete == b.OnDelete
            && a.OnUpdate == b.OnUpdate;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Lower-casing mirrors the case-insensitive Equals, so equal values always hash the same;
        // if Equals changes, this must change with it or dictionary lookups break.
        return HashCode.Combine(
            Name?.ToLowerInvariant(),
            Type,
            IsNullable,
            ForeignKey?.Table?.ToLowerInvariant(),
            ForeignKey?.Column?.ToLowerInvariant(),
            ForeignKey?.OnDelete,
            ForeignKey?.OnUpdate);
    }
}
