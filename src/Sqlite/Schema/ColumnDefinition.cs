using System;
using System.Collections.Generic;
using System.Globalization;

namespace Sqlite.Schema;

/// <summary>
/// Represents a column definition for a table.
/// </summary>
public class ColumnDefinition
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ColumnDefinition"/> class.
	/// </summary>
	/// <param name="name">The name of the column.</param>
	/// <param name="type">The data type of the column.</param>
	public ColumnDefinition(string name, ColumnType type)
	{
		this.Name = name;
		this.Type = type;
		// Columns start as NOT NULL; call Nullable() to allow nulls, since ToSql emits NOT NULL
		// whenever this flag is false.
		this.IsNullable = false;
	}

	/// <summary>
	/// Gets or sets the name of the column.
	/// </summary>
	public string Name { get; set; }

	/// <summary>
	/// Gets or sets the data type of the column.
	/// </summary>
	public ColumnType Type { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether the column can contain null values.
	/// </summary>
	public bool IsNullable { get; set; }

	/// <summary>
	/// Gets or sets the default value for the column.
	/// </summary>
	public object DefaultValue { get; set; }

	/// <summary>
	/// The foreign key this column references, or <c>null</c> if it is not a foreign key.
	/// </summary>
	public ForeignKeyRef ForeignKey { get; private set; }

	/// <summary>
	/// The table this column references, or <c>null</c> if it is not a foreign key.
	/// </summary>
	public string ForeignKeyTable => this.ForeignKey?.Table;

	/// <summary>
	/// The column this references, or <c>null</c> if it is not a foreign key.
	/// </summary>
	public string ForeignKeyColumn => this.ForeignKey?.Column;

	/// <summary>
	/// The action to take when the referenced row is deleted. <see cref="ForeignKeyAction.NoAction"/>
	/// if this column is not a foreign key
	/// </summary>
	public ForeignKeyAction OnDelete => this.ForeignKey?.OnDelete ?? ForeignKeyAction.NoAction;

	/// <summary>
	/// The action to take when the referenced row is updated. <see cref="ForeignKeyAction.NoAction"/>
	/// if this column is not a foreign key
	/// </summary>
	public ForeignKeyAction OnUpdate => this.ForeignKey?.OnUpdate ?? ForeignKeyAction.NoAction;

	/// <summary>
	/// Marks this column as nullable.
	/// </summary>
	/// <returns>Returns <see cref="ColumnDefinition"/></returns>
	public ColumnDefinition Nullable()
	{
		this.IsNullable = true;
		return this;
	}

	/// <summary>
	/// Sets the default value of this column.
	/// </summary>
	/// <param name="value">The default value, or <c>null</c> for no default.</param>
	public ColumnDefinition Default(object value)
	{
		this.DefaultValue = value;
		return this;
	}

	/// <summary>
	/// Declares this column as a foreign key referencing a column of another table.
	/// </summary>
	/// <param name="table">The name of the referenced table.</param>
	/// <param name="column">The name of the referenced column, or id if this is <c>null</c>.</param>
	/// <param name="onDelete">The action to take when the referenced row is deleted.</param>
	/// <param name="onUpdate">The action to take when the referenced row is updated.</param>
	/// <returns>Returns <see cref="ColumnDefinition"/></returns>
	public ColumnDefinition References(string table, string column = null, ForeignKeyAction onDelete = ForeignKeyAction.NoAction, ForeignKeyAction onUpdate = ForeignKeyAction.NoAction)
	{
		if (string.IsNullOrEmpty(table))
		{
			// Only the table name is checked; the column and actions are accepted as passed.
			throw new ArgumentException("Sqlite.Schema: column '" + this.Name
				+ "' cannot reference a table with no name.", nameof(table));
		}
		// A null column defaults to "id", so References("users") points at users.id. An empty
		// column string is kept as given, not replaced.
		this.ForeignKey = new ForeignKeyRef(table, column ?? "id", onDelete, onUpdate);
		return this;
	}

	/// <summary>
	/// Converts the column definition into its SQL form.
	/// </summary>
	/// <returns>A string representing the column definition in SQL format.</returns>
	public string ToSql()
	{
		var parts = new List<string>();
		// Order matters: name, type, NOT NULL, then DEFAULT. For a non-nullable Text column
		// "title" with default "x" this gives the quoted name followed by TEXT NOT NULL DEFAULT
		// 'x'.
		parts.Add(Sql.Quote(this.Name));
		parts.Add(TypeToSql(this.Type));
		if (!this.IsNullable)
		{
			parts.Add("NOT NULL");
		}

		// A null default means no DEFAULT clause at all, so a nullable column cannot get an
		// explicit DEFAULT NULL through this path.
		if (this.DefaultValue != null)
		{
			parts.Add("DEFAULT");
			parts.Add(ValueToSql(this.DefaultValue));
		}

		return string.Join(" ", parts);
	}

	private string TypeToSql(ColumnType type)
	{
		switch (type)
		{
			case ColumnType.Integer:
				return "INTEGER";
			case ColumnType.Real:
				return "REAL";
			case ColumnType.Text:
				return "TEXT";
			case ColumnType.Blob:
				return "BLOB";
			default:
				// Reached only for values outside the four defined members, such as a ColumnType
				// cast from an integer.
				throw new ArgumentException($"Unknown column type: {type}");
		}
	}

	private string ValueToSql(object value)
	{
		// NOTE: SQLite literals only; parameterisation is the caller's job.
		// Strings are single-quoted with embedded quotes doubled; numbers are
		// emitted invariant (so 'e' or a locale decimal separator can't
		// corrupt the literal); bool follows SQLite's 0/1 affinity.
		if (value is string text)
		{
			// Doubling quotes keeps the literal closed at the intended place: O'Brien becomes
			// 'O''Brien'.
			return "'" + text.Replace("'", "''") + "'";
		}

		if (value is bool flag)
		{
			// Checked before the integer branch because bool is not one of those types and would
			// otherwise fall through to the exception.
			return flag ? "1" : "0";
		}

		if (value is int or long or short or byte)
		{
			// Invariant formatting keeps -5 and 1000 free of culture-specific signs or group
			// separators.
			return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
		}

		if (value is float or double or decimal)
		{
			// Invariant culture always uses '.' as the decimal separator, so 1.5 stays 1.5 under a
			// culture that would write 1,5.
			return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
		}

		// Other types, including DateTime, Guid and byte arrays, are rejected rather than written
		// with ToString, which could produce text that is not a valid literal.
		throw new NotSupportedException(
			$"Sqlite.Schema: column '{this.Name}' has a DEFAULT of type {value.GetType()}, "
			+ "which has no SQL literal encoding here. Supported: string, bool, int, long, "
			+ "short, byte, float, double and decimal. Encode it yourself and pass the encoded value.");
	}
}

/// <summary>
/// Basic column types supported by Sqlite.Schema.
/// </summary>
public enum ColumnType
{
	Integer,
	Real,
	Text,
	Blob
}
