namespace Sqlite.Schema;

public class MigrationStep {
    public MigrationStepType Type { get; }
    public string Description { get; }
    public string Sql { get; }
    /// <summary>
    /// Null only for step types that act on no named object.
    /// </summary>
    public StepSubject? Subject { get; }

    /// <summary>Builds a step with no subject. <see cref="DropIndex"/>, <see cref="CreateIndex"/>,
    /// <see cref="DropTable"/>, <see cref="DropColumn"/> and <see cref="AddColumn"/> build theirs, and
    /// the pre-flight reads it there. This constructor is for the <see cref="MigrationStepType"/>s
    /// that act on no named object.
    ///
    /// It refuses the five types whose subject this constructor would never supply.</summary>
    public MigrationStep(MigrationStepType type, string description, string sql)
        : this(type, description, sql, subject: null) {
        // The public constructor chains to the private one first, so this check runs after the
        // fields are set; throwing still leaves no step for the caller.
        if (type is MigrationStepType.DropIndex
            or MigrationStepType.CreateIndex
            or MigrationStepType.DropTable
            or MigrationStepType.DropColumn
            or MigrationStepType.AddColumn) {
            throw new ArgumentException(
                $"Sqlite.Schema: a {type} step acts on a named index, table or column, and the " +
                $"pre-flight reads that name off the step. Build it with MigrationStep.{type}(...), " +
                $"which takes the name.",
                nameof(type));
        }
    }

    /// <summary>
    /// Only the factories pass a non-null subject, so a step's Type and Subject kind always agree:
    /// index types carry Index, DropTable carries Table, column types carry Column.
    /// </summary>
    MigrationStep(MigrationStepType type, string description, string sql, StepSubject? subject) {
        Type = type;
        Description = description;
        Sql = sql;
        Subject = subject;
    }

    public static MigrationStep DropIndex(string name, string description, string sql)
        => new(MigrationStepType.DropIndex, description, sql, new StepSubject.Index(name));

    public static MigrationStep CreateIndex(string name, string description, string sql)
        => new(MigrationStepType.CreateIndex, description, sql, new StepSubject.Index(name));

    public static MigrationStep DropTable(string table, string description, string sql)
        => new(MigrationStepType.DropTable, description, sql, new StepSubject.Table(table));

    /// <summary>
    /// The column name alone is ambiguous, so the table name travels with it.
    /// </summary>
    public static MigrationStep DropColumn(string table, string column, string description, string sql)
        => new(MigrationStepType.DropColumn, description, sql, new StepSubject.Column(table, column));

    public static MigrationStep AddColumn(string table, string column, string description, string sql)
        => new(MigrationStepType.AddColumn, description, sql, new StepSubject.Column(table, column));
}
