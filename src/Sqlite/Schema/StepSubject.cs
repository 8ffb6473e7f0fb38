/*
 * Names the index, table or column a migration step acts on.
 */
namespace Sqlite.Schema;

public abstract record StepSubject {
    /// <summary>
    /// The private constructor limits subjects to the three nested records below.
    /// </summary>
    StepSubject() { }

    public sealed record Index(string Name) : StepSubject;
    public sealed record Table(string Name) : StepSubject;
    public sealed record Column(string TableName, string Name) : StepSubject;
}
