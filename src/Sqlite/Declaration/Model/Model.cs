using System.Runtime.CompilerServices;

namespace Sqlite.Declaration.Model;

/// <summary>
/// A declaration vocabulary item — a valid argument to a <c>DeclarationMacro</c> handler.
/// The authored member bodies throw; the weaver reads their <em>shape</em>. Attributes are
/// declarer-facing input washed into <c>Schema/Raw</c> before anything else (Q4).
/// </summary>
public abstract record Node
{
    /// <summary>
    /// Shared message for every declaration-only member, so each throw tells a caller at run time
    /// that the weaver reads this call's shape and never runs it.
    /// </summary>
    private const string DeclarationOnly = "Declaration-only: the weaver reads this call's shape and never executes it.";

    /// <summary>
    /// Always throws when executed; only the call's shape, its type argument and id expression,
    /// carries meaning.
    /// </summary>
    protected T Ref<T>(object id) where T : Node => throw new NotSupportedException(DeclarationOnly);
}

/// <summary>A value operand — a column, parameter, member, settable report slot, or scalar literal.</summary>
public abstract record Value;

/// <summary>
/// Typed accessor for a <see cref="Declaration.Schema"/> governed record's Zig <em>record id</em>, parsed from its
/// <c>SchemaType = N</c> assignment. A promotion <i>reference</i> is typed — never a host <c>record</c> (Q15); this
/// attribute just surfaces the value the declaration already carries. Only meaningful inside a
/// <see cref="IDeclaration.Describe"/> override.
/// </summary>
[AttributeUsage(AttributeTargets.Property)] public sealed class SchemaIdAttribute : Attribute;

/// <summary>
/// Declare an index on a retained record's table, e.g. <c>[Index("idx_order_symbol", nameof(Symbol))]</c>. Multiple
/// <see cref="IndexAttribute"/>s accumulate in declaration order; the weaver folds them into the projected table's
/// <c>indexes</c> (same raw schema input a SQL <c>CREATE INDEX</c> pair would produce). <see cref="Unique"/> emits
/// <c>UNIQUE</c>; <see cref="Where"/> is an optional partial-index predicate, spliced verbatim.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class IndexAttribute(string name, params string[] columns) : Attribute
{
    /// <summary>
    /// Columns keep the order they are given, so the index key order follows the attribute
    /// arguments; an empty list is accepted here without any check.
    /// </summary>
    public string Name { get; } = name; public string[] Columns { get; } = columns;
    /// <summary>
    /// Defaults to false, a non-unique index, unless set through a named argument.
    /// </summary>
    public bool Unique { get; set; }
    /// <summary>
    /// Null means an ordinary full index; any text set here is spliced verbatim with no parsing or
    /// validation.
    /// </summary>
    public string? Where { get; set; }
}

/// <summary>A column <c>DEFAULT</c> — a clustered value or expression string (e.g. <c>CURRENT_TIMESTAMP</c>). Unwashed to <c>Column.default_value</c>.</summary>
[AttributeUsage(AttributeTargets.Property)] public sealed class ColumnDefaultAttribute(object value) : Attribute
{ public object Value { get; } = value; }


/// <summary>Marks a member as a per-table intern id column: <c>[Interned("Stock")] public DomainId Symbol { get; }</c>.</summary>
[AttributeUsage(AttributeTargets.Property)] public sealed class InternedAttribute(string table) : Attribute
{ public string Table { get; } = table; }
