namespace Sqlite.Schema;

/// <summary>
/// Types of migration steps.
/// </summary>
public enum MigrationStepType
{
    /// <summary>
    /// The order of the members sets their numeric values, so inserting a new member changes every
    /// value after it.
    /// </summary>
    CreateTable,
    DropTable,
    AddColumn,
    DropColumn,
    CreateIndex,
    DropIndex,
    CustomSql
}
